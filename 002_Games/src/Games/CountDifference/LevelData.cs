/*
 * Holds one level's settings as a plain value type, filled in a single step by the constructor,
 * which copies each argument into the field of the same name.
 */
namespace Games.CountDifference
{
    public struct LevelData
    {
        public int sortingnum;
        public int id;
        public string name;
        public int level;
        public string subtitle;
        public bool is_hint;
        public bool is_touch_hint;
        public int answer_count;
        public int right_rotation;
        public int[] cubes_left;
        public int[] cubes_right;
        
        
        public LevelData(int sortingnum, int id, string name, int level, string subtitle, bool is_hint, bool is_touch_hint, int answer_count, int right_rotation, int[] cubes_left, int[] cubes_right)
        {
            this.sortingnum = sortingnum;
            this.id = id;
            this.name = name;
            this.level = level;
            this.subtitle = subtitle;
            this.is_hint = is_hint;
            this.is_touch_hint = is_touch_hint;
            this.answer_count = answer_count;
            this.right_rotation = right_rotation;
            // The arrays are stored by reference, not cloned. The caller's arrays and every copy
            // of this struct share the same elements, so changing an element through one of them
            // shows in all of them.
            this.cubes_left = cubes_left;
            this.cubes_right = cubes_right;
        }
    }
}

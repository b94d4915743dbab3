/*
 * Holds one level's settings, block text and line integers as a plain struct whose constructor
 * copies each argument into the field of the same name.
 */
namespace Games.Pittan3D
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
        public bool is_new_json;
        public bool is_rotating;
        
        public string block;
        public int[] line;

        public LevelData(int sortingnum, int id, string name, int level, string subtitle, bool is_hint, bool is_touch_hint, bool is_new_json, bool is_rotating, string block, int[] line)
        {
            this.sortingnum = sortingnum;
            this.id = id;
            this.name = name;
            this.level = level;
            this.subtitle = subtitle;
            this.is_hint = is_hint;
            this.is_touch_hint = is_touch_hint;
            this.is_new_json = is_new_json;
            this.is_rotating = is_rotating;

            // The array is stored by reference, so later changes through the caller's array show
            // up here.
            this.line = line;
            this.block = block;
        }
    }
}

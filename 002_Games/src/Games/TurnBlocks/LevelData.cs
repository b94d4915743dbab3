/*
 * Holds one level record: an ordering number, an id, a name, a level, a subtitle, two hint flags
 * and an int array for the board.
 */
using UnityEngine;

namespace Games.TurnBlocks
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
        public int[] board;

        /// <summary>
        /// Copies each argument into its field. The board array is stored by reference, so later
        /// changes to it are visible through this struct.
        /// </summary>
        public LevelData(int sortingnum, int id, string name, int level, string subtitle, bool is_hint, bool is_touch_hint, int[] board)
        {
            this.sortingnum = sortingnum;
            this.id = id;
            this.name = name;
            this.level = level;
            this.subtitle = subtitle;
            this.is_hint = is_hint;
            this.is_touch_hint = is_touch_hint;
            this.board = board;
        }
    }
}

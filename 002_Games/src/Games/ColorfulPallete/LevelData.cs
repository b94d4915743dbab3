namespace Games.ColorfulPallete
{
    using System;

    /// <summary>
    /// One level: the question's fields, the grid size, the cell size, the enabled colours
    /// (Ketchup, Mayonnaise, Soysauce, Wasabi) and the cells ("groupId_state_pattern", rows of 8).
    /// JsonUtility writes it with these field names, the keys that the loaders read back.
    /// </summary>
    [Serializable]
    public struct LevelData
    {
        public int sortingnum;
        public int id;
        public string name;
        public int level;
        public string subtitle;
        public bool is_hint;
        public bool is_touch_hint;
        public int gridSizeX;
        public int gridSizeY;
        public int cellSize;
        public bool[] pattern_choices;
        public string[] cells;

        public LevelData(int sortingnum, int id, string name, int level, string subtitle, bool is_hint, bool is_touch_hint,
            int gridSizeX, int gridSizeY, int cellSize, bool[] pattern_choices, string[] cells)
        {
            this.sortingnum = sortingnum;
            this.id = id;
            this.name = name;
            this.level = level;
            this.subtitle = subtitle;
            this.is_hint = is_hint;
            this.is_touch_hint = is_touch_hint;
            this.gridSizeX = gridSizeX;
            this.gridSizeY = gridSizeY;
            this.cellSize = cellSize;
            this.pattern_choices = pattern_choices;
            this.cells = cells;
        }
    }
}

namespace Games.ColorfulPallete
{
    using System;

    /// <summary>
    /// A cell's group, state (CellBlockState) and pattern (CellBlockPattern), as ints. Its text
    /// form "groupId_state_pattern" is the cell string of the level data.
    /// </summary>
    [Serializable]
    public struct CellBlockData
    {
        public int groupId;
        public int state;
        public int pattern;

        public CellBlockData(int groupId, int state, int pattern)
        {
            this.groupId = groupId;
            this.state = state;
            this.pattern = pattern;
        }

        public override string ToString()
        {
            return groupId + "_" + state + "_" + pattern;
        }
    }
}

namespace Games.ColorfulPallete
{
    /// <summary>
    /// The id, state and pattern that the cells of one group share.
    /// </summary>
    public class CellBlockGroup
    {
        public int groupId;
        public CellBlockState state;
        public CellBlockPattern pattern;

        public CellBlockGroup(int groupId, CellBlockState state, CellBlockPattern pattern)
        {
            this.groupId = groupId;
            this.state = state;
            this.pattern = pattern;
        }
    }
}

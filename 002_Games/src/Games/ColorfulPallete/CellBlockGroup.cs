namespace Games.ColorfulPallete
{
    /// <summary>
    /// A group of cells by the id, state and pattern that they share.
    /// </summary>
    public class CellBlockGroup
    {
        public CellBlockGroup(int groupId, CellBlockState state, CellBlockPattern pattern)
        {
        }
    }
}

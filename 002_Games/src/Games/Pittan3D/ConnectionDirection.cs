namespace Games.Pittan3D
{
    /// <summary>
    /// Six directions in opposite pairs: Up and Down, UpperRight and LowerLeft, LowerRight and
    /// UpperLeft.
    /// </summary>
    public enum ConnectionDirection
    {
        Up,           // Up, 
        Down,     // Down, 
        UpperRight, // Top Right, 
        LowerLeft,   // Bottom Left,
        LowerRight, // Bottom Right
        UpperLeft // Top Left,
    }
}

namespace Games.DanmenKaizen.ConcaveHull
{
    /// <summary>
    /// A point of the hull: x and y are the plane it is computed in, z rides along unchanged.
    /// </summary>
    public class Node
    {
        public double x;
        public double y;
        public double z;
        public Node(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }
}

/*
 * Plain data holder pairing a type string with a jagged integer array.
 */
namespace Games.BlockOverlap
{
    public class Block
    {
        public string type;
        public int[][] array;
    }
}

using UnityEngine;

namespace Games.RotateDoorMaze
{
    /// <summary>
    /// A tile of the maze. Id is its number counted row by row from the board's top left (the
    /// controller sets it). A tile with a box is named "box".
    /// </summary>
    public class RotateDoorMazeTile : MonoBehaviour
    {
        public int Id;
    }
}

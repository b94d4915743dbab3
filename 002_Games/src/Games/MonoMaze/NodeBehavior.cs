/*
 * Forwards a touch to the controller: OnTouch scans ArrNodes for the cell whose object is this
 * object's parent and calls SelectNode with that cell's column and row.
 */
using UnityEngine;

namespace Games.MonoMaze
{
    public class NodeBehavior : MonoBehaviour
    {
        public MonoMazeController GameController;
        public void OnTouch()
        {
            for (int i = 0; i < GameController.ArrNodes.GetLength(1); i++)
            {
                for (int j = 0; j < GameController.ArrNodes.GetLength(0); j++)
                {
                    if (GameController.ArrNodes[j, i] == transform.parent.gameObject)
                    {
                        GameController.SelectNode(j, i);
                    }
                }
            }
        }
    }
}

/*
 * Forwards a click on a tile's button to the controller's Move, passing the tile this button
 * belongs to; SetController must run before any click.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Games.WindMaze
{
    public class WindMazeButton : MonoBehaviour
    {
        [SerializeField] private WindMazeTile parentTile;

        private WindMazeController mainController;
        private bool isMovable;
        private WindMazeButton button;
        private List<LineRenderer> lines;

        void Awake()
        {
            lines = new List<LineRenderer>();
        }

        public void SetController(WindMazeController controller)
        {
            mainController = controller;
        }

        public void OnClick()
        {
            Debug.Log("Click!");
            mainController.Move(parentTile);
        }
    }
}

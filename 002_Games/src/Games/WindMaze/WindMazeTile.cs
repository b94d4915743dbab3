/*
 * Drives one cell of the wind maze grid. It stores the cell's grid position, shows a tree, goal or
 * wind-change image chosen by a map character, and sends clicks to the controller. It also reports
 * whether another tile's position is listed in its paths. SetController must run before SetItem or
 * OnClick, because both call mainController. SetTilePos should come before SetItem, since the 'g'
 * and 's' cases report pos.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Games.WindMaze
{   
    /// <summary>
    /// Grid coordinate: column comes from x and row from y.
    /// </summary>
    public struct Position
    {
        public Position(int x, int y)
        {
            this.column = x;
            this.row = y;
        }

        public int column { get; private set; }
        public int row { get; private set; }

        public int GetX()
        {
            return this.column;
        }

        public int GetY()
        {
            return this.row;
        }
    }

    public class WindMazeTile : MonoBehaviour
    {
        [SerializeField] private Image tree;
        [SerializeField] private Image goal;
        [SerializeField] private Image windChange;
        [SerializeField] public RectTransform Rect;

        private WindMazeController mainController;
        public List<Position> paths;
        private List<LineRenderer> lines;
        bool isMovable;
        bool isWindChangeButton;

        public Position pos;
        public void SetController(WindMazeController controller)
        {
            mainController = controller;
        }

        public void OnClick()
        {
            Debug.Log("Click!");
            mainController.Move(this);
        }

        /// <summary>
        /// Hides all three images first, then turns on the one the character selects; 'n' shows a
        /// tree without registering a player, and any other character leaves the tile blank.
        /// </summary>
        public void SetItem(char info)
        {
            // Both lists are replaced here, so paths starts empty and IsMovable returns false
            // until positions are added after this call.
            paths = new List<Position>();
            lines = new List<LineRenderer>();

            goal.enabled = false;
            tree.enabled = false;
            windChange.enabled = false;
            isWindChangeButton = false;

            switch (info)
            {
                case 'g': //goal
                    goal.enabled = true;
                    mainController.SetGoalPos(pos);
                    break;
                case 's': //player's position
                    tree.enabled = true;
                    mainController.SetPlayerPos(pos);
                    break;
                case 'w': //windChange
                    windChange.enabled = true;
                    isWindChangeButton = true;
                    break;
                case 'n': //none
                    tree.enabled = true;
                    break;
                default:
                    break;
            }
        }

        public void SetTilePos(Position toPos)
        {
            pos = toPos;
        }

        public bool IsMovable(WindMazeTile toTile)
        {
            // Reset on each call; the loop does not stop at the first match, so every entry in
            // paths is checked.
            isMovable = false;

            foreach(Position p in paths){
                // Default struct equality compares column and row by value, so (2,3) matches only
                // (2,3).
                if(p.Equals(toTile.pos))
                {
                    Debug.Log("IsMovable");
                    isMovable = true;
                }
            }

            return isMovable;
        }

        public bool IsWindChangeButton()
        {
            return isWindChangeButton;
        }
    }
}

using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Games.TsuraraMaze
{
    /// <summary>
    /// Builds the floors of an icicle maze from the question's "maze": one list of tile strings per
    /// floor, each floor a square grid numbered row by row. A tile string carries markers: 's' the
    /// start, 'g' the goal, 'u' / 'd' a stair to the floor above / below, 't' an icicle above the
    /// tile, '|' a wall on its right side, '_' a wall below it. An icicle falls when the player
    /// steps under it on floor 0 and then blocks its tile. Reaching the goal is a right answer.
    /// </summary>
    public class TsuraraMazeController : IGameController
    {
        [SerializeField] private TsuraraMazePlayer player;
        [SerializeField] private Transform mazeParent;
        [SerializeField] private GameObject tileObj;
        [SerializeField] private GameObject tsuraraObj;
        [SerializeField] private GameObject goalObj;
        [SerializeField] private float stepDistance = 1.5f;

        private string[][] floorTiles;
        private GameObject[] floors;
        private GameObject[,] tsuraras;
        private bool[,] fallen;
        private int maxCol;

        public override void LoadQuestion(Dictionary<string, object> question)
        {
            base.LoadQuestion(question);

            for (int i = 0; floors != null && i < floors.Length; i++)
            {
                Destroy(floors[i]);
            }

            var maze = (IList)question["maze"];
            int tileCount = ((IList)maze[0]).Count;
            maxCol = (int)Mathf.Sqrt(tileCount);
            floorTiles = new string[maze.Count][];
            floors = new GameObject[maze.Count];
            tsuraras = new GameObject[maze.Count, tileCount];
            fallen = new bool[maze.Count, tileCount];

            int startTile = 0, startFloor = 0, goalTile = 0, goalFloor = 0;
            for (int floor = 0; floor < maze.Count; floor++)
            {
                var tiles = (IList)maze[floor];
                floorTiles[floor] = new string[tileCount];
                floors[floor] = new GameObject("floor" + floor);
                floors[floor].transform.SetParent(mazeParent, false);
                for (int tile = 0; tile < tileCount; tile++)
                {
                    string marks = (string)tiles[tile];
                    floorTiles[floor][tile] = marks;
                    Instantiate(tileObj, floors[floor].transform).transform.localPosition = TakePosition(tile, floor);
                    if (marks.Contains("s"))
                    {
                        startTile = tile;
                        startFloor = floor;
                    }
                    if (marks.Contains("g"))
                    {
                        goalTile = tile;
                        goalFloor = floor;
                        Instantiate(goalObj, floors[floor].transform).transform.localPosition = TakePosition(tile, floor);
                    }
                    if (marks.Contains("t"))
                    {
                        tsuraras[floor, tile] = Instantiate(tsuraraObj, floors[floor].transform);
                        tsuraras[floor, tile].transform.localPosition = TakePosition(tile, floor) + Vector3.up * stepDistance / 2;
                    }
                }
            }

            ShowFloor(startFloor);
            player.TrackingTile(goalTile, startTile, tileCount / maxCol, maxCol, goalFloor, startFloor);
            player.transform.localPosition = TakePosition(startTile, startFloor);
            player.OnStair(false);
            player.IsAnim(false);
            player.PlayerMoving(false);
            player.ResetPlayer();
        }

        private void ShowFloor(int floor)
        {
            for (int i = 0; i < floors.Length; i++)
            {
                floors[i].SetActive(i == floor);
            }
        }

        /// <summary>
        /// Side 0 is left, 1 top, 2 bottom and 3 right. The grid's edge, a wall, or a fallen icicle
        /// on the next tile blocks that side.
        /// </summary>
        public bool CheckingBlock(int side, int tile, int floor)
        {
            int col = tile % maxCol;
            int row = tile / maxCol;
            int maxRow = floorTiles[floor].Length / maxCol;
            switch (side)
            {
                case 0:
                    return col == 0 || floorTiles[floor][tile - 1].Contains("|") || fallen[floor, tile - 1];
                case 1:
                    return row == 0 || floorTiles[floor][tile - maxCol].Contains("_") || fallen[floor, tile - maxCol];
                case 2:
                    return row == maxRow - 1 || floorTiles[floor][tile].Contains("_") || fallen[floor, tile + maxCol];
                default:
                    return col == maxCol - 1 || floorTiles[floor][tile].Contains("|") || fallen[floor, tile + 1];
            }
        }

        /// <summary>
        /// The tile's place under the maze (the player's parent space); every floor lies at the
        /// same place.
        /// </summary>
        public Vector3 TakePosition(int tile, int floor)
        {
            return new Vector3(tile % maxCol * stepDistance, -(tile / maxCol) * stepDistance, 0f);
        }

        public bool CheckIsTsurara(int tile, int floor)
        {
            return floorTiles[floor][tile].Contains("t");
        }

        /// <summary>
        /// Records the tile's icicle on the player's turn; a hanging icicle falls and blocks the
        /// tile, which the turn remembers so that Back can hang it again.
        /// </summary>
        public void CheckedDropTsurara(int tile, int floor)
        {
            player.SetTurnTsurara();
            if (!CheckIsTsurara(tile, floor) || fallen[floor, tile])
            {
                return;
            }
            fallen[floor, tile] = true;
            player.SetTurnTsuraraBlock(true);
            iTween.MoveTo(tsuraras[floor, tile], iTween.Hash("position", TakePosition(tile, floor), "islocal", true, "time", .2f));
        }

        public void RestoreTsurara(int tile, int floor, bool tsuraraBlock)
        {
            if (!tsuraraBlock)
            {
                return;
            }
            fallen[floor, tile] = false;
            tsuraras[floor, tile].transform.localPosition = TakePosition(tile, floor) + Vector3.up * stepDistance / 2;
        }

        /// <summary>
        /// A stair takes the player to the same tile of the floor above or below.
        /// </summary>
        public void CheckedStair(int tile, int floor)
        {
            string marks = floorTiles[floor][tile];
            if (!marks.Contains("u") && !marks.Contains("d"))
            {
                return;
            }
            player.OnStair(true);
            StartCoroutine(ChangeFloor(marks.Contains("u") ? floor + 1 : floor - 1));
        }

        private IEnumerator ChangeFloor(int floor)
        {
            player.IsAnim(true);
            player.SwitchFloor(floor);
            ShowFloor(floor);
            yield return new WaitForSeconds(.3f);
            player.IsAnim(false);
        }

        public void RestoreFloor(int tile, int floor)
        {
            player.SwitchFloor(floor);
            ShowFloor(floor);
        }

        public void NextChangedQuestion()
        {
            StartCoroutine(SubmitAns(true));
        }

        private IEnumerator SubmitAns(bool isAnsCorrect)
        {
            OnClickAnswer();
            yield return SubmitAnswer(isAnsCorrect, null);
        }
    }
}

/*
 * Holds one maze tile's wall flags and stair markers, and chooses which wall sprite pieces to
 * show. The controller sets up a floor in two passes over all its tiles. SetBarDirection first
 * turns the tile's letter string into four blocked-side flags and shows its stair objects. Only
 * after every tile has its flags does GenerateCorrectWallForTiles pick wall pieces, by asking the
 * controller about neighbouring tiles' flags. Letters 'j', 'i', 'k' and 'l' mark left, top, bottom
 * and right walls, 'u' and 'd' mark stairs, and player movement later reads the flags through
 * ArrowBlock.
 */
using UnityEngine;

namespace Games.KaidanMaze
{
    public class KaidanMazeTileController : MonoBehaviour
    {
        [SerializeField] private KaidanMazeController mainController;
        /// <summary>
        /// Stair markers: element 0 is shown for 'u' and element 1 for 'd'. Every element is hidden
        /// before the letters are read.
        /// </summary>
        [SerializeField] private GameObject[] kaidanDirection;

        /// <summary>
        /// Wall pieces indexed by the Tiles values 0-4 and the TileCross values 5-9, so the array
        /// needs at least ten elements.
        /// </summary>
        [SerializeField] private GameObject[] barrierDirection;

        /*
     * 0 = Left Side bottom
     * 1 = Left Side alone
     * 2 = bottom
	 * 3 = Left Side top
	 * 4 = Size Middle
     */
        private enum Tiles
        {
            /// <summary>
            /// Values are indexes into barrierDirection for the plain pieces.
            /// </summary>
            sideBottom = 0, sideAlone = 1, bottom = 2, sideTop = 3, sideMiddle = 4
        }

        /*
	 * 5 = cross bottom - right
     * 6 = cross bottom - left
	 * 7 = cross bottom - both
	 * 8 = Size Middle - Alone
	 * 9 = Side Middle - Top
     */
        private enum TileCross
        {
            /// <summary>
            /// Cross variants at indexes 5-9. For a bottom wall, bottomRight is used when the right
            /// neighbour has no bottom wall, bottomLeft when the left one has none, and bottomBoth
            /// when neither has.
            /// </summary>
            bottomRight =5 ,bottomLeft =6,bottomBoth=7,sideAlone=8, sideTop = 9
        }

        // this array is assuming how wall the current tile should have
        // up assumption below have bool value to validate which wall is true or false

        /*
     * [0] true = left
     * [1] true = top
     * [2] true = bottom
     * [3] true = right
     */
        [SerializeField] private bool[] blockDirection = { true, true, true, true };

        /// <summary>
        /// The tile's layout string plus the wall letters the controller appended for its own and
        /// its neighbours' '|' and '_' marks and for the floor edge.
        /// </summary>
        [SerializeField] private string barDirection;
        /// <summary>
        /// Number of blockDirection entries that the first pass resets.
        /// </summary>
        private int allBarrier = 4;

        /// <summary>
        /// It will make barrier visible or not, and block[true or false] to active or not by referring bar direction
        /// </summary>
        /// <param name="_tileNum">tile index id</param>
        /// <param name="_floorIndex">floor index</param>
        private void GenerateKaidanAndBarrierForTiles(int _tileNum, int _floorIndex)
        {
            // The first pass clears all four flags and then sets one for each wall letter, so a
            // letter added by several sources counts once. For example, "k" plus edge letters "ij"
            // blocks left, top and bottom. The serialized all-true default only matters before
            // this pass has run.
            for (var j = 0; j < allBarrier; j++)
            {
                // first, we initialize block bool to false
                blockDirection[j] = false;
            }

            for (var j = 0; j < kaidanDirection.Length; j++)
            {
                // first, deactive all stairs first
                kaidanDirection[j].SetActive(false);
            }

            barDirection.ToLower();

            var dirChars = barDirection.ToCharArray();

            // 'u' and 'd' come from the tile's own layout string, which the controller copies in
            // unchanged before appending wall letters.
            foreach (var dirChar in dirChars)
            {
                switch (dirChar)
                {
                    case 'u': kaidanDirection[0].SetActive(true);
                        break;
                    case 'd': kaidanDirection[1].SetActive(true);
                        break;

                    // left, true value make invalid for player to move
                    case 'j': blockDirection[0] = true;
                        break;

                    // top
                    case 'i': blockDirection[1] = true;
                        break;

                    // bottom
                    case 'k': blockDirection[2] = true;
                        break;

                    // right
                    case 'l': blockDirection[3] = true;
                        break;
                }
            }
        }

        /// <summary>
        /// This is important method to set up correct wall for each tiles
        /// </summary>
        /// <param name="_barrierDirection">barrier direction from the edge edge come from break down layout </param>
        /// <param name="_tileNum">tile index</param>
        /// <param name="_floorIndex">floor index</param>
        public void GenerateCorrectWallForTiles(string _barrierDirection, int _tileNum, int _floorIndex)
        {
            // direction str
            barDirection = _barrierDirection;
            barDirection.ToLower();

            var dirChars = barDirection.ToCharArray();

            // these bool indicate tile is at boundary or not
            var lastTileIsEqualToColSize = _tileNum % mainController.maxColSize == 0;
            // With maxCol 3 and tile 3: lastTileIsEqualToColSize is true (3 % 3 == 0, leftmost
            // column), nextTileIsEqualToMaxCol is false (that needs (n + 1) % 3 == 0, rightmost
            // column), firstColor is true (not top row, 3 >= 3) and lastColor is true (not bottom
            // row, 3 < 6).
            var nextTileIsEqualToMaxCol = (_tileNum + 1) % mainController.maxColSize == 0;
            var firstColor = _tileNum >= mainController.maxColSize;
            var lastColor =  _tileNum < (mainController.maxColSize * (mainController.maxColSize -1));

            // Only 'k' and 'l' choose pieces here, so each tile draws just its own bottom and
            // right walls. A '|' or '_' mark gives the shared wall an 'l' or 'k' on the tile to
            // its left or above it.
            for (var j = 0; j < dirChars.Length; j++)
            {
                switch (dirChars[j])
                {
                    case 'k':
                    {
                        // Bottom-row tiles draw nothing for 'k'. The controller adds 'k' to every
                        // bottom-row tile for the floor edge.
                        if (!(_tileNum < mainController.maxColSize * (mainController.maxColSize - 1))) break;

                        if (lastTileIsEqualToColSize)
                        {
                            // Leftmost column: only the right neighbour can continue the wall. If
                            // it also has a bottom wall the plain piece is shown, otherwise
                            // bottomRight.
                            if (mainController.CheckingBlockWithFloorIndex(2, _tileNum + 1, _floorIndex))
                            {
                                barrierDirection[(int)Tiles.bottom].SetActive(true);
                            }
                            else
                            {
                                barrierDirection[(int)TileCross.bottomRight].SetActive(true);
                            }
                        }
                        else if (nextTileIsEqualToMaxCol)
                        {
                            if (mainController.CheckingBlockWithFloorIndex(2, _tileNum - 1, _floorIndex))
                            {
                                barrierDirection[(int)Tiles.bottom].SetActive(true);
                            }
                            else
                            {
                                barrierDirection[(int)TileCross.bottomLeft].SetActive(true);
                            }
                        }
                        else
                        {
                            // Middle columns: neither neighbour walled gives bottomBoth, both
                            // walled gives the plain piece, and a missing side gives the cross
                            // piece named after that side.
                            if (!mainController.CheckingBlockWithFloorIndex(2, _tileNum - 1, _floorIndex) && !mainController.CheckingBlockWithFloorIndex(2, _tileNum + 1, _floorIndex))
                            {
                                barrierDirection[(int)TileCross.bottomBoth].SetActive(true);
                            }
                            else if (mainController.CheckingBlockWithFloorIndex(2, _tileNum - 1, _floorIndex) && mainController.CheckingBlockWithFloorIndex(2, _tileNum + 1, _floorIndex))
                            {
                                barrierDirection[(int)Tiles.bottom].SetActive(true);
                            }
                            else if (mainController.CheckingBlockWithFloorIndex(2, _tileNum - 1, _floorIndex))
                            {
                                barrierDirection[(int)TileCross.bottomRight].SetActive(true);
                            }
                            else if (mainController.CheckingBlockWithFloorIndex(2, _tileNum + 1, _floorIndex))
                            {
                                barrierDirection[(int)TileCross.bottomLeft].SetActive(true);
                            }
                        }

                        break;
                    }

                    case 'l':
                    {
                        // Rightmost-column tiles draw no right-wall piece. return, not break,
                        // leaves the whole method, so later letters in their string are not
                        // handled.
                        if (nextTileIsEqualToMaxCol) return;
                        // Lower half of the right wall: sideBottom is shown unless the tile below
                        // also has a right wall, and it is always shown on the bottom row.
                        if (lastColor)
                        {
                            if (!mainController.CheckingBlockWithFloorIndex(3, _tileNum + mainController.maxColSize, _floorIndex))
                            {
                                SetWallActive((int)Tiles.sideBottom);
                            }
                        }
                        else
                        {
                            SetWallActive((int)Tiles.sideBottom);
                        }

                        // Below the top row, a top piece is added when the tile above has no right
                        // wall; it is the cross form when the tile above or above-right has a
                        // bottom wall. On the top row, sideAlone replaces the other side pieces
                        // unless the tile below continues the wall, in which case sideTop is
                        // added.
                        if (firstColor)
                        {
                            if (!mainController.CheckingBlockWithFloorIndex(3, _tileNum - mainController.maxColSize, _floorIndex))
                            {
                                if (mainController.CheckingBlockWithFloorIndex(2, _tileNum - mainController.maxColSize, _floorIndex) ||
                                    mainController.CheckingBlockWithFloorIndex(2, _tileNum - mainController.maxColSize + 1, _floorIndex))
                                {
                                    barrierDirection[(int)TileCross.sideTop].SetActive(true);
                                }
                                else
                                {
                                    barrierDirection[(int)Tiles.sideTop].SetActive(true);
                                }
                            }
                        }
                        else
                        {
                            if (!mainController.CheckingBlockWithFloorIndex(3, _tileNum + mainController.maxColSize, _floorIndex))
                            {
                                SetWallActive((int)Tiles.sideAlone);
                            }
                            else
                            {
                                barrierDirection[(int)Tiles.sideTop].SetActive(true);
                            }
                        }

                        // Middle rows: if the tiles above and below both have right walls,
                        // sideMiddle is added. If neither has, a single piece replaces the earlier
                        // side pieces, in its cross form when the tile above or above-right has a
                        // bottom wall.
                        if (firstColor && lastColor)
                        {
                            if (mainController.CheckingBlockWithFloorIndex(3, _tileNum - mainController.maxColSize, _floorIndex) && mainController.CheckingBlockWithFloorIndex(3, _tileNum + mainController.maxColSize, _floorIndex))
                            {
                                barrierDirection[(int)Tiles.sideMiddle].SetActive(true);
                            }
                            else if (!mainController.CheckingBlockWithFloorIndex(3, _tileNum - mainController.maxColSize, _floorIndex) && !mainController.CheckingBlockWithFloorIndex(3, _tileNum + mainController.maxColSize, _floorIndex))
                            {
                                if (mainController.CheckingBlockWithFloorIndex(2, _tileNum - mainController.maxColSize, _floorIndex) ||
                                    mainController.CheckingBlockWithFloorIndex(2, _tileNum - mainController.maxColSize + 1, _floorIndex))
                                {
                                    SetWallActive((int)TileCross.sideAlone);
                                }
                                else
                                {
                                    SetWallActive((int)Tiles.sideAlone);
                                }
                            }
                        }

                        if (!lastColor)
                        {
                            // && binds tighter than ||, so this reads: the tile above has no right
                            // wall, and either that tile or the one above-right has a bottom wall.
                            if (!mainController.CheckingBlockWithFloorIndex(3, _tileNum - mainController.maxColSize, _floorIndex) && mainController.CheckingBlockWithFloorIndex(2, _tileNum - mainController.maxColSize, _floorIndex) ||
                                !mainController.CheckingBlockWithFloorIndex(3, _tileNum - mainController.maxColSize, _floorIndex) && mainController.CheckingBlockWithFloorIndex(2, _tileNum - mainController.maxColSize + 1, _floorIndex))
                            {
                                SetWallActive((int)TileCross.sideAlone);
                            }
                            else if (!mainController.CheckingBlockWithFloorIndex(3, _tileNum - mainController.maxColSize, _floorIndex))
                            {
                                SetWallActive((int)Tiles.sideAlone);
                            }
                        }

                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Shows one piece and hides every other except 2, 5, 6 and 7, the bottom pieces, so a
        /// bottom wall chosen for 'k' survives while earlier side pieces are replaced. Example: a
        /// middle-row tile whose neighbours above and below lack right walls first shows sideBottom
        /// and a top piece, and then only sideAlone or its cross form remains.
        /// </summary>
        private void SetWallActive(int _wallIndex)
        {
            for (var k = 0; k < barrierDirection.Length; k++)
            {
                if (k == _wallIndex)
                {
                    barrierDirection[k].SetActive(true);
                }
                else
                {
                    if (k == 2 || k == 5 || k == 6 || k == 7) continue;
                    barrierDirection[k].SetActive(false);
                }
            }
        }

        /// <summary>
        /// Utilize sending the barrier direction string and index.
        /// Then call the method on tile
        /// </summary>
        /// <param name="_barrierDirection">barrier direction from the edge edge come from break down layout </param>
        /// <param name="_tileNum">tile index</param>
        /// <param name="_floorIndex">floor index</param>
        public void SetBarDirection(string _barrierDirection, int _tileNum, int _floorIndex)
        {
            // Entry point of the first pass. The controller calls it for every tile of a floor
            // before any GenerateCorrectWallForTiles call, since that pass reads the neighbours'
            // flags.
            barDirection = _barrierDirection;
            GenerateKaidanAndBarrierForTiles(_tileNum, _floorIndex);
        }

        /// <summary>
        /// Finally, the method return bool value if the direction is blocked
        /// </summary>
        /// <param name="dir"></param>
        public bool ArrowBlock(int dir)
        {
            // dir follows blockDirection's order: 0 left, 1 top, 2 bottom, 3 right. An index
            // outside the array throws IndexOutOfRangeException.
            return blockDirection[dir];
        }
    }
}

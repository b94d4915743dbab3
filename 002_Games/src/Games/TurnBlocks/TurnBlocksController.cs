/*
 * Runs a falling-block puzzle on a square grid that the player rotates in quarter turns. A loaded
 * question's flat board is parsed into LevelData and copied into boardArray, a grid padded with
 * four empty cells on each side, while matching UI tiles are spawned and grouped by piece value in
 * movingTileDictionary. Each turn rotates the on-screen board with iTween, rotates boardArray in
 * memory to match, then lets every block type fall as a rigid group toward higher row indices
 * until none can move, clearing cells that reach the outermost row. The step counts gathered
 * during that fall drive the tile tweens along an axis chosen by directionStateCounter, after
 * which victory is checked by looking for answer cells left in the level area.
 */
namespace Games.TurnBlocks {

    using System;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;
    using DG.Tweening;

    public class TurnBlocksController : IGameController {
	
        /// <summary>
        /// Cell values in boardArray. Values of 3 and above are ordinary movable blocks whose
        /// sprite is pieceSprites[value - 3]; Answer cells fall as well, while Wall and Empty are
        /// never moved.
        /// </summary>
        private enum PieceType { Answer = 2, Wall = 1, Empty = 0 }
        
        [ SerializeField ]
        private float turnSpeed = 0.45f;
		
        [ SerializeField ]
        private float fallSpeed = 0.15f;

        [ SerializeField ]
        private GameObject canvasParent;
		
        [ SerializeField ]
        private GameObject[] canvasPrefabs;

        [ SerializeField ]
        private GameObject[] piecePrefabs;

        [ SerializeField ]
        private GameObject[] buttons;

        [ SerializeField ]
        private Sprite[] buttonSprites;
		
        [ SerializeField ]
        private GameObject                         gameBoard;

        [ SerializeField ]
        private GameObject                         graveyard;

        [ SerializeField ]
        private Sprite[]                           pieceSprites;

        /// <summary>
        /// Local-space distance of one grid step per board size; LoadNewBoard picks element 0 to 3
        /// for boards of 16, 25, 36 or 49 cells.
        /// </summary>
        [ SerializeField ]
        private int[]                              moveDistances;

        private GameObject                         piecePrefab;
        private GameObject                         canvas;
        private GameObject                         questionSpaceGameObject;
        private GameObject                         innerTilesGameObject;
        /// <summary>
        /// Spawned tiles grouped by piece value as a string, such as "2" for answer tiles;
        /// FallingAnimation moves every tile under one key by the same number of steps.
        /// </summary>
        private Dictionary<string, List<GameObject>> movingTileDictionary;
        /// <summary>
        /// Rotation state from 0 to 3, raised by TurnRight and lowered by TurnLeft with wraparound;
        /// it indexes moveAxisArray and moveDirection.
        /// </summary>
        private int                                directionStateCounter = 0;
        private LevelData                          levelData;
        private int                                currentBoardLength;
        private int                                boardWidth;
        private int                                boardHeight;
        /// <summary>
        /// Padded grid indexed [row, column], where a higher row is further in the falling
        /// direction; its side is the level side plus 8.
        /// </summary>
        private int[,]                             boardArray;
        private int[]                              availableBlockTypesArray;
        /// <summary>
        /// Steps fallen by each block type during one settling, indexed like
        /// availableBlockTypesArray.
        /// </summary>
        private int[]                              distancesMovedPerPiece;
        private GameObject[]                       gamePiecesArray;
        /// <summary>
        /// Together with moveDirection, gives for each rotation state the local axis and sign along
        /// which tiles move when falling: state 0 is -y, 1 is +x, 2 is +y and 3 is -x.
        /// </summary>
        private string[]                           moveAxisArray = new string[] {"y", "x", "y", "x"};
        private bool[]                             moveDirection = new bool[] {false, true, true, false};
        /// <summary>
        /// Euler angles the board will have after the current turn, captured before the tween
        /// starts so the graveyard can be set to the final orientation.
        /// </summary>
        private Vector3                            nextGameBoardPosition;
        /// <summary>
        /// Bounds of the level area inside the padded grid: each start is 4 and each end is the
        /// padded side minus 4.
        /// </summary>
        private int                                adjustedBoardWidthStart;
        private int                                adjustedBoardHeightStart;
        private int                                adjustedBoardWidthEnd;
        private int                                adjustedBoardHeightEnd;
        private int                                moveDistance;
        
        [ SerializeField ]
        private Sprite[] type1Answer;

        [ SerializeField ]
        private Sprite[] type2Answer;

        [ SerializeField ]
        private Sprite[] type3Answer;

        [ SerializeField ]
        private Sprite[] type4Answer;

        [ SerializeField ]
        private Sprite[] type5Answer;

        [ SerializeField ]
        private Sprite[] type1AnswerSad;

        [ SerializeField ]
        private Sprite[] type2AnswerSad;

        [ SerializeField ]
        private Sprite[] type3AnswerSad;

        [ SerializeField ]
        private Sprite[] type4AnswerSad;

        [ SerializeField ]
        private Sprite[] type5AnswerSad;

        /// <summary>
        /// Sprites for the current answer piece, copied from the typeN arrays that match its cell
        /// count.
        /// </summary>
        private Sprite[]                           answerType;
        private Sprite[]                           answerTypeSad;
        private bool isAnswerHappy                 = false;
        private bool                               isAnswerHorizontal;
        /// <summary>
        /// The running link of the self-restarting AnimateAnswerSprites chain, kept so Init can
        /// stop it.
        /// </summary>
        private IEnumerator                        enumAnimation;

        private void Awake () {
	
        }

        private void Destroy () {
	
        }

        /// <summary>
        /// Passes the question to the base controller, then starts parsing; StartCoroutine runs
        /// EnumLoadLevel up to its first yield right away, so Init finishes within this call.
        /// </summary>
        public override void LoadQuestion (Dictionary<string, object> question) {
            base.LoadQuestion (question);

            StartCoroutine (EnumLoadLevel (question));
        }

        /// <summary>
        /// Reads level fields and the flat board list from the question dictionary. A missing key
        /// or unconvertible value logs and rethrows, which ends the coroutine before Init runs.
        /// Init and the yield sit outside the try, since C# forbids a yield return inside a try
        /// block that has a catch clause.
        /// </summary>
        IEnumerator EnumLoadLevel (Dictionary<string, object> questions) {
            try {
                var generateBoard = questions["board"] as List<object>;

                levelData = new LevelData (Convert.ToInt32 (questions["sortingnum"]),
                    Convert.ToInt32 (questions["id"]),
                    Convert.ToString (questions["name"]),
                    Convert.ToInt32 (questions["level"]),
                    Convert.ToString (questions["subtitle"]),
                    Convert.ToBoolean (questions["is_hint"]),
                    Convert.ToBoolean (questions["is_touch_hint"]),
                    generateBoard.ConvertAll<int> (Convert.ToInt32).ToArray ());

            } catch (Exception) {
                print ("Failed Parsing");
                throw;
            }

            Init ();

            yield return null;

        }

        /// <summary>
        /// Rebuilds the per-level state. The canvas and cell list are replaced only when the board
        /// size differs from the previous level; boardArray, block types, answer sprites and tiles
        /// are rebuilt on every load. InitializeBoardArray has to precede AnswerPieceInit,
        /// InstantiateInnerTiles and InitializeExitLocation, which all read boardArray.
        /// </summary>
        private void Init () {
            // Rotation state and board rotation are reset together so moveAxisArray indexing
            // matches the unrotated board.
            directionStateCounter = 0;
            ResetCanvasParentRotation ();
            if (HasBoardChanged ()) {
                LoadNewBoard ();
                InitializeGamePiecesArray ();
            }

            // Old tiles are removed on every load, even when the canvas is reused.
            DestroyAllChildrenOfInnerTiles ();
            InitializeBoardArray ();
            InitializeAvailableBlockTypesArray ();
            AnswerPieceInit ();
            InstantiateInnerTiles ();
            InitializeExitLocation ();

            // Stopping the previous chain before starting a new one keeps a single animation
            // running across level loads.
            if (enumAnimation != null) {
                StopCoroutine(enumAnimation);
            }
            enumAnimation = AnimateAnswerSprites();
            StartCoroutine(enumAnimation);

            EnableButtons ();
            
        }
        
        /// <summary>
        /// Swaps each answer tile between happy and sad sprites once per second. Tile i takes
        /// sprite i of the chosen set, and the shared isAnswerHappy flag is flipped after each
        /// tile. Right after Init the dictionary is still empty, because InstantiatePieces waits
        /// for the end of the frame, so the first pass only waits; the check after that wait then
        /// finds the tiles and starts the next link.
        /// </summary>
        IEnumerator AnimateAnswerSprites()
        {          
            if (movingTileDictionary.ContainsKey("2")) {
                var counterTile = 0;
                foreach (GameObject obj in movingTileDictionary["2"]) {
                    var image = obj.GetComponent<Image>();
                    if (isAnswerHappy) {
                        image.sprite = answerTypeSad[counterTile];
                        counterTile++;
                        isAnswerHappy = false;    
                    } else {
                        image.sprite = answerType[counterTile];
                        counterTile++;
                        isAnswerHappy = true;
                    }
                }
            }
                
            yield return new WaitForSeconds (1);
            // The chain ends once the answer key is absent or its first tile has been destroyed,
            // since Unity's null comparison is true for destroyed objects. Each new link is stored
            // in enumAnimation so Init stops the current one.
            if (movingTileDictionary.ContainsKey ("2") && movingTileDictionary["2"][0] != null) {
                enumAnimation = AnimateAnswerSprites();
                StartCoroutine(enumAnimation);
            }
        }

        /// <summary>
        /// Adjusts the alpha of the first child image of each grid cell in the level area: cells
        /// holding 1 get alpha 0, cells holding 0 get a non-zero alpha, and other values are left
        /// as they are. Cells without children are skipped.
        /// </summary>
        void InitializeExitLocation () {
            for (var arrayHeight = 4; arrayHeight < boardHeight - 4; arrayHeight++) {
                for (var arrayWidth = 4; arrayWidth < boardWidth - 4; arrayWidth++) {
                    // Maps padded coordinates back to the flat level index, which is also the
                    // cell's child index in gamePiecesArray. For a 5x5 level the padded side is
                    // 13, so row 5, column 6 gives 1 * 5 + 2 = 7.
                    var modifiedIndex = ((arrayHeight - 4) * (boardWidth - 8)) + (arrayWidth - 4);
                    if (modifiedIndex >= levelData.board.Length) {
                        break;
                    }
                    print (arrayHeight + "x" + arrayWidth + " = " + boardArray[arrayHeight, arrayWidth]);

                    if (boardArray[arrayHeight, arrayWidth] == 1) {
                        if (gamePiecesArray[modifiedIndex].transform.childCount > 0) {
                            gamePiecesArray[modifiedIndex].transform.GetChild (0).
                            gameObject.GetComponent<Image> ().color = new Color (255, 255, 255, 0);
                        }
                    } else if (boardArray[arrayHeight, arrayWidth] == 0) {
                        if (gamePiecesArray[modifiedIndex].transform.childCount > 0) {
                            gamePiecesArray[modifiedIndex].transform.GetChild (0).
                            gameObject.GetComponent<Image> ().color = new Color (255, 255, 255, 100);
                        }
                    }

                }
            }
        }

        void ResetCanvasParentRotation () {
            gameBoard.transform.rotation = Quaternion.Euler (0, 0, 0);
        }

        void DestroyAllChildrenOfInnerTiles () {
            foreach (Transform child in innerTilesGameObject.transform) {
                Destroy (child.gameObject);
            }
        }

        /// <summary>
        /// Creates one tile per answer or block cell, placed at its grid cell's world position and
        /// parented to innerTilesGameObject, and groups the tiles by value in movingTileDictionary.
        /// Answer tiles take answerType sprites in row-major scan order.
        /// </summary>
        IEnumerator InstantiatePieces () {
            // Tiles appear only at the end of the frame, after the rest of Init has run.
            yield return new WaitForEndOfFrame ();
            var answerPieceCounter = 0;
            for (var arrayHeight = adjustedBoardWidthStart; arrayHeight < adjustedBoardWidthEnd; arrayHeight++) {
                for (var arrayWidth = adjustedBoardHeightStart; arrayWidth < adjustedBoardWidthEnd; arrayWidth++) {
                    var modifiedIndex = ((arrayHeight - 4) * (boardWidth - 8)) + (arrayWidth - 4);
                    if (modifiedIndex >= levelData.board.Length) {
                        break;
                    }
                    
                    var piece = boardArray[arrayHeight, arrayWidth];
                    if (piece == (int)PieceType.Answer) {
                        if (boardArray[arrayHeight, arrayWidth] == piece) {
                            var position = gamePiecesArray[modifiedIndex].transform.position;
                            var rot = new Quaternion (0, 0, 0, 0);
                            // A horizontal answer, as decided by AnswerPieceInit, turns each
                            // answer tile by 90 degrees.
                            if (isAnswerHorizontal) {
                                rot = Quaternion.Euler (0, 0, 90);
                            }
                            var answerTile = Instantiate (piecePrefab, innerTilesGameObject.transform);
                            answerTile.transform.position = position;
                            answerTile.transform.rotation = rot;
                            // answerPieceCounter counts answer cells in scan order, so answerType
                            // needs at least as many sprites as there are answer cells;
                            // AnswerPieceInit sizes it to that count.
                            answerTile.GetComponent<Image>().sprite = answerType[answerPieceCounter];
                            if (movingTileDictionary.ContainsKey(piece.ToString())) {
                                movingTileDictionary[piece.ToString()].Add(answerTile);
                            } else {
                                movingTileDictionary.Add(piece.ToString(), new List<GameObject> { answerTile });
                            }
                            
                            answerPieceCounter++;
                        }
                        continue;
                    }

                    if (piece == (int)PieceType.Empty || piece == (int)PieceType.Wall) {
                        continue;
                    }
                    
                    var tilePosition = gamePiecesArray[modifiedIndex].transform.position;
                    var tile = Instantiate (piecePrefab, innerTilesGameObject.transform);
                    tile.transform.position = tilePosition;
                    // Block values start at 3, so value 3 uses pieceSprites[0], value 4 uses
                    // pieceSprites[1], and so on.
                    tile.GetComponent<Image>().sprite = pieceSprites [piece - 3];
                    if (movingTileDictionary.ContainsKey(piece.ToString())) {
                        movingTileDictionary[piece.ToString()].Add(tile);
                    } else {
                        movingTileDictionary.Add(piece.ToString(), new List<GameObject> { tile });
                    }
                }
            }
        }

        void InstantiateInnerTiles () {
            // A fresh dictionary drops references to the tiles destroyed by
            // DestroyAllChildrenOfInnerTiles.
            movingTileDictionary = new Dictionary<string, List<GameObject>> ();
            StartCoroutine (InstantiatePieces ());
        }

        /// <summary>
        /// Caches the cells of the question space, the canvas's first child, in child order, so
        /// index k matches flat board index k. Init calls it only right after LoadNewBoard replaces
        /// the canvas.
        /// </summary>
        void InitializeGamePiecesArray () {
            if (gamePiecesArray != null) {
                Array.Clear (gamePiecesArray, 0, gamePiecesArray.Length);
            }

            gamePiecesArray = new GameObject[questionSpaceGameObject.transform.childCount];
            for (var i = 0; i < gamePiecesArray.Length; i++) {
                gamePiecesArray[i] = (questionSpaceGameObject.transform.GetChild (i)).gameObject;
            }

        }
        
        /// <summary>
        /// Counts answer cells in the padded grid and takes the answer's orientation from the first
        /// one found in row-major scan: horizontal if the cell to its right is also an answer,
        /// vertical if the cell below is. If neither holds, the previous isAnswerHorizontal stays.
        /// The count, from 1 to 5, picks the matching happy and sad sprite sets; any other count
        /// copies no sprites.
        /// </summary>
        void AnswerPieceInit ()
        {
            var firstAnswerPieceFound = false;
            var numberOfPiece = 0;
            isAnswerHappy = true;
            if (answerType != null && answerTypeSad != null) {
                answerType = null;
                answerTypeSad = null;
            }
            // Starting and ending the scan one cell inside the edges keeps the +1 neighbour
            // lookups inside the grid.
            for (var arrayHeight = 1; arrayHeight < boardHeight - 1; arrayHeight++) {
                for (var arrayWidth = 1; arrayWidth < boardWidth - 1; arrayWidth++) {
                    if (boardArray[arrayHeight, arrayWidth] == 2) {
                        if (firstAnswerPieceFound)
                        {
                            numberOfPiece++;
                        } else {
                            firstAnswerPieceFound = true;
                            numberOfPiece++;
                            if (boardArray[arrayHeight, arrayWidth + 1] == 2)
                            {
                                isAnswerHorizontal = true;
                            } else if (boardArray[arrayHeight + 1, arrayWidth] == 2)
                            {
                                isAnswerHorizontal = false;
                            }
                        }
                    }
                }
            }

            // Array.Copy uses each source length, so a typeN array longer than N would throw; each
            // must hold at most N sprites.
            switch (numberOfPiece) {
                case 1:
                    answerType = new Sprite[1];
                    answerTypeSad = new Sprite[1];
                    Array.Copy(type1Answer, answerType, type1Answer.Length);
                    Array.Copy(type1AnswerSad, answerTypeSad, type1AnswerSad.Length);
                break;
                case 2:
                    answerType = new Sprite[2];
                    answerTypeSad = new Sprite[2];
                    Array.Copy(type2Answer, answerType, type2Answer.Length);
                    Array.Copy(type2AnswerSad, answerTypeSad, type2AnswerSad.Length);
                break;
                case 3:
                    answerType = new Sprite[3];
                    answerTypeSad = new Sprite[3];
                    Array.Copy(type3Answer, answerType, type3Answer.Length);
                    Array.Copy(type3AnswerSad, answerTypeSad, type3AnswerSad.Length);
                break;
                case 4:
                    answerType = new Sprite[4];
                    answerTypeSad = new Sprite[4];
                    Array.Copy(type4Answer, answerType, type4Answer.Length);
                    Array.Copy(type4AnswerSad, answerTypeSad, type4AnswerSad.Length);
                break;
                case 5:
                    answerType = new Sprite[5];
                    answerTypeSad = new Sprite[5];
                    Array.Copy(type5Answer, answerType, type5Answer.Length);
                    Array.Copy(type5AnswerSad, answerTypeSad, type5AnswerSad.Length);
                break;
            }
        }

        /// <summary>
        /// Replaces the board canvas with the prefab for the level size: 16, 25, 36 and 49 cells
        /// select canvas prefab, step distance and tile prefab 0 to 3. The canvas's first child
        /// holds the grid cells and its second receives spawned tiles, and the graveyard is given
        /// the grid's size.
        /// </summary>
        void LoadNewBoard () {
            if (canvas) {
                Destroy (canvas);
            }

            switch (levelData.board.Length) {
                case 16:
                    canvas = Instantiate (canvasPrefabs[0], canvasParent.transform);
                    moveDistance = moveDistances[0];
                    piecePrefab = piecePrefabs[0];
                    break;
                case 25:
                    canvas = Instantiate (canvasPrefabs[1], canvasParent.transform);
                    moveDistance = moveDistances[1];
                    piecePrefab = piecePrefabs[1];
                    break;
                case 36:
                    canvas = Instantiate (canvasPrefabs[2], canvasParent.transform);
                    moveDistance = moveDistances[2];
                    piecePrefab = piecePrefabs[2];
                    break;
                case 49:
                    canvas = Instantiate (canvasPrefabs[3], canvasParent.transform);
                    moveDistance = moveDistances[3];
                    piecePrefab = piecePrefabs[3];
                    break;
            }
            questionSpaceGameObject = canvas.transform.GetChild (0).gameObject;
            graveyard.GetComponent<RectTransform> ().sizeDelta = questionSpaceGameObject.GetComponent<RectTransform> ().sizeDelta;
            innerTilesGameObject = canvas.transform.GetChild (1).gameObject;
        }

        /// <summary>
        /// Compares only the cell count, so consecutive levels of the same size reuse the canvas
        /// and cell list. On a change it derives the padded side: 36 cells give 6 + 8 = 14, with
        /// the level area from index 4 up to, but not including, 10.
        /// </summary>
        bool HasBoardChanged () {
            if (currentBoardLength == levelData.board.Length) {
                return false;
            }

            currentBoardLength = levelData.board.Length;

            // The level is taken to be square, so width and height share the square root.
            boardWidth = (int) Math.Sqrt (currentBoardLength);
            boardHeight = (int) Math.Sqrt (currentBoardLength);

            // Four empty cells on every side give blocks room to fall out of the level area before
            // being cleared at the outermost row.
            boardHeight += 8;
            boardWidth += 8;

            adjustedBoardHeightStart = 4;
            adjustedBoardWidthStart = 4;

            adjustedBoardHeightEnd = boardHeight - 4;
            adjustedBoardWidthEnd = boardWidth - 4;

            return true;
        }

        /// <summary>
        /// Zeroes the padded grid and copies the flat level board into the level area row by row.
        /// For a 4x4 level, board[0..3] fills row 4, columns 4 to 7, and board[12..15] fills row 7.
        /// The print calls log each cell.
        /// </summary>
        void InitializeBoardArray () {
            if (boardArray != null) {
                Array.Clear (boardArray, 0, boardArray.Length);
            }
            boardArray = new int[boardHeight, boardWidth];
            var counter = 0;

            for (var arrayHeight = 0; arrayHeight < boardHeight; arrayHeight++) {
                for (var blockWidth = 0; blockWidth < boardWidth; blockWidth++) {
                    boardArray[arrayHeight, blockWidth] = (int) PieceType.Empty;
                }
            }

            for (var arrayHeight = adjustedBoardWidthStart; arrayHeight < adjustedBoardWidthEnd; arrayHeight++) {
                for (var arrayWidth = adjustedBoardHeightStart; arrayWidth < adjustedBoardHeightEnd; arrayWidth++) {
                    boardArray[arrayHeight, arrayWidth] = levelData.board[counter];
                    print (arrayHeight + "x" + arrayWidth + " = " + boardArray[arrayHeight, arrayWidth]);
                    counter++;
                    if (counter > levelData.board.Length) {
                        break;
                    }
                }
            }

            for (var blockHeight = 0; blockHeight < boardWidth; blockHeight++) {
                for (var blockWidth = 0; blockWidth < boardHeight; blockWidth++) {
                    print (blockHeight + "x" + blockWidth + " = " + boardArray[blockHeight, blockWidth]);
                }
            }
        }

        /// <summary>
        /// Collects the distinct values other than wall and empty, in the order first met in the
        /// flat board. Each type's position in this array is its index into distancesMovedPerPiece.
        /// Answer cells are included, so the answer falls like any other block.
        /// </summary>
        void InitializeAvailableBlockTypesArray () {
            var tempAvailableBlockTypesList = new List<int> ();
            for (var i = 0; i < currentBoardLength; i++) {
                if (levelData.board[i] == (int) PieceType.Wall ||
                    levelData.board[i] == (int) PieceType.Empty) {
                    continue;
                }
                if (!tempAvailableBlockTypesList.Contains (levelData.board[i])) {
                    tempAvailableBlockTypesList.Add (levelData.board[i]);
                }
            }

            if (availableBlockTypesArray != null) {
                Array.Clear (availableBlockTypesArray, 0, availableBlockTypesArray.Length);
            }

            availableBlockTypesArray = new int[tempAvailableBlockTypesList.Count];
            Array.Copy (tempAvailableBlockTypesList.ToArray (), availableBlockTypesArray, tempAvailableBlockTypesList.ToArray ().Length);

            // A fresh zeroed counter per type for the first settling.
            distancesMovedPerPiece = new int[availableBlockTypesArray.Length];
        }

        /// <summary>
        /// Decides whether every cell of blockType can step one row further, treating the type as
        /// one rigid group. A cell below that is empty or of the same type allows the move; any
        /// other value, such as a wall or another type, returns false at once. A type with no cells
        /// returns false.
        /// </summary>
        bool CheckIfBlockTypeIsMoveable (int blockType) {
            var isMoveable = false;

            for (var blockWidth = 0; blockWidth < boardWidth; blockWidth++) {
                for (var blockHeight = 0; blockHeight < boardHeight; blockHeight++) {
                    if (boardArray[blockWidth, blockHeight] == blockType) {
                        if (boardArray[blockWidth + 1, blockHeight] == (int) PieceType.Empty) {
                            isMoveable = true;
                        } else if (boardArray[blockWidth + 1, blockHeight] == blockType) {
                            isMoveable = true;
                        } else if (boardArray[blockWidth + 1, blockHeight] != blockType ||
                            boardArray[blockWidth + 1, blockHeight] != (int) PieceType.Empty) {
                            isMoveable = false;
                            return isMoveable;
                        }
                    }
                }
            }
            return isMoveable;
        }

        /// <summary>
        /// Moves every cell of blockType one row down. Rows are walked from the bottom up, so a
        /// cell's target is already vacated when the cell above moves; with cells at rows 5 and 6,
        /// row 6 moves to 7 before row 5 moves to 6. Cells in the last row and in row 0 are left in
        /// place.
        /// </summary>
        void BringDownOnce (int blockType) {
            for (var blockWidth = boardWidth - 1; blockWidth >= 1; blockWidth--) {
                for (var blockHeight = 0; blockHeight < boardHeight; blockHeight++) {
                    if (boardArray[blockWidth, blockHeight] == blockType) {
                        if (blockWidth + 1 < boardWidth) {
                            boardArray[blockWidth, blockHeight] = 0;
                            boardArray[blockWidth + 1, blockHeight] = blockType;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True when any cell of blockType has reached the outermost row.
        /// </summary>
        bool CheckIfCanBeDestroyed (int blockType) {
            for (var blockHeight = 0; blockHeight < boardHeight; blockHeight++) {
                if (boardArray[boardWidth - 1, blockHeight] == blockType) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Clears only the cells of blockType in the outermost row; the rest of the type keeps
        /// falling on later passes, so a group leaves the grid one row at a time. The row index
        /// uses boardHeight, equal to boardWidth for the square grid.
        /// </summary>
        void DestroyBlocksInArray (int blockType) {
            for (var blockWidth = 0; blockWidth < boardWidth; blockWidth++) {
                if (boardArray[boardHeight - 1, blockWidth] == blockType) {
                    boardArray[boardHeight - 1, blockWidth] = 0;
                }
            }
        }

        /// <summary>
        /// Counts cells of blockType from row 1 onward and returns true when there is at most one.
        /// </summary>
        bool CheckIfLastBlock (int blockType) {
            var amountOfBlock = 0;
            for (var blockWidth = 1; blockWidth < boardWidth; blockWidth++) {
                for (var blockHeight = 0; blockHeight < boardHeight; blockHeight++) {
                    if (boardArray[blockWidth, blockHeight] == blockType) {
                        amountOfBlock++;
                    }
                }
            }

            if (amountOfBlock > 1) {
                return false;
            } else {
                return true;
            }
        }

        /// <summary>
        /// True when no answer cell remains inside the level area; answer cells left in the padding
        /// do not count.
        /// </summary>
        bool IsVictorious () {
            for (var arrayHeight = adjustedBoardWidthStart; arrayHeight < adjustedBoardWidthEnd; arrayHeight++) {
                for (var arrayWidth = adjustedBoardHeightStart; arrayWidth < adjustedBoardHeightEnd; arrayWidth++) {
                    if (boardArray[arrayHeight, arrayWidth] == (int) PieceType.Answer) {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Runs after the falling animation. If an answer cell remains in the level area the
        /// buttons are re-enabled for the next turn; otherwise the correct answer is submitted
        /// through SubmitAnswer.
        /// </summary>
        IEnumerator CheckVictory () {
            var isCorrect = true;
            for (var arrayHeight = adjustedBoardWidthStart; arrayHeight < adjustedBoardWidthEnd; arrayHeight++) {
                for (var arrayWidth = adjustedBoardHeightStart; arrayWidth < adjustedBoardHeightEnd; arrayWidth++) {
                    if (boardArray[arrayHeight, arrayWidth] == (int) PieceType.Answer) {
                        isCorrect = false;
                        EnableButtons ();
                        break;
                    }
                }
            }

            if (isCorrect)
            {
                yield return SubmitAnswer(isCorrect);
            }
        }

        /// <summary>
        /// Destroys a tile after a delay, so it can finish its tween first.
        /// </summary>
        IEnumerator DestroyIndividualPiece (GameObject piece, float time) {
            yield return new WaitForSeconds (time);
            Destroy (piece);
        }

        /// <summary>
        /// True when no cell of blockType remains anywhere in the padded grid, meaning the whole
        /// group has been cleared at the outer row.
        /// </summary>
        private bool IsBlockTypeGone (int blockType) {
            foreach (var cell in boardArray) {
                if (cell == blockType) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Turns the step counts from BringBlocksDown into tile tweens. Each tile of a type moves
        /// moveDistance times its steps along the axis and sign for the current rotation state,
        /// taking fallSpeed seconds per step with ease-out. Tiles that moved but remain on the grid
        /// play a landing sound when their tween ends. After the wait, Free runs and victory is
        /// checked.
        /// </summary>
        IEnumerator FallingAnimation () {
            var maxTime = 0.0f;
            var timeLimit = 5f;
            var isDestroyOccured = false;
            for (var distancesMovedPerPieceArrayCounter = 0; distancesMovedPerPieceArrayCounter < availableBlockTypesArray.Length;
                distancesMovedPerPieceArrayCounter++) {
                print ("piece " + distancesMovedPerPieceArrayCounter + " moved " + distancesMovedPerPiece[distancesMovedPerPieceArrayCounter] + " blocks");
                if (distancesMovedPerPiece[distancesMovedPerPieceArrayCounter] > maxTime) {
                    maxTime = distancesMovedPerPiece[distancesMovedPerPieceArrayCounter];
                }
                // Every type in availableBlockTypesArray needs tiles under its key, since the
                // dictionary lookup throws otherwise.
                foreach (var tile in movingTileDictionary[availableBlockTypesArray[distancesMovedPerPieceArrayCounter].ToString()]) {
                    if (tile != null) {
                        var rect = tile.GetComponent<RectTransform> ();
                        var position = rect.localPosition;
                        // With moveDistance 100, three steps and fallSpeed 0.15, a tile in state 0
                        // moves 300 units down its local y over 0.45 seconds.
                        var distance = moveDistance * distancesMovedPerPiece[distancesMovedPerPieceArrayCounter];
                        if (moveDirection[directionStateCounter]) {
                            if (moveAxisArray[directionStateCounter] == "x") {
                                position.x += distance;
                            } else {
                                position.y += distance;
                            }
                        } else {
                            if (moveAxisArray[directionStateCounter] == "x") {
                                position.x -= distance;
                            } else {
                                position.y -= distance;
                            }
                        }
                        var timePerIndex = fallSpeed * distancesMovedPerPiece[distancesMovedPerPieceArrayCounter];

                        iTween.MoveTo (tile,
                            iTween.Hash ("position", position,
                                "islocal", true,
                                "time", timePerIndex,
                                "easetype", "easeOutQuad"));

                        // A type that has left the grid entirely is moved under the graveyard, which
                        // is given the board's upcoming rotation. The piece is then destroyed once
                        // the longest fall has finished.
                        if (distancesMovedPerPiece[distancesMovedPerPieceArrayCounter] > 0 &&
                            IsBlockTypeGone (availableBlockTypesArray[distancesMovedPerPieceArrayCounter])) {
                            graveyard.transform.localEulerAngles = nextGameBoardPosition;
                            rect.gameObject.transform.SetParent (graveyard.transform, false);
                            // The delay uses the largest step count among types handled so far,
                            // including this one, before the adjustment below.
                            StartCoroutine (DestroyIndividualPiece (tile, fallSpeed * maxTime));
                            isDestroyOccured = true;
                        }
                        else if (distancesMovedPerPiece[distancesMovedPerPieceArrayCounter] > 0) {
                            StartCoroutine (PlayFloorSE (timePerIndex));
                        }

                    }
                }
            }
            print ("maxtime: " + maxTime);
            // When a type left the grid, the wait drops the four padding rows: a longest fall of 7
            // steps waits fallSpeed * 3, or 0.45 seconds at 0.15. Without any removal the wait is
            // a single step.
            if (isDestroyOccured) {
                maxTime -= 4;
            } else {
                maxTime = 1;
            }
            print ("maxtime after: " + maxTime);
            var waitTime = fallSpeed * maxTime;
            yield return new WaitForSeconds (waitTime);
            // Free comes before CheckVictory, which either re-enables the buttons or submits the
            // answer.
            Free ();
            StartCoroutine (CheckVictory ());
        }

        /// <summary>
        /// Delays the landing sound until a tween of the given length has ended.
        /// </summary>
        IEnumerator PlayFloorSE (float time) {
            yield return new WaitForSeconds (time);
            Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_ATTACK_FLOOR, false);
        }

        /// <summary>
        /// Shows for each button the sprite two places later in buttonSprites and blocks input;
        /// buttonSprites needs at least buttons.Length + 2 entries, with the enabled sprites first.
        /// </summary>
        void DisableButtons () {
            for (var i = 0; i < buttons.Length; i++) {
                buttons[i].GetComponent<Image> ().sprite = buttonSprites[i + 2];
                buttons[i].GetComponent<Button> ().interactable = false;
            }
        }

        /// <summary>
        /// Restores sprite i for button i and allows input again.
        /// </summary>
        void EnableButtons () {
            for (var i = 0; i < buttons.Length; i++) {
                buttons[i].GetComponent<Image> ().sprite = buttonSprites[i];
                buttons[i].GetComponent<Button> ().interactable = true;
            }
        }

        /// <summary>
        /// Settles the grid after a turn by stepping every movable type one row and calling itself
        /// until no type moved. Each pass visits types in availableBlockTypesArray order, so an
        /// earlier type's move can free space for a later one in the same pass. Once settled, a
        /// cleared answer triggers OnClickAnswer before the tile animation starts.
        /// </summary>
        public void BringBlocksDown () {
                var isFallingArray = new bool[availableBlockTypesArray.Length];
                var isDone = true;
                for (var availableBlockTypesArrayIndex = 0; availableBlockTypesArrayIndex < isFallingArray.Length; availableBlockTypesArrayIndex++) {
                    isFallingArray[availableBlockTypesArrayIndex] = false;
                    isFallingArray[availableBlockTypesArrayIndex] = CheckIfBlockTypeIsMoveable (availableBlockTypesArray[availableBlockTypesArrayIndex]);
                    if (isFallingArray[availableBlockTypesArrayIndex]) {
                        BringDownOnce (availableBlockTypesArray[availableBlockTypesArrayIndex]);
                        distancesMovedPerPiece[availableBlockTypesArrayIndex]++;
                        // A type touching the outermost row loses those cells at once, leaving
                        // space for the rest of it to follow.
                        if (CheckIfCanBeDestroyed (availableBlockTypesArray[availableBlockTypesArrayIndex])) {
                            DestroyBlocksInArray (availableBlockTypesArray[availableBlockTypesArrayIndex]);
                        }
                    }

                }
                // Any type that moved triggers another full pass, so recursion depth grows by one
                // per step of the longest fall.
                for (var availableBlockTypesArrayIndex = 0; availableBlockTypesArrayIndex < isFallingArray.Length; availableBlockTypesArrayIndex++) {
                    if (isFallingArray[availableBlockTypesArrayIndex]) {
                        isDone = false;
                        BringBlocksDown ();
                        break;
                    }
                }
                if (isDone) {
                    if (IsVictorious ()) {
                        OnClickAnswer();
                    }
                    // StartCoroutine runs FallingAnimation up to its first yield at once, so it
                    // reads the step counts before the next line resets them for the following
                    // turn.
                    StartCoroutine (FallingAnimation ());
                    distancesMovedPerPiece = new int[availableBlockTypesArray.Length];
                }

        }

        /// <summary>
        /// Rotates the on-screen board by z minus 90 degrees over turnSpeed, then rotates
        /// boardArray to match and settles it. Buttons stay disabled until CheckVictory re-enables
        /// them.
        /// </summary>
        IEnumerator TurnRightAnimation () {
            DisableButtons ();
            Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_KAITEN, false);
            nextGameBoardPosition = new Vector3 (gameBoard.transform.eulerAngles.x, gameBoard.transform.eulerAngles.y, gameBoard.transform.eulerAngles.z - 90);
            iTween.RotateTo (gameBoard,
                iTween.Hash ("z", gameBoard.transform.eulerAngles.z - 90,
                    "time", turnSpeed,
                    "easetype", "easeInOutSine"));

            yield return new WaitForSeconds (turnSpeed);
            var tempWidth = 0;
            var tempHeight = 0;
            // Moves cell (i, j) to (j, side - 1 - i); in a 12-wide grid, (4, 5) lands at (5, 7).
            // The arrays mix height and width, which holds because the grid is square.
            var tempBoard = new int[boardHeight, boardWidth];
            for (var i = 0; i < boardWidth; i++) {
                for (var j = 0; j < boardHeight; j++) {
                    tempBoard[j, boardWidth - 1 - i] = boardArray[i, j];
                }
            }

            Array.Clear (boardArray, 0, boardArray.Length);

            // Array.Copy treats both two-dimensional arrays as flat row-major sequences, so the
            // rotated layout carries over unchanged.
            boardArray = new int[boardWidth, boardHeight];
            Array.Copy (tempBoard, 0, boardArray, 0, tempBoard.Length);

            // Higher rows now point down on the turned board, so BringBlocksDown applies gravity
            // in the new direction.
            BringBlocksDown ();

        }

        /// <summary>
        /// Mirror of TurnRightAnimation with z plus 90; cell (h, w) goes to (side - 1 - w, h), so
        /// in a 12-wide grid (4, 5) lands at (6, 4).
        /// </summary>
        IEnumerator TurnLeftAnimation () {
            DisableButtons ();
            Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_KAITEN, false);
            nextGameBoardPosition = new Vector3 (gameBoard.transform.eulerAngles.x, gameBoard.transform.eulerAngles.y, gameBoard.transform.eulerAngles.z + 90);
            iTween.RotateTo (gameBoard,
                iTween.Hash ("z", gameBoard.transform.eulerAngles.z + 90,
                    "time", turnSpeed,
                    "easetype", "easeInOutSine"));

            yield return new WaitForSeconds (turnSpeed);
            var tempBoard = new int[boardHeight, boardWidth];
            for (var boardWidthIndex = 0; boardWidthIndex < boardWidth; boardWidthIndex++) {
                for (var boardHeightIndex = 0; boardHeightIndex < boardHeight; boardHeightIndex++) {
                    tempBoard[boardHeight - 1 - boardWidthIndex, boardHeightIndex] = boardArray[boardHeightIndex, boardWidthIndex];
                }
            }

            Array.Clear (boardArray, 0, boardArray.Length);

            boardArray = new int[boardWidth, boardHeight];
            Array.Copy (tempBoard, 0, boardArray, 0, tempBoard.Length);

            BringBlocksDown ();

        }

        /// <summary>
        /// Calls Busy, advances the rotation state with 3 wrapping to 0, then starts the animated
        /// turn. The state changes before the coroutine so FallingAnimation uses the new
        /// orientation's axis.
        /// </summary>
        public void TurnRight () {
            Busy ();
            if (directionStateCounter == 3) {
                directionStateCounter = 0;
            } else {
                directionStateCounter++;
            }
            StartCoroutine (TurnRightAnimation ());
        }

        /// <summary>
        /// Same as TurnRight in the other direction, with 0 wrapping to 3.
        /// </summary>
        public void TurnLeft () {
            Busy ();
            if (directionStateCounter == 0) {
                directionStateCounter = 3;
            } else {
                directionStateCounter--;
            }
            StartCoroutine (TurnLeftAnimation ());
        }
    }
}

/*
 * Runs a two-player tic-tac-toe variant in which pieces go from a shared row of choices onto a
 * nine-tile board. LoadQuestion reads the level record, picks a random first turn and builds the
 * choice tiles. Every tap on a Tile reaches OnEndDrag, which either places a selected choice on a
 * ghost tile or flips a normal piece already on the board. Each move calls UpdateTurnState, which
 * checks both colours for three in a row and then shows the winner or passes the turn and
 * recolours the choices. Turn state, the last two tapped tiles and the move count carry over
 * between taps.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using Tween = DG.Tweening.Tween;
using BoardGame;

namespace Games.BlackWhiteTictactoe
{
    public class BlackWhiteTictactoe : BoardGame.IMultiplayerGame
    {

        /// <summary>
        /// Filled from the question dictionary in EnumLoadLevel. Each key must be present, because
        /// the dictionary indexer throws on a missing key.
        /// </summary>
        public struct LevelData
        {
            public int sortingnum;
            public int id;
            public string name;
            public int level;
            public string subtitle;
            public bool is_hint;
            public bool is_touch_hint;
            public LevelData(int sortingnum, int id, string name, int level, string subtitle,bool is_hint, bool is_touch_hint)
            {
                this.sortingnum = sortingnum;
                this.id = id;
                this.name = name;
                this.level = level;
                this.subtitle = subtitle;
                this.is_hint = is_hint;
                this.is_touch_hint = is_touch_hint;
            }
        }
        BlackWhiteTictactoe.LevelData levelData;
        [SerializeField] private CanvasGroup gameCanvasGroup;
        [SerializeField] private Canvas gameCanvas;
        [SerializeField] private Camera gameCamera;

        [SerializeField] private BlackWhiteTictactoeParameters parameters;
        [SerializeField] private HorizontalLayoutGroup sharedChoices;

        [SerializeField] private TurnState currentTurnState;
        [SerializeField] private Animator[] turnArrowAnimator;
        [SerializeField] private Tile[] tiles;
        [SerializeField] private Tile[] choices;
        /// <summary>
        /// Holds the last two tapped tiles, so each tap is read against the one before it.
        /// </summary>
        private Tile selectedTile;
        private Tile previousTile;
        /// <summary>
        /// Counts completed turns since the level loaded. ShowPlaceableGhosts only checks whether
        /// it is zero.
        /// </summary>
        private int moveCount;

        /// <summary>
        /// The board tile changed by the last flip move. It cannot be flipped by the next flip, and
        /// a placement clears it.
        /// </summary>
        private Tile previouslyFlippedTile;
        [SerializeField] private Animator gameoverAnimator;
        [SerializeField] private CanvasGroup rootGameObjectsCanvasGroup;
        [SerializeField] private Text gameoverText;

        /// <summary>
        /// Set while this game exists and set back in OnDestroy. With multi-touch off, taps arrive
        /// one pointer at a time.
        /// </summary>
        void Awake()
        {
            Application.runInBackground = true;
            Input.multiTouchEnabled = false;
        }

        void OnDestroy()
        {
            Application.runInBackground = false;
            Input.multiTouchEnabled = true;
        }

        public override void OnStartedGame()
        {
            base.OnStartedGame();
        }

        public override void LoadQuestion(Dictionary<string, object> question)
        {
            base.LoadQuestion(question);
            StartCoroutine(EnumLoadLevel(question));
        }

        IEnumerator EnumLoadLevel(Dictionary<string, object> questions)
        {
            levelData = new BlackWhiteTictactoe.LevelData(Convert.ToInt32(questions["sortingnum"]), Convert.ToInt32(questions["id"]), Convert.ToString(questions["name"]), Convert.ToInt32(questions["level"]),
                    Convert.ToString(questions["subtitle"]), Convert.ToBoolean(questions["is_hint"]), Convert.ToBoolean(questions["is_touch_hint"]));
            // Range(0, 2) returns 0 or 1, so either side may move first.
            currentTurnState = (TurnState) (UnityEngine.Random.Range(0, 2) == 0 ? TurnState.White : TurnState.Black);
            moveCount = 0;

            // The layout group is on around InitPieces so the new choice tiles get laid out. It is
            // then turned off so the row keeps its positions when used choices are deactivated; an
            // active layout group would close the gap.
            sharedChoices.enabled = true;
            yield return new WaitForEndOfFrame();
            InitPieces();
            yield return new WaitForEndOfFrame();
            sharedChoices.enabled = false;

            // Turn value 0 drives arrow animator 0, and any other value drives animator 1.
            turnArrowAnimator[(int) currentTurnState == 0 ? 0 : 1].SetTrigger("Idle");

            UpdateChoices();

            // Input and the game canvas are enabled only after the board and the choices exist.
            EnableInput(rootGameObjectsCanvasGroup, true);
            SetCanvasGroupsVisible(gameCanvasGroup, true);
            yield return null;
        }

        /// <summary>
        /// Clears every board tile and rebuilds the choice row from parameters.initialPieces,
        /// registering OnEndDrag on each tile so taps come back here. Destroy on the old choices
        /// takes effect later in the frame, which is why the caller waits a frame before turning
        /// the layout off.
        /// </summary>
        private void InitPieces()
        {
            // pieces
            for (int i = 0; i < tiles.Length; i++)
            {
                var tile = tiles[i];
                tile.SetPieceType(PieceTypes.None);
                tile.SetDragCallbacks(OnDrag, OnEndDrag);
            }

            // choices
            choices = new Tile[parameters.initialPieces.Length];
            foreach (Transform t in sharedChoices.transform)
            {
                Destroy(t.gameObject);
            }

            for (int i = 0; i < parameters.initialPieces.Length; i++)
            {
                Tile choice = Instantiate(parameters.prefabTile).GetComponent<Tile>();
                choice.transform.SetParent(sharedChoices.transform, false);
                choice.SetPieceType(parameters.initialPieces[i], false, true);
                choice.SetDragCallbacks(OnDrag, OnEndDrag);
                choices[i] = choice;
            }

            LayoutRebuilder.ForceRebuildLayoutImmediate(sharedChoices.GetComponent<RectTransform>());
        }

        /// <summary>
        /// Only normal choices change; permanent and empty ones are skipped. A normal piece of the
        /// other colour switches to the side whose turn it is. For example, on Black's turn a
        /// WhiteNormal choice becomes BlackNormal.
        /// </summary>
        private void UpdateChoices()
        {
            for (int i = 0; i < choices.Length; i++)
            {
                var choice = choices[i];
                if (IsPermanent(choice.GetPieceType()) || choice.GetPieceType() == PieceTypes.None)
                {
                    continue;
                }

                if (currentTurnState == TurnState.Black && choice.GetPieceType() == PieceTypes.WhiteNormal)
                {
                    choice.SetPieceType(PieceTypes.BlackNormal, false, true);
                }
                else if (currentTurnState == TurnState.White && choice.GetPieceType() == PieceTypes.BlackNormal)
                {
                    choice.SetPieceType(PieceTypes.WhiteNormal, false, true);
                }
            }
        }

        /// <summary>
        /// Both colours are checked after every move, so a flip can give the win to either side.
        /// White is tested first, so if both colours complete a line, White wins. The assignments
        /// inside the conditions record which check succeeded.
        /// </summary>
        private void UpdateTurnState()
        {
            bool isGameOver = false;
            TurnState gameOverTurnState = TurnState.White;
            if (isGameOver = IsGameOver(TurnState.White))
            {
                gameOverTurnState = TurnState.White;
            }
            else if (isGameOver = IsGameOver(TurnState.Black))
            {
                gameOverTurnState = TurnState.Black;
            }

            if (isGameOver)
            {
                // On a win the board stops taking input and the current player's arrow is hidden.
                // The turn does not advance and moveCount is not incremented.
                gameoverAnimator.SetTrigger("Play");
                EnableInput(rootGameObjectsCanvasGroup, false);
                if (gameOverTurnState == TurnState.Black)
                    gameoverText.text = string.Format("<color=#{0}>Black</color> Wins!", 
                            ColorUtility.ToHtmlStringRGB(Color.black));
                else
                    gameoverText.text = string.Format("<color=#{0}>White</color> Wins!", 
                            ColorUtility.ToHtmlStringRGB(Color.white));

                turnArrowAnimator[(int) currentTurnState == 0 ? 0 : 1].SetTrigger("Hide");         
				return;
            }

            // Toggles the turn value between 0 and 1, shows the new player's arrow and hides the
            // other one.
            currentTurnState = (TurnState) ((int) currentTurnState == 0 ? 1 : 0);
            turnArrowAnimator[(int) currentTurnState == 0 ? 0 : 1].SetTrigger("Idle");
            turnArrowAnimator[(int) currentTurnState == 0 ? 1 : 0].SetTrigger("Hide");
            UpdateChoices();
            moveCount++;
        }

        public void OnPressedRetry()
        {
            gameoverAnimator.SetTrigger("Idle");
            Restart();
        }

        /// <summary>
        /// Treats tiles 0 to 8 as a three-by-three grid read row by row and checks its eight lines:
        /// three rows, three columns and two diagonals. Permanent and normal pieces both count
        /// toward a line, and tiles must hold at least nine entries.
        /// </summary>
        private bool IsGameOver(TurnState turnState)
        {
            if (turnState == TurnState.Black)
            {
                if (IsBlack(tiles[0].GetPieceType()) && IsBlack(tiles[1].GetPieceType()) && IsBlack(tiles[2].GetPieceType()))
                    return true;
                if (IsBlack(tiles[3].GetPieceType()) && IsBlack(tiles[4].GetPieceType()) && IsBlack(tiles[5].GetPieceType()))
                    return true;
                if (IsBlack(tiles[6].GetPieceType()) && IsBlack(tiles[7].GetPieceType()) && IsBlack(tiles[8].GetPieceType()))
                    return true;
                if (IsBlack(tiles[0].GetPieceType()) && IsBlack(tiles[3].GetPieceType()) && IsBlack(tiles[6].GetPieceType()))
                    return true;
                if (IsBlack(tiles[1].GetPieceType()) && IsBlack(tiles[4].GetPieceType()) && IsBlack(tiles[7].GetPieceType()))
                    return true;
                if (IsBlack(tiles[2].GetPieceType()) && IsBlack(tiles[5].GetPieceType()) && IsBlack(tiles[8].GetPieceType()))
                    return true;
                if (IsBlack(tiles[0].GetPieceType()) && IsBlack(tiles[4].GetPieceType()) && IsBlack(tiles[8].GetPieceType()))
                    return true;
                if (IsBlack(tiles[2].GetPieceType()) && IsBlack(tiles[4].GetPieceType()) && IsBlack(tiles[6].GetPieceType()))
                    return true;
            }
            else
            {
                if (IsWhite(tiles[0].GetPieceType()) && IsWhite(tiles[1].GetPieceType()) && IsWhite(tiles[2].GetPieceType()))
                    return true;
                if (IsWhite(tiles[3].GetPieceType()) && IsWhite(tiles[4].GetPieceType()) && IsWhite(tiles[5].GetPieceType()))
                    return true;
                if (IsWhite(tiles[6].GetPieceType()) && IsWhite(tiles[7].GetPieceType()) && IsWhite(tiles[8].GetPieceType()))
                    return true;
                if (IsWhite(tiles[0].GetPieceType()) && IsWhite(tiles[3].GetPieceType()) && IsWhite(tiles[6].GetPieceType()))
                    return true;
                if (IsWhite(tiles[1].GetPieceType()) && IsWhite(tiles[4].GetPieceType()) && IsWhite(tiles[7].GetPieceType()))
                    return true;
                if (IsWhite(tiles[2].GetPieceType()) && IsWhite(tiles[5].GetPieceType()) && IsWhite(tiles[8].GetPieceType()))
                    return true;
                if (IsWhite(tiles[0].GetPieceType()) && IsWhite(tiles[4].GetPieceType()) && IsWhite(tiles[8].GetPieceType()))
                    return true;
                if (IsWhite(tiles[2].GetPieceType()) && IsWhite(tiles[4].GetPieceType()) && IsWhite(tiles[6].GetPieceType()))
                    return true;
            }

            return false;
        }

        private bool IsBlack(PieceTypes type)
        {
            return type == PieceTypes.BlackNormal || type == PieceTypes.BlackPermanent;
        }

        private bool IsWhite(PieceTypes type)
        {
            return type == PieceTypes.WhiteNormal || type == PieceTypes.WhitePermanent;
        }

        private bool IsPermanent(PieceTypes type)
        {
            return type == PieceTypes.BlackPermanent || type == PieceTypes.WhitePermanent;
        }

        public void OnDrag(BaseEventData evt)
        {
        }

        /// <summary>
        /// Tile.OnPointerDown calls this, so it runs on press. An event that reports dragging is
        /// ignored. The tapped tile is taken from the raycast object or else its nearest Tile
        /// parent.
        /// </summary>
        public void OnEndDrag(BaseEventData evt)
        {
            var ped = (PointerEventData) evt;
            if (ped.dragging)
            {
                return;
            }

            if (ped.pointerCurrentRaycast.gameObject == null)
            {
                return;
            }

            var currentTile = ped.pointerCurrentRaycast.gameObject.GetComponent<Tile>();
            currentTile = currentTile == null ? ped.pointerCurrentRaycast.gameObject.GetComponentInParent<Tile>() : currentTile;
            previousTile = selectedTile;
            selectedTile = currentTile;

            // If a ghost was just selected
            if (selectedTile.IsGhost() && previousTile != null && previousTile.IsChoice())
            {
                HidePlaceableGhosts();

                selectedTile.SetPieceType(previousTile.GetPieceType());
                UpdateTurnState();
                previousTile.gameObject.SetActive(false);

                previouslyFlippedTile = null;
            }
            // If a choice was just selected (clicking same choice should reset)
            else if (selectedTile.IsChoice())
            {
                // Tapping the same choice twice deselects it and removes the ghosts. Tapping a
                // different choice replaces the current ghosts with its own piece type.
                if (selectedTile != null && selectedTile == previousTile)
                {
                    selectedTile = null;
                    HidePlaceableGhosts();
                }
                else
                {
                    ShowPlaceableGhosts();
                }
            }
            // Flip normal pieces when a piece was just selected
            else if (!selectedTile.IsGhost() &&
                     !selectedTile.IsChoice() &&
                     selectedTile.GetPieceType() != PieceTypes.BlackPermanent &&
                     selectedTile.GetPieceType() != PieceTypes.WhitePermanent &&
                     selectedTile.GetPieceType() != PieceTypes.None &&
                     selectedTile != previouslyFlippedTile)
            {
                HidePlaceableGhosts();
                selectedTile.SetPieceType(selectedTile.GetPieceType() == PieceTypes.WhiteNormal ? PieceTypes.BlackNormal : PieceTypes.WhiteNormal);
                UpdateTurnState();
                previouslyFlippedTile = selectedTile;
            }
        }

        /// <summary>
        /// Every empty or ghost tile becomes a half-transparent ghost of the selected choice. The
        /// exception is the centre tile, index 4: while moveCount is 0 and the choice is permanent,
        /// it stays empty, so that piece can go on any tile except 4.
        /// </summary>
        private void ShowPlaceableGhosts()
        {
            for (int i = 0; i < tiles.Length; i++)
            {
                var tile = tiles[i];
                if (tile.GetPieceType() == PieceTypes.None || tile.IsGhost())
                {
                    if (i == 4 && moveCount == 0 && IsPermanent(selectedTile.GetPieceType()))
                    {
                        tile.SetPieceType(PieceTypes.None);
                    }
                    else
                    {
                        tile.SetPieceType(selectedTile.GetPieceType(), true, false);
                    }
                }
            }
        }

        /// <summary>
        /// Resets every ghost to None; placed pieces and choices are left as they are.
        /// </summary>
        private void HidePlaceableGhosts()
        {
            for (int i = 0; i < tiles.Length; i++)
            {
                var tile = tiles[i];
                if (tile.IsGhost())
                {
                    tile.SetPieceType(PieceTypes.None);
                }
            }
        }

        /// <summary>
        /// Leaves alpha alone, so the board stays visible while taps are blocked.
        /// </summary>
        private void EnableInput(CanvasGroup canvas, bool enabled)
        {
            canvas.blocksRaycasts = enabled;
            canvas.interactable = enabled;
        }

        /// <summary>
        /// Adds parameters.inputPositionOffset to the mouse position, maps the result into
        /// gameCanvas local space through gameCamera, then converts it back to a world position.
        /// </summary>
        public Vector3 GetMousePosition()
        {
            Vector2 result;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(gameCanvas.transform as RectTransform,
                Input.mousePosition + new Vector3(parameters.inputPositionOffset.x, parameters.inputPositionOffset.y, 0),
                gameCamera,
                out result);
            return gameCanvas.transform.TransformPoint(result);
        }
    }
}

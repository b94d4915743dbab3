/*
 * Builds the picture-completion puzzle from prefabs. LoadQuestion first clears the previous board
 * and drag pieces. It then fills a grid with picture cells plus drop places at the answer numbers,
 * and finally spawns shuffled drag pieces that hold the decoys and the answers. CheckPiecesFilled
 * and GoToNextQuestion are public entry points that test the drop places listed in checkList;
 * GoToNextQuestion submits whether every drop place holds the right piece.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.U2D;

namespace Games.PuzzleKaizen
{
    public class PuzzleController : IGameController
    {
        [SerializeField] private RectTransform boardRect;
        [SerializeField] private GridLayoutGroup boardLayout;
        [SerializeField] private RectTransform dragPieceParentRect;
        [SerializeField] private GameObject boardPiecePrefab;
        [SerializeField] private GameObject dropPlacePrefab;
        [SerializeField] private GameObject dragPiecePrefab;
        [SerializeField] private SpriteAtlas atlas;

        /// <summary>
        /// -1 until a question sets them; ans2 is only used on the 3x3 board.
        /// </summary>
        private int ans1 = -1;
        private int ans2 = -1;
        /// <summary>
        /// Decoy numbers: index 0 for the 2x2 board and index 1 for the 3x3 board.
        /// </summary>
        private int[][] wrongPieces = new int[][]
        {
            new int[] { 5, 6, 7 },
            new int[] { 10, 11, 12, 13 }
        };
        /// <summary>
        /// Drag piece positions: four for 2x2 and six for 3x3, one for each of the boardSize * 2
        /// pieces.
        /// </summary>
        private Vector2[][] pieceInitPos = new Vector2[][]
        {
            new Vector2[] {
                new Vector2(-150, -200),
                new Vector2(150, -200),
                new Vector2(-150, 200),
                new Vector2(150, 200)
                },
            
            new Vector2[] {
                new Vector2(-150, -300),
                new Vector2(150, -300),
                new Vector2(-150, 0),
                new Vector2(150, 0),
                new Vector2(-150, 300),
                new Vector2(150, 300) 
                }
        };

        private int boardSize;
        private Vector2 cellSize;
        /// <summary>
        /// Drop places for the current question; both answer checks go through this list.
        /// </summary>
        private List<PuzzleDrop> checkList;

        public override void LoadQuestion(Dictionary<string, object> question)
        {
            // Clears the previous question's children before base.LoadQuestion and the new board
            // are built.
            DestroyPreviousObject();
            base.LoadQuestion(question);
            InstantiateBoard();
            InstantiateDragPieces();
        }

        private void DestroyPreviousObject()
        {
            foreach (RectTransform child in boardRect)
            {
                Destroy(child.gameObject);
            }
            foreach (RectTransform child in dragPieceParentRect)
            {
                Destroy(child.gameObject);
            }
        }

        private void InstantiateBoard()
        {
            checkList = new List<PuzzleDrop>();

            // Levels 5, 10 and 30 give a 2x2 board with one answer; 50 and 70 give a 3x3 board
            // with two. Any other level keeps the previous boardSize and answers.
            switch (System.Convert.ToInt32(nextQuestion["level"]))
            {
                case 5:
                case 10:
                case 30:
                    boardSize = 2;
                    ans1 = System.Convert.ToInt32(nextQuestion["ans1"]);
                    break;
                case 50:
                case 70:
                    boardSize = 3;
                    ans1 = System.Convert.ToInt32(nextQuestion["ans1"]);
                    ans2 = System.Convert.ToInt32(nextQuestion["ans2"]);
                    break;
            }

            SetUpBoard();

            // Cells are numbered from 1, matching sprite names from name-1 up to name-4 or name-9.
            int boardPieceCount = boardSize * boardSize;

            for (int i = 1; i <= boardPieceCount; i++)
            {
                GameObject piece = null;
                // Answer cells get a drop place registered in checkList. The boardSize check stops
                // an ans2 left from a 3x3 question from making an extra hole on a 2x2 board.
                if (i == ans1 || (boardSize == 3 && i == ans2))
                {
                    piece = Instantiate(dropPlacePrefab);

                    PuzzleDrop puzzleDrop = piece.GetComponent<PuzzleDrop>();
                    puzzleDrop.enabled = true;
                    puzzleDrop.index = i;
                    puzzleDrop.SetMainController(this);

                    checkList.Add(puzzleDrop);
                }
                else
                {
                    piece = Instantiate(boardPiecePrefab);

                    Sprite sprite = atlas.GetSprite(nextQuestion["name"] + "-" + i.ToString());
                    piece.GetComponent<Image>().sprite = sprite;                    
                }

                // Passing false keeps the prefab's local values, and the grid layout places
                // children in creation order, row by row.
                piece.transform.SetParent(boardRect.transform, false);
            }
        }

        private void SetUpBoard()
        {
            // Cells split the board evenly; for example, a 600x600 board at size 3 gives 200x200
            // cells.
            cellSize = new Vector2(boardRect.rect.width / boardSize, boardRect.rect.height / boardSize);

            boardLayout.cellSize = cellSize;
            boardLayout.constraintCount = boardSize;
        }

        private void InstantiateDragPieces()
        {
            List<int> answerList = new List<int>();
            if (boardSize == 2)
            {
                for (int i = 0; i < wrongPieces[0].Length; i++)
                {
                    answerList.Add(wrongPieces[0][i]);
                }
                answerList.Add(ans1);
            }
            else if (boardSize == 3)
            {
                for (int i = 0; i < wrongPieces[1].Length; i++)
                {
                    answerList.Add(wrongPieces[1][i]);
                }
                answerList.Add(ans1);
                answerList.Add(ans2);
            }

            // 2x2 gives 4 pieces (3 decoys + 1 answer) and 3x3 gives 6 (4 + 2), so every number in
            // answerList is used exactly once.
            int dragPieceParentCount = boardSize * 2;

            for (int i = 0; i < dragPieceParentCount; i++)
            {
                GameObject piece = Instantiate(dragPiecePrefab);
                piece.transform.SetParent(dragPieceParentRect, false);
                RectTransform pieceRect = piece.GetComponent<RectTransform>();
                pieceRect.sizeDelta = cellSize;
                if (boardSize == 2)
                {
                    pieceRect.localPosition = pieceInitPos[0][i];
                }
                else
                {
                    pieceRect.localPosition = pieceInitPos[1][i];
                }

                // Picking a random index and then removing it shuffles without repeats; index
                // stores the piece number for the drop check.
                int pickUpIndex = Random.Range(0, answerList.Count);
                Sprite sprite = atlas.GetSprite(nextQuestion["name"] + "-" + answerList[pickUpIndex].ToString());
                piece.GetComponent<Image>().sprite = sprite;

                PuzzleDrag puzzleDrag = piece.GetComponent<PuzzleDrag>();
                puzzleDrag.index = answerList[pickUpIndex];

                answerList.RemoveAt(pickUpIndex);
            }
        }

        // 埋まってるかのチェック
        public bool CheckPiecesFilled()
        {
            // Returns true only when every drop place is filled, and also returns true when
            // checkList is empty.
            foreach (var p in checkList)
            {
                if (!p.IsFilled())
                {
                    return false;
                }
            }
            return true;
        }

        // 回答が正しいかの判定
        private bool CheckAns()
        {
            // A single drop place holding a wrong piece makes the whole answer wrong.
            foreach (var p in checkList)
            {
                if (!p.IsDragCorrect())
                {
                    return false;
                }
            }
            return true;
        }

        public void GoToNextQuestion()
        {
            bool isCorrect = CheckAns();
            StartCoroutine(SubmitAns(isCorrect));
        }

        public IEnumerator SubmitAns(bool isAnsCorrect)
        {
            // Marks the click before waiting for the submission.
            OnClickAnswer();
            yield return SubmitAnswer(isAnsCorrect);
        }
    }
}

/*
 * Holds the player's tile, facing and running score in the maze, and animates each step with
 * iTween. The controller calls Init when the player is placed, then MovePlayer or ChangeDir for
 * each input, and AddPlayerScore and AddPath after each step. Undo calls RemovePlayerScore before
 * RemovePath, because the first reads the path entry that the second removes. When a step's tween
 * finishes, CompleteHandler clears IsMoving and asks the controller whether the goal is met.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Games.MathMaze
{
    public class MathMazePlayer : MonoBehaviour
    {
        private MathMazeController mainController;
        [SerializeField] public RectTransform Rect;
        [SerializeField] private Animator animation;
        [SerializeField] private Canvas canvas;
        [SerializeField] public Text scoreText;
        // 演算子を保持するリスト
        private List<char> CalculationOpList;
        /// <summary>
        /// Parallel to CalculationOpList: each successful move adds one operator and one value at
        /// the same index.
        /// </summary>
        private List<int> CalculationValueList;
        private int playerScore;
        /// <summary>
        /// Tween duration of one step, in seconds.
        /// </summary>
        private float playerSpeed = 0.2f;
        private int currentDir = 1;
        //0:right 1:top 2:left 3:bot
        private int currentTile;
        /// <summary>
        /// Set by MovePlayer and cleared only by CompleteHandler; the controller's Move and Undo
        /// ignore input while it is true.
        /// </summary>
        public bool IsMoving;

        public void SetController(MathMazeController controller)
        {
            mainController = controller;
        }

        /// <summary>
        /// Used by Undo to move the player without a tween.
        /// </summary>
        public void SetTilePosNum(Vector2 pos,int tileNum)
        {
            Rect.anchoredPosition = pos;
            currentTile = tileNum;
        }

        /// <summary>
        /// Called once per question; it clears the score, the path and the facing.
        /// </summary>
        public void Init(int tileNum, int sortingOrder)
        {
            currentDir = 1;
            currentTile = tileNum;
            canvas.sortingOrder = sortingOrder;
            scoreText.text = "0";
            CalculationOpList = new List<char>();
            CalculationValueList = new List<int>();
            playerScore = 0;
        }
        public int CurrentTile()
        {
            return currentTile;
        }
        public void MovePlayer(int nextDir, int nextTile, Vector3 nextPos)
        {
            if (IsMoving)
            {
                return;
            }
            IsMoving = true;
            // When the tween ends, iTween calls CompleteHandler by name on this object.
            iTween.MoveTo(this.gameObject, iTween.Hash("position", nextPos, "time", playerSpeed, "oncompletetarget", this.gameObject,
                "oncomplete", "CompleteHandler", "easetype", iTween.EaseType.easeOutCubic));

            // The tile changes at once, so callers read the destination while the tween is still
            // running.
            currentTile = nextTile;
            currentDir = nextDir;
        }

        public void ChangeDir(int nextDir)
        {
            currentDir = nextDir;
        }

        /// <summary>
        /// '+' adds, '-' subtracts and '*' multiplies. 'g', '0' and any other character leave the
        /// score unchanged.
        /// </summary>
        public void AddPlayerScore(char op, int value)
        {
            switch (op)
            {
                case '+':
                    playerScore += value;
                    break;
                case '-':
                    playerScore -= value;
                    break;
                case '*':
                    playerScore *= value;
                    break;
                case 'g':
                    break;
            }
        }

        public void AddPath(char op, int value)
        {
            CalculationOpList.Add(op);
            CalculationValueList.Add(value);
        }

        /// <summary>
        /// Reverses the last entry's operator only when the tile was used; the entry itself stays
        /// until RemovePath. '*' is undone with integer division, so 12 after '*2' returns to 6.
        /// </summary>
        public void RemovePlayerScore(bool tileIsUsed)
        {
            int lastIndex = CalculationOpList.Count - 1;
            var lastOperator = CalculationOpList[lastIndex];
            var lastValue = CalculationValueList[lastIndex];

            // + - * のタイルを一度でも踏んでいたら、undo時の演算実行
            if (tileIsUsed)
            {
                switch (lastOperator)
                {
                    case '+':
                        playerScore -= lastValue;
                        break;
                    case '-':
                        playerScore += lastValue;
                        break;
                    case '*':
                        playerScore /= lastValue;
                        break;
                }
            }
        }

        public void RemovePath()
        {
            int lastIndex = CalculationOpList.Count - 1;
            CalculationOpList.RemoveAt(lastIndex);
            CalculationValueList.RemoveAt(lastIndex);
        }

        public int GetCurrentScore()
        {
            return playerScore;
        }

        public void UpdateScoreText()
        {
            scoreText.text = GetCurrentScore().ToString();
        }

        public IEnumerator GoalAnimation()
        {
            // Two hops of 0.3 up and back down, each half taking 0.2 s, for about 0.8 s in all.
            for (var i = 0; i < 2; i++)
            {
                iTween.MoveBy(this.gameObject, iTween.Hash(
                    "y", 0.3f, "time", 0.2f, "easetype", iTween.EaseType.easeOutCubic
                ));
                yield return new WaitForSeconds(0.2f);
                iTween.MoveBy(this.gameObject, iTween.Hash(
                    "y", -0.3f, "time", 0.2f, "easetype", iTween.EaseType.easeInCubic
                ));
                yield return new WaitForSeconds(0.2f);
            }

        }

        /// <summary>
        /// iTween's completion callback for MovePlayer; the goal is checked only after the player
        /// has arrived.
        /// </summary>
        private void CompleteHandler() {
            IsMoving = false;
            if(mainController.CheckGoal(currentTile))
            {

                mainController.NextChangedQuestion();
            }
            
        }
    }
}

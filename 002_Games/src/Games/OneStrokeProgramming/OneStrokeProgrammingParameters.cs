/*
 * Holds the one-stroke programming game's sprites, prefabs, colours and loop layout numbers as a
 * ScriptableObject asset. Loop sprites come from one flat array at a position computed from colour
 * state and loop height, while offsets, image heights and paddings are parallel arrays read at the
 * loop height.
 */
using UnityEngine;
using UnityEngine.UI;


namespace Games.OneStrokeProgramming
{
    public class OneStrokeProgrammingParameters : ScriptableObject
    {
        public Vector2 inputPositionOffset;
        public Sprite[] lightBulbSprites;
        public Sprite[] directionSprites;
        public Sprite[] loopCountSprites;
        public Sprite robotSprite;
        public Sprite batterySprite;
        public Image tileObject;
        public Animator robotObject;
        public Animator robotGhost;
        public BasePuzzlePiece[] prefabPieces;
        public GameObject prefabOneStrokeLine;
        public Color startPieceColor;
        public Sprite[] loopPieceSprites;
        public Sprite[] movePieceSprites;
        /// <summary>
        /// These three arrays are each indexed directly by loop height, so a height past an array's
        /// length throws IndexOutOfRangeException.
        /// </summary>
        public float[] loopOffsets;
        public int[] loopImageHeight;
        public RectOffset[] loopPadding;
        public Color lineNormalAnswerColor;
        public Color lineWrongAnswerColor;
        public Color lineCorrectAnswerColor;

        /// <summary>
        /// Each loop height takes a block of nine sprites, and each colour state takes three
        /// consecutive sprites inside it. For colour state 1 and loop height 1, the returned
        /// indices are 12, 13 and 14.
        /// </summary>
        public Sprite[] GetLoopSprite(PieceColorState colorState, int loopHeight) {
            return new Sprite[] {
                this.loopPieceSprites[3 * (int)colorState + 9 * loopHeight],
                this.loopPieceSprites[1 + 3 * (int)colorState + 9 * loopHeight],
                this.loopPieceSprites[2 + 3 * (int)colorState + 9 * loopHeight]
            };
        }

        public Sprite GetMoveSprite(PieceColorState colorState) {
            return this.movePieceSprites[(int)colorState];
        }

        public float GetLoopOffset(int loopHeight) {
            return this.loopOffsets[loopHeight];
        }

        public int GetLoopImageHeight(int loopHeight) {
            return this.loopImageHeight[loopHeight];
        }

        public RectOffset GetLoopPadding(int loopHeight) {
            return this.loopPadding[loopHeight];
        }
    }
}

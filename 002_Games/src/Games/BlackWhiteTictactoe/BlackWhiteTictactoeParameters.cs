/*
 * Asset holding the piece visuals, the initial choice list and the input offset. Sprite and size
 * use the absolute PieceTypes value minus one as the index. The three colour lookups use index 1
 * for negative values and 0 otherwise, so types that differ only in sign share a sprite and size
 * but get different colours. For example, value -2 gives sprite index 1 and colour index 1.
 */
using UnityEngine;

namespace Games.BlackWhiteTictactoe
{
    [CreateAssetMenu(fileName = "Parameters", menuName = "OneStrokeProgramming/Parameters")]
    public class BlackWhiteTictactoeParameters : ScriptableObject
    {
        public Vector2 inputPositionOffset;

        public Sprite[] pieceImages;
        public Vector2[] pieceSizes;
        public Color[] pieceColors;
        public Color[] pieceOutlineColors;

        public PieceTypes[] initialPieces;

        public Color[] pieceOverlayColors;

        public GameObject prefabTile;

        public Sprite GetPieceSprite(PieceTypes type)
        {
            var key = Mathf.Abs((int) type) - 1;
            return pieceImages[key];
        }

        public Vector2 GetPieceSize(PieceTypes type)
        {
            var key = Mathf.Abs((int) type) - 1;
            return pieceSizes[key];
        }

        public Color GetPieceColor(PieceTypes type)
        {
            var key = (int) type < 0 ? 1 : 0;
            return pieceColors[key];
        }

        public Color GetPieceOutlineColor(PieceTypes type)
        {
            var key = (int) type < 0 ? 1 : 0;
            return pieceOutlineColors[key];
        }

        public Color GetPieceOverlayColor(PieceTypes type)
        {
            var key = (int) type < 0 ? 1 : 0;
            return pieceOverlayColors[key];
        }
    }
}

/*
 * A loop block in a UI puzzle that holds child pieces under a root transform, shows its repeat
 * count as a sprite, and resizes its frame to fit its contents. On Start, and whenever
 * UpdateTranformWidth is called, it rebuilds its child list from the root's direct children. It
 * then adds a fixed width for each move piece and the current width of each nested loop, and
 * forces layout rebuilds so its own size matches the base. A nested loop must be sized before its
 * parent, because the parent reads its stored width. Drag start and finish toggle the end image's
 * raycast target and pass down to every child.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Games.OneStrokeProgramming
{
    public class LoopPuzzlePiece : BasePuzzlePiece
    {

        [SerializeField] private Image imageCount;
        [SerializeField] private int loopCount;
        [SerializeField] private OneStrokeProgrammingParameters parameters;
        [SerializeField] private RectTransform thisRectTransform;
        [SerializeField] private RectTransform baseRectTransform;
        [SerializeField] private RectTransform basePartMiddleRectTransform;
        [SerializeField] private RectTransform rootPuzzlePiece;
        [SerializeField] private HorizontalLayoutGroup rootPuzzlePiecesLayoutGroup;
        [SerializeField] private Image[] basePartsImages;
        [SerializeField] private RectTransform[] basePartsRectTransform;
        [SerializeField] private Image endPuzzlePieceImage;
        [SerializeField] private List<BasePuzzlePiece> puzzlePieces = new List<BasePuzzlePiece>();
        [SerializeField] private int loopDepth = 1;

        protected void Start()
        {
            UpdateTranformWidth();
        }

        public List<BasePuzzlePiece> PuzzlePieces
        {
            get
            {
                return puzzlePieces;
            }

            set
            {
                puzzlePieces = value;
            }
        }
        public int LoopCount { get => loopCount; }
        public int LoopDepth { get => loopDepth; }

        /// <summary>
        /// Gives this loop the passed depth and each directly nested loop one more, recursing;
        /// called with 1, an inner loop gets 2 and a loop inside that gets 3. It walks the list
        /// built by the last UpdateTranformWidth.
        /// </summary>
        public void RecursivelySetLoopDepth(int loopDepth)
        {
            this.loopDepth = loopDepth;
            foreach (var puzzlePiece in puzzlePieces)
            {
                if (puzzlePiece.GetPieceType() == PuzzlePieceTypes.Loop)
                {
                    LoopPuzzlePiece loopPuzzlePiece = (LoopPuzzlePiece)puzzlePiece;
                    loopPuzzlePiece.RecursivelySetLoopDepth(loopDepth + 1);
                }
            }
        }

        public Transform PuzzlePieceEnd { get => endPuzzlePieceImage.transform; }

        public void SetLoopCount(int count)
        {
            // The count is clamped to 0..9 and then used as an index into loopCountSprites, so
            // that array needs at least ten entries.
            loopCount = Mathf.Clamp(count, 0, 9);
            imageCount.sprite = parameters.loopCountSprites[loopCount];
        }

        public void SetBasePartSprites(Sprite[] sprites,float yOffset, int imageHeight, RectOffset padding)
        {
            // basePartsImages, basePartsRectTransform and sprites share one index, so the other
            // two arrays must be at least as long as basePartsImages.
            int i = 0;
            foreach (var image in basePartsImages)
            {
                RectTransform rectTransform = basePartsRectTransform[i];
                image.sprite = sprites[i];
                rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, imageHeight);
                i++;
            }

            baseRectTransform.anchoredPosition = new Vector3(baseRectTransform.anchoredPosition.x, yOffset);
            rootPuzzlePiecesLayoutGroup.padding = padding;
        }

        public void UpdateTranformWidth()
        {
            // Only direct children of rootPuzzlePiece that carry a BasePuzzlePiece component are
            // gathered; any other child is skipped.
            puzzlePieces.Clear();
            foreach (Transform child in rootPuzzlePiece)
            {
                var pieceScript = child.GetComponent<BasePuzzlePiece>();
                if(pieceScript != null)
                {
                    puzzlePieces.Add(pieceScript);
                }
            }

            float calculateWidth = 0;
            int loopCount = 0;
            int movePieceCount = 0;
            for(int i = 0; i < puzzlePieces.Count; i++)
            {
                var puzzlePiece = puzzlePieces[i];
                switch (puzzlePiece.GetPieceType())
                {
                    case PuzzlePieceTypes.MoveUp:
                    case PuzzlePieceTypes.MoveRight:
                    case PuzzlePieceTypes.MoveDown:
                    case PuzzlePieceTypes.MoveLeft:
                        calculateWidth += 65; // Move Piece Width
                        movePieceCount++;
                        break;
                    case PuzzlePieceTypes.Loop:
                        var loopPuzzle = (LoopPuzzlePiece)puzzlePiece;
                        // A nested loop's stored width comes from its own last update, and 35 is
                        // taken off it for the parts it hides on the left and right.
                        calculateWidth += (loopPuzzle.GetWidth() - 35); // Loop Width - (hide width left & right)
                        loopCount++;
                        break;
                }
            }

            int totalChild = rootPuzzlePiece.childCount;
            float paddingLefTop = 0, paddingTop = 0;

            // With 2 moves and no loops, padding is 0 + 18*1 = 18; with 2 moves and 2 loops, it is
            // 25*1 + 18*2 = 61. An empty loop gets 0.
            if(movePieceCount == 0 || loopCount == 0)
            {
                paddingLefTop = Mathf.Max(0, 25 * (loopCount - 1));
                paddingTop = Mathf.Max(0, 18 * (movePieceCount - 1));
            }
            else
            {
                paddingLefTop = Mathf.Max(0, 25 * (loopCount - 1));
                paddingTop = Mathf.Max(0, 18 * movePieceCount);
            }

            float calculatedMiddleBaseWidth = calculateWidth + paddingTop + paddingLefTop;

            basePartMiddleRectTransform.sizeDelta = new Vector2(calculatedMiddleBaseWidth, basePartMiddleRectTransform.sizeDelta.y);
            // The base is rebuilt first so that its rect includes the new middle width before that
            // size is copied to this piece and to the root.
            LayoutRebuilder.ForceRebuildLayoutImmediate(baseRectTransform);
            LayoutRebuilder.ForceRebuildLayoutImmediate(rootPuzzlePiece);
            thisRectTransform.sizeDelta = baseRectTransform.rect.size;
            rootPuzzlePiece.sizeDelta = baseRectTransform.rect.size;
        }

        public float GetWidth()
        {
            return thisRectTransform.sizeDelta.x;
        }

        public override void OnDragStarted()
        {
            // While dragged, the end image stops catching raycasts, and each child is told in
            // turn; nested loops pass the call further down.
            endPuzzlePieceImage.raycastTarget = false;
            foreach (var piece in puzzlePieces)
            {
                piece.OnDragStarted();
            }
        }

        public override void OnDragFinished()
        {
            endPuzzlePieceImage.raycastTarget = true;
            foreach (var piece in puzzlePieces)
            {
                piece.OnDragFinished();
            }
        }
    }
}

namespace Games.ColorfulPallete
{
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// One cell of the 8x8 grid. An Unused cell is hidden; a Filled or PreFilled cell shows its
    /// pattern. Its place among the grid's cells, kept from the start, is its grid index.
    /// </summary>
    public class ColorfulPaletteCellBlock : MonoBehaviour
    {
        [SerializeField] private Image patternImage;
        [SerializeField] private Sprite[] patternSprites;
        [SerializeField] private GameObject borderTop;
        [SerializeField] private GameObject borderRight;
        [SerializeField] private GameObject borderBottom;
        [SerializeField] private GameObject borderLeft;
        /// <summary>
        /// The outline of a selected cell: red where a neighbour of another group has the dragged colour.
        /// </summary>
        [SerializeField] private Image selectedBorder;

        private CellBlockData cellBlockData;
        private int originalSiblingIndex;

        private void Awake()
        {
            // Its place among the cells under the same parent (the grid holds only cells).
            foreach (Transform sibling in transform.parent)
            {
                if (sibling == transform)
                {
                    break;
                }
                originalSiblingIndex += sibling.GetComponent<ColorfulPaletteCellBlock>() != null ? 1 : 0;
            }
        }

        public CellBlockData GetCellBlockData()
        {
            return cellBlockData;
        }

        public void UpdateBlock(int groupId, CellBlockState state, CellBlockPattern pattern)
        {
            cellBlockData = new CellBlockData(groupId, (int)state, (int)pattern);
            gameObject.SetActive(state != CellBlockState.Unused);
            bool filled = (state == CellBlockState.Filled || state == CellBlockState.PreFilled) && pattern != CellBlockPattern.Empty;
            SetPatternSprite(filled ? patternSprites[(int)pattern] : null);
        }

        public void SetPatternSprite(Sprite sprite)
        {
            patternImage.sprite = sprite;
            patternImage.enabled = sprite != null;
        }

        public void ShowCellBorder(CellBlockBorder border, bool show = true)
        {
            GameObject[] borders = { borderTop, borderRight, borderBottom, borderLeft };
            borders[(int)border].SetActive(show);
        }

        public void ShowSelectedBorder(bool show, bool isWrong)
        {
            selectedBorder.gameObject.SetActive(show);
            selectedBorder.color = isWrong ? Color.red : Color.white;
        }

        /// <summary>
        /// The editor's tap: painting puts the cell in the group and steps its pattern
        /// (Ketchup … Wasabi are PreFilled, Empty leaves it to be filled); erasing empties it.
        /// </summary>
        public void IncrementCellPatternAndSetGroupId(int groupId, bool isPainting)
        {
            if (!isPainting)
            {
                UpdateBlock(0, CellBlockState.Empty, CellBlockPattern.Empty);
                return;
            }

            CellBlockPattern pattern = (CellBlockPattern)((cellBlockData.pattern + 1) % (int)CellBlockPattern.Count);
            UpdateBlock(groupId, pattern == CellBlockPattern.Empty ? CellBlockState.Empty : CellBlockState.PreFilled, pattern);
        }

        public int GetCellSiblingIndex()
        {
            return originalSiblingIndex;
        }

        public void RevertToOriginalSiblingIndex()
        {
            transform.SetSiblingIndex(originalSiblingIndex);
        }
    }
}

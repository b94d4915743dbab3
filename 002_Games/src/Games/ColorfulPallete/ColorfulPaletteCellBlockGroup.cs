namespace Games.ColorfulPallete
{
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;

    /// <summary>
    /// The cells of one group, moved under this object so that they are painted together.
    /// </summary>
    public class ColorfulPaletteCellBlockGroup : MonoBehaviour
    {
        private List<ColorfulPaletteCellBlock> cellBlocks = new List<ColorfulPaletteCellBlock>();

        public void AddCellBlock(ColorfulPaletteCellBlock cellBlock)
        {
            cellBlocks.Add(cellBlock);
        }

        public List<ColorfulPaletteCellBlock> GetCellBlocks()
        {
            return cellBlocks;
        }

        public void ClearCellBlocks()
        {
            cellBlocks.Clear();
            gameObject.SetActive(false);
        }

        public void SetGroupInfo(CellBlockGroup groupInfo)
        {
        }

        /// <summary>
        /// Shows the dragged pattern on the group, unless the drop would be wrong; each cell's
        /// outline is red where it has a clashing neighbour (sides Top, Right, Bottom, Left).
        /// </summary>
        public void SelectCellBlocks(Sprite pattern, List<bool[]> neighboursState, bool isAnswerWrong)
        {
            for (int i = 0; i < cellBlocks.Count; i++)
            {
                if (!isAnswerWrong)
                {
                    cellBlocks[i].SetPatternSprite(pattern);
                }
                cellBlocks[i].ShowSelectedBorder(true, neighboursState[i].Any(side => side));
            }
        }

        /// <summary>
        /// Puts back the group's own pattern (null: none) and drops the selection.
        /// </summary>
        public void UnselectCellBlocks(Sprite pattern)
        {
            foreach (ColorfulPaletteCellBlock cellBlock in cellBlocks)
            {
                cellBlock.SetPatternSprite(pattern);
                cellBlock.ShowSelectedBorder(false, false);
            }
        }

        public void UnselectCellBlocksBorder()
        {
            foreach (ColorfulPaletteCellBlock cellBlock in cellBlocks)
            {
                cellBlock.ShowSelectedBorder(false, false);
            }
        }

        public void UpdateCellBlock(CellBlockData data, Sprite pattern)
        {
            foreach (ColorfulPaletteCellBlock cellBlock in cellBlocks)
            {
                cellBlock.UpdateBlock(data.groupId, (CellBlockState)data.state, (CellBlockPattern)data.pattern);
                cellBlock.SetPatternSprite(pattern);
            }
        }

        /// <summary>
        /// Orders the cells by grid index and moves them under this object, keeping where they are.
        /// </summary>
        public void SortAndAddCellBlocksToParent()
        {
            cellBlocks = cellBlocks.OrderBy(cellBlock => cellBlock.GetCellSiblingIndex()).ToList();
            foreach (ColorfulPaletteCellBlock cellBlock in cellBlocks)
            {
                cellBlock.transform.SetParent(transform, true);
            }
        }

        public void PrintCellBlocks()
        {
            Debug.Log(name + ": " + string.Join(", ", cellBlocks.Select(cellBlock => cellBlock.GetCellBlockData().ToString()).ToArray()));
        }
    }
}

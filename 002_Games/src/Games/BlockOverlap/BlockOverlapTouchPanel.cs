/*
 * Touch variant of the block panel. Its units keep their colliders and are shown wherever the
 * overlap value is 1 or 2. It can outline a shape, reset all selections and report which units are
 * selected.
 */
using UnityEngine;

namespace Games.BlockOverlap
{
	public class BlockOverlapTouchPanel : BlockOverlapPanel
	{
		public BlockOverlapTouchPanel() : base()
		{
		}

		void Awake()
		{
			panelType = "Touch";
		}

		public void Clear(int[][] overlap)
		{
			// Resets every unit's selection and reapplies statuses from overlap, which must be at
			// least as large as this panel.
			for (int i = 0; i < tateSize; i++) {
				for (int j = 0; j < yokoSize; j++) {
					unitArray[i][j].GetComponent<BlockUnit>().isClicked = false;
					unitArray[i][j].GetComponent<BlockUnit>().SetStatus(panelType, level, overlap[i][j]);
				}
			}

		}

        public void ShowOutLine(int[][] array)
        {
			for (int i = 0; i < tateSize; i++)
			{
				for (int j = 0; j < yokoSize; j++)
				{
					// Uses the same rule as the question panel: [i+1][j+1] in the padded grid is
					// cell (i, j), and each zero neighbour switches on the border on that side.
					if (array[i + 1][j + 1] == 1)
					{
						//UP
						if (array[i][j + 1] == 0)
						{
							unitArray[i][j].GetComponent<BlockUnit>().SetBorderActive(0);
						}

						//RIGHT
						if (array[i + 1][j + 2] == 0)
						{
							unitArray[i][j].GetComponent<BlockUnit>().SetBorderActive(1);
						}

						//DOWN
						if (array[i + 2][j + 1] == 0)
						{
							unitArray[i][j].GetComponent<BlockUnit>().SetBorderActive(2);
						}

						//LEFT
						if (array[i + 1][j] == 0)
						{
							unitArray[i][j].GetComponent<BlockUnit>().SetBorderActive(3);
						}
					}
				}
			}
		}

		public int[][] GetClickedStatus()
		{
			// Builds a new 0/1 grid from the units' isClicked flags on every call, sized to this
			// panel.
			int[][] original = new int[tateSize][];
			for (int i = 0; i < tateSize; i++)
			{
				original[i] = new int[yokoSize];
				for (int j = 0; j < yokoSize; j++)
				{
					if(unitArray[i][j].GetComponent<BlockUnit>().isClicked == true)
					{
						original[i][j] = 1;
					}
					else
					{
						original[i][j] = 0;
					}
				}
			}

			return original;
		}
	}
}

/*
 * Question variant of the block panel. Its units lose their colliders, and it adds grid-wide
 * controls for the background depth, the outline of a shape and the marking of selected cells.
 */
using UnityEngine;

namespace Games.BlockOverlap
{
	public class BlockOverlapQuestionPanel : BlockOverlapPanel
	{
		public BlockOverlapQuestionPanel() :base()
		{
		}

		void Awake()
		{
			panelType = "Question";
		}

		public void SetTransparent(bool b)
        {
			for (int i = 0; i < tateSize; i++)
			{
				for (int j = 0; j < yokoSize; j++)
				{
					unitArray[i][j].GetComponent<BlockUnit>().SetTransparent(b);
				}
			}
		}

        /// <summary>
        /// Expects the grid padded by one zero cell on each side, so array[i+1][j+1] is cell (i,
        /// j). A filled cell gets a border on each side whose neighbour is 0, with indices 0 to 3
        /// meaning up, right, down and left. This method only switches borders on.
        /// </summary>
        public void ShowOutLine(int[][] array)
        {
			for (int i = 0; i < tateSize; i++)
			{
				for (int j = 0; j < yokoSize; j++)
				{
					if (array[i+1][j+1] == 1)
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

		public void ShowSelected(int[][] array)
        {
			for (int i = 0; i < tateSize; i++)
			{
				for (int j = 0; j < yokoSize; j++)
				{
					// Selected cells take the ADD colour whatever the shape holds there. SetColor
					// does not activate a hidden unit, so hidden units stay hidden.
					if (array[i][j] == 1)
					{
						unitArray[i][j].GetComponent<BlockUnit>().SetColor((int)Colors.ADD);
					}
				}
			}
		}

	}
}

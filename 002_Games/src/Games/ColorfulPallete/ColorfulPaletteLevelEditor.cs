/*
 * Edits Colorful Palette levels in the Unity editor over one array of cell blocks laid out eight
 * to a row, where the top-left gridSizeX by gridSizeY cells are in play. ConvertToJson gathers
 * each block's data string and the inspector fields into a LevelData and writes the result to
 * jsonOutput. ConvertFromJsonToGridLayout parses jsonOutput with MiniJSON, and LoadLevel rebuilds
 * the blocks, the layout size and the borders between groups from it. ResetGridSize and
 * SetGridLayoutParameters apply one sizing rule, the first with inspector values and the second
 * with loaded ones; at play time the object switches itself off.
 */
namespace Games.ColorfulPallete
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using MiniJSON;
	using UnityEngine;
	using UnityEngine.UI;

	[ExecuteInEditMode]
	public class ColorfulPaletteLevelEditor : MonoBehaviour
	{
		[SerializeField] private string questionName = "colorfulpalette_easy0001";
		[SerializeField] private int questionSortingNumber = default;
		[SerializeField] private int questionId = default;
		[SerializeField] private int questionLevel = default;
		[SerializeField] private string questionSubTitle = default;
		[SerializeField] private bool questionIsHint = default;
		[SerializeField] private bool questionIsTouchHint = default;
		[SerializeField] private bool isTouchHint = default;
		[SerializeField] [Range(2, 8)] private int gridSizeX = default;
		[SerializeField] [Range(2, 8)] private int gridSizeY = default;
		[SerializeField] private int cellSize = 96;
		[SerializeField] [TextArea(3, 10)] private string jsonOutput = default;
		[SerializeField] private GridLayoutGroup gridLayoutGroup = default;
		/// <summary>
		/// Expected in row-major order, eight per row: index i is column i % 8 and row i / 8.
		/// </summary>
		[SerializeField] private ColorfulPaletteCellBlock[] cellBlocks = default;
		[SerializeField] private LevelData levelData = default;

		/// <summary>
		/// Written in this order, ketchup first and wasabi last, as the pattern choice array of
		/// LevelData.
		/// </summary>
		[SerializeField] private bool patternKetchupEnabled = true;
		[SerializeField] private bool patternMayonnaiseEnabled = true;
		[SerializeField] private bool patternSoysauceEnabled = true;
		[SerializeField] private bool patternWasabiEnabled = true;

		public void ConvertToJson()
		{
			var cellBlockData = new List<string>();
			for (var i = 0; i < this.cellBlocks.Length; i++)
			{
				// Every block is included, Unused ones too, so the cell list has cellBlocks.Length
				// entries and entry i is loaded back into block i.
				cellBlockData.Add(this.cellBlocks[i].GetCellBlockData().ToString());
			}
			this.levelData = new LevelData(
				this.questionSortingNumber, this.questionId, this.questionName, this.questionLevel,
				this.questionSubTitle, this.questionIsHint, this.questionIsTouchHint, this.gridSizeX, this.gridSizeY,
				this.cellSize, new[]
				{
					this.patternKetchupEnabled, this.patternMayonnaiseEnabled, this.patternSoysauceEnabled,
					this.patternWasabiEnabled,
				}, cellBlockData.ToArray()
			);
			this.jsonOutput = JsonUtility.ToJson(this.levelData);
		}

		public void ConvertFromJsonToGridLayout()
		{
			// jsonOutput must hold a JSON object; the cast gives the dictionary that LoadLevel
			// indexes by key.
			this.LoadLevel(Json.Deserialize(this.jsonOutput) as Dictionary<string, object>);
		}

		public ColorfulPaletteCellBlock[] GetAndResetCellsToEmpty()
		{
			for (var i = 0; i < this.cellBlocks.Length; i++)
			{
				// Inactive blocks are left as they are, and the same array is returned rather than
				// a copy.
				if (this.cellBlocks[i].gameObject.activeSelf)
				{
					this.cellBlocks[i].UpdateBlock(0, CellBlockState.Empty, CellBlockPattern.Empty);
				}
			}
			return this.cellBlocks;
		}

		public void ResetGridSize()
		{
			for (var i = 0; i < this.cellBlocks.Length; i++)
			{
				// Example: index 19 is column 3, row 2; with gridSizeX 4 and gridSizeY 3 it is in
				// play and becomes Empty, keeping its pattern, while index 20 (column 4) becomes
				// Unused.
				var tempX = i % 8;
				var tempY = i / 8;

				if (tempX < this.gridSizeX && tempY < this.gridSizeY)
				{
					this.cellBlocks[i].UpdateBlock(0, CellBlockState.Empty, (CellBlockPattern)this.cellBlocks[i].GetCellBlockData().pattern);
				}
				else
				{
					this.cellBlocks[i].UpdateBlock(0, CellBlockState.Unused, CellBlockPattern.Empty);
				}
			}
			var grayLayout = this.gridLayoutGroup.GetComponent<RectTransform>();
			this.gridLayoutGroup.cellSize = new Vector2(this.cellSize, this.cellSize);
			// With cellSize 96, gridSizeX 5 and gridSizeY 4, the layout becomes 480 by 384.
			grayLayout.sizeDelta = new Vector2(this.cellSize * this.gridSizeX, this.cellSize * this.gridSizeY);
		}

		private void LoadLevel(Dictionary<string, object> questions)
		{
			// Every key read here must be present or the lookup throws; values go through Convert,
			// so numbers that MiniJSON parsed as long or double still fit the int fields.
			var cells = questions["cells"] as List<object>;
			var patternChoices = questions["pattern_choices"] as List<object>;
			this.levelData = new LevelData(
				Convert.ToInt32(questions["sortingnum"]),
				Convert.ToInt32(questions["id"]),
				Convert.ToString(questions["name"]),
				Convert.ToInt32(questions["level"]),
				Convert.ToString(questions["subtitle"]),
				Convert.ToBoolean(questions["is_hint"]),
				Convert.ToBoolean(questions["is_touch_hint"]),
				Convert.ToInt32(questions["gridSizeX"]),
				Convert.ToInt32(questions["gridSizeY"]),
				Convert.ToInt32(questions["cellSize"]),
				patternChoices.Select(Convert.ToBoolean).ToArray(),
				cells.ConvertAll(x => x.ToString()).ToArray()
			);
			// Sizing runs first, so each block has a base state from the loaded grid size before
			// its cell string is applied.
			this.SetGridLayoutParameters(this.levelData.gridSizeX, this.levelData.gridSizeY, this.levelData.cellSize);
			for (var i = 0; i < this.levelData.cells.Length; i++)
			{
				// Each cell string is groupId_state_pattern; for example "3_1_2" gives group 3,
				// state 1 and pattern 2. A string with fewer parts keeps the defaults for the
				// missing ones: group 0, Unused and Ketchup.
				var cellData = this.levelData.cells[i].Split('_');

				var groupId = 0;
				var state = CellBlockState.Unused;
				var pattern = CellBlockPattern.Ketchup;

				for (var j = 0; j < cellData.Length; j++)
				{
					switch (j)
					{
					case 0:
						groupId = int.Parse(cellData[j]);
						break;
					case 1:
						state = (CellBlockState)int.Parse(cellData[j]);
						break;
					case 2:
						pattern = (CellBlockPattern)int.Parse(cellData[j]);
						break;
					}
					// Called after each part is parsed, so the last call carries every part that
					// was read.
					this.cellBlocks[i].UpdateBlock(groupId, state, pattern);
				}
			}

			// Runs after every block has its group. A side whose neighbour is inside the 8 by 8
			// array and not Unused gets a border only when the neighbour's group differs. Sides
			// facing the array edge or an Unused cell get no ShowCellBorder call.
			for (var i = 0; i < this.cellBlocks.Length; i++)
			{
				var currentCell = this.cellBlocks[i];
				// Positive y means the row above, because row numbers grow downward in the array.
				var topCell = this.GetCellIndexFromXY(i, 0, 1);
				var rightCell = this.GetCellIndexFromXY(i, 1, 0);
				var bottomCell = this.GetCellIndexFromXY(i, 0, -1);
				var leftCell = this.GetCellIndexFromXY(i, -1, 0);

				currentCell.transform.localScale = Vector3.one;
				if (topCell >= 0)
				{
					var cell = this.cellBlocks[topCell];
					if (cell.GetCellBlockData().state != (int)CellBlockState.Unused)
					{
						if (cell.GetCellBlockData().groupId == currentCell.GetCellBlockData().groupId)
						{
							currentCell.ShowCellBorder(CellBlockBorder.Top, false);
						}
						else
						{
							currentCell.ShowCellBorder(CellBlockBorder.Top);
						}
					}
				}
				if (leftCell >= 0)
				{
					var cell = this.cellBlocks[leftCell];
					if (cell.GetCellBlockData().state != (int)CellBlockState.Unused)
					{
						if (cell.GetCellBlockData().groupId == currentCell.GetCellBlockData().groupId)
						{
							currentCell.ShowCellBorder(CellBlockBorder.Left, false);
						}
						else
						{
							currentCell.ShowCellBorder(CellBlockBorder.Left);
						}
					}
				}
				if (rightCell >= 0)
				{
					var cell = this.cellBlocks[rightCell];
					if (cell.GetCellBlockData().state != (int)CellBlockState.Unused)
					{
						if (cell.GetCellBlockData().groupId == currentCell.GetCellBlockData().groupId)
						{
							currentCell.ShowCellBorder(CellBlockBorder.Right, false);
						}
						else
						{
							currentCell.ShowCellBorder(CellBlockBorder.Right);
						}
					}
				}
				if (bottomCell >= 0)
				{
					var cell = this.cellBlocks[bottomCell];
					if (cell.GetCellBlockData().state != (int)CellBlockState.Unused)
					{
						if (cell.GetCellBlockData().groupId == currentCell.GetCellBlockData().groupId)
						{
							currentCell.ShowCellBorder(CellBlockBorder.Bottom, false);
						}
						else
						{
							currentCell.ShowCellBorder(CellBlockBorder.Bottom);
						}
					}
				}
			}
		}

		private void SetGridLayoutParameters(int gridSizeX, int gridSizeY, int cellSize)
		{
			for (var i = 0; i < this.cellBlocks.Length; i++)
			{
				var tempX = i % 8;
				var tempY = i / 8;

				if (tempX < gridSizeX && tempY < gridSizeY)
				{
					var cellBlockData = this.cellBlocks[i].GetCellBlockData();
					this.cellBlocks[i].UpdateBlock(0, CellBlockState.Empty, (CellBlockPattern)cellBlockData.pattern);
				}
				else
				{
					this.cellBlocks[i].UpdateBlock(0, CellBlockState.Unused, CellBlockPattern.Empty);
				}
			}
			var grayLayout = this.gridLayoutGroup.GetComponent<RectTransform>();
			this.gridLayoutGroup.cellSize = new Vector2(cellSize, cellSize);
			grayLayout.sizeDelta = new Vector2(cellSize * gridSizeX, cellSize * gridSizeY);
		}

		private int GetCellIndexFromXY(int currentIndex, int _x, int _y)
		{
			// Example: index 9 is column 1, row 1, and offset (0, 1) gives row 0, so index 1 is
			// returned. Offset (-1, 0) from index 8 gives column -1, so -1 is returned.
			var x = currentIndex % 8 + _x;
			var y = currentIndex / 8 - _y;
			if (x < 0 || x > 7 || y < 0 || y > 7)
			{
				return -1;
			}
			return y * 8 + x;
		}

		public void Awake()
		{
			// ExecuteInEditMode makes this run in the editor too, where the object stays active;
			// in play mode it hides itself.
			this.gameObject.SetActive(!(Application.isPlaying));
		}
	}
}

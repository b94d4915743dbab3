/*
 * Runs a grid puzzle on square boards of 3 to 8 cells per side: Load builds all six grids once,
 * and each question picks one, marks its starting cells and lets the player place exactly "count"
 * more. Cells are addressed by a row-major index (row times side plus column), and each cell's
 * state lives in its GameObject name: "masuObj", "slime" or "addSlime". OnClick, CheckAround and
 * Check all read that name. CheckAround redraws a cell's links to its four neighbours after each
 * change. When the last cell is placed, SubmitAns starts ShowAns, which groups connected occupied
 * cells with Check, restyles them and reports success only if one group holds them all.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Games.MakeTrees
{
	public class MakeTreesController : IGameController
	{
		[SerializeField]
		GameObject[] masuManager;
		[SerializeField]
		GameObject prefab;
		[SerializeField]
		Text countLabel;
		[SerializeField]
		GameObject countSeed;
		bool gameOver;
		/// <summary>
		/// Cells of the board in use; ChangeBoard points this at one of the six arrays below rather
		/// than copying it.
		/// </summary>
		GameObject[] masuesCont;
		/// <summary>
		/// Side length of the current board, 3 to 8; all neighbour arithmetic multiplies, divides
		/// or takes the remainder by it.
		/// </summary>
		int questionLevel;
		GameObject addSlime;
		/// <summary>
		/// Cells the player has placed so far; OnClick keeps it between 0 and addNum.
		/// </summary>
		int cntSlime;
		int startNum;
		int addNum;
		/// <summary>
		/// Per-cell marks for ShowAns: a cell set here has already been reached by some group
		/// search and does not start a new one.
		/// </summary>
		bool[] seedFlag;
		/// <summary>
		/// Image set of each cell, taken from its MasuImgController; a slot number from 0 to 10
		/// picks which image of a cell is shown.
		/// </summary>
		GameObject[][] masuImg;
		/// <summary>
		/// Original colour of the seed counter, kept so its alpha can be set to 1 on load and
		/// dimmed to 70% once all cells are placed.
		/// </summary>
		Color seedColor;

		GameObject[] masues3x3 = new GameObject[9];
		GameObject[] masues4x4 = new GameObject[16];
		GameObject[] masues5x5 = new GameObject[25];
		GameObject[] masues6x6 = new GameObject[36];
		GameObject[] masues7x7 = new GameObject[49];
		GameObject[] masues8x8 = new GameObject[64];

		public override void Load()
		{
			// All six grids are instantiated before the base load runs, so they exist before any
			// question arrives.
			MakeBoard();
			base.Load();
		}

		public override void LoadQuestion(Dictionary<string, object> question)
		{
			base.LoadQuestion(question);

			// The board is a flat list of side × side entries in row-major order, where an entry
			// of 1 marks a starting cell.
			List<object> board = question["board"] as List<object>;
			addNum = int.Parse(question["count"].ToString());
			// The entry count gives the side length, e.g. 25 entries give 5; a count not listed
			// here leaves questionLevel as it was.
			switch (board.Count)
			{
				case 9:
					questionLevel = 3;
					break;
				case 16:
					questionLevel = 4;
					break;
				case 25:
					questionLevel = 5;
					break;
				case 36:
					questionLevel = 6;
					break;
				case 49:
					questionLevel = 7;
					break;
				case 64:
					questionLevel = 8;
					break;
			}
			ChangeBoard(questionLevel);

			cntSlime = 0;
			startNum = 0;
			masuImg = new GameObject[questionLevel * questionLevel][];
			countLabel.text = addNum.ToString();
			seedColor = countSeed.GetComponent<Image>().color;
			countSeed.GetComponent<Image>().color = new Color(seedColor.r, seedColor.g, seedColor.b, 1);
			// Reset every cell: only image 3 is shown, every other slot is hidden, and the name
			// goes back to "masuObj".
			for (int i = 0; i < masuesCont.Length; i++)
			{
				masuImg[i] = masuesCont[i].GetComponent<MasuImgController>().masuImg;
				masuesCont[i].name = "masuObj";
				for (int j = 0; j < masuImg[i].Length; j++)
				{
					if (j == 3)
					{
						masuImg[i][j].SetActive(true);
					}
					else
					{
						masuImg[i][j].SetActive(false);
					}
				}
			}
			for (int i = 0; i < masuesCont.Length; i++)
			{
				// Starting cells swap image 3 for images 0 and 6, are counted in startNum and get
				// their links drawn right away.
				if (Convert.ToInt16(board[i]) == 1)
				{
					startNum++;
					int num = i;
					masuImg[i][3].SetActive(false);
					masuImg[i][0].SetActive(true);
					masuImg[i][6].SetActive(true);
					masuesCont[i].name = "slime";
					CheckAround(num, true);
				}
			}

			// Only empty cells get a click handler; each lambda captures its own copy of the
			// index, since a for-loop variable is shared and would give every handler the final
			// value.
			for (int i = 0; i < masuesCont.Length; i++)
			{
				if (masuesCont[i].name == "masuObj")
				{
					int temp = i;
					// Listeners are cleared first because the same cell objects are reused by
					// every question on this board size.
					masuesCont[temp].GetComponent<Button>().onClick.RemoveAllListeners();
					masuesCont[temp].GetComponent<Button>().onClick.AddListener(() => OnClick(temp));
				}
			}
		}

		/// <summary>
		/// A click places a cell when the cell is empty and budget remains, or removes a cell the
		/// player placed earlier; starting cells ("slime") match neither branch. The label shows
		/// addNum − cntSlime, e.g. count 3 with one placed shows 2.
		/// </summary>
		public void OnClick(int touchIndex)
		{
			if (masuImg[touchIndex][3].activeSelf && cntSlime < addNum)
			{
				masuesCont[touchIndex].name = "addSlime";
				masuImg[touchIndex][3].SetActive(false);
				masuImg[touchIndex][1].SetActive(true);
				masuImg[touchIndex][6].SetActive(true);
				cntSlime++;
				countLabel.text = (addNum - cntSlime).ToString();
				CheckAround(touchIndex, true);
				// Placing the last allowed cell dims the seed counter and submits at once.
				if (addNum == cntSlime)
				{
					countSeed.GetComponent<Image>().color = new Color(seedColor.r, seedColor.g, seedColor.b, seedColor.a * 0.7f);
					SubmitAns();
				}
			}
			else if (masuesCont[touchIndex].name == "addSlime" && cntSlime != 0)
			{
				masuImg[touchIndex][3].SetActive(true);
				masuImg[touchIndex][1].SetActive(false);
				masuImg[touchIndex][4].SetActive(false);
				masuImg[touchIndex][6].SetActive(false);
				masuesCont[touchIndex].name = "masuObj";
				cntSlime--;
				countLabel.text = (addNum - cntSlime).ToString();
				// The cell is now named "masuObj", so this call clears the links that touched it.
				CheckAround(touchIndex, true);
			}
		}

		/// <summary>
		/// Redraws the links of one cell; with around true it also calls itself on each neighbour
		/// with around false, so one call fixes a cell and its up to four neighbours. Each cell
		/// owns two link lines, image 9 to its right and image 10 downward, so links up and to the
		/// left are drawn on the neighbour's images. Image 4 marks a cell with an occupied
		/// neighbour, image 6 one with none. For index 4 on a 3x3 board the neighbours are 1 up, 7
		/// down, 5 right and 3 left.
		/// </summary>
		public void CheckAround(int touchIndex, bool around)
		{
			string nowName = masuesCont[touchIndex].name;
			// An empty neighbour has nothing to redraw.
			if (nowName == "masuObj" && !around)
			{
				return;
			}
			// A neighbour starts from the no-link state, and each occupied side below turns image
			// 4 back on.
			if (!around)
			{
				masuImg[touchIndex][6].SetActive(true);
				masuImg[touchIndex][4].SetActive(false);
			}
			//上
			if (touchIndex > questionLevel - 1)
			{
				// Cells past the first row have an upper neighbour at index − side.
				int searchIndex = touchIndex - questionLevel;
				string searchName = masuesCont[searchIndex].name;
				if (nowName == "masuObj")
				{
					masuImg[searchIndex][10].SetActive(false);
				}
				else if (searchName == "slime" || searchName == "addSlime")
				{
					masuImg[searchIndex][10].SetActive(true);
					masuImg[touchIndex][4].SetActive(true);
					masuImg[touchIndex][6].SetActive(false);
				}
				if (around)
				{
					CheckAround(searchIndex, false);
				}
			}
			//下
			if (touchIndex < questionLevel * (questionLevel - 1))
			{
				// Cells before the last row, indexes below side × (side − 1), have a lower
				// neighbour at index + side.
				int searchIndex = touchIndex + questionLevel;
				string searchName = masuesCont[searchIndex].name;
				if (nowName == "masuObj")
				{
					masuImg[touchIndex][10].SetActive(false);
				}
				else if (searchName == "slime" || searchName == "addSlime")
				{
					masuImg[touchIndex][10].SetActive(true);
					masuImg[touchIndex][4].SetActive(true);
					masuImg[touchIndex][6].SetActive(false);
				}
				if (around)
				{
					CheckAround(searchIndex, false);
				}
			}
			//右
			if (touchIndex % questionLevel != questionLevel - 1)
			{
				// Cells not in the last column have a right neighbour at index + 1.
				int searchIndex = touchIndex + 1;
				string searchName = masuesCont[searchIndex].name;
				if (nowName == "masuObj")
				{
					masuImg[touchIndex][9].SetActive(false);
				}
				else if (searchName == "slime" || searchName == "addSlime")
				{
					masuImg[touchIndex][9].SetActive(true);
					masuImg[touchIndex][4].SetActive(true);
					masuImg[touchIndex][6].SetActive(false);
				}
				if (around)
				{
					CheckAround(searchIndex, false);
				}
			}
			//左
			if (touchIndex % questionLevel != 0)
			{
				// Cells not in the first column have a left neighbour at index − 1.
				int searchIndex = touchIndex - 1;
				string searchName = masuesCont[searchIndex].name;
				if (nowName == "masuObj")
				{
					masuImg[searchIndex][9].SetActive(false);
					masuImg[touchIndex][4].SetActive(false);
				}
				else if (searchName == "slime" || searchName == "addSlime")
				{
					masuImg[searchIndex][9].SetActive(true);
					masuImg[touchIndex][4].SetActive(true);
					masuImg[touchIndex][6].SetActive(false);
				}
				if (around)
				{
					CheckAround(searchIndex, false);
				}
			}
		}

		/// <summary>
		/// Instantiates the prefab side × side times under each of the six containers, 9 + 16 + 25
		/// + 36 + 49 + 64 = 199 cells in all. It then stretches each cell's two link lines to one
		/// cell width of that container's GridLayoutGroup.
		/// </summary>
		public void MakeBoard()
		{
			int[] arrayLength = { 3, 4, 5, 6, 7, 8 };
			float cellSize;
			for (int i = 0; i < arrayLength.Length; i++)
			{
				if (arrayLength[i] == 3)
				{
					for (int j = 0; j < arrayLength[i] * arrayLength[i]; j++)
					{
						masues3x3[j] = Instantiate(prefab);
						// Passing false keeps the prefab's local values, so the GridLayoutGroup
						// positions it inside the container.
						masues3x3[j].transform.SetParent(masuManager[0].transform, false);
					}
					cellSize = masuManager[0].GetComponent<GridLayoutGroup>().cellSize.x;
					for (int j = 0; j < arrayLength[i] * arrayLength[i]; j++)
					{
						LineRenderer w = masues3x3[j].GetComponent<MasuImgController>().masuImg[9].GetComponent<LineRenderer>();
						LineRenderer l = masues3x3[j].GetComponent<MasuImgController>().masuImg[10].GetComponent<LineRenderer>();
						// Point 1 of the right link ends one cell to the right and point 1 of the
						// down link one cell below; both use the grid's x cell size.
						w.SetPosition(1, new Vector3(cellSize, 0, 0));
						l.SetPosition(1, new Vector3(0, -cellSize, 0));
					}
				}
				else if (arrayLength[i] == 4)
				{
					for (int j = 0; j < arrayLength[i] * arrayLength[i]; j++)
					{
						masues4x4[j] = Instantiate(prefab);
						masues4x4[j].transform.SetParent(masuManager[1].transform, false);
					}
					cellSize = masuManager[1].GetComponent<GridLayoutGroup>().cellSize.x;
					for (int j = 0; j < arrayLength[i] * arrayLength[i]; j++)
					{
						LineRenderer w = masues4x4[j].GetComponent<MasuImgController>().masuImg[9].GetComponent<LineRenderer>();
						LineRenderer l = masues4x4[j].GetComponent<MasuImgController>().masuImg[10].GetComponent<LineRenderer>();
						w.SetPosition(1, new Vector3(cellSize, 0, 0));
						l.SetPosition(1, new Vector3(0, -cellSize, 0));
					}
				}
				else if (arrayLength[i] == 5)
				{
					for (int j = 0; j < arrayLength[i] * arrayLength[i]; j++)
					{
						masues5x5[j] = Instantiate(prefab);
						masues5x5[j].transform.SetParent(masuManager[2].transform, false);
					}
					cellSize = masuManager[2].GetComponent<GridLayoutGroup>().cellSize.x;
					for (int j = 0; j < arrayLength[i] * arrayLength[i]; j++)
					{
						LineRenderer w = masues5x5[j].GetComponent<MasuImgController>().masuImg[9].GetComponent<LineRenderer>();
						LineRenderer l = masues5x5[j].GetComponent<MasuImgController>().masuImg[10].GetComponent<LineRenderer>();
						w.SetPosition(1, new Vector3(cellSize, 0, 0));
						l.SetPosition(1, new Vector3(0, -cellSize, 0));
					}
				}
				else if (arrayLength[i] == 6)
				{
					for (int j = 0; j < arrayLength[i] * arrayLength[i]; j++)
					{
						masues6x6[j] = Instantiate(prefab);
						masues6x6[j].transform.SetParent(masuManager[3].transform, false);
					}
					cellSize = masuManager[3].GetComponent<GridLayoutGroup>().cellSize.x;
					for (int j = 0; j < arrayLength[i] * arrayLength[i]; j++)
					{
						LineRenderer w = masues6x6[j].GetComponent<MasuImgController>().masuImg[9].GetComponent<LineRenderer>();
						LineRenderer l = masues6x6[j].GetComponent<MasuImgController>().masuImg[10].GetComponent<LineRenderer>();
						w.SetPosition(1, new Vector3(cellSize, 0, 0));
						l.SetPosition(1, new Vector3(0, -cellSize, 0));
					}
				}
				else if (arrayLength[i] == 7)
				{
					for (int j = 0; j < arrayLength[i] * arrayLength[i]; j++)
					{
						masues7x7[j] = Instantiate(prefab);
						masues7x7[j].transform.SetParent(masuManager[4].transform, false);
					}
					cellSize = masuManager[4].GetComponent<GridLayoutGroup>().cellSize.x;
					for (int j = 0; j < arrayLength[i] * arrayLength[i]; j++)
					{
						LineRenderer w = masues7x7[j].GetComponent<MasuImgController>().masuImg[9].GetComponent<LineRenderer>();
						LineRenderer l = masues7x7[j].GetComponent<MasuImgController>().masuImg[10].GetComponent<LineRenderer>();
						w.SetPosition(1, new Vector3(cellSize, 0, 0));
						l.SetPosition(1, new Vector3(0, -cellSize, 0));
					}
				}
				else if (arrayLength[i] == 8)
				{
					for (int j = 0; j < arrayLength[i] * arrayLength[i]; j++)
					{
						masues8x8[j] = Instantiate(prefab);
						masues8x8[j].transform.SetParent(masuManager[5].transform, false);
					}
					cellSize = masuManager[5].GetComponent<GridLayoutGroup>().cellSize.x;
					for (int j = 0; j < arrayLength[i] * arrayLength[i]; j++)
					{
						LineRenderer w = masues8x8[j].GetComponent<MasuImgController>().masuImg[9].GetComponent<LineRenderer>();
						LineRenderer l = masues8x8[j].GetComponent<MasuImgController>().masuImg[10].GetComponent<LineRenderer>();
						w.SetPosition(1, new Vector3(cellSize, 0, 0));
						l.SetPosition(1, new Vector3(0, -cellSize, 0));
					}
				}
			}
		}

		/// <summary>
		/// Shows only the container for the given side length and points masuesCont at its cells; a
		/// level outside 3 to 8 leaves all six hidden and masuesCont unchanged.
		/// </summary>
		public void ChangeBoard(int level)
		{
			masuManager[0].SetActive(false);
			masuManager[1].SetActive(false);
			masuManager[2].SetActive(false);
			masuManager[3].SetActive(false);
			masuManager[4].SetActive(false);
			masuManager[5].SetActive(false);
			if (level == 3)
			{
				masuesCont = masues3x3;
				masuManager[0].SetActive(true);
			}
			else if (level == 4)
			{
				masuesCont = masues4x4;
				masuManager[1].SetActive(true);
			}
			else if (level == 5)
			{
				masuesCont = masues5x5;
				masuManager[2].SetActive(true);
			}
			else if (level == 6)
			{
				masuesCont = masues6x6;
				masuManager[3].SetActive(true);
			}
			else if (level == 7)
			{
				masuesCont = masues7x7;
				masuManager[4].SetActive(true);
			}
			else if (level == 8)
			{
				masuesCont = masues8x8;
				masuManager[5].SetActive(true);
			}
		}

		/// <summary>
		/// Runs the base answer step, then starts ShowAns by name, which needs ShowAns to remain an
		/// IEnumerator method of this class.
		/// </summary>
		public void SubmitAns()
		{
			OnClickAnswer();
			StartCoroutine(nameof(ShowAns));
		}

		/// <summary>
		/// A group of one cell gets image 2 in place of images 0 and 1; larger groups switch image
		/// 4 to 5 and are added to treeList for ChangeTree.
		/// </summary>
		public void ChangeImg(List<int> chain, List<int> treeList)
		{
			if (chain.Count == 1)
			{
				masuImg[chain[0]][2].SetActive(true);
				masuImg[chain[0]][0].SetActive(false);
				masuImg[chain[0]][1].SetActive(false);
			}
			else
			{
				for (int i = 0; i < chain.Count; i++)
				{
					masuImg[chain[i]][4].SetActive(false);
					masuImg[chain[i]][5].SetActive(true);
				}
				treeList.AddRange(chain);
			}
		}

		/// <summary>
		/// Each listed cell swaps image 5 for image 7, which grows from zero scale to full size
		/// over 0.3 seconds with an overshooting ease.
		/// </summary>
		public void ChangeTree(List<int> treeList)
		{
			for (int i = 0; i < treeList.Count; i++)
			{
				masuImg[treeList[i]][5].SetActive(false);
				masuImg[treeList[i]][7].SetActive(true);
				masuImg[treeList[i]][7].GetComponent<RectTransform>().localScale = new Vector3(0, 0, 1);
				iTween.ScaleTo(masuImg[treeList[i]][7], iTween.Hash("x", 1, "y", 1, "time", 0.3f, "easetype", iTween.EaseType.easeOutBack));
			}
		}

		/// <summary>
		/// Linear membership test, with the same result as a.Contains(index).
		/// </summary>
		public bool SearchNode(int index, List<int> a)
		{
			for (int i = 0; i < a.Count; i++)
			{
				if (index == a[i])
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Collects into chain every "slime" or "addSlime" cell joined to the cells in root by up,
		/// down, left and right steps. New finds go into searchRoot, and the method recurses on
		/// them; chain is changed in place and also returned. Every neighbour looked at is flagged
		/// in seedFlag, occupied or not. E.g. on a 3x3 board with cells 0, 1 and 4 occupied, root
		/// [0] adds 1, then [1] adds 4, then [4] finds nothing new, giving [0, 1, 4].
		/// </summary>
		public List<int> Check(List<int> root, List<int> chain)
		{
			if (root.Count == 0)
			{
				return chain;
			}
			else
			{
				List<int> searchRoot = new List<int>();
				for (int j = 0; j < root.Count; j++)
				{
					//上
					if (root[j] > questionLevel - 1)
					{
						int searchIndex = root[j] - questionLevel;
						if (!SearchNode(searchIndex, chain))
						{
							string searchName = masuesCont[searchIndex].name;
							if (searchName == "slime" || searchName == "addSlime")
							{
								chain.Add(searchIndex);
								searchRoot.Add(searchIndex);
							}
						}
						seedFlag[searchIndex] = true;
					}
					//下
					if (root[j] < questionLevel * (questionLevel - 1))
					{
						int searchIndex = root[j] + questionLevel;
						if (!SearchNode(searchIndex, chain))
						{
							string searchName = masuesCont[searchIndex].name;
							if (searchName == "slime" || searchName == "addSlime")
							{
								chain.Add(searchIndex);
								searchRoot.Add(searchIndex);
							}
						}
						seedFlag[searchIndex] = true;
					}
					//右
					if (root[j] % questionLevel != questionLevel - 1)
					{
						int searchIndex = root[j] + 1;
						if (!SearchNode(searchIndex, chain))
						{
							string searchName = masuesCont[searchIndex].name;
							if (searchName == "slime" || searchName == "addSlime")
							{
								chain.Add(searchIndex);
								searchRoot.Add(searchIndex);
							}
						}
						seedFlag[searchIndex] = true;
					}
					//左
					if (root[j] % questionLevel != 0)
					{
						int searchIndex = root[j] - 1;
						if (!SearchNode(searchIndex, chain))
						{
							string searchName = masuesCont[searchIndex].name;
							if (searchName == "slime" || searchName == "addSlime")
							{
								chain.Add(searchIndex);
								searchRoot.Add(searchIndex);
							}
						}
						seedFlag[searchIndex] = true;
					}
					Check(searchRoot, chain);
				}
			}
			return chain;
		}

		/// <summary>
		/// Splits the occupied cells into connected groups: each unflagged occupied cell starts a
		/// search, and cells already reached are skipped. ChangeImg restyles each group, the trees
		/// grow, and 0.4 seconds later SubmitAnswer gets the result. After the last placement there
		/// are startNum + addNum occupied cells, and chain holds the last group found, so the test
		/// is true only when that group holds them all.
		/// </summary>
		IEnumerator ShowAns()
		{
			List<int> root = new List<int>();
			List<int> chain = new List<int>();
			List<int> treeList = new List<int>();
			seedFlag = new bool[questionLevel * questionLevel];
			for (int i = 0; i < questionLevel * questionLevel; i++)
			{
				seedFlag[i] = false;
			}
			for (int i = 0; i < questionLevel * questionLevel; i++)
			{
				//種がある座標からenumerateを実行
				if (!seedFlag[i] && masuesCont[i].name != "masuObj")
				{
					root.Clear();
					chain.Clear();
					root.Add(i);
					chain.Add(i);
					seedFlag[i] = true;
					// Check returns the same list it was given, so chain keeps pointing at the
					// list cleared above.
					chain = Check(root, chain);
					ChangeImg(chain, treeList);
				}
			}
			ChangeTree(treeList);
			yield return new WaitForSeconds(0.4f);
			yield return SubmitAnswer(startNum + addNum == chain.Count, null);
		}
	}

	/// <summary>
	/// Holds the per-cell images that the controller reads by slot number; slots 0 to 10 are used,
	/// so each prefab needs at least 11 entries.
	/// </summary>
	public class MasuImgController : MonoBehaviour
	{
		[SerializeField]
		public GameObject[] masuImg;
	}
}

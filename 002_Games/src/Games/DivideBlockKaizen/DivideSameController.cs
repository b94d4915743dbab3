/*
 * Builds and judges the grouping puzzle: InstantiateQuestionBlocks lays out the question's blocks
 * field as one grid per group, InstantiateHintBlocks lays out the correct field as the hint grid,
 * and each DivideSameBlock reports presses back here. Blocks share nextColor and isTouching with
 * this controller, and SetNextColor hands out blockColors in turn. CheckAnswer runs once every
 * block is selected and submits only when each group is one colour that no other group uses and
 * that is not the default colour. LoadQuestion calls Reset before building, since the builders add
 * new grids without clearing old ones.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

namespace Games.DivideBlockKaizen
{
	public class DivideSameController : IGameController
	{
		// 内容を展開するRectTransform
		[SerializeField]
		private RectTransform blocksParent;

		// ヒントを展開するRectTransform
		[SerializeField]
		private RectTransform hintFrame;

		// ヒントの数を表示するText
		[SerializeField]
		private Text hintCountText;

		// qを表示する部分
		[SerializeField]
		private GameObject qText;

		// ブロック一列の親要素のPrefab
		[SerializeField]
		private GameObject blockGroupPrefab;

		// 問題用のブロックPrefab
		[SerializeField]
		private GameObject questionBlockPrefab;

		// 空ブロックPrefab
		[SerializeField]
		private GameObject emptyPrefab;

		// 答え用のブロックPrefab
		[SerializeField]
		private GameObject answerBlockPrefab;

		// ブロックの色の配列
		[SerializeField]
		private Color[] blockColors;

		// 次の色
		private Color nextColor;

		// 縦
		private int columns;

		// 現在の色
		private int currentColorIndex = 0;

		// ホールド中かどうか
		public bool isTouching = false;

		// 表示しているヒントの問題
		private string hintQuestion;

		// ヒント用のブロック
		private GameObject hintBlockGroup;

		// 問題用のブロック
		private List<DivideSameBlock> listOfBlock;

		// 設定されている色のブロックのList
		private List<List<DivideSameBlock>> listOfBlockList;

		/// <summary>
		/// 問題を読み込む
		/// </summary>
		/// <param name="question">Question.</param>
		public override void LoadQuestion(Dictionary<string, object> question)
		{
			// Reset clears the previous grids and colour index first; the builders read
			// nextQuestion, so they follow the base load.
			Reset();
			base.LoadQuestion(question);
			InstantiateQuestionBlocks();
			InstantiateHintBlocks();
			// Reloading the question on which Hint was used keeps the hint open and marked as
			// used; any other question forgets the remembered name.
			if (hintQuestion == nextQuestion["name"].ToString())
			{
				usedHint = true;
				hintBlockGroup.SetActive(true);
				qText.SetActive(false);
			}
			else
			{
				hintQuestion = null;
			}
		}

		public override void Hint()
		{
			base.Hint();
			hintQuestion = nextQuestion["name"].ToString();
			hintBlockGroup.SetActive(true);
			qText.SetActive(false);
		}

		/// <summary>
		/// 初期化
		/// </summary>
		private void Reset()
		{
			//手を入れた順番にハイライトしていくため、毎回現在のインデックスを初期化する
			currentColorIndex = 0;
			isTouching = false;

			//表示されているブロック削除
			foreach (Transform groupTransform in blocksParent)
			{
				// Destroy takes effect at the end of the frame, so the children can be destroyed
				// while this loop walks them.
				Destroy(groupTransform.gameObject);
			}

			if (hintBlockGroup != null)
				Destroy(hintBlockGroup);
		}

		/// <summary>
		/// 問題用ブロックを表示
		/// </summary>
		private void InstantiateQuestionBlocks()
		{
			// blocks holds one entry per group, each a list of rows written as comma-separated
			// values, e.g. a group of rows 1,0,1 and 1,1,1 is two rows of three cells.
			var blocksLists = nextQuestion["blocks"] as List<object>;
			listOfBlockList = new List<List<DivideSameBlock>>();
			listOfBlock = new List<DivideSameBlock>();

			// The hint count is the number of groups.
			hintCountText.text = "× " + blocksLists.Count.ToString();

			//sideに分割 縦sideに分割する
			for (int i = 0; i < blocksLists.Count; i++) //i 縦の数
			{
				var sideList = blocksLists[i] as List<object>; //side = 1 縦1列 sideList = [1  0  1]　side = 2 縦 2列 sideList = [1  0  1]
				var listOfBlockSub = new List<DivideSameBlock>();//listOfBlockSub = []

				// Block一列の親要素を作成
				var blockGroup = Instantiate(blockGroupPrefab);//blockGroup = 縦1列　
				blockGroup.transform.SetParent(blocksParent, false);
				//横sideに分割する
				for (int j = 0; j < sideList.Count; j++)// jj 横 sideList.Count = [1  0  1]Cout　j2
				{
					var rowArray = sideList[j].ToString().Split(',');//rowArray = [1  0  1] j = 1  j=2 個々に分ける．
					if (j == 0)
					{
						// The first row fixes the column count of this group's grid, e.g. 1,0,1
						// gives 3; columns keeps the value of the last group built.
						columns = rowArray.Length;//sideList[0] = [1  0  1]　rowArray.Length = 3
						blockGroup.GetComponent<GridLayoutGroup>().constraintCount = columns; //横幅決め
					}

					for (int k = 0; k < rowArray.Length; k++)//k 配置 rowArray = [1  0  1] rowArray.Length = 3　k 0,1,2と増える   
					{
						GameObject block = null;
						string value = rowArray[k];

						// Only the value 1 makes a selectable block, registered in this group's
						// list and in the flat list; any other value fills the cell with an empty
						// placeholder so the grid keeps its shape, so the example group yields 5
						// blocks and 1 empty cell.
						if (value.Equals("1"))//rowArray = [1  0  1] 配置[1]にブロックつける
						{
							block = Instantiate(questionBlockPrefab);
							DivideSameBlock divideSameBlock = block.GetComponent<DivideSameBlock>();
							divideSameBlock.SetMainController(this);
							listOfBlockSub.Add(divideSameBlock);
							listOfBlock.Add(divideSameBlock);
						}
						else
						{
							block = Instantiate(emptyPrefab);
						}
						block.transform.SetParent(blockGroup.transform, false);
					}
				}
				// Index i of listOfBlockList is group i, the unit CheckAnswer judges.
				listOfBlockList.Add(listOfBlockSub);
			}
		}

		/// <summary>
		/// ヒント用ブロックを表示
		/// </summary>
		private void InstantiateHintBlocks()
		{
			int columnAmount = 1;
			hintBlockGroup = Instantiate(blockGroupPrefab);
			hintBlockGroup.transform.SetParent(hintFrame, false);

			// correct is a list of comma-separated rows, and the first row sets the width read
			// from every row.
			var sides = nextQuestion["correct"] as List<object>;

			for (int i = 0; i < sides.Count; i++)
			{
				var rows = sides[i].ToString().Split(',');

				if (i == 0)
				{
					columnAmount = rows.Length;
				}

				for (int j = 0; j < columnAmount; j++)
				{
					GameObject block = null;

					if (rows[j].Equals("1"))
					{
						block = Instantiate(answerBlockPrefab);
					}
					else
					{
						block = Instantiate(emptyPrefab);
					}
					block.transform.SetParent(hintBlockGroup.transform, false);
				}
			}

			//マス目を調整
			var layoutGroup = hintBlockGroup.GetComponent<GridLayoutGroup>();
			layoutGroup.constraintCount = columnAmount;
			// Cells fill two thirds of the frame width, e.g. a frame 300 wide with 3 columns gives
			// 300 * 2 / 3 / 3, about 66.7 square.
			var cellSize = hintFrame.sizeDelta.x * 2 / 3 / columnAmount;
			layoutGroup.cellSize = new Vector2(cellSize, cellSize);

			//問題にヒントが含まれてい場合はうすめ
			if (System.Convert.ToBoolean(nextQuestion["show_correct"]))
			{
				// With show_correct set the hint is shown from the start and useHint is false;
				// otherwise the question mark shows until Hint is called.
				useHint = false;
				qText.SetActive(false);
				hintBlockGroup.SetActive(true);
			}
			else
			{
				useHint = true;
				qText.SetActive(true);
				hintBlockGroup.SetActive(false);
			}
		}

		/// <summary>
		/// 問題ブロックがすべて選択されているか
		/// </summary>
		/// <returns><c>true</c> if this instance check all selected; otherwise, <c>false</c>.</returns>
		public bool CheckAllSelected()
		{
			// With no blocks in the question this returns true.
			foreach (var block in listOfBlock)
			{
				if (!block.IsSelected())
					return false;
			}
			return true;
		}

		/// <summary>
		/// 正解をチェックして正解の場合はゲーム終了処理開始
		/// </summary>
		public void CheckAnswer()
		{
            // Wrong answers return without submitting; only a fully correct colouring reaches
            // SubmitAns.
            var listOfColor = new List<Color>();

			for (int i = 0; i < listOfBlockList.Count; i++)
			{
				// Each group is judged by its first block's colour, e.g. groups red,red and
				// red,red fail because the second repeats red, and red,blue fails because not
				// every block matches red.
				var blockColor = listOfBlockList[i][0].GetBlockColor();
				for (int j = 0; j < listOfColor.Count; j++)
				{
					//前ブロックと色が被ってる場合
					if (blockColor.Equals(listOfColor[j]))
					{
						return;
					}
				}
				//デフォルトの色が被ってる場合 間違い
				if (blockColor.Equals(listOfBlockList[i][0].GetDefaultColor()))
				{
					// A group still in its default colour is never correct, even when all its
					// blocks match.
					return;
				}
				int cnt = 0;
				//ブロックの色のカウント
				for (int j = 0; j < listOfBlockList[i].Count; j++)
				{
					if (blockColor.Equals(listOfBlockList[i][j].GetBlockColor()))
					{
						cnt++;
					}
				}
				//２種類ちがう色ある場合
				if (cnt != listOfBlockList[i].Count)
				{
					return;
				}
				listOfColor.Add(blockColor);
			}

            StartCoroutine(SubmitAns(true));
		}

		/// <summary>
		/// 正解判定をしてゲーム終了処理
		/// </summary>
		public IEnumerator SubmitAns(bool isAnsCorrect)
		{
            foreach (var blocks in listOfBlockList)
            {
                foreach (var block in blocks)
                {
                    // Destroy receives the DivideSameBlock components, so the blocks stay on
                    // screen but no longer respond to pointer events.
                    Destroy(block);
                }
            }
            OnClickAnswer();
            yield return SubmitAnswer(isAnsCorrect);
		}

		/// <summary>
		/// 次のブロックに変更する
		/// </summary>
		/// <returns>The next color.</returns>
		public void SetNextColor()
		{
			// Hands out blockColors in order and wraps, e.g. with 4 colours the presses get
			// indices 0, 1, 2, 3, 0; Reset sets the index back to 0 for each question.
			if (currentColorIndex >= blockColors.Length)
			{
				currentColorIndex = 0;
			}
			nextColor = blockColors[currentColorIndex++];
		}

		/// <summary>
		/// ブロックの色をセット
		/// </summary>
		/// <param name="color">Color.</param>
		public void SetNextColor(Color color)
		{
			// Used when pressing an already selected block, so dragging from it continues that
			// block's colour.
			nextColor = color;
		}

		/// <summary>
		/// 次のブロックの色を取る
		/// </summary>
		/// <returns>The next color.</returns>
		public Color GetNextColor()
		{
			return nextColor;
		}
	}
}

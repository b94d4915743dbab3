/*
 * Runs one round of a shape-overlap puzzle: two block shapes from the question are combined cell
 * by cell, and the player selects, on a touch panel, the cells where both shapes are filled; the
 * result is then checked and animated. Load reads the block catalogue once. LoadQuestion tears
 * down the previous round's panels, derives the answer and overlap grids, and builds one display
 * panel, two question panels and a touch panel. BlockUnit clicks come back through OnTouchActive,
 * which counts the selected cells. Submit compares the selection with answer, and Judge animates
 * the panels apart before passing the verdict to the base SubmitAnswer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using DG.Tweening;

namespace Games.BlockOverlap
{
	public class BlockOverlapController : IGameController
	{
		[SerializeField] private GameObject questionRoom;
		[SerializeField] private GameObject blockRoom;
		[SerializeField] private Animator buttonAnimator;
		public Block block;
		/// <summary>
		/// Holds 1 where both front and back are 1 (their product). Submit compares it with the
		/// touch panel selection, and Judge uses it to place the lamps.
		/// </summary>
		public int[][] answer;
		/// <summary>
		/// Holds the sum of front and back for each cell: 0 means neither shape, 1 means one shape
		/// and 2 means both. The touch panel shows every cell whose value is 1 or 2.
		/// </summary>
		public int[][] overlap;
		private bool isDebug = false;
		private int debugCounter;
		private int levelToDebug = 10;

		private List<Block> blockList = new List<Block>();
		private GameObject[] questionPanel = new GameObject[2];
		private BlockOverlapQuestionPanel[] questionPanelComponent = new BlockOverlapQuestionPanel[2];

		private GameObject blockPanel;
		private GameObject touchPanel;
		private BlockOverlapTouchPanel touchPanelComponent;

		/// <summary>
		/// Counts the touch units currently selected. It rises and falls as BlockUnit reports
		/// clicks and never goes below zero.
		/// </summary>
		private int panelActiveCounter = 0;
		private bool hasDoneEndProcess;
		private bool isAnswering;
		/// <summary>
		/// Set on the first selection so the button animator is enabled only once. It is cleared
		/// again when the count returns to zero.
		/// </summary>
		private bool hasTouched;
		/// <summary>
		/// Result of the last Submit. Judge reads it to pick its wait time and passes it to the
		/// base SubmitAnswer.
		/// </summary>
		private bool isSeikai;

		public override void Load()
		{
			// blockList must be filled before any question, because LoadQuestion looks up the
			// block by type.
			BlockInit();
			base.Load();
		}

		private void BlockInit()
        {
			// Deserializes the whole JSON text into Block objects. Each call appends to blockList,
			// so if it runs twice, Find returns the first matching entry.
			var f = Resources.Load(Const.DirPath.JSON_DIR_PATH + "block") as TextAsset;
			JsonData jsonData = JsonMapper.ToObject(f.text);
			Block[] blocks = JsonMapper.ToObject<Block[]>(f.text);

			foreach(var block in blocks)
            {
				blockList.Add(block);
            }
        }

		public override void LoadQuestion(Dictionary<string, object> question)
		{
            // メンバー変数の初期化
			isAnswering = false;
			hasTouched = false;
			buttonAnimator.enabled = false;
			// Each question starts with no selected cells and the button animation stopped.
			panelActiveCounter = 0;

			// Destroy componentes of the last question
			Destroy(blockPanel);
			Destroy(questionPanel[0]);
			Destroy(questionPanel[1]);
			Destroy(touchPanel);

			// Base LoadQuestion
			base.LoadQuestion(question);

			// questionから情報を取ってくる前処理
            //kakeru
			List<object> front = question["front"] as List<object>;
			// Converts the nested List<object> rows of front into a jagged int grid, one entry per
			// cell.
			int[][] frostBlock = new int[front.Count][];
			for (int i = 0; i < front.Count; i++) {
				List<object> rowData = front[i] as List<object>;
				int[] row = new int[rowData.Count];
				for (int j = 0; j < rowData.Count; j++) {
					row[j] = Convert.ToInt16(rowData[j]);
				}
				frostBlock[i] = row;
			}

            //kasanaru
			List<object> back = question["back"] as List<object>;
			int[][] backBlock = new int[back.Count][];
			for (int i = 0; i < back.Count; i++) {
				List<object> rowData = back[i] as List<object>;
				int[] row = new int[rowData.Count];
				for (int j = 0; j < rowData.Count; j++) {
					row[j] = Convert.ToInt16(rowData[j]);
				}
				backBlock[i] = row;
			}

            // "type"(ブロック種類)を登録
			string type = question["type"].ToString();
			// List.Find returns the first block whose type matches, or null when none does.
			block = blockList.Find(x => x.type == type);

			print(frostBlock.Length);
			// answerの設定
			int tateSize = frostBlock.Length;
			// The grid size is taken from front, so back must have at least as many rows and
			// columns.
			int yokoSize = frostBlock[0].Length;

			answer = new int[tateSize][];
			overlap = new int[tateSize][];
			for (int i = 0; i < tateSize; i++) {
				answer[i] = new int[yokoSize];
				overlap[i] = new int[yokoSize];
				for (int j = 0; j < yokoSize; j++) {
					// Example: front row {1,1,0} and back row {0,1,1} give answer {0,1,0} and
					// overlap {1,2,1}.
					answer[i][j] = frostBlock[i][j] * backBlock[i][j];
					overlap[i][j] = frostBlock[i][j] + backBlock[i][j];
				}
			}

			// panelcomponentの初期化
			blockPanel = Instantiate((Resources.Load(Const.DirPath.GAMEASSETS_DIR_PATH + "BlockOverlap/Prefabs/blockpanel") as GameObject), blockRoom.transform.position - new Vector3(0, 0f, 0.01f), Quaternion.identity);
			blockPanel.transform.SetParent(blockRoom.transform);
			blockPanel.transform.localScale = Vector3.one * 80;
			// AddComponent runs the panel's Awake at once, so panelType is already "Hint" when Set
			// builds the units. This panel shows block.array, not the question shapes.
			blockPanel.AddComponent<BlockOverlapPanel>();
			blockPanel.GetComponent<BlockOverlapPanel>().Set(block.array, Convert.ToInt16(nextQuestion["level"]));
			// GetComponentsInChildren includes the panel itself, so every object in this tree
			// moves to the GameUI layer.
			var children = blockPanel.transform.GetComponentsInChildren<Transform>();
			foreach(var a in children)
            {
				a.gameObject.layer = LayerMask.NameToLayer("GameUI");
            }

			for (int i = 0; i < 2; i++) {
				// Both question panels start at the same spot, with the second 0.01 further on z,
				// so they line up when overlaid.
				questionPanel[i] = Instantiate((Resources.Load(Const.DirPath.GAMEASSETS_DIR_PATH + "BlockOverlap/Prefabs/blockpanel") as GameObject), new Vector3(0, -1f, 0.01f * i), Quaternion.identity);
				questionPanel[i].name = "questionPanel" + i;
				questionPanel[i].transform.SetParent(questionRoom.transform);
				questionPanel[i].transform.localScale = Vector3.one;
				questionPanel[i].AddComponent<BlockOverlapQuestionPanel>();
				questionPanelComponent[i] = questionPanel[i].GetComponent<BlockOverlapQuestionPanel>();
			}

            // 問題配置を変更する
			questionPanelComponent[0].Set(frostBlock, Convert.ToInt16(nextQuestion["level"]));
			questionPanelComponent[1].Set(backBlock, Convert.ToInt16(nextQuestion["level"]));

			// The question panels stay hidden until Demonstrate or Judge shows them.
			questionPanel[0].SetActive(false);
			questionPanel[1].SetActive(false);

			// 問題配置を作る
			touchPanel = Instantiate((Resources.Load(Const.DirPath.GAMEASSETS_DIR_PATH + "BlockOverlap/Prefabs/blockpanel") as GameObject), new Vector3(0, -1f, 0), Quaternion.identity);
			touchPanel.name = "touchPanel";
			touchPanel.transform.SetParent(questionRoom.transform);
			touchPanel.transform.localScale = Vector3.one;
			touchPanel.AddComponent<BlockOverlapTouchPanel>();
			touchPanelComponent = touchPanel.GetComponent<BlockOverlapTouchPanel>();

			// 問題配置を変更する
			touchPanelComponent.Set(overlap, Convert.ToInt16(nextQuestion["level"]));

			// 問題を再生する
			if (Convert.ToBoolean(nextQuestion["is_hint"]))
				StartCoroutine(Demonstrate());
		}

        public override void Hint()
        {
            base.Hint();

			// Rebuilds the front grid from nextQuestion and pads it with a zero border, so
			// ShowOutLine can read every neighbour of an edge cell without going out of range. The
			// outline is drawn only on the first question panel and the touch panel.
			List<object> front = nextQuestion["front"] as List<object>;
			int[][] frostBlock = new int[front.Count][];
			for (int i = 0; i < front.Count; i++)
			{
				List<object> rowData = front[i] as List<object>;
				int[] row = new int[rowData.Count];
				for (int j = 0; j < rowData.Count; j++)
				{
					row[j] = Convert.ToInt16(rowData[j]);
				}
				frostBlock[i] = row;
			}

			questionPanelComponent[0].ShowOutLine(AddZero(frostBlock));
			touchPanelComponent.ShowOutLine(AddZero(frostBlock));
		}

		public void OnTouch()
		{
			// Enables the button animator only on the first selection. Later calls do nothing
			// until OnTouchActive resets hasTouched.
			if (!hasTouched) {
				hasTouched = true;
				buttonAnimator.enabled = true;
			}
		}

		public void OnTouchActive(bool isActivePanel)
		{
			if (isActivePanel) {
				panelActiveCounter += 1;
				OnTouch();
			} else {
				// Deselecting never drives the count below zero, so an extra deselect report
				// leaves it at zero.
				panelActiveCounter = (panelActiveCounter > 0) ? panelActiveCounter - 1 : 0;
			}

			// When no cells remain selected, the button stops animating and the next selection
			// starts it again. Example: selecting two cells brings the count to 2, deselecting
			// both brings it to 0, and the animator is disabled.
			if (panelActiveCounter <= 0) {
				hasTouched = false;
				buttonAnimator.enabled = false;
			}

		}

		public void Submit()
		{
			isAnswering = true;
			//ボタンを押下扱いにする
			this.OnClickAnswer();

			Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_SUBMIT);
			// 回答
			isSeikai = CheckIsEqual(answer, touchPanelComponent.GetClickedStatus());
			
			StartCoroutine(Judge());
		}

		/// <summary>問題再生の演出</summary>
		private IEnumerator Demonstrate()
		{
			// Moves the two shapes 1.75 to either side, then shows them opaque while the touch
			// panel is hidden.
			questionPanel[0].transform.position += new Vector3(-1.75f, 0, 0);
			questionPanel[1].transform.position += new Vector3(1.75f, 0, 0);
			questionPanel[0].SetActive(true);
			questionPanel[1].SetActive(true);
			touchPanel.SetActive(false);
			// 背景の色を変えておく(前で見えないようにする)
			questionPanelComponent[0].SetTransparent(false);
			questionPanelComponent[1].SetTransparent(false);
			// 再生スピードを調整
			float speed = 1f;
			float speed_SE = 0.7f;
			// Levels above 5 play the merge faster. Example: at level 10 the move takes 0.5 s, the
			// sound plays at 0.3 s and the swap comes 0.4 s later, 0.7 s in total. At level 5 or
			// below these are 1 s, 0.7 s and 1.2 s in total.
			if (Convert.ToInt16(nextQuestion["level"]) > 5) {
				speed = 0.5f;
				speed_SE = 0.3f;
			}

            //初回は少し長めに待たせる
			if (isFirstQuestion) {
				// 問題開始前の待機時間
				yield return new WaitForSeconds(4.0f);
			}
			
			// ブロックを重ねる
			iTween.MoveTo(questionPanel[0], iTween.Hash("x", 0, "time", speed, "easetype", "easeInCubic"));
			iTween.MoveTo(questionPanel[1], iTween.Hash("x", 0, "time", speed, "easetype", "easeInCubic"));
			yield return new WaitForSeconds(speed_SE);
			Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_BLOCK_KASANARU);
			// Waits out the rest of the tween plus 0.2 s, so the touch panel appears only after
			// the panels have met.
			yield return new WaitForSeconds(speed + 0.2f - speed_SE);
			// 問題を隠して、回答用パネルを表示
			questionPanel[0].SetActive(false);
			questionPanel[1].SetActive(false);
			touchPanel.SetActive(true);
			questionPanelComponent[0].SetTransparent(true);
			questionPanelComponent[1].SetTransparent(true);
		}

		/// <summary>答えの確認の演出</summary>
		private IEnumerator Judge()
		{
			// 問題を表示して演出の準備
			questionPanel[0].SetActive(true);
			questionPanel[1].SetActive(true);

			touchPanel.SetActive(false);
			// 背景の透明度を上げておく(前で見えないようにする)
			questionPanelComponent[0].SetTransparent(false);
			questionPanelComponent[1].SetTransparent(false);

			// 選択した部分を表示する
			questionPanelComponent[0].ShowSelected(touchPanelComponent.GetClickedStatus());
			questionPanelComponent[1].ShowSelected(touchPanelComponent.GetClickedStatus());


			// ランプを表示する
			for (int i = 0; i < answer.Length; i++) {
				for (int j = 0; j < answer[i].Length; j++) {
					if (answer[i][j] == 1) {
						Transform unitQ1 = questionPanel[0].transform.Find("unit" + i + "_" + j);
						Transform unitQ2 = questionPanel[1].transform.Find("unit" + i + "_" + j);
						GameObject holder1 = Instantiate(unitQ1.Find("sprite").gameObject, unitQ1);
						GameObject holder2 = Instantiate(unitQ2.Find("sprite").gameObject, unitQ2);
						holder1.transform.localPosition = new Vector3(holder1.transform.localPosition.x, holder1.transform.localPosition.y, 0.2f);
						holder2.transform.localPosition = new Vector3(holder2.transform.localPosition.x, holder2.transform.localPosition.y, 0.2f);
						holder1.transform.localScale = new Vector3(3.1f, 3.1f, 3.1f);
						holder2.transform.localScale = new Vector3(3.1f, 3.1f, 3.1f);
						holder1.GetComponent<SpriteRenderer>().color = new Color(232f / 255f, 226f / 255f, 5f / 255f);
						holder2.GetComponent<SpriteRenderer>().color = new Color(232f / 255f, 226f / 255f, 5f / 255f);
					}
				}
			}

			// 回答の時間
			if (isSeikai)
			{
				yield return new WaitForSeconds(0.2f);
			}
			else
			{
				yield return new WaitForSeconds(0.5f);
			}
			float distance = 1.75f;
			
			// Taller grids spread further apart. Example: 2 rows stay at 1.75, 3 rows give 2.25
			// and 4 rows give 1.75 + 2 × 0.5 = 2.75.
			if (answer.Length >= 3)
			{
				distance += (answer.Length - 2) * 0.5f;
			}
			iTween.MoveTo(questionPanel[0], iTween.Hash("x", -distance, "time", 1f));
			iTween.MoveTo(questionPanel[1], iTween.Hash("x", distance, "time", 1f));
			yield return new WaitForSeconds(0.1f);
			Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_BLOCK_HANARERU);
			yield return new WaitForSeconds(0.4f);
			// The verdict is passed on only after the panels have parted and the separation sound
			// has played.
			yield return base.SubmitAnswer(isSeikai);
		}

		/// <summary>二つの配列の中身が一致するかどうか</summary>
		/// <param name="p">正解</param>
		/// <param name="q">選択状態</param>
		/// <returns></returns>
		private bool CheckIsEqual(int[][] p, int[][] q)
		{
			// Rows are counted from p and columns from q, so both grids must have the same shape.
			// The first differing cell returns false, and an empty p returns true.
			int rows = p.Length;
			for (int i = 0; i < rows; i++) {
				int columns = q[i].Length;
				for (int j = 0; j < columns; j++) {
					if (p[i][j] != q[i][j]) {
						return false;
					}
				}
			}
			return true;
		}

		private int[][] AddZero(int[][] original)
		{
			// Returns a grid two larger in each direction, with the original copied one cell in
			// from every edge and zeros around it. Example: a 2×3 grid becomes 4×5, and
			// original[0][0] lands at [1][1].
			int tate = original.Length + 2;
			int yoko = original[0].Length + 2;
			int[][] tempArray = new int[tate][];
			for (int i = 0; i < tate; i++)
			{
				tempArray[i] = new int[yoko];
				tempArray[i][0] = 0;
				tempArray[i][yoko - 1] = 0;
			}

			for (int i = 0; i < yoko; i++)
			{
				tempArray[0][i] = 0;
				tempArray[tate - 1][i] = 0;
			}

			for (int i = 1; i < tate - 1; i++)
			{
				for (int j = 1; j < yoko - 1; j++)
				{
					tempArray[i][j] = original[i - 1][j - 1];
				}
			}

			return tempArray;
		}

	}
}

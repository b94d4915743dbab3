/*
 * Runs a puzzle round in which coloured pieces are dragged onto the free cells of a square board.
 * LoadQuestion clears the previous board and pieces, builds board cells from the "board" rows and
 * builds one piece per "block" entry. Up to four pieces are placed in fixed layouts and may be
 * turned at random, and OnStartedGame then spins each piece a further quarter turn. CheckFit
 * decides whether all of a piece's blocks sit on free drop cells and claims those cells.
 * CheckAnswer passes only when every piece reports isFit, and it locks input while it checks.
 */
namespace Games.CombineBlocks
{
	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.UI;

	public class CombineBlocksController : IGameController
	{
		[SerializeField] private GameObject board = null;
		[SerializeField] private GridLayoutGroup boardGridLayout = null;
		[SerializeField] private GridLayoutGroup dragParentLayout = null;
		[SerializeField] private GameObject dragPlace = null;

		[SerializeField] private GameObject block = null;
		[SerializeField] private GameObject dropFloor = null;
		[SerializeField] private GameObject draggableBlocksPrefab = null;
		[SerializeField] private GameObject empty = null;

		[SerializeField] private Sprite red = null;
		[SerializeField] private Sprite blue = null;
		[SerializeField] private Sprite yellow = null;
		[SerializeField] private Sprite green = null;

		public float cellSize;

		private IList<GameObject> dragList;
		private Transform targetDrop;

		private bool isAnswering;

		private IList<Vector3> blockPosition1 = new List<Vector3>()
		{
			new Vector3(0, 0, 0),
		};

		private IList<Vector3> blockPosition2 = new List<Vector3>()
		{
			new Vector3(0, 180, 0),
			new Vector3(0, -180, 0),
		};

		private IList<Vector3> blockPosition3 = new List<Vector3>()
		{
			new Vector3(0, 300, 0),
			new Vector3(0, 0, 0),
			new Vector3(0, -300, 0),
		};

		private IList<Vector3> blockPosition4 = new List<Vector3>()
		{
			new Vector3(-175, 175, 0),
			new Vector3(120, 175, 0),
			new Vector3(-175, -175, 0),
			new Vector3(120, -175, 0),
		};

		public override void LoadQuestion(Dictionary<string, object> question)
		{
			// Unity's Destroy takes effect at the end of the frame, so the old children still
			// exist while the new ones are built.
			this.DestroyPreviousObjects();
			base.LoadQuestion(question);
			this.isAnswering = false;
			// Both builders read this.nextQuestion rather than their parameter.
			this.MakeBoard(question);
			this.MakeDragBlocks(question);
		}

		//問題のスタート
		public override void OnStartedGame()
		{
			base.OnStartedGame();
			//パズル開始時に回転を始める
			for (var i = 0; i < this.dragList.Count; i++)
			{
				iTween.RotateTo(this.dragList[i], iTween.Hash(new object[]
				{
					"z", this.dragList[i].transform.localEulerAngles.z - 90,
					"time", 1.0f,
				}));
			}
		}


		private void DestroyPreviousObjects()
		{
			foreach (Transform child in this.board.transform)
			{
				GameObject.Destroy(child.gameObject);
			}

			foreach (Transform child in this.dragPlace.transform)
			{
				GameObject.Destroy(child.gameObject);
			}
		}

		//ボードの作成メソッド
		private void MakeBoard(Dictionary<string, object> question)
		{
			// Rows are comma-separated strings, and the row count is also used as the column
			// count, so the board is square; for example, rows "1,0,0", "0,0,1" and "1,0,0" make a
			// 3 by 3 board.
			var boardData = this.nextQuestion["board"] as List<object>;
			IList<string> boardArray = new List<string>();
			var numOfColumn = boardData.Count;

			//ボードのマス目をセットアップ
			this.SetUpCells(numOfColumn);

			//配列にデータを追加
			for (var i = 0; i < numOfColumn; i++)
			{
				var cellNums = boardData[i].ToString().Split(',');
				for (var j = 0; j < numOfColumn; j++)
				{
					boardArray.Add(cellNums[j]);
				}
			}

			//ボードを作成
			for (var i = 0; i < boardArray.Count; i++)
			{
				// A "1" becomes a fixed block and a "0" a free drop cell; any other value creates
				// nothing, so later cells move back one slot in the grid layout.
				GameObject board = null;
				//ボードのプレハブを作成
				if (boardArray[i].Equals("1"))
				{
					board = GameObject.Instantiate(this.block);
					// Fixed board blocks lose their CombineBlocksBlock, so the pointer entering
					// them never sets a pressed child.
					GameObject.Destroy(board.GetComponent<CombineBlocksBlock>());
				}
				else if (boardArray[i].Equals("0"))
				{
					board = GameObject.Instantiate(this.dropFloor);
					board.GetComponent<CombineBlocksDrop>().SetMainController(this);
				}

				//生成したボードをGridbBoardの子オブジェクトにする
				if (board != null)
				{
					board.transform.SetParent(this.board.transform, false);
				}
			}
		}

		//ボードのサイズをセット
		private void SetUpCells(int boardSize)
		{
			// Example: a board 600 wide with 4 columns gives cells of 150 and drop colliders of
			// 135 by 135.
			this.cellSize = this.board.GetComponent<RectTransform>().sizeDelta.x / boardSize;
			var cellVector2 = new Vector2(this.cellSize, this.cellSize);
			this.boardGridLayout.cellSize = cellVector2;
			this.boardGridLayout.constraintCount = boardSize;
			this.dropFloor.GetComponent<BoxCollider2D>().size = cellVector2 * 0.9f;
			// The drag layout uses the same cell size and column count, so a piece's blocks line
			// up with the board cells.
			this.dragParentLayout.cellSize = cellVector2;
			this.dragParentLayout.constraintCount = boardSize;
		}

		//問題用ブロックを生成して座標をセットするメソッド
		private void MakeDragBlocks(Dictionary<string, object> question)
		{
			//ブロックの情報を取得
			var blocks = this.nextQuestion["block"] as List<object>;
			IList<string> blocksArray = new List<string>();

			//ブロックのデータをリストに格納
			var rotateFirst = System.Convert.ToBoolean(this.nextQuestion["rotate_first"]);
			// Each inner list is joined with a trailing comma, so [1,1,0,1] becomes "1,1,0,1,".
			// Its split ends in an empty entry that matches neither "1" nor "0" and adds nothing.
			for (var i = 0; i < blocks.Count; i++)
			{
				var numData = blocks[i] as List<object>;
				var dataList = string.Empty;

				for (var j = 0; j < numData.Count; j++)
				{
					dataList += numData[j] + ",";
				}

				blocksArray.Add(dataList);
			}


			IList<Vector3> blockPosition = null;

			//ブロックの数に合わせて、上で宣言したブロックを入れるようのリストを決定する
			switch (blocksArray.Count)
			{
			// Only a count of one to four pieces picks a layout; any other count leaves
			// blockPosition null.
			case 1:
				blockPosition = this.blockPosition1;
				break;
			case 2:
				blockPosition = this.blockPosition2;
				break;
			case 3:
				blockPosition = this.blockPosition3;
				break;
			case 4:
				blockPosition = this.blockPosition4;
				break;
			}

			//ドラッグ＆ドロップするもの
			this.dragList = new List<GameObject>();
			// A fresh list is built for each question, and PickBlockSpite removes each colour it
			// hands out, so the pieces in one question get different colours.
			List<Sprite> sprites = new List<Sprite>()
			{
				this.red,
				this.blue,
				this.green,
				this.yellow,
			};
			for (var i = 0; i < blocksArray.Count; i++)
			{
				this.dragList.Add(GameObject.Instantiate(this.draggableBlocksPrefab));
				this.dragList[i].transform.SetParent(this.dragPlace.transform, false);
				this.dragList[i].GetComponent<RectTransform>().localPosition = blockPosition[i];
				var drag = this.dragList[i].GetComponent<CombineBlocksDrag>();
				drag.SetMainController(this);
				var numData = blocksArray[i].Split(',');
				var block = this.PickBlockSpite(sprites);

				for (var j = 0; j < numData.Length; j++)
				{
					GameObject column = null;

					//ドラッグするブロックのプレハブを作成
					if (numData[j].Equals("1"))
					{
						column = GameObject.Instantiate(this.block);
						column.GetComponent<CombineBlocksBlock>().SetDragController(drag);
						column.GetComponent<Image>().sprite = block;
					}
					else if (numData[j].Equals("0"))
					{
						column = GameObject.Instantiate(this.empty);
					}

					//生成したカラムをGridb列の子オブジェクトにする
					if (column != null)
					{
						column.transform.SetParent(this.dragList[i].transform, false);
					}
				}

				//ブロックの初期角度をランダムにする処理
				if (rotateFirst)
				{
					// Integer Random.Range excludes its maximum, so this is 1 or 2, a turn of -90
					// or -180 degrees. The count is passed on so that the piece's own angle table
					// starts from the matching angle.
					var rotationTimes = Random.Range(1, 3);
					var rotationDegree = rotationTimes * -90;
					this.dragList[i].transform.Rotate(0, 0, rotationDegree);
					this.dragList[i].GetComponent<CombineBlocksDrag>().SetInitialRotationTimes(rotationTimes);
				}
			}
		}

		private Sprite PickBlockSpite(List<Sprite> blockSprites)
		{
			if (blockSprites.Count <= 0)
			{
				return null;
			}
			// Picks an index from 0 to Count - 1 and removes that sprite, so an empty list gives
			// null.
			var spriteNum = Random.Range(0, blockSprites.Count);
			var sprite = blockSprites[spriteNum];
			blockSprites.RemoveAt(spriteNum);
			return sprite;
		}

		//指定された座標にブロックをドロップできるか判定するメソッド
		public bool CheckFit(Transform draggingBlocks, Transform dropTarget)
		{
			if (draggingBlocks == null)
			{
				return false;
			}
			var pressedChild = draggingBlocks.GetComponent<CombineBlocksDrag>().GetPressedChild();
			var rayMag = 10f;
			var numOfBlocks = 0;
			var numOfDrops = 0;
			IList<CombineBlocksDrop> dropObjects = new List<CombineBlocksDrop>();
			CombineBlocksDrop finalDrop = null;
			// Only clones of the block prefab count, matched by the "(Clone)" suffix Unity adds
			// when instantiating, so empty spacers are skipped.
			foreach (Transform child in draggingBlocks)
			{
				//子オブジェクトがブロックであり、子オブジェクトに対してレイを飛ばす
				if (child.gameObject.name.Equals(this.block.name + "(Clone)"))
				{
					numOfBlocks++;
					var ray = new Ray(child.position, new Vector3(0f, 0f, -1f));
					var hit = Physics2D.Raycast(ray.origin, ray.direction, rayMag);
					//押した子オブジェクトであり、周りに他のブロックがある場合は、クリックまたはドロップを外で停止させる
					if (child.Equals(pressedChild) && !dropTarget.Equals(hit.transform))
					{
						// The pressed block must be over dropTarget itself; otherwise the fit is
						// refused before any cell is claimed.
						return false;
					}
					//レイが準備されていたら、ドロップ可能か判定し、可能性なら配置
					if (hit)
					{
						finalDrop = hit.transform.GetComponent<CombineBlocksDrop>();
						if (finalDrop.canPlace)
						{
							numOfDrops++;
							dropObjects.Add(finalDrop);
						}
					}
				}
			}
			// Example: a piece of three blocks fits only when all three land on drop cells with
			// canPlace true, and those cells are then marked taken. Two out of three changes
			// nothing and returns false. finalDrop holds the last hit, so a piece that hit nothing
			// fails.
			if (numOfDrops == numOfBlocks && finalDrop != null)
			{
				foreach (CombineBlocksDrop drop in dropObjects)
				{
					drop.canPlace = false;
				}
				return true;
			}

			return false;
		}

		public bool IsAnswering()
		{
			return this.isAnswering;
		}

		public bool CheckAnswer()
		{
			// Set before checking so that the drag handlers ignore input; it stays true only when
			// every piece fits.
			this.isAnswering = true;
			for (var i = 0; i < this.dragList.Count; i++)
			{
				if (!this.dragList[i].GetComponent<CombineBlocksDrag>().isFit)
				{
					this.isAnswering = false;
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Runs the base class answer handling, then waits on its SubmitAnswer coroutine.
		/// </summary>
		public IEnumerator SubmitAns(bool isAnsCorrect)
		{
			OnClickAnswer();

			yield return SubmitAnswer(isAnsCorrect);
		}
	}
}

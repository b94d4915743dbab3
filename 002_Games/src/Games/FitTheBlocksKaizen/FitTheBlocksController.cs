using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Games.FitTheBlocksKaizen
{
	/// <summary>
	/// Builds the board and shape at run time from the question, so any square board size works.
	/// </summary>
	public class FitTheBlocksController : IGameController
	{
		[SerializeField]
		private RectTransform boardBlocksRect;
		[SerializeField]
		private GridLayoutGroup boardBlocksLayout;
		[SerializeField]
		private RectTransform dragStartPlaceRect;
		[SerializeField]
		private RectTransform dragBlocksParent;
		[SerializeField]
		private Transform blocks;
		[SerializeField]
		private Transform blocks180Degree; // As a parent for block objects rotated 180 degree
		[SerializeField]
		private GameObject boardBlockPrefab; // Block for board
		[SerializeField]
		private GameObject dropFloorPrefab; // Prefab for a dropPlace in board
		[SerializeField]
		private GameObject dragBlockPrefab; // Block for b lock
		[SerializeField]
		private GameObject EmptyPrefab; // Blank

		//  Buttons
		public Button rotateButtonLeft; // Button for left-hand rotation
		public Button rotateButtonRight; // Button for right-hand rotation
		public Button flipButton; // Button for flipping

		private int boardSize; // you can decide n*n board by this variable
		private Vector2 cellSize; // For adjustment rect of block and collider of recttransform size

		public bool isFlipped; // For Flip-Function
		// You must rotate one block because the block has been moved to another place when the block fit into the board to do fadein effects
		// So you should tell the value of a rotation
		private int blockRotationZ;
		private int blockRotationY;

		private static bool isAnswering; // While animating after answering this value is true, and you can't other operation with this value

		// For initializing
		public override void LoadQuestion(Dictionary<string, object> question)
		{
			// The old question is cleared first, because the board and shape are rebuilt by adding
			// children rather than reusing them.
			ResetPrevioudQuestion();

			base.LoadQuestion(question);

			InstantiateBoardBlocks();
			InstantiateDragBlocks();
			isAnswering = false;
			EnableButtons();
		}

		private void ResetPrevioudQuestion()
		{
			// The drag parent may have been moved onto the board by the last correct drop, so it
			// goes back under the start place with no rotation.
			dragBlocksParent.SetParent(dragStartPlaceRect);
			dragBlocksParent.localPosition = Vector3.zero;
			dragBlocksParent.localEulerAngles = Vector3.zero; // It turns into the position after the animation
			dragBlocksParent.GetComponent<FitTheBlocksDrag>().isFit = false;

			blockRotationY = 0;
			isFlipped = false;

			foreach (Transform child in boardBlocksRect)
			{
				// Destroy takes effect at the end of the frame, so the old children still exist
				// while the new ones are added.
				Destroy(child.gameObject);
			}

			foreach (Transform child in blocks)
			{
				Destroy(child.gameObject);
			}

			foreach (Transform child in blocks180Degree)
			{
				Destroy(child.gameObject);
			}
		}

		private void InstantiateBoardBlocks()
		{
			IList<System.Object> boardQuestion = nextQuestion["board"] as List<System.Object>;
			// The board list must hold a perfect square count; 16 entries make a 4x4 board, with
			// cells of width/4 by height/4.
			boardSize = (int)Math.Sqrt(boardQuestion.Count);
			cellSize = new Vector2(boardBlocksRect.rect.width / (float)boardSize, boardBlocksRect.rect.height / (float)boardSize);
			boardBlocksLayout.constraintCount = boardSize;
			boardBlocksLayout.cellSize = cellSize;

			for (int i = 0; i < boardQuestion.Count; i++)
			{
				GameObject boardObj = null;
				int shouldFillBlock = Convert.ToInt16(boardQuestion[i]);
				if (shouldFillBlock == 1)
				{
					boardObj = Instantiate(boardBlockPrefab);
				}
				else
				{
					boardObj = Instantiate(dropFloorPrefab);
					// It should inject mainController for communication.
					boardObj.GetComponent<FitTheBlocksDrop>().SetMainController(this);
					boardObj.GetComponent<BoxCollider2D>().size = cellSize;
				}
				boardObj.transform.SetParent(boardBlocksRect, false);
			}
		}

		private void InstantiateDragBlocks()
		{
			IList<System.Object> blockQuestion = nextQuestion["shape"] as List<System.Object>;
			// Prefab for block is same but change color when level up
			int levelNum = Convert.ToInt32(nextQuestion["level"]);
			Color blockColor = GetBlockColor(levelNum);

			Transform parentForBlocks = null;
			// The shape is built twice with the same layout: once facing forward and once turned
			// 180 degrees about y, so one side shows whichever way it is flipped.
			for (int j = 0; j < 2; j++)
			{
				if (j == 0)
				{ // For generating block objects
					parentForBlocks = blocks;
				}
				else
				{ // For generating block objects rotated 180 degree
					parentForBlocks = blocks180Degree;
				}

				GridLayoutGroup param = parentForBlocks.GetComponent<GridLayoutGroup>();
				// The shape uses the board's column count and cell size, so the shape list should
				// have as many entries as the board.
				param.constraintCount = boardSize;
				param.cellSize = cellSize;

				FitTheBlocksDrag dragController = dragBlocksParent.GetComponent<FitTheBlocksDrag>();
				dragController.SetMainController(this);
				for (int i = 0; i < blockQuestion.Count; i++)
				{
					int isShouldFillBlock = Convert.ToInt16(blockQuestion[i]);
					GameObject board;
					if (isShouldFillBlock == 1)
					{
						board = Instantiate(dragBlockPrefab);
						board.GetComponent<Image>().color = blockColor;
						board.GetComponent<FitTheBlocksBlock>().SetDragController(dragController);
						if (j == 1)
						{
							//this object is needed to be rotated in 180 degree
							board.transform.Rotate(new Vector3(0, 180, 0));
						}
					}
					else
					{
						board = Instantiate(EmptyPrefab);
					}
					board.transform.SetParent(parentForBlocks, false);
				}

			}
			// This rotation of variable blockRotationZ is needed because rotation should be same as block's rotative angle
			blockRotationZ = RandomRotation();
			dragBlocksParent.transform.Rotate(new Vector3(0, 0, blockRotationZ));
		}
		//ブロックの回転角度をランダムに決める。
		private int RandomRotation()
		{
			int[] angles = { 0, 90, 180, 270 };
			return angles[UnityEngine.Random.Range(0, angles.Length)];
		}

		// As for FitTheBlocksBlock
		public bool CheckFit()
		{
			// Tests only the forward set of blocks, casting a 5-unit ray from each filled cell to
			// look for a drop collider.
			Transform activeChild = dragBlocksParent.GetComponent<FitTheBlocksDrag>().GetActiveChild();
			float margin = 5f;
			int blocksCount = 0, blocksFitCount = 0;
			FitTheBlocksDrop activeDropController = null;
			foreach (Transform child in blocks)
			{
				// Empty placeholders are skipped by name; a renamed prefab clone would stop being
				// counted.
				if (child.gameObject.name.Equals(dragBlockPrefab.name + "(Clone)")) // Clone is added to the prefab's name in runtime
				{
					blocksCount++;
					Vector3 direction = new Vector3(0, 0, -1); // The rotation of the rect is zero as a result 
					Ray ray = new Ray(child.position, direction);
					RaycastHit2D hit = Physics2D.Raycast(ray.origin, ray.direction, margin);
					Debug.DrawRay(ray.origin, ray.direction * margin, Color.green, 3f, false);
					if (hit)
					{
						activeDropController = hit.transform.GetComponent<FitTheBlocksDrop>();
						blocksFitCount++;
					}

					// Stores the active block's offset on the cell it hit, so the drop can align
					// the shape with that cell.
					if (child == activeChild && hit && activeDropController != null)
					{
						activeDropController.SetActiveChildLocalPosition(child.localPosition);
					}
				}
			}
			// Every filled block must be over an open cell; zero filled blocks fail the check
			// because nothing was hit.
			if (blocksFitCount == blocksCount && activeDropController != null)
			{
				return true;
			}
			return false;
		}

		// The command for fade off to moving to next question from FitTheBlocksDrop.cs
		public IEnumerator GoToNextQuestion()
		{
			// Set first so drags and EnableButtons are refused while the answer animation runs.
			isAnswering = true;
			OnClickAnswer();
			DisableButtons();
			yield return SubmitAnswer(true, null);
		}

		//To check whether this game is animating or not
		public bool IsAnswering()
		{
			return isAnswering;
		}

		// Return color stored in ColorPalette with level
		private Color GetBlockColor(int levelNum)
		{
			Color color;
			switch (levelNum)
			{
				//3x3
				case 5:
				case 10:
				case 15:
					color = ColorPalatte.Turquoise;
					break;

				//4x4
				case 30:
					color = ColorPalatte.LightGreen;
					break;

				//5x5
				case 50:
					color = ColorPalatte.Orange;
					break;

				//6x6
				case 70:
					color = ColorPalatte.DarkRed;
					break;

				default:
					color = ColorPalatte.DarkRed;
					break;
			}
			return color;
		}

		// ブロックを左右回転させる
		// left..左回転、right..右回転
		public void Rotate(bool left)
		{
			Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_KAITEN, false);
			StartCoroutine("Rotator", left);
		}

		public IEnumerator Rotator(bool left)
		{
			flipButton.interactable = false;
			// A flipped block reverses direction, so left adds 90 degrees unflipped and subtracts
			// 90 degrees when flipped.
			if ((left && !isFlipped) || (!left && isFlipped))
			{ // 反転がない時は左回転ならプラス回転、反転中はマイナス回転
				blockRotationZ += 90;
			}
			else
			{ 
				blockRotationZ -= 90;
			}　　
			if (blockRotationZ <= -360 || blockRotationZ >= 360)
			{
				blockRotationZ = 0;
			}
			float timeToRotate = 0.8f;
			iTween.RotateTo(dragBlocksParent.gameObject, iTween.Hash("z", blockRotationZ, "time", timeToRotate));
			yield return new WaitForSeconds(timeToRotate);
			flipButton.interactable = true;
		}

		// ブロックを反転させる
		public void Flip()
		{
			Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_KAITEN, false);
			StartCoroutine("Flipper");
		}

		public IEnumerator Flipper()
		{
			// All buttons are off during a flip so the y tween is not interrupted and isFlipped
			// stays consistent.
			DisableButtons();
			blockRotationY -= 180;
			if (blockRotationY <= -360)
			{
				blockRotationY = 0;
			}
			isFlipped = !isFlipped;
			float timeToFlip = 0.4f;
			iTween.RotateTo(dragBlocksParent.gameObject, iTween.Hash("y", blockRotationY, "islocal", true, "time", timeToFlip));
			yield return new WaitForSeconds(timeToFlip);
			EnableButtons();
		}

		// 問題正解の時と反転中にこれを呼ぶ
		// ボタン使えないようにしているだけ
		private void DisableButtons()
		{
			rotateButtonLeft.interactable = false;
			rotateButtonRight.interactable = false;
			flipButton.interactable = false;
		}

		// 問題ロード時と反転し終わったら呼ぶ
		// ボタン使えるようにしているだけ
		private void EnableButtons()
		{
			if (isAnswering)
			{
				return;
			}
			rotateButtonLeft.interactable = true;
			rotateButtonRight.interactable = true;
			flipButton.interactable = true;
		}
	}
}

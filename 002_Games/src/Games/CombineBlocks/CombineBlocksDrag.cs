/*
 * Moves one puzzle piece with the pointer. A tap on a piece still in its starting area turns it a
 * quarter turn, and a drag lifts it, enlarged and half transparent, with the pressed block kept
 * under the finger. Start records the parent and position the piece returns to, and a drag that
 * ends with isFit false sends it back at small scale. Dragging a piece that has left that parent
 * first frees the board cells it held. Begin-drag and drag steps do nothing while the controller
 * reports IsAnswering.
 */
namespace Games.CombineBlocks
{
	using System.Collections;
	using UnityEngine;
	using UnityEngine.EventSystems;

	public class CombineBlocksDrag : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerClickHandler, IPointerDownHandler
	{
		[SerializeField] private RectTransform rect = null;
		[SerializeField] private RectTransform boardRect = null;
		[SerializeField] private CanvasGroup canvasGroup = null;

		[SerializeField] private Camera mainCamera = null;
		[SerializeField] private GameObject block = null;

		public bool isFit;

		/// <summary>
		/// 0.4 is the resting scale in the drag area and 1 is the scale while dragging.
		/// </summary>
		private float blockScale = 0.4f;

		private Transform canvas;
		private Vector2 originPosition;
		private Vector2 pointerPosition;
		private Vector2 tapRelativeDistance;

		private Transform pressedChild;
		private Transform originParent;
		private RectTransform dragParentRect;

		private bool draggingIsEmpty;
		private int rotationTimes;
		/// <summary>
		/// Target z angle for rotationTimes % 4: values 0, 1, 2 and 3 give 0, -90, 180 and 90
		/// degrees.
		/// </summary>
		private int[] rotationAngles = new int[4] {0, -90, 180, 90,};

		//パズルマネージャが格納されたゲームオブジェクト
		private CombineBlocksController mainController;

		//========================================================
		// Unityのライフサイクル
		//========================================================

		private void Start()
		{
			//キャンバスー＞プレハブリストー＞プレハブ　となるように
			this.canvas = this.transform.parent.parent;
			// Cached once, so the parent at start stays the home parent even after the piece is
			// moved onto the board.
			this.dragParentRect = this.transform.parent.GetComponent<RectTransform>();
			this.originParent = this.transform.parent;
			this.originPosition = this.rect.localPosition;
		}

		//========================================================
		// MainControllerにドラッグ基盤クラスのインスタンスをセット
		//========================================================

		public void SetMainController(CombineBlocksController controller)
		{
			this.mainController = controller;
		}

		//========================================================
		// ドラッグした子オブジェクトをセット
		//========================================================

		public void SetPressedChild(Transform child)
		{
			this.pressedChild = child;
		}

		//========================================================
		// 初期段階での回転回数をセット
		//========================================================

		public void SetInitialRotationTimes(int num)
		{
			this.rotationTimes = num;
		}

		//========================================================
		// クリックした場合のメソッド
		//========================================================

		public void OnPointerDown(PointerEventData pointerEventData)
		{
			//ドロップ判定が始まった時は動かないように
			if (this.mainController.IsAnswering())
			{
				return;
			}
		}

		//ドラッグ開始時のメソッド
		public void OnBeginDrag(PointerEventData pointerEventData)
		{
			//ドロップ判定が始まった時は動かないように
			if (this.mainController.IsAnswering())
			{
				return;
			}
			//ドロップされたブロックを動かした場合は、ブロックの下にcanPlaceのフラグを残すように
			// (only once a drag begins: a tap leaves the piece and its cells as they are)
			if (!this.transform.parent.Equals(this.originParent))
			{
				this.RemoveCanPlaceFlag();
				// The canPlace flags are restored before re-parenting, while the piece's blocks
				// still sit over the cells they held.
				this.transform.SetParent(this.originParent, false);
			}
			Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_PIECE);
			this.blockScale = 1f;
			iTween.ScaleTo(this.gameObject, new Vector3(this.blockScale, this.blockScale, this.blockScale), 0.25f);
			// With the piece's CanvasGroup not blocking raycasts, pointer hits pass through it to
			// what lies beneath.
			this.canvasGroup.blocksRaycasts = false;
			this.canvasGroup.alpha = 0.5f;

			//ブロックを親オブジェクトにした時の処理
			foreach (Transform child in this.transform)
			{
				// Non-block children are the empty spacers, and each needs its own CanvasGroup for
				// this line.
				if (!child.name.StartsWith(this.block.name))
				{
					child.GetComponent<CanvasGroup>().blocksRaycasts = false;
				}
			}

			// Cleared at each drag start; unless something sets it before OnEndDrag, the piece
			// returns home.
			this.isFit = false;
		}

		//ドラッグ時
		public void OnDrag(PointerEventData pointerEventData)
		{
			//ドロップ判定が始まった時は動かないように
			if (this.mainController.IsAnswering())
			{
				return;
			}
			// Example: a pressed block at (100, 0) in a piece turned -90 degrees rotates to (0,
			// -100). With the pointer at (300, 200), the piece goes to (300, 300), which keeps
			// that block under the finger.
			this.rect.localPosition = (Vector3)this.GetLocalPosition(pointerEventData.position) - this.GetPressedChildLocalPosition();
		}

		//ドラッグ終了時のメソッド
		public void OnEndDrag(PointerEventData pointerEventData)
		{
			//元の位置に戻す処理
			if (!this.isFit)
			{
				this.blockScale = 0.4f;

				this.rect.localPosition = this.originPosition;
				iTween.ScaleTo(this.gameObject, new Vector3(this.blockScale, this.blockScale, 1f), 0.25f);
			}
			// Spacers get raycasts back only when the piece ended up at home; a piece left on the
			// board keeps them off.
			if (this.transform.parent.Equals(this.originParent))
			{
				foreach (Transform child in this.transform)
				{
					if (!child.name.StartsWith(this.block.name))
					{
						child.GetComponent<CanvasGroup>().blocksRaycasts = true;
					}
				}
			}
			this.canvasGroup.blocksRaycasts = true;
			this.canvasGroup.alpha = 1f;
		}

		//クリック時
		public void OnPointerClick(PointerEventData pointerEventData)
		{
			//並び替えた後は動かないように
			//回転処理
			if (this.transform.parent == this.originParent)
			{
				// Pieces placed on the board do not turn.
				this.Rotate();
			}
		}

		//ドラッグのセンターがクリックした場所にあるようにする為
		public Transform GetPressedChild()
		{
			return this.pressedChild;
		}

		public Vector3 GetPressedChildLocalPosition()
		{
			if (this.pressedChild != null)
			{
				// The child's offset is turned by the piece's rotation so it matches where the
				// child actually is.
				return this.transform.localRotation * this.pressedChild.localPosition;
			}
			else
			{
				return Vector3.zero;
			}
		}

		//========================================================
		// 配置済みのcanPlaceのフラグを除外する処理
		//========================================================

		private void RemoveCanPlaceFlag()
		{
			foreach (Transform child in this.transform)
			{
				//子オブジェクトがブロックであり、子オブジェクトに対してレイを飛ばす
				if (child.gameObject.name.StartsWith(this.block.name))
				{
					// Probes from each block's position and hands the cell under it back as free.
					var ray = new Ray(child.position, new Vector3(0f, 0f, -1f));
					var tempRayMag = 5;
					var hit = Physics2D.Raycast(ray.origin, ray.direction, tempRayMag);
					//レイが準備されていたら
					if (hit)
					{
						hit.collider.gameObject.GetComponent<CombineBlocksDrop>().canPlace = true;
					}
				}
			}
		}

		//========================================================
		// 回転処理
		//========================================================

		//回転処理
		private void Rotate()
		{
			Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_KAITEN);
			this.rotationTimes++;
			// The coroutine is started by name, so its method must keep the name Rotator.
			this.StartCoroutine("Rotator");
		}

		private IEnumerator Rotator()
		{
			// Example: the third tap from zero gives rotationTimes 3 and a target of 90 degrees,
			// reached over 0.8 seconds.
			iTween.RotateTo(this.gameObject, iTween.Hash(new object[]
			{
				"z", this.rotationAngles[this.rotationTimes % 4],
				"time", 0.8f,
			}));
			yield return new WaitForSeconds(0.8f);
		}

		public Vector2 GetLocalPosition(Vector2 screenPoint)
		{
			var localPoint = Vector2.zero;
			// Converts the screen point into the drag parent's local space through mainCamera.
			RectTransformUtility.ScreenPointToLocalPointInRectangle(this.dragParentRect, screenPoint, this.mainCamera, out localPoint);
			return localPoint;
		}
	}
}

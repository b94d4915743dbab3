/*
 * Turns pointer down, drag and release into one press-drag-release sequence for the ladybug
 * controller, ignoring all input while the player is moving. checker is 0 after a press, 1 after a
 * forwarded drag, and 2 after a forwarded release.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Games.LadybugMaze
{
	/// <summary>
	/// マウスクリック系のイベントを管理する
	/// </summary>
	public class ClickHandler : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler
	{
		/// <summary>てんとうむしコントローラー</summary>
		[SerializeField] private LadybugMazeController ladybug;
		/// <summary>自キャラ</summary>
		[SerializeField] private LadybugMazePlayer player;
		/// <summary>離した回数制限用</summary>
		private int checker = -1;
		/// <summary>初回だけ飛ばされるのを防止するための処理</summary>
		private bool isFirst = true;

		/// <summary>
		/// マウスを押したとき
		/// </summary>
		/// <param name="data">ポインターイベント</param>
		public void OnPointerDown(PointerEventData data)
		{
			// 移動中チェック
			if (this.isMovingCheck()) {
				return;
			}
			checker = 0;

			ladybug.MouseDown();

			isFirst = true;
		}

		/// <summary>
		/// マウスを押したままドラッグさせたとき
		/// </summary>
		/// <param name="data">ポインターイベント</param>
		public void OnDrag(PointerEventData data)
		{
			// 移動中チェック
			if (this.isMovingCheck()) {
				return;
			}

			// Once released, further drag events are ignored until the next press.
			if (checker == 2) return;

			if (isFirst && checker != 0) return;

			ladybug.MouseDrag();
			checker = 1;

			isFirst = false;
		}

		/// <summary>
		/// 指を離したとき
		/// </summary>
		/// <param name="data">ポインターイベント</param>
		public void OnPointerUp(PointerEventData data)
		{
			// 移動中チェック
			if (this.isMovingCheck()) {
				return;
			}

			// A release is forwarded only if a drag was forwarded since the press.
			if (checker != 1) return;

			ladybug.MouseUp();
			checker = 2;

			isFirst = true;
		}

		/// <summary>
		/// 移動中かどうか
		/// </summary>
		/// <returns>移動中かどうか</returns>
		private bool isMovingCheck()
		{
			return player.isMoving();
		}
	}
}

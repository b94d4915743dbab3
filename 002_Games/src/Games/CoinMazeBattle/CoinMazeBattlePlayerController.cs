/*
 * Moves a player token between tile positions with DOTween and records which tile it occupies. New
 * moves are refused until the current one completes.
 */
using UnityEngine;
using DG.Tweening;

namespace Games.CoinMazeBattle
{
	public class CoinMazeBattlePlayerController : MonoBehaviour
	{
		[SerializeField]
		private RectTransform mainRectTransform;
		[SerializeField]
		private RectTransform spriteRectTransform;

		[SerializeField]
		public int PlayerCurrentTile { get; private set; }
		[SerializeField]
		public bool IsMoving { get; private set; }

		private float moveSpeed;
		[SerializeField]
		private TweenCallback onMoveCompleted;

		public void Init(int tileId, float speed, Vector2 sizeDelta)
		{
			PlayerCurrentTile = tileId;
			moveSpeed = speed;
			// The sprite is drawn 20 units larger than the tile on each axis, for example 120x120
			// on 100x100 tiles.
			spriteRectTransform.sizeDelta = new Vector2 (sizeDelta.x + 20.0f, sizeDelta.y + 20.0f);
		}

		public void Move(Vector3 nextAnchoredPosition, int currentTile, TweenCallback onMoveCompleted = null, float customDuration = -1.0f)
		{
			if (IsMoving) {
				return;
			}
				
			PlayerCurrentTile = currentTile;
			IsMoving = true;
			this.onMoveCompleted = onMoveCompleted;

			// A negative duration uses moveSpeed as seconds per step. Zero jumps at once and
			// completes synchronously inside this call.
			if (customDuration < 0.0f) {
				mainRectTransform.DOAnchorPos ((Vector2)nextAnchoredPosition, moveSpeed).OnComplete (OnMoveCompleted).SetEase (Ease.Linear);
			} else if (customDuration == 0.0f) {
				mainRectTransform.anchoredPosition = (Vector2)nextAnchoredPosition;
				OnMoveCompleted ();
			} else {
				mainRectTransform.DOAnchorPos ((Vector2)nextAnchoredPosition, customDuration).OnComplete (OnMoveCompleted).SetEase (Ease.Linear);
			}
		}

		public void OnMoveCompleted()
		{
			// Cleared before the callback, so the callback can start another move.
			IsMoving = false;

			if (onMoveCompleted != null) {
				onMoveCompleted ();
			}
		}
	}
}

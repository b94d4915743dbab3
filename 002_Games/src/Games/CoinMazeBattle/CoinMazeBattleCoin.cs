/*
 * Sizes a maze coin and plays its pickup animation: Init makes the coin image 20 units smaller
 * than the given size on each axis, and AnimateFade fades it out while sliding it one unit toward
 * +x for Player1 or -x otherwise, calling back when the slide ends.
 */
using DG.Tweening;
using Games.CoinMazeBattle;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Games.CoinMazeBattle {
    public class CoinMazeBattleCoin : MonoBehaviour {

        [SerializeField]
        private Image coinImage;

        [SerializeField]
        private RectTransform coinRectTransform;

        [SerializeField]
        private float animationSpeed;

        public void Init(Vector2 sizeDelta)
        {
            coinRectTransform.sizeDelta = new Vector2(sizeDelta.x - 20f, sizeDelta.y - 20f);
        }

        public void AnimateFade(TweenCallback callback, PlayerIndex playerIndex)
        {
            Sequence sq = DOTween.Sequence();
            sq.Append(coinImage.DOColor(new Color(255f, 255f, 255f, 0f), animationSpeed).SetEase(Ease.OutCubic));
            sq.Join(coinImage.transform.DOMoveX(coinImage.transform.position.x + (playerIndex == PlayerIndex.Player1 ? 1f : -1f), animationSpeed).OnComplete(callback).SetEase(Ease.OutCubic));
            sq.Play();
        }
    }
}

/*
 * Holds a UI line's RectTransform and Image, both assigned in the Inspector, and exposes them
 * through getters plus a setter that writes the colour straight to the Image.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Games.Pittan3D {
    public class Pittan3DDraggableLine : MonoBehaviour {
        [SerializeField]
        private RectTransform rectTransform;
        [SerializeField]
        private Image image;

        public RectTransform GetRectTransform() {
            return rectTransform;
        }
        public Image GetImage() {
            return image;
        }
        public void SetLineColor(Color color) {
            image.color = color;
        }
    }
}

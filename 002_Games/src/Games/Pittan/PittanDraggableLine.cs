/*
 * Holds serialized references to a line's RectTransform and Image, hands them to callers and
 * recolors the line by setting the image's color.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Games.Pittan
{
    public class PittanDraggableLine : MonoBehaviour
    {
        [SerializeField] private RectTransform rectTransform;
        [SerializeField] private Image image;
    
        public RectTransform GetRectTransform()
        {
            return rectTransform;
        }

        public Image GetImage()
        {
            return image;
        }

        public void SetLineColor(Color color)
        {
            image.color = color;
        }
    }
}

/*
 * Controls one grid line between two lettered jewels. It tracks whether the line is part of the
 * question, shown as given, or answered, and sizes it for the current canvas layout. canvasIndex
 * picks an entry in the parallel size tables, so it must be 0 to 8. A given line turns gold and
 * thick, an answered line turns white and medium, and setting either flag false returns the line
 * to the default colour at 6 units thick. isHorizontal decides which sizeDelta component is the
 * length and which is the thickness.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Games.NumberPittan
{
    public class NumberPittanKaizenLine : MonoBehaviour
    {
        private bool isQuestion;

        private bool isGiven;
        private bool isAnswered;

        [SerializeField] private bool isHorizontal;

        private bool alreadySet;

        private int[] whiteLineSizes = {14, 12, 12, 12, 12, 10, 10, 10, 10};
        private int[] goldLineSizes = {20, 18, 18, 16, 16, 14, 14, 14, 14};
        private int[] lineLengths = {260, 212, 212, 160, 160, 138, 138, 126, 126};
        private int[] lineChildWidths = {173, 141, 141, 106, 106, 92, 92, 84, 84};

        private int defaultLineSize = 6;

        [Tooltip("Add both jewels/point keys(A-Z)")][SerializeField] 
        private string[] jewelReferenceKeys = new string[2];

        public bool GetAlreadySet()
        {
            return alreadySet;
        }

        public void SetAlreadySet(bool input)
        {
            alreadySet = input;
        }

        public string[] GetJewelReferenceKeys()
        {
            return jewelReferenceKeys;
        }

        public bool GetIsQuestion()
        {
            return isQuestion;
        }

        public void SetIsQuestion(bool input)
        {
            isQuestion = input;
        }

        public bool GetIsGiven()
        {
            return isGiven;
        }

        /// <summary>
        /// SetIsGiven and SetIsAnswered restyle the same Image. Whichever runs last decides the
        /// look, and setting either one false resets the line even while the other flag is still
        /// true.
        /// </summary>
        public void SetIsGiven(bool input, int canvasIndex)
        {
            isGiven = input;
            Image image = GetComponent<Image>();
            RectTransform rectTransform = gameObject.transform.GetComponent<RectTransform>();

            if (isGiven)
            {
                image.color = new Color32(249, 179, 58, 255);

                if (isHorizontal)
                {
                    rectTransform.sizeDelta = new Vector2(lineLengths[canvasIndex], goldLineSizes[canvasIndex]);
                }
                else
                {
                    rectTransform.sizeDelta = new Vector2(goldLineSizes[canvasIndex], lineLengths[canvasIndex]);
                }
            }
            else
            {
                image.color = new Color32(102, 130, 156, 255);

                if (isHorizontal)
                {
                    rectTransform.sizeDelta = new Vector2(lineLengths[canvasIndex], defaultLineSize);
                }
                else
                {
                    rectTransform.sizeDelta = new Vector2(defaultLineSize, lineLengths[canvasIndex]);
                }
            }
        }

        public bool GetIsAnswered()
        {
            return isAnswered;
        }

        public void SetIsAnswered(bool input, int canvasIndex)
        {
            isAnswered = input;
            Image image = GetComponent<Image>();
            RectTransform rectTransform = gameObject.transform.GetComponent<RectTransform>();

            if (isAnswered)
            {
                image.color = Color.white;

                if (isHorizontal)
                {
                    rectTransform.sizeDelta = new Vector2(lineLengths[canvasIndex], whiteLineSizes[canvasIndex]);
                }
                else
                {
                    rectTransform.sizeDelta = new Vector2(whiteLineSizes[canvasIndex], lineLengths[canvasIndex]);
                }
            }
            else
            {
                image.color = new Color32(102, 130, 156, 255);

                if (isHorizontal)
                {
                    rectTransform.sizeDelta = new Vector2(lineLengths[canvasIndex], defaultLineSize);
                }
                else
                {
                    rectTransform.sizeDelta = new Vector2(defaultLineSize, lineLengths[canvasIndex]);
                }
            }
        }

        public void SetLineChildWidth(int canvasIndex)
        {
            // The line needs at least one child with a RectTransform. Only the child's size across
            // the line changes and its length along the line stays: with canvasIndex 0 a
            // horizontal line's child gets height 173.
            RectTransform rect = (gameObject.transform.GetChild(0) as RectTransform);
            
            if (isHorizontal)
            {
                rect.sizeDelta = new Vector2(rect.sizeDelta.x, lineChildWidths[canvasIndex]);
            }
            else
            {
                rect.sizeDelta = new Vector2(lineChildWidths[canvasIndex], rect.sizeDelta.y);
            }
        }

        public void DisableRaycast()
        {
            Image image = GetComponent<Image>();

            image.raycastTarget = false;
        }

        public void EnableRaycast()
        {
            Image image = GetComponent<Image>();

            image.raycastTarget = true;
        }
    }
}

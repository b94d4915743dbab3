/*
 * Holds one grid frame's state and look: its coordinates set in the Inspector, whether it is part
 * of the current question or is the panel answer, and its four corner jewel objects. The two flags
 * gate the visual calls. ExpandText and ShrinkText act only on the panel answer, and
 * ChangeToFrame1 and ChangeToFrame2 act only on frames in the question, so callers set the flags
 * first. RevertFrameToNormal resets the sprite and tint with no such check. Sprite and tint go to
 * the Image on this GameObject, and text goes to the Text on the linked text object.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Games.NumberPittan
{
    public class NumberPittanKaizenFrame : MonoBehaviour
    {
        [Header("Coordinate 0, 0 is top-left")]
        [SerializeField]
        private int xCoordinate;
        [SerializeField]
        private int yCoordinate;
        [SerializeField]
        private GameObject text;
        [SerializeField]
        private Sprite[] sprites;

        /// <summary>
        /// Tints picked by the index passed to ChangeToFrame1/2, so that index must be 0 to 4 or
        /// the array lookup throws.
        /// </summary>
        private Color[] primaryColors = {Color.red, Color.blue, Color.green, Color.yellow, Color.magenta};

        private bool isIncludedInQuestion;
        [SerializeField]
        private GameObject[] cornerJewels = new GameObject[4];

        private bool isPanelAnswer = false;

        // Returns all of cornerjewels attached as scripts
        public NumberPittanKaizenJewel[] GetCornerJewelsScript()
        {
            // The result always has four slots, so cornerJewels must hold at least four objects; a
            // slot is null when its object has no jewel component.
            NumberPittanKaizenJewel[] jewelsScript = new NumberPittanKaizenJewel[4];

            for (int i = 0; i < jewelsScript.Length; i++)
            {
                jewelsScript[i] = cornerJewels[i].GetComponent<NumberPittanKaizenJewel>();
            }

            return jewelsScript;
        }

        public bool GetIsIncludedInQuestion()
        {
            return isIncludedInQuestion;
        }

        public void SetIsIncludedInQuestion(bool input)
        {
            isIncludedInQuestion = input;
        }

        public void SetText(string input)
        {
            text.GetComponent<Text>().text = input;
        }

        public bool GetIsPanelAnswer()
        {
            return isPanelAnswer;
        }

        public void SetIsPanelAnswer(bool input)
        {
            isPanelAnswer = input;
        }

        public void ExpandText()
        {
            if (isPanelAnswer)
            {
                Text textComponent = text.GetComponent<Text>();
                RectTransform rectTransform = text.GetComponent<RectTransform>();

                // Scales the text box and font by 1.6, and ShrinkText divides by the same factor,
                // so the two calls must pair up. The font size is rounded to an int: 14 becomes
                // 22.4, rounded to 22, and shrinking 22 gives 13.75, rounded back to 14.
                rectTransform.sizeDelta = new Vector2(Convert.ToSingle(rectTransform.sizeDelta.x * 1.6), Convert.ToSingle(rectTransform.sizeDelta.y * 1.6));
                textComponent.fontSize = (int) Math.Round(textComponent.fontSize * 1.6, 0);
            }
        }

        public void ShrinkText()
        {
            if (isPanelAnswer)
            {
                Text textComponent = text.GetComponent<Text>();
                RectTransform rectTransform = text.GetComponent<RectTransform>();

                rectTransform.sizeDelta = new Vector2(Convert.ToSingle(rectTransform.sizeDelta.x / 1.6),
                    Convert.ToSingle(rectTransform.sizeDelta.y / 1.6));
                textComponent.fontSize = (int)Math.Round(textComponent.fontSize / 1.6, 0);
            }
        }

        public int GetXCoordinate()
        {
            return xCoordinate;
        }

        public int GetYCoordinate()
        {
            return yCoordinate;
        }

        public void RevertFrameToNormal()
        {
            Image image = GetComponent<Image>();

            // Index 0 is the normal-state sprite, and the white tint clears any colour left by
            // ChangeToFrame1/2; the array needs at least three sprites for the two frame styles.
            image.sprite = sprites[0];
            image.color = Color.white;
        }

        public void ChangeToFrame1(int index)
        {
            if (isIncludedInQuestion)
            {
                Image image = GetComponent<Image>();

                // A frame outside the question ignores this call and keeps whatever sprite and
                // tint it had.
                image.sprite = sprites[1];
                image.color = primaryColors[index];
            }
        }

        public void ChangeToFrame2(int index)
        {
            if (isIncludedInQuestion)
            {
                Image image = GetComponent<Image>();

                image.sprite = sprites[2];
                image.color = primaryColors[index];
            }
        }

        /// <summary>
        /// With raycastTarget off, the frame's Image no longer catches pointer hits, so they pass
        /// to whatever lies beneath it.
        /// </summary>
        public void SetRaycast(bool input)
        {
            Image image = GetComponent<Image>();

            if (input)
            {
                image.raycastTarget = true;
            }
            else
            {
                image.raycastTarget = false;
            }
        }
    }
}

/*
 * Represents one corner jewel on the grid: a letter key, coordinates set in the Inspector, a
 * question flag, and iTween effects for scale and spin. Grow and shrink tween the scale between
 * 1.6 and 1, over one second or at once with zero time. A spin loops until StopRotatingJewel is
 * called. That call waits half a second, then stops every iTween on the object and resets its
 * rotation.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace Games.NumberPittan
{
    public class NumberPittanKaizenJewel : MonoBehaviour
    {
        [Tooltip("Value from A-Z, in order")]
        [SerializeField]
        private string jewelKey;
        [Header("Coordinate 0,0 is top left")]
        [SerializeField]
        private int xCoordinates;
        [SerializeField]
        private int yCoordinates;

        private bool isQuestion;

        /// <summary>
        /// The z scale stays at 1 in both vectors, so only the jewel's width and height change.
        /// </summary>
        private Vector3 bigJewelScale = new Vector3(1.6f, 1.6f, 1);
        private Vector3 normalJewelScale = new Vector3(1, 1, 1);

        public void SetJewelKey(string input)
        {
            jewelKey = input;
        }

        public string GetJewelKey()
        {
            return jewelKey;
        }

        public int GetXCoordinates()
        {
            return xCoordinates;
        }

        public int GetYCoordinates()
        {
            return yCoordinates;
        }

        public bool GetIsQuestion()
        {
            return isQuestion;
        }

        public void SetIsQuestion(bool input)
        {
            isQuestion = input;
        }

        public void GrowJewel()
        {
            iTween.ScaleTo(gameObject, bigJewelScale, 1);
        }

        public void ShrinkJewel()
        {
            iTween.ScaleTo(gameObject, normalJewelScale, 1);
        }

        public void InstantlyGrowJewel()
        {
            iTween.ScaleTo(gameObject, bigJewelScale, 0);
        }

        public void InstantlyShrinkJewel()
        {
            iTween.ScaleTo(gameObject, normalJewelScale, 0);
        }

        public void RotateJewel()
        {
            // Rotates by 1 on z every 0.1 seconds on a repeating loop, so it never ends by itself;
            // only iTween.Stop in StopRotation ends it.
            iTween.RotateBy(gameObject, iTween.Hash("z", 1f, "time", 0.1f, "looptype", iTween.LoopType.loop));
        }

        public void StopRotatingJewel()
        {
            StartCoroutine(StopRotation());
        }

        public IEnumerator StopRotation()
        {
            yield return new WaitForSeconds(0.5f);

            // iTween.Stop ends all tweens on this object, so a grow or shrink still running is cut
            // off too. The rotation then snaps back to identity, because the looped spin can stop
            // at any angle.
            iTween.Stop(gameObject);
            gameObject.transform.rotation = Quaternion.identity;
        }
    }
}

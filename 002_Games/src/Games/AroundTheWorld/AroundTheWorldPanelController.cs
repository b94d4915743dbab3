/*
 * One grid cell of the region puzzle: it remembers its row and column, passes clicks to the
 * controller as a coroutine, and shows a highlight by fading its child image named Blinker in and
 * out.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Games.AroundTheWorld
{
    public class AroundTheWorldPanelController : MonoBehaviour, IPointerClickHandler {

        private int myI, myJ;
        private AroundTheWorldController controller;
        
        private Hashtable hs;

        private Image im;

        private Sequence seq; 
        
        private Color ToColor(string str)
        {
            int r = Convert.ToInt32(str.Substring(0, 2), 16);
            int g = Convert.ToInt32(str.Substring(2, 2), 16);
            int b = Convert.ToInt32(str.Substring(4, 2), 16);
            return new Color(r, g, b, 255);
        }

        /// <summary>
        /// Must run before any click, since it finds the controller in the scene and caches this
        /// object's Image.
        /// </summary>
        public void Init(int i, int j)
        {
            myI = i;
            myJ = j;
            controller = FindObjectOfType<AroundTheWorldController>();
            im = gameObject.GetComponent<Image>();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            StartCoroutine(controller.OnSelectRegion(myI, myJ));
        }

        private void BlinkCellUpdate(Color c)
        {
            im.color = c;
        }

        public void BlinkCell(Color c)
        {
            // Fades the Blinker to 0.6 alpha over one second and back to 0 over one second,
            // repeating without end until KillBlinking.
            seq = DOTween.Sequence();
            GameObject bl = gameObject.transform.Find("Blinker").gameObject;
            Image blImg = bl.GetComponent<Image>();

            seq.Append(blImg.DOFade(0.6f, 1));
            seq.Append(blImg.DOFade(0f, 1));
            seq.SetLoops(-1);
            seq.Play();
        }


        public void KillBlinking(Color c)
        {
            // Stops the loop, then clears the Blinker's alpha so no half-faded highlight remains.
            seq.Kill();
            
            im.color = c;
            
            GameObject bl = gameObject.transform.Find("Blinker").gameObject;
            Image blImg = bl.GetComponent<Image>();
            blImg.color = new Color(blImg.color.r, blImg.color.g, blImg.color.b, 0);
        }
        
    }
}

/*
 * Runs the one-stroke puzzle. It builds a grid panel for each loaded question and counts the cells
 * the path must cover. It holds the path as selectedBtns, which the buttons add to and trim.
 * Update keeps isDragging in step with the mouse or touch every frame. A question is solved once
 * the path covers every active cell; Correct then lights the cells on the path and submits.
 * OnReleaseAll clears the path while play is on.
 */
using Games.OneStroke;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Games.OneStroke
{
    public class OneStrokeController : IGameController
    {
        [SerializeField]
        private GameObject[] panels = new GameObject[3];
        [SerializeField]
        private Canvas canvas;
        [SerializeField]
        private Sprite battery;
        [SerializeField]
        private Sprite light_on;
        [SerializeField]
        private Sprite light_off;
        public Material linematerial;
        [HideInInspector]
        public List<OneStrokeButton> selectedBtns;

        private GameObject panel;
        private int currentLinePos;
        private int numOfActiveBtn;
        [HideInInspector]
        public bool isPlaying;
        [HideInInspector]
        public bool isDragging;
        private readonly IList<int> ptToLevel = new List<int>
        {
            0,
            60,
            200,
            400,
            600
        };
        private int currentLevel = 1;

        private void Start()
        {
            isDragging = false;
        }

        private void Update()
        {
            // isDragging follows whether the pointer is held down; OnPointerEnter relies on it for
            // every move after the start cell.
            isDragging = Input.GetMouseButton(0) || Input.touchCount > 0;
        }

        public void OnReleaseAll()
        {
            if (isPlaying)
            {
                foreach (OneStrokeButton btn in selectedBtns)
                {
                    btn.OnRelease();
                }
                // The list is replaced rather than cleared; every released cell has already hidden
                // its own line and cleared its flag.
                selectedBtns = new List<OneStrokeButton>();
            }
        }

        public IEnumerator Correct()
        {
            OnClickAnswer();

            isPlaying = false;

            // Cells on the path get the lit sprite, and the start cell keeps the battery sprite.
            foreach (OneStrokeButton selectedBtn in selectedBtns)
            {
                if (!selectedBtn.isStart)
                {
                    selectedBtn.lightImage.sprite = light_on;
                }
                else
                {
                    selectedBtn.lightImage.sprite = battery;
                }
            }

            // Hands a correct result to the base class's SubmitAnswer and waits on it.
            yield return SubmitAnswer(true, null);
        }

        public override void LoadQuestion(Dictionary<string, object> question)
        {
            base.LoadQuestion(question);

            isPlaying = true;
            currentLinePos = 0;
            selectedBtns = new List<OneStrokeButton>();

            // Removes the previous question's panel before the new one is built.
            Destroy(panel);

            // extract map and size
            IList body = (IList)nextQuestion["map"];
            // size arrives as a long; sizes 3, 4 and 5 select panels 0, 1 and 2, so any other size
            // falls outside the array.
            long size = (long)nextQuestion["size"];

            panel = Instantiate(panels[size - 3]);
            if (canvas != null)
                panel.transform.SetParent(canvas.transform, false);
            // The count saved here is the path length IsCorrect needs for a solved question.
            numOfActiveBtn = ApplyMap(body, size);
        }


        public bool IsCorrect()
        {
            // A cell cannot join the path twice, and each cell joins only next to the last one, so
            // equal counts mean the path covers every non-zero map cell.
            if (selectedBtns.Count == numOfActiveBtn)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The map is row-major with size columns: index i gives row i / size + 1 and column i %
        /// size + 1, so with size 4, index 5 is cell "2-2". 0 hides the cell, 2 marks the start and
        /// shows the battery, 3 marks the goal, and any other value is a normal cell. Every
        /// non-zero cell is counted.
        /// </summary>
        private int ApplyMap(IList mapdata, long size)
        {
            int num = 0;
            for (var i = 0; i < mapdata.Count; i++)
            {
                var value = (long)mapdata[i];

                long y = i / size + 1;
                long x = i % size + 1;

                GameObject panel1 = panel.transform.Find(y + "-" + x).gameObject;
                panel1.AddComponent<OneStrokeButton>();
                if (value == 0)
                {

                    panel1.GetComponent<OneStrokeButton>().isDisabled = true;
                    panel1.SetActive(false);
                }
                else if (value == 2)
                {
                    panel1.GetComponent<OneStrokeButton>().isStart = true;
                    panel1.transform.Find("Light_Image").gameObject
                        .GetComponent<Image>().sprite = battery;
                    panel1.SetActive(true);
                    num++;
                }
                else if (value == 3)
                {
                    panel1.GetComponent<OneStrokeButton>().isGoal = true;

                    panel1.SetActive(true);
                    num++;
                }
                else
                {
                    panel1.SetActive(true);
                    num++;
                }
            }

            return num;
        }
    }
}

/*
 * Turns a grid cell into one step of a one-stroke path. Awake finds the shared controller and
 * reads the cell's row and column from its object name, so "2-3" gives y 2 and x 3. While the
 * pointer is held, entering a cell next to the path's last cell appends it to the controller's
 * selectedBtns and draws a line to it from the previous cell. Entering or clicking a cell already
 * on the path trims the path back to that cell. When the path length equals the controller's
 * active cell count, play stops and the controller's Correct coroutine runs.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Games.OneStroke
{
    public class OneStrokeButton : MonoBehaviour, IPointerEnterHandler, IPointerClickHandler
    {
        public bool isStart;
        public bool isGoal;
        public bool isDisabled;
        private bool isSelected;
        public Image lightImage;
        private int x;
        private int y;
        private OneStrokeController controller;
        private LineRenderer line;

        private void Awake()
        {
            // A controller must be in the scene when Awake runs, because its linematerial is read
            // just after.
            controller = FindObjectOfType<OneStrokeController>();

            // Each cell owns the line drawn into it from the previous cell; the line has two
            // points and stays hidden until the cell is selected.
            line = gameObject.AddComponent<LineRenderer>();

            line.positionCount = 2;
            line.material = controller.linematerial;
            line.enabled = false;

            isSelected = false;
            isDisabled = false;

            lightImage = gameObject.transform.Find("Light_Image").GetComponentInChildren<Image>();
            // Places the light image 2 units lower in z than the cell, beyond the line, which sits
            // 1 unit lower.
            lightImage.gameObject.transform.position = new Vector3(transform.position.x, transform.position.y, transform.position.z - 2);

            // Splits on '-', the first character of that string. The name must be two integers
            // such as "2-3", or int.Parse throws.
            string[] position = transform.gameObject.name.Split("-"[0]);
            y = int.Parse(position[0]);
            x = int.Parse(position[1]);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (isSelected && controller.isPlaying)
            {
                OnBacked();
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // The start cell takes the pointer unpressed too: a press over it brings no new enter.
            if (controller.isPlaying && (controller.isDragging || isStart))
            {
                // An empty path can begin only at the start cell, so entering any other cell first
                // does nothing.
                if (controller.selectedBtns.Count < 1 && !isStart)
                {
                    return;
                }
                // With a path A, B, C, D, entering D's neighbour E appends it, while entering B
                // again trims C and D.
                if (!isSelected && IsConnectedLast())
                {
                    OnSelected();
                }
                else if (isSelected)
                {
                    OnBacked();
                }
            }
        }

        private void OnSelected()
        {
            if (controller.selectedBtns.Count > 0)
            {
                OneStrokeButton last = controller.selectedBtns.Last();
                RenderLine(last);
            }

            isSelected = true;
            controller.selectedBtns.Add(this);

            if (controller.IsCorrect())
            {
                controller.isPlaying = false;

                StartCoroutine(controller.Correct());
            }
        }

        private void OnBacked()
        {
            // pos is this cell's index and sum the last index. With five cells and this one at
            // index 1, GetRange(2, 3) takes the three later cells, hides each one's incoming line
            // and clears its flag. If this is already the last cell, nothing changes.
            int pos = controller.selectedBtns.IndexOf(this);
            int sum = controller.selectedBtns.Count - 1;
            if (pos < sum)
            {
                List<OneStrokeButton> removes = controller.selectedBtns.GetRange(pos + 1, sum - pos);
                foreach (OneStrokeButton btn in removes)
                {
                    RemoveLine(btn);
                    btn.isSelected = false;
                }

                controller.selectedBtns.RemoveRange(pos + 1, sum - pos);
            }
        }

        public void OnRelease()
        {
            RemoveLine(this);
            isSelected = false;
        }

        private bool IsConnectedLast()
        {
            if (controller.selectedBtns.Count < 1)
            {
                return true;
            }

            // Accepts only the four orthogonal neighbours of the last cell; diagonal cells and
            // cells further away return false.
            OneStrokeButton last = controller.selectedBtns.Last();

            // right
            if (last.x == this.x + 1 && last.y == this.y) return true;
            // left
            if (last.x == this.x - 1 && last.y == this.y) return true;
            // top
            if (last.x == this.x && last.y == this.y + 1) return true;
            // bottom
            if (last.x == this.x && last.y == this.y - 1) return true;

            return false;
        }

        private void RenderLine(OneStrokeButton last)
        {
            line.enabled = true;
            Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_PIECE, false);

            line.startWidth = 0.1f;
            line.endWidth = 0.1f;
            // Both ends sit 1 unit lower in z than their cells, between the cells and the light
            // images.
            line.SetPosition(0, new Vector3(last.gameObject.transform.position.x, last.gameObject.transform.position.y, last.gameObject.transform.position.z - 1));
            line.SetPosition(1, new Vector3(transform.position.x, transform.position.y, transform.position.z - 1));
        }

        private void RemoveLine(OneStrokeButton last)
        {
            last.line.enabled = false;
        }
    }
}

using Const;
using UnityEngine;
using UnityEngine.UI;

namespace Game.MissionMaze
{
    /// <summary>
    /// The controller of maze cell.
    /// This change the cell display by maze board data based on cell type.
    /// Also, this manage button event.
    /// </summary>
    public class CellHandler : MonoBehaviour
    {
        /// <summary>Normal cell object.</summary>
        [SerializeField] GameObject normal;

        /// <summary>Blocked cell object.</summary>
        [SerializeField] GameObject block;

        /// <summary>Movable cell object.</summary>
        [SerializeField] GameObject move;

        /// <summary>Cheese cell object.</summary>
        [SerializeField] GameObject cheese;

        /// <summary>Strat cell object.</summary>
        [SerializeField] GameObject start;

        /// <summary>The controller which controls the entire game.</summary>
        MissionMazeController controller;

        /// <summary>This cell's button.</summary>
        Button cellButton;

        /// <summary>This cell's type.</summary>
        CellType cell;

        /// <summary>The ratio of cell size.</summary>
        float cellSizeRate;

        /// <summary>The images of cheese cell.</summary>
        Image[] cheeseCellImages;

        /// <summary>Get cell button object.</summary>
        public Button CellButton { get { return cellButton; } }

        /// <summary>Get this cell's Cell type.</summary>
        public CellType Cell { get { return cell; } }

        /// <summary>
        /// Set cell data.
        /// </summary>
        /// <param name="c">_controller</param>
        /// <param name="type">_cell type</param>
        /// <param name="cellSize">_cell size</param>
        public void SetCell(MissionMazeController c, string type, float cellSize)
        {
            controller = c;
            cellButton = GetComponent<Button>();
            // 208 is the reference cell size. For example, cellSize 104 gives a ratio of 0.5, so
            // the block image becomes 172 * 0.5 = 86.
            cellSizeRate = cellSize / 208f;

            ResetObject();
            SetType(type);
        }

        /// <summary>
        /// Reset cell data.
        /// </summary>
        private void ResetObject()
        {
            normal.SetActive(false);
            block.SetActive(false);
            move.SetActive(false);
            cheese.SetActive(false);
            start.SetActive(false);
            cellButton.interactable = true;
        }

        /// <summary>
        /// Set cell data.
        /// </summary>
        /// <param name="type">_cell type</param>
        private void SetType(string type)
        {
            // An unknown type leaves every layer hidden and keeps the previous value of cell.
            switch (type)
            {
                case "0":
                    cell = CellType.None;
                    normal.SetActive(true);
                    break;
                case "1":
                    cell = CellType.Block;
                    block.SetActive(true);
                    SetBlockImage();
                    break;
                case "2":
                    cell = CellType.Move;
                    move.SetActive(true);
                    SetMoveImage();
                    break;
                case "t":
                    cell = CellType.Cheese;
                    cheese.SetActive(true);
                    SetCheeseImage();
                    break;
                case "s":
                    cell = CellType.Start;
                    start.SetActive(true);
                    break;
            }
        }

        /// <summary>
        /// To match the size of the large block.
        /// </summary>
        private void SetBlockImage()
        {
            Image[] blocks = block.GetComponentsInChildren<Image>(true);
            float size = 172f * cellSizeRate;
            blocks[1].GetComponent<RectTransform>().sizeDelta = new Vector2(size, size);
        }

        /// <summary>
        /// To match the size of the movable cell.
        /// </summary>
        private void SetMoveImage()
        {
            Image[] moves = move.GetComponentsInChildren<Image>(true);
            float lineWidth = 30f * cellSizeRate;
            float lineDistance = 15f * cellSizeRate;
            for (int i = 1; i < moves.Length; i++)
            {
                moves[i].GetComponent<RectTransform>().sizeDelta = new Vector2(lineWidth, lineDistance);
            }
            // Depends on the child order in the prefab. Index 0 is the root image, and 1 to 4 are
            // the right, left, bottom and top marks.
            moves[1].GetComponent<RectTransform>().localPosition = new Vector3(lineDistance, 0);
            moves[2].GetComponent<RectTransform>().localPosition = new Vector3(-lineDistance, 0);
            moves[3].GetComponent<RectTransform>().localPosition = new Vector3(0, -lineDistance);
            moves[4].GetComponent<RectTransform>().localPosition = new Vector3(0, lineDistance);
        }

        /// <summary>
        /// To match the size of the large cheese.
        /// </summary>
        private void SetCheeseImage()
        {
            // Cheese images by index: 1 is the idle image, 2 selected, 3 not selected, 4 correct
            // and 5 wrong. Only 4 and 5 are resized.
            cheeseCellImages = cheese.GetComponentsInChildren<Image>(true);
            float width = 188f * cellSizeRate;
            float height = 188f * cellSizeRate;

            cheeseCellImages[4].GetComponent<RectTransform>().sizeDelta = new Vector2(width, height);
            cheeseCellImages[5].GetComponent<RectTransform>().sizeDelta = new Vector2(width, height);

            for (int i = 2; i <= 5; i++)
            {
                cheeseCellImages[i].gameObject.SetActive(false);
            }

            cheeseCellImages[1].gameObject.SetActive(true);
        }

        /// <summary>
        /// To display the clicked cheese cell.
        /// </summary>
        /// <param name="isSelect"></param>
        public void ClickedCheeseCell(bool isSelect)
        {
            cheeseCellImages[1].gameObject.SetActive(false);
            cheeseCellImages[2].gameObject.SetActive(isSelect);
            cheeseCellImages[3].gameObject.SetActive(!isSelect);
        }

        /// <summary>
        /// To display the judgement result.
        /// </summary>
        /// <param name="answer">_answer</param>
        public void ShowAnswerImage(bool answer)
        {
            cheeseCellImages[2].gameObject.SetActive(false);
            cheeseCellImages[3].gameObject.SetActive(false);

            if (answer) cheeseCellImages[4].gameObject.SetActive(true);
            else cheeseCellImages[5].gameObject.SetActive(true);
        }
    }
}

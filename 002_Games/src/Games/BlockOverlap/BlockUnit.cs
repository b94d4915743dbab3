/*
 * Represents one cell of a block panel. SetStatus uses the panel type and the cell's status to
 * decide whether the unit is shown and whether it keeps its collider. On the touch panel, each
 * click toggles isClicked, recolours the sprite and reports the change to the controller, which
 * counts the selected cells. SetColor picks colours from a table by level.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Games.BlockOverlap
{
	public class BlockUnit : MonoBehaviour, IPointerClickHandler
	{
		private string panelType;
		private int statusNum;
		/// <summary>
		/// Four rows of two colours each: an opaque colour and the same colour at 0.6 alpha.
		/// SetColor uses the level to choose the row and its argument to choose the column.
		/// </summary>
		private Color[,] color;
		public bool isClicked;
		private GameObject[] borders;

		BlockOverlapController controller;
        SpriteRenderer spriteRenderer;
		int level;

        void Awake()
		{
			color = new Color[,] {
				{ new Color(1f, 69f / 255f, 77f / 255f, 1f), new Color(1f, 69f / 255f, 77f / 255f, 0.6f) },
				{ new Color(1f, 117f / 255f, 0f, 1f), new Color(1f, 117f / 255f, 0f, 0.6f) },
				{ new Color(0f, 185f / 255f, 86f / 255f, 1f), new Color(0f, 185f / 255f, 86f / 255f, 0.6f) },
				{ new Color(42f / 255f, 132f / 255f, 245f / 255f, 1f), new Color(42f / 255f, 132f / 255f, 245f / 255f, 0.6f) } };

			isClicked = false;
			borders = new GameObject[4];
			borders[0] = transform.Find("outline").Find("up").gameObject;
			borders[1] = transform.Find("outline").Find("right").gameObject;
			borders[2] = transform.Find("outline").Find("down").gameObject;
			borders[3] = transform.Find("outline").Find("left").gameObject;
			// Searches this object and its ancestors at the moment Awake runs, so the unit must
			// already sit under the controller then.
			controller = gameObject.GetComponentInParent<BlockOverlapController>();
            spriteRenderer = gameObject.GetComponentInChildren<SpriteRenderer>();
		}

		public void SetSide(float x, float y)
		{
			gameObject.transform.localScale = new Vector3(x, y, 0.01f);
		}

		public void SetColor(int colorNum)
		{
            // A value of -1 hides only the sprite; the unit itself stays active.
            if(colorNum == -1)
			{
                spriteRenderer.enabled = false;
				return;
			}

			else
            {
				spriteRenderer.enabled = true;

				// Only levels 5, 10, 30, 50, 70 and 90 have a row. Any other level enables the
				// sprite but leaves its colour unchanged.
				switch (level)
				{
					case 5:
					case 10:
						spriteRenderer.color = color[0, colorNum];
						break;
					case 30:
						spriteRenderer.color = color[1, colorNum];
						break;
					case 50:
						spriteRenderer.color = color[2, colorNum];
						break;
					case 70:
					case 90:
						spriteRenderer.color = color[3, colorNum];
						break;
				}
            }


		}

        public void SetBorderActive(int posNum)
		{
			borders[posNum].SetActive(true);
		}

        public void SetStatus(string _panelType,int _level, int _statusNum)
        {
			//statusを登録
			panelType = _panelType;
			level = _level;
			statusNum = _statusNum;

			switch (panelType)
			{
				case "Hint":
					// Hint and question units lose their BoxCollider, while touch units keep
					// theirs for clicks.
					Destroy(gameObject.transform.GetComponent<BoxCollider>());

					// Status 0 deactivates the unit. Any status other than 0 or 1 leaves its
					// active state unchanged.
					if (statusNum == 0)
					{
						gameObject.SetActive(false);
					}
					else if (statusNum == 1)
					{
						gameObject.SetActive(true);
						SetColor((int)Colors.FULL);
					}
					break;
				case "Question":
					Destroy(gameObject.transform.GetComponent<BoxCollider>());
					if (statusNum == 0)
					{
						gameObject.SetActive(false);
					}
					else if (statusNum == 1)
					{
						gameObject.SetActive(true);
						SetColor((int)Colors.FULL);
					}
					break;
				case "Touch":
					if (statusNum == 0)
					{
						gameObject.SetActive(false);
					}
					else if (statusNum == 1 || statusNum == 2)
					{
						gameObject.SetActive(true);
						SetColor((int)Colors.FULL);
					}
					break;
				default:
					break;
			}
		}

		public void SetTransparent(bool b)
        {
			GameObject bgTransparent = gameObject.transform.Find("bgwhite").gameObject;
			if(b)
            {
				// True moves the bgwhite child back to local z 10; false brings it to local z 0.1.
				bgTransparent.transform.localPosition = new Vector3(0, 0, 10);
			}
            else
            {
				bgTransparent.transform.localPosition = new Vector3(0, 0,0.1f);
			}
        }

        public void OnPointerClick(PointerEventData e)
		{
			//押下済のものはパネルアクティブ状態の減算を行う。
			if (isClicked == false)
			{
				//一度押下したのでパネルアクティブ状態を加算
				controller.OnTouchActive(true);
				Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_BACK_PROMENU);
			} else {
				//一度押下して取り消したのでパネルアクティブ状態を減算
				controller.OnTouchActive(false);
				Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_PIECE);
			}
			isClicked = !isClicked;

			// Selected units take the ADD colour, and deselected ones return to FULL.
			if(isClicked)
            {
				SetColor((int)Colors.ADD);
			}

			if(!isClicked)
            {
				SetColor((int)Colors.FULL);
			}
		}
	}
}

/*
 * Acts as one empty hole on the board. Dropping a piece paints its mark and records its code
 * through the controller, and when that leaves no hole empty the controller is asked to judge the
 * board. Clicking a marked hole clears it again.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Games.FourIsInvalid
{
    public class FourIsInvalidDrop : MonoBehaviour, IDropHandler, IPointerClickHandler
    {
        [SerializeField] Image image = null;
        [SerializeField] Sprite maruDropSprite = null;
        [SerializeField] Sprite batuDropSprite = null;

        FourIsInvalidController mainController;
        Sprite defaultSprite;
        int[] index;

        void Start()
        {
            // Saved at start so a click can tell a marked hole from an empty one by its sprite.
            defaultSprite = image.sprite;
        }

        public void SetMainController(FourIsInvalidController mainController)
        {
            this.mainController = mainController;
        }

        public void SetIndex(int row, int column)
        {
            this.index = new int[] { row, column };
        }

        public void OnDrop(PointerEventData pointerEventData)
        {
            FourIsInvalidDrag droppedItem = null;
            // pointerDrag is the object being dragged; anything without FourIsInvalidDrag is
            // ignored.
            droppedItem = pointerEventData.pointerDrag.GetComponent<FourIsInvalidDrag>();

            if (droppedItem != null)
            {
                Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_FITTHEBLOCK, false);

                int droppedInfo = droppedItem.GetInfo();

                // Codes other than 1 and 2 leave the sprite as it was, but they are still recorded
                // below.
                switch (droppedInfo)
                {
                    case 1:
                        image.sprite = batuDropSprite;
                        break;
                    case 2:
                        image.sprite = maruDropSprite;
                        break;
                    default:
                        break;
                }

                // A hole can be dropped on again, and the new code and sprite replace the old
                // ones. The full-board check runs after each drop, so filling the last hole
                // triggers CheckAns.
                mainController.ChangeCellInfo(index, droppedInfo);
                if (mainController.CheckAllFilled())
                {
                    mainController.CheckAns();
                }
                
            }
        }

        public void OnPointerClick(PointerEventData pointerEventData)
        {
            // Clicks are blocked while an answer is being submitted, so the judged board cannot
            // change.
            if (mainController.isAnswering) return;

            // Only a marked hole resets; writing 0 back makes CheckAllFilled false again.
            if (!image.sprite.Equals(defaultSprite)) {
                image.sprite = defaultSprite;
                mainController.ChangeCellInfo(index, 0);
            }
        }
    }
}

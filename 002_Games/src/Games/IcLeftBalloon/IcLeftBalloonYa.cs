/*
 * Makes an arrow that follows the pointer across the game canvas until the mouse button is
 * released, then either snaps into the nearby empty slot or is destroyed and added back to the
 * on-screen count. On Start it gathers the slot, arrow and balloon objects under the board root
 * and moves itself under that root. Each frame it picks a target slot within a level-dependent
 * radius and lights it up while dragging. After release it calls back into the controller so the
 * arrow buttons and answer button match the new count. A second arrow dropped into an occupied
 * slot displaces the first.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
namespace Games.IcLeftBalloon
{
    public class icLeftBalloonYa : MonoBehaviour
    {
        Text CountText;
        GameObject gameObj;
        
        Vector2 pos;

        Canvas myCanvas;
        /// <summary>
        /// True while the arrow is attached to the pointer; cleared on release and set again only
        /// by delete.
        /// </summary>
        private bool canMove = true;
        private icLeftballoonController controller;


        List<GameObject> wanaObjs = new List<GameObject>();
        List<GameObject> yaObjs = new List<GameObject>();
        List<GameObject> balloonObjs = new List<GameObject>();
        float TD;
        float ND;
        /// <summary>
        /// Slot currently targeted; it stays set until the arrow is more than 1 unit away from it.
        /// </summary>
        GameObject Tobj;

        Transform[] objs;




        void Start()
        {

            CountText = GameObject.Find("CountText").GetComponent<Text>();
            controller = FindObjectOfType<icLeftballoonController>();
            myCanvas = GameObject.Find("GameCanvas").GetComponent<Canvas>();
            gameObj = GameObject.Find("GameObjOYA");

            // The lists are filled once here, so slots created after this Start are not seen.
            objs = gameObj.GetComponentsInChildren<Transform>();
            foreach (var item in objs)
            {
                if (item.name == "wana")
                {
                    wanaObjs.Add(item.gameObject);
                }
                if (item.name == "ya")
                {
                    yaObjs.Add(item.gameObject);
                }
                if (item.name == "balloon")
                {
                    balloonObjs.Add(item.gameObject);
                }
            }

            // Setting parent this way keeps the world position, so the arrow does not jump when it
            // is grouped under the board.
            transform.parent = gameObj.transform;

        }
        float size;
        void Update()
        {
            if (canMove)//離れてない状態
            {//移動しながらすべて追従する
                // The pointer is converted to canvas-local coordinates and back to world space,
                // which takes the canvas camera into account.
                RectTransformUtility.ScreenPointToLocalPointInRectangle(myCanvas.transform as RectTransform, Input.mousePosition, myCanvas.worldCamera, out pos);
                transform.position = myCanvas.transform.TransformPoint(pos);
            }

            // Snap radius in world units. Levels other than these keep the previous value, which
            // starts at 0, so no slot can be picked.
            switch (controller.Level)
            {
                case 3:
                    size = 0.9f;
                    break;
                case 5:
                    size = 0.9f;
                    break;
                case 8:
                case 50:
                case 70:
                    size = 0.7f;
                    break;
            }

            // If several slots are within size, the last one found in the list becomes Tobj.
            foreach (var item in this.wanaObjs)

            {
                TD = Vector3.Distance(item.transform.position, transform.position);

                if (TD < size)
                {
                    Tobj = item;

                }
                // While dragging with a target, every slot is made transparent and only the target
                // is made opaque again below, so at most one slot shows.
                if (canMove && Tobj != null && transform.position != Tobj.transform.position)

                {

                    item.GetComponent<Image>().color = new Color(1, 1, 1, 0);
                }
                // After release the target is hidden again, so the placed arrow shows without the
                // slot highlight.
                if (!canMove && Tobj != null)
                {

                    Tobj.GetComponent<Image>().color = new Color(1, 1, 1, 0);
                }

            }


            // Release radius 1 is larger than the pick radius, so at level 8 a slot is picked
            // below 0.7 and only dropped beyond 1.
            if (Tobj != null && Vector2.Distance(Tobj.transform.position, transform.position) > 1f)//　wanaの位置と自分のたまの位置を比較して、Tobjをnullに
            {
                Tobj = null;
            }


            if (Tobj != null && canMove)
            {
                Tobj.GetComponent<Image>().color = new Color(1, 1, 1, 1);
            }


            // Releases are ignored while the controller is scoring an answer.
            if (Input.GetMouseButtonUp(0) && canMove && !controller.QuestionAnswerin)
            {
                canMove = false;
                if (Tobj != null)
                {
                    transform.position = Tobj.transform.position;
                    // The arrow becomes a child of the slot, which is what the slot-replacement
                    // check below and delete rely on.
                    transform.parent = Tobj.transform;

                    switch (controller.Level)
                    {
                        case 3:
                            transform.localScale = new Vector3(0.52f, 0.52f, 1);
                            break;
                        case 5:
                            transform.localScale = new Vector3(0.7f, 0.7f, 1);
                            break;
                        case 8:
                        case 50:
                        case 70:
                            transform.localScale = new Vector3(0.6f, 0.6f, 1);
                            break;
                        default:
                            break;
                    }


                    // Moving the slot last among its siblings draws it, with the arrow inside,
                    // above the other board cells.
                    Tobj.transform.SetAsLastSibling();

                }
                else
                {
                    // Released away from any slot: the count text is parsed, incremented and the
                    // arrow destroyed. Destroy takes effect after this frame, so the controller
                    // calls below still run.
                    int count = Convert.ToInt32(CountText.text);
                    count++;
                    CountText.text = count.ToString();
                    Destroy(gameObject);
                }


                controller.ChangeArrowActive();
                controller.ChangeBtnActive();
            }

            if (this.gameObject.transform.parent != null && this.gameObject.transform.parent.name == ("wana") && !controller.QuestionAnswerin)
            {
                // With two children and this arrow at index 1, the child at index 0 was there
                // first; it is destroyed and the count goes up by one.
                if (this.gameObject.transform.parent.transform.childCount == 2 && this.gameObject.transform.GetSiblingIndex() == 1)
                {
                    int count = Convert.ToInt32(CountText.text);
                    count++;
                    CountText.text = count.ToString();
                    Destroy(this.gameObject.transform.parent.transform.GetChild(0).gameObject);
                }
            }


        }

        /// <summary>
        /// Frees a placed arrow to follow the pointer again and refreshes the controller's buttons;
        /// does nothing while dragging or once the object has a BoxCollider2D, such as the one
        /// MoveYa adds when firing.
        /// </summary>
        public void delete()
        {
            if (this.canMove == false && this.transform.GetComponent<BoxCollider2D>() == null)
            {
                this.canMove = true;
                controller.ChangeArrowActive();
                controller.ChangeBtnActive();
            }
        }
    }
}

/*
 * Drives one spawned bomb on the canvas. It follows the pointer and marks one "wana" slot within a
 * level-dependent distance as the drop target. On release it either snaps into that slot or
 * destroys itself and refunds one bomb in BombCountText. Once it sits in a slot that already holds
 * an item, the older first child is destroyed and that item's counter refunded, so a slot keeps
 * only the newest item. Slots are collected once at Start, and the controller's Change methods run
 * after each change.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

namespace Games.JalroRo{
    public class JalroRoBomb : MonoBehaviour
    {
        /// <summary>
        /// True while following the pointer; release sets it false and delete() sets it true again.
        /// </summary>
        bool canMove = true;//触れてなかったら選択される
        Text YaCountText;
        Text IwaCountText;
        Text BombCountText;
		GameObject gameObj;
        Vector2 pos;//ドラッグして貼り付けるオブジェクトの座標の変数
        Canvas myCanvas;
        List<GameObject> bombObjs = new List<GameObject>();
        List<GameObject> wanaObjs = new List<GameObject>();
		JalroRoController controller;
        float TD;//オブジェクトと罠の距離を計算する
        float ND;
        GameObject Tobj;
		Transform[] objs;
		float size;
		Transform[] children;

        void Start()
        {
			YaCountText = GameObject.Find("YaCountText").GetComponent<Text>();
			IwaCountText = GameObject.Find("IwaCountText").GetComponent<Text>();
			BombCountText = GameObject.Find("BombCountText").GetComponent<Text>();
			controller = GameObject.FindObjectOfType<JalroRoController>();
			myCanvas = GameObject.Find("GameCanvas").GetComponent<Canvas>();
			gameObj = GameObject.Find("GameObjOYA");
			// The array includes GameObjOYA itself and skips inactive children, so slots that are
			// inactive or added later are never candidates.
			objs = gameObj.GetComponentsInChildren<Transform>();

			foreach(Transform o in objs){
				if (o.name == "bomb") {
					bombObjs.Add(o.gameObject);
				}
				if (o.name == "wana") {
					wanaObjs.Add(o.gameObject);
				}
			}
			this.transform.parent = gameObj.transform;
        }

        /// <summary>
        /// ブロックの移動
        /// 罠に配置される処理
        /// </summary>
       
        void Update()
        {

            if(canMove)
            {
                //マウスをなぞっている間は、ドラックされたオブジェクトがマウスの場所に表示
                RectTransformUtility.ScreenPointToLocalPointInRectangle(myCanvas.transform as RectTransform, Input.mousePosition, myCanvas.worldCamera, out pos);
                // Screen pointer to canvas-local point, then to world space, so the bomb stays
                // under the pointer at any canvas scale or camera.
                transform.position = myCanvas.transform.TransformPoint(pos);
            }
			// size is the world distance within which a slot is picked; any other level keeps its
			// last value, which starts at 0, so then no slot qualifies.
			switch(controller.Level){
					case 10:
					size = 0.9f;
					break;
				case 30:
					size = 0.9f;
					break;
				case 50: case 70: case 90:
					size = 0.7f;
					break;
			}
            foreach (GameObject w in wanaObjs)
            {

                TD = Vector3.Distance(w.transform.position, this.transform.position);

				// Among slots within size, the last one in list order becomes the target.
				if (TD < size)
                {                 
                    Tobj = w;
                }
              
                // While the bomb is dragged off the target, every slot is made transparent and the
                // target is made opaque again below, so only the candidate shows.
                if (canMove && Tobj != null  && this.transform.position != Tobj.transform.position)
                {
                    w.GetComponent<Image>().color = new Color(1,1,1,0);
                }
                if (!canMove && Tobj != null)
                {
                    Tobj.GetComponent<Image>().color = new Color(1, 1, 1, 0);
                }
            }

            // A slot is picked below size (0.7 or 0.9) but released only beyond 1; e.g. 0.8 from a
            // slot on level 50 keeps an existing target but won't pick a new one.
            if (Tobj != null && Vector2.Distance(Tobj.transform.position,this.transform.position) > 1 )
            {
                Tobj = null;//罠からオブジェクトが遠ざかると、tobjをnullにする
            }


            if (Tobj != null && canMove)
            {
                Tobj.GetComponent<Image>().color = new Color(1, 1, 1, 1);
            }
            if (Input.GetMouseButtonUp(0)&&canMove&&!controller.QuestionAnswerin)
            {
                canMove = false;
                if (Tobj != null)
                {
                    this.transform.position = Tobj.transform.position;
                    this.transform.parent = Tobj.transform;
					switch(controller.Level){
					case 10:
						transform.localScale = new Vector3(0.4f,0.4f,1);
						break;
					case 30:
						transform.localScale = new Vector3(0.5f,0.5f,1);
						break;
					case 50: case 70: case 90:
						this.transform.localScale = new Vector3(0.5f,0.5f,1);
						break;
					}
                    // As the last sibling, the slot is drawn on top of the other slots.
                    Tobj.transform.SetAsLastSibling();
                }
                else
                {
                    // Dropped away from every slot, the bomb is refunded to the label count and
                    // removed.
                    int BC =Convert.ToInt32(BombCountText.text);
                    BC++;
                    BombCountText.text = BC.ToString();
                    Destroy(this.gameObject);
                    //罠に配置されなかったので、ブロックを消して、カウントテキストを１プラス
                }
				controller.ChangeBombActive();
				controller.ChangeBtnActive();
            }

            if (this.gameObject.transform.parent != null && this.gameObject.transform.parent.name == "wana" &&!controller.QuestionAnswerin)
            {
                // GetComponentsInChildren lists the slot itself first, so children[1] is the
                // slot's first child, the older item. Destroy finishes at the end of the frame, so
                // the count of 2 is seen only once and one refund is made per replacement.
                if (gameObject.transform.parent.transform.childCount == 2 && gameObject.transform.GetSiblingIndex() != 0)//2つのオブジェクトを指定したら、１つしか次に入らないように
                {
					children = this.gameObject.transform.parent.GetComponentsInChildren<Transform> ();
					Transform o = children[1];
                    if (o.name == "ya")//矢印（削除）
                    {
                        int yaCount = Convert.ToInt32(YaCountText.text);
                        yaCount++;
                        YaCountText.text = yaCount.ToString();
                        Destroy(gameObject.transform.parent.transform.GetChild(0).gameObject);
                    }
                    if (o.name == "iwa")//石（削除）
                    {
                        int iwaCount = Convert.ToInt32(IwaCountText.text);
                        iwaCount++;
                        IwaCountText.text = iwaCount.ToString();
                        Destroy(gameObject.transform.parent.transform.GetChild(0).gameObject);
                    }
					if (o.name == "bomb")//爆弾（削除）
					{
						int bombCount = Convert.ToInt32(BombCountText.text);
						bombCount++;
						BombCountText.text = bombCount.ToString();
						Destroy(gameObject.transform.parent.transform.GetChild(0).gameObject);
					}
                }
                // These refresh calls repeat every frame while the bomb sits in a slot.
                controller.ChangeArrowActive();
				controller.ChangeIwaActive();
				controller.ChangeBombActive();
                controller.ChangeBtnActive();
            }
        }
        public void delete()
        {
            // Only a placed bomb without a BoxCollider2D can be picked up again.
            if (!canMove && this.GetComponent<BoxCollider2D>() == null)
            {
                canMove = true;//中心までドラッグを行って、BoxColliderが付いていない口の状態
				controller.ChangeBombActive();
				controller.ChangeBtnActive();
            }
        }
    }
}

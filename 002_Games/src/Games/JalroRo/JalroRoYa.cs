/*
 * Gives a dragged ya piece the same pointer-following, slot-snapping and replacement behaviour as
 * the iwa piece, differing in the counter it refunds, its placed scale and the controller refresh
 * it calls. While canMove holds it tracks the pointer and highlights a nearby wana slot; on
 * release it lodges there or, with no slot in range, adds one to the ya counter and destroys
 * itself. Inside a slot that already held a piece, the older one is refunded by name and
 * destroyed.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

namespace Games.JalroRo
{
	public class JalroRoYa : MonoBehaviour {

		Text YaCountText;
		Text IwaCountText;
		Text BombCountText;
		GameObject gameObj;
		Vector2 pos;
		Canvas myCanvas;
		JalroRoController controller;

		// 二つのVector3間の距離
		float TD;

		float ND;

		GameObject Tobj;


		Transform[] objs;
		float size;
		Transform[] children;

		private List<GameObject> wanaObjs = new List<GameObject>();
		private List<GameObject> yaObjs = new List<GameObject>();
		private List<GameObject> balloonObjs = new List<GameObject>();
		private bool canMove = true;

		// Use this for initialization
		void Start () {
			YaCountText = GameObject.Find("YaCountText").GetComponent<Text>();
			IwaCountText = GameObject.Find("IwaCountText").GetComponent<Text>();
			BombCountText = GameObject.Find("BombCountText").GetComponent<Text>();
			controller = FindObjectOfType<JalroRoController>();
			myCanvas = GameObject.Find("GameCanvas").GetComponent<Canvas>();
			gameObj = GameObject.Find("GameObjOYA");
			objs = gameObj.GetComponentsInChildren<Transform>();
			foreach(Transform obj in objs){
				if(obj.name == "wana"){
					wanaObjs.Add(obj.gameObject);
				}
				if(obj.name == "ya"){
					yaObjs.Add(obj.gameObject);
				}
				if(obj.name == "balloon"){
					balloonObjs.Add(obj.gameObject);
				}
			}
			transform.parent = gameObj.transform;
		}

		// Update is called once per frame
		void Update () {
			if(canMove){
				RectTransformUtility.ScreenPointToLocalPointInRectangle (myCanvas.transform as RectTransform, Input.mousePosition, myCanvas.worldCamera, out pos);
				transform.position = myCanvas.transform.TransformPoint (pos);
			}

			switch(controller.Level){
			case 10:
				size = 0.9f;
				break;
			case 30:
				size = 0.9f;
				break;
			case 50:
			case 70:
			case 90:
				size =  0.7f;
				break;
			}

			foreach (GameObject a in wanaObjs) {
				TD = Vector3.Distance (a.transform.position, transform.position);
				if (TD < size)
				{
					// When several slots lie within size, the one later in the list wins.
					Tobj = a;
				}
				if(canMove && Tobj != null){
					if(transform.position != Tobj.transform.position){
						a.GetComponent<Image>().color = new Color (1, 1, 1, 0.0f);
					}
				}
				if(!canMove && Tobj != null)
				{
					// Once placed, the slot holding this piece is made transparent each frame.
					Tobj.GetComponent<Image>().color = new Color (1, 1, 1, 0.0f);
				}
			}

			// Beyond one unit in x and y the slot is released, so the highlight follows the
			// pointer away.
			if(Tobj != null && Vector2.Distance(Tobj.transform.position,transform.position) > 1f)
			{
				Tobj = null;
			}

			if(Tobj != null && canMove)
			{
				Tobj.GetComponent<Image>().color = new Color (1, 1, 1, 1.0f);
			}

			// A release during QuestionAnswerin is ignored and the piece keeps following the
			// pointer.
			if(Input.GetMouseButtonUp(0) && canMove && !controller.QuestionAnswerin) {
				canMove = false;
				if(Tobj != null) {
					transform.position = Tobj.transform.position;
					transform.parent = Tobj.transform;
					switch(controller.Level){
						case 10:
							// Placed scale is 0.52 at level 10, 0.7 at 30 and 0.6 at 50, 70 or 90;
							// other levels keep the current scale.
							transform.localScale = new Vector3(0.52f, 0.52f, 1f);
							break;
						case 30:
							transform.localScale = new Vector3(0.7f, 0.7f, 1f);
							break;
						case 50:
						case 70:
						case 90:
							transform.localScale = new Vector3(0.6f, 0.6f, 1f);
							break;
					}
					Tobj.transform.SetAsLastSibling();
				} else {
					// Dropping away from any slot returns the piece to stock, so a counter reading
					// 3 becomes 4; non-numeric text would make Convert.ToInt32 throw.
					int num = Convert.ToInt32(YaCountText.text);
					num++;
					YaCountText.text = num.ToString();
					Destroy(gameObject);
				}
				controller.ChangeArrowActive();
				controller.ChangeBtnActive();
			}

			// This block runs on every frame while the piece sits in a slot and no answer is in
			// progress, so the four controller refresh calls repeat each frame.
			if(gameObject.transform.parent != null && gameObject.transform.parent.name == "wana" && !controller.QuestionAnswerin){
				if(gameObject.transform.parent.transform.childCount == 2 && gameObject.transform.GetSiblingIndex() != 0){
					children = gameObject.transform.parent.GetComponentsInChildren<Transform>();
					var olderPiece = children[1];
					if(olderPiece.name == "ya"){
						int num = Convert.ToInt32(YaCountText.text);
						num++;
						YaCountText.text = num.ToString();
						// Destroy takes effect at frame end, so childCount stays 2 this frame and
						// drops to 1 on the next, which keeps the refund to one per replacement.
						Destroy(gameObject.transform.parent.transform.GetChild(0).gameObject);
					}
					if(olderPiece.name == "iwa"){
						int num = Convert.ToInt32(IwaCountText.text);
						num++;
						IwaCountText.text = num.ToString();
						Destroy(gameObject.transform.parent.transform.GetChild(0).gameObject);
					}
					if(olderPiece.name == "bomb"){
						int num = Convert.ToInt32(BombCountText.text);
						num++;
						BombCountText.text = num.ToString();
						Destroy(gameObject.transform.parent.transform.GetChild(0).gameObject);
					}
				}
				controller.ChangeArrowActive();
				controller.ChangeIwaActive();
				controller.ChangeBombActive();
				controller.ChangeBtnActive();
			}
		}
		public void delete(){
			// BoxCollider2Dが消滅していたら
			if (!canMove && GetComponent<BoxCollider2D> () == null) {
				canMove = true;
				controller.ChangeArrowActive();
				controller.ChangeBtnActive();
			} 
		}
	}

}

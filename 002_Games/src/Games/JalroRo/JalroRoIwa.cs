/*
 * Makes a dragged iwa piece follow the pointer across the game canvas, highlight a nearby wana
 * slot, and on mouse release either lodge in that slot or be refunded to the iwa counter and
 * destroyed. A piece dropped on a slot that already holds another piece refunds that older piece
 * to its own counter and destroys it, so the slot ends with one piece. The controller is then
 * asked to refresh its arrow, iwa, bomb and button states; delete lets the piece be dragged again
 * once its BoxCollider2D is gone.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

namespace Games.JalroRo
{
	public class JalroRoIwa : MonoBehaviour {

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

		private List<GameObject> iwaObjs = new List<GameObject>();
		private List<GameObject> wanaObjs = new List<GameObject>();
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
				if(obj.name == "iwa"){
					iwaObjs.Add(obj.gameObject);
				}
				if(obj.name == "wana"){
					wanaObjs.Add(obj.gameObject);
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

			// The snap radius depends on level: 0.9 for 10 and 30, 0.7 for 50, 70 and 90; any
			// other level keeps the previous size, which starts at 0 and so matches no slot.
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
					// Tobj ends as the last slot in list order inside the radius and persists
					// across frames until it is more than one unit away.
					Tobj = a;
				}
				if(canMove && Tobj != null){
					if(transform.position != Tobj.transform.position){
						// While dragging with a target, each slot not exactly under the piece is
						// made transparent, and Tobj is made opaque again after the loop, so only
						// the target shows.
						a.GetComponent<Image>().color = new Color (1, 1, 1, 0.0f);
					}
				}
				if(!canMove && Tobj != null)
				{
					Tobj.GetComponent<Image>().color = new Color (1, 1, 1, 0.0f);
				}
			}

			if(Tobj != null && Vector2.Distance(Tobj.transform.position,transform.position) > 1f)
			{
				Tobj = null;
			}

			if(Tobj != null && canMove)
			{
				Tobj.GetComponent<Image>().color = new Color (1, 1, 1, 1.0f);
			}

			if(Input.GetMouseButtonUp(0) && canMove && !controller.QuestionAnswerin) {
				canMove = false;
				if(Tobj != null) {
					transform.position = Tobj.transform.position;
					transform.parent = Tobj.transform;
					switch(controller.Level){
						case 10:
							transform.localScale = new Vector3(0.4f, 0.4f, 1f);
							break;
						case 30:
							transform.localScale = new Vector3(0.5f, 0.5f, 1f);
							break;
						case 50:
							case 70:
						case 90:
							transform.localScale = new Vector3(0.4f, 0.4f, 1f);
							break;
					}
					// Moving the slot last among its siblings draws it, with this piece, above the
					// other UI elements.
					Tobj.transform.SetAsLastSibling();
				} else {
					int num = Convert.ToInt32(IwaCountText.text);
					num++;
					IwaCountText.text = num.ToString();
					Destroy(gameObject);
				}
				controller.ChangeIwaActive();
				controller.ChangeBtnActive();
			}

			if(gameObject.transform.parent != null && gameObject.transform.parent.name == "wana" && !controller.QuestionAnswerin){
				// Runs while the slot has two children and this piece is not the first;
				// children[0] is the slot itself, so children[1] is the older piece.
				if(gameObject.transform.parent.transform.childCount == 2 && gameObject.transform.GetSiblingIndex() != 0){
					children = gameObject.transform.parent.GetComponentsInChildren<Transform>();
					var olderPiece = children[1];
					if(olderPiece.name == "ya"){
						int num = Convert.ToInt32(YaCountText.text);
						num++;
						YaCountText.text = num.ToString();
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
				controller.ChangeIwaActive();
				controller.ChangeBtnActive();
			} 
		}
	}

}

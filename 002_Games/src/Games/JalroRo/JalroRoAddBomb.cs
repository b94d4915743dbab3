/*
 * Button handler that spends one bomb from the number shown in BombCountText. When it is above
 * zero and the controller's QuestionAnswerin is false, the handler spawns the prefab at this
 * button and names it "bomb". It then parents it to CanvasObject, scales it by level, adds a
 * trigger collider and refreshes the controller.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Games.JalroRo{
    public class JalroRoAddBomb : MonoBehaviour
    {
		[SerializeField] private GameObject bomb;//ドラッグして貼り付けるオブジェクトを登録しておく
		GameObject dragingBomb;//生成したブロックを保管する変数
		private Text CountText;
		JalroRoController controller;
		[SerializeField] private GameObject CanvasObject;

		void Awake()
		{
			CountText = GameObject.Find("BombCountText").GetComponent<Text>();
			controller = GameObject.FindObjectOfType<JalroRoController>();
		}

		/// <summary>
		///UIがクリックされた
		/// </summary>
		public void clickUI()
		{
			// The label text is the only store of the count; text that isn't a number makes
			// Convert.ToInt32 throw.
			if(Convert.ToInt32(CountText.text) > 0&&!controller.QuestionAnswerin){
				int count = (Convert.ToInt32(CountText.text));
				count--;
				CountText.text = count.ToString();
				GameObject obj = Instantiate(bomb, this.transform.position, this.transform.GetChild(0).transform.rotation); 
				obj.name = "bomb";
				obj.transform.parent=CanvasObject.transform;

				// For levels other than the five listed, the prefab's own scale stays.
				switch(controller.Level){
				case 10:
					obj.transform.localScale = new Vector3(0.7f,0.7f,1);
					break;
				case 30:
					obj.transform.localScale = new Vector3(0.6f,0.6f,1);
					break;
				case 50:
					obj.transform.localScale = new Vector3(0.5f,0.5f,1);
					break;
				case 70:
					obj.transform.localScale = new Vector3(0.45f,0.45f,1);
					break;
				case 90:
					obj.transform.localScale = new Vector3(0.4f,0.4f,1);
					break;
				}
				obj.GetComponent<RectTransform>().transform.position = GetComponent<RectTransform>().transform.position;
				obj.AddComponent<CapsuleCollider2D>().isTrigger = true;

				// Offset and size are in the bomb's local units, so the level scale above shrinks
				// the collider as well.
				obj.GetComponent<CapsuleCollider2D>().offset = new Vector2 (0, 14);
				obj.GetComponent<CapsuleCollider2D>().size = new Vector2 (50,60);

				controller.ChangeBombActive();
			}
		}
    }
}

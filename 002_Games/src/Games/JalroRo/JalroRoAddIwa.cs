/*
 * Spends one "iwa" from the number shown in IwaCountText when it is positive and the controller is
 * not answering. It instantiates the prefab at this button, parents it to CanvasObject, scales it
 * by level and gives it a trigger capsule collider. It then calls ChangeIwaActive so the
 * controller can update.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Games.JalroRo{
    public class JalroRoAddIwa : MonoBehaviour
    {
		private Text CountText;

		[SerializeField] private GameObject iwa;//ドラッグして貼り付けるオブジェクトを登録しておく
		GameObject dragingIwa;//生成したブロックを保管する変数

		JalroRoController controller;
		[SerializeField] private GameObject CanvasObject;

        void Awake()
        {
			CountText = GameObject.Find("IwaCountText").GetComponent<Text>();
			controller = GameObject.FindObjectOfType<JalroRoController>();
		}

        /// <summary>
        ///UIがクリックされた
        /// </summary>
        public void clickUI()
        {
			// The count lives only in the label, parsed and rewritten on each click; a non-numeric
			// label throws.
			if(Convert.ToInt32(CountText.text) > 0&&!controller.QuestionAnswerin){
				int count = (Convert.ToInt32(CountText.text));
				count--;
				CountText.text = count.ToString();
				GameObject obj = Instantiate(iwa, this.transform.position, this.transform.GetChild(0).transform.rotation); 
				obj.name = "iwa";
				obj.transform.parent=CanvasObject.transform;

				// Iwa shrinks faster than the bomb on larger levels; unlisted levels keep the
				// prefab scale.
				switch(controller.Level){
				case 10:
					obj.transform.localScale = new Vector3(0.7f,0.7f,1);
					break;
				case 30:
					obj.transform.localScale = new Vector3(0.55f,0.55f,1);
					break;
				case 50:
					obj.transform.localScale = new Vector3(0.4f,0.4f,1);
					break;
				case 70:
					obj.transform.localScale = new Vector3(0.38f,0.38f,1);
					break;
				case 90:
					obj.transform.localScale = new Vector3(0.32f,0.32f,1);
					break;
				}
				// Setting the world position again after reparenting keeps the copy exactly on the
				// button.
				obj.GetComponent<RectTransform>().transform.position = GetComponent<RectTransform>().transform.position;
				obj.AddComponent<CapsuleCollider2D>().isTrigger = true;

				obj.GetComponent<CapsuleCollider2D>().offset = new Vector2 (0, 14);
				obj.GetComponent<CapsuleCollider2D>().size = new Vector2 (50,60);

				controller.ChangeIwaActive();
			}
		}
    }
}

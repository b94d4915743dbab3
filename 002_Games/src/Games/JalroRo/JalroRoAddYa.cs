/*
 * On click, spends one "ya" from YaCountText when the count is positive and no answer is in
 * progress. It spawns the prefab at this button under CanvasObject, sizes it by level and calls
 * ChangeArrowActive. Unlike the other two spawners, it adds no collider, so any collider must come
 * from the prefab.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Games.JalroRo{
    public class JalroRoAddYa : MonoBehaviour
    {
        Text CountText;

        [SerializeField] private GameObject ya;//ドラッグして貼り付けるオブジェクトを登録しておく
		GameObject dragingYa;//生成したブロックを保管する変数

		JalroRoController controller;
		[SerializeField] private GameObject CanvasObject;

        void Awake()
        {
			CountText = GameObject.Find("YaCountText").GetComponent<Text>();
			controller = GameObject.FindObjectOfType<JalroRoController>();
		}

        /// <summary>
        ///UIがクリックされた
        /// </summary>
        public void clickUI()
        {
			// Parsing the label both checks and decrements the stock; a non-numeric text throws.
			if(Convert.ToInt32(CountText.text) > 0&&!controller.QuestionAnswerin){
				int count = (Convert.ToInt32(CountText.text));
				count--;
				CountText.text = count.ToString();
				GameObject obj = Instantiate(ya, this.transform.position, this.transform.GetChild(0).transform.rotation); 
				obj.name = "ya";
				obj.transform.parent=CanvasObject.transform;

				// Levels outside the five listed keep the prefab's scale.
				switch(controller.Level){
				case 10:
					obj.transform.localScale = new Vector3(0.8f,0.8f,1);
					break;
				case 30:
					obj.transform.localScale = new Vector3(0.75f,0.75f,1);
					break;
				case 50:
					obj.transform.localScale = new Vector3(0.65f,0.65f,1);
					break;
				case 70:
					obj.transform.localScale = new Vector3(0.55f,0.55f,1);
					break;
				case 90:
					obj.transform.localScale = new Vector3(0.5f,0.5f,1);
					break;
				}
                obj.GetComponent<RectTransform>().transform.position = GetComponent<RectTransform> ().transform.position;
	
				controller.ChangeArrowActive();
			
			}
        }
    }
}

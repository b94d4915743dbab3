/*
 * Spawns copies of ya from a UI button while the count shown in CountText is above zero and the
 * controller's QuestionAnswerin is false. Each click decrements that count, places the copy at
 * this button and calls ChangeArrowActive.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Games.IcLeftBalloon
{
	public class addYa : MonoBehaviour
	{
		[SerializeField]
		private GameObject ya;

		[SerializeField]
		private GameObject CanvasObject;

		private Text CountText;

		private GameObject dragingYa;

		private icLeftballoonController controller;

		private void Awake()
		{
			CountText = GameObject.Find("CountText").GetComponent<Text>();
			controller = Object.FindObjectOfType<icLeftballoonController>();
		}

		public void clickUI()
		{
			// The count lives only in the text, so non-numeric text makes Convert.ToInt32 throw.
			if (System.Convert.ToInt32(CountText.text) > 0 && !controller.QuestionAnswerin)
			{
				int num = System.Convert.ToInt32(CountText.text);
				num--;
				CountText.text = num.ToString();
				GameObject gameObject = Object.Instantiate(ya, base.transform.position, base.transform.GetChild(0).transform.rotation);
				gameObject.name = "ya";
				gameObject.transform.parent = CanvasObject.transform;
				gameObject.transform.localScale = new Vector3(0.75f, 0.75f, 0.75f);
				gameObject.GetComponent<RectTransform>().transform.position = base.GetComponent<RectTransform>().transform.position;
				controller.ChangeArrowActive();
			}
		}
	}
}

/*
 * Shows a counting puzzle built from a prefab and checks the player's number against it. Load
 * wires the counter's submit event to Submit and limits input to 0 to 99. Each question destroys
 * the previous prefab instance, resets the counter and instantiates a new one, placed and scaled
 * by level, with its strikeout children hidden. On submit, Check derives the expected answer from
 * tagged scene objects, reveals the strikeouts, fades the removed objects and turns the remaining
 * melons into smiles before sending the result.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Games.MoreMelon
{
	public class MoreMelonController : IGameController
	{
		[SerializeField] public Sprite smileMelonSprite;
		[SerializeField] private CounterButtons counterButtons;
		GameObject questionPrefab;
		GameObject quesitonObject;

		public Color[] colors = new Color[12];
		Vector3[] vect = new Vector3[50];

		public override void Load()
		{
			base.Load();
			counterButtons.onSubmitPressed += Submit;
			counterButtons.SetCountMinMax(0, 99);
		}

		public override void LoadQuestion(Dictionary<string, object> question)
		{
			base.LoadQuestion(question);

			Destroy(quesitonObject);
			counterButtons.Refresh();
			LoadMelon();
		}

		public void LoadMelon()
		{
			// The question's name selects a prefab under MoreMelon/Prefabs in the game asset
			// folder, loaded through Resources.
			questionPrefab = Resources.Load(Const.DirPath.GAMEASSETS_DIR_PATH + "MoreMelon/Prefabs/" + nextQuestion["name"]) as GameObject;

			// Higher levels place the object lower and shrink it, from 0.9 scale at levels 10 to
			// 35 down to 0.6 at level 90; other levels instantiate nothing.
			switch (System.Convert.ToInt32(nextQuestion["level"]))
			{
				case 10:
				case 25://０～９
					quesitonObject = Instantiate(questionPrefab, new Vector3(-2.5f, -1.5f, 0), Quaternion.identity);
					quesitonObject.transform.localScale *= 0.9f;
					break;
				case 30://６～１５
					quesitonObject = Instantiate(questionPrefab, new Vector3(-2.5f, -1.5f, 0), Quaternion.identity);
					quesitonObject.transform.localScale *= 0.9f;
					break;
				case 35://１２～２７
					quesitonObject = Instantiate(questionPrefab, new Vector3(-2.5f, -1.75f, 0), Quaternion.identity);
					quesitonObject.transform.localScale *= 0.9f;
					break;
				case 50://４０～８９
					quesitonObject = Instantiate(questionPrefab, new Vector3(-2.5f, -2f, 0), Quaternion.identity);
					quesitonObject.transform.localScale *= 0.8f;
					break;
				case 70://５６～１２５
					quesitonObject = Instantiate(questionPrefab, new Vector3(-2.5f, -2.25f, 0), Quaternion.identity);
					quesitonObject.transform.localScale *= 0.7f;
					break;
				case 90://７２～１６１
					quesitonObject = Instantiate(questionPrefab, new Vector3(-2.5f, -2.25f, 0), Quaternion.identity);
					quesitonObject.transform.localScale *= 0.6f;
					break;
				default:
					break;
			}

			Transform trans = quesitonObject.transform;
			foreach (Transform child in trans)
			{

				// Strikeout children start hidden so the answer is not visible until Check turns
				// them on.
				if (child.gameObject.name == "strikeout" || child.gameObject.name == "strikeoutPlaneMelon" || child.gameObject.name == "strikeoutPlaneWmelon")
				{
					GameObject strikeoutObj = child.gameObject;
					strikeoutObj.SetActive(false);

				}
			}

		}

		public void Submit(int count)
		{
			AudioManager.Instance.PlaySE(Const.AudioName.SE_SUBMIT);
            this.OnClickAnswer();
			StartCoroutine(Check(count));
		}

		public IEnumerator Check(int playerAns)
		{
			yield return new WaitForSeconds(0.3f);

			// Tags are searched scene-wide. The expected answer is melon plus melontodelete minus
			// wmelon counts, so 5, 3 and 3 objects give 5.
			GameObject[] wmelons = GameObject.FindGameObjectsWithTag("wmelon");
			GameObject[] melons = GameObject.FindGameObjectsWithTag("melon");
			GameObject[] melonstodelete = GameObject.FindGameObjectsWithTag("melontodelete");
			GameObject[] strikeouts = GameObject.FindGameObjectsWithTag("strikeout");
			int diffNum = melons.Length + melonstodelete.Length - wmelons.Length;

			// melontodelete is indexed with the same i, so the prefab needs at least as many
			// melontodelete objects as wmelon ones. Each pair fades to half alpha.
			for (int i = 0; i < wmelons.Length; i++)
			{
				Color wmelonColor = wmelons[i].GetComponent<SpriteRenderer>().material.color;
				wmelonColor.a = 0.5f;
				wmelons[i].GetComponent<SpriteRenderer>().material.color = wmelonColor;
				wmelons[i].GetComponent<SpriteRenderer>().material.shader = Shader.Find("Transparent/Diffuse");
				Color melonstodeleteColor = melonstodelete[i].GetComponent<SpriteRenderer>().material.color;
				melonstodeleteColor.a = 0.5f;
				melonstodelete[i].GetComponent<SpriteRenderer>().material.color = melonstodeleteColor;
				melonstodelete[i].GetComponent<SpriteRenderer>().material.shader = Shader.Find("Transparent/Diffuse");
			}

			//線に色を付け消えたメロンを半透明にする

			Transform trans = quesitonObject.transform;

			int colorNum = 0;

			foreach (Transform child in trans)
			{
				if (child.gameObject.name == "strikeout")
				{
					GameObject strikeoutObj = child.gameObject;
					strikeoutObj.SetActive(true);

					// Only the first ten of the twelve colors are used, cycling every ten
					// strikeout lines.
					strikeoutObj.GetComponent<Renderer>().material.color = colors[colorNum % 10];
					colorNum++;
				}

				if (child.gameObject.name == "strikeoutPlaneMelon")
				{
					GameObject strikeoutObj = child.gameObject;
					strikeoutObj.SetActive(true);
					Color strikeoutColor = strikeoutObj.GetComponent<SpriteRenderer>().material.color;
					strikeoutColor.a = 0.5f;
					strikeoutObj.GetComponent<SpriteRenderer>().material.color = strikeoutColor;
				}

				if (child.gameObject.name == "strikeoutPlaneWmelon")
				{
					GameObject strikeoutObj = child.gameObject;
					strikeoutObj.SetActive(true);
					Color strikeoutColor = strikeoutObj.GetComponent<SpriteRenderer>().material.color;
					strikeoutColor.a = 0.5f;
					strikeoutObj.GetComponent<SpriteRenderer>().material.color = strikeoutColor;
				}
			}

			// The pause lets the strikeouts show before the remaining melons change and the answer
			// is sent.
			yield return new WaitForSeconds(0.5f);
			//メロンをにこちゃんマークに
			for (int i = 0; i < melons.Length; i++)
			{
				melons[i].GetComponent<SpriteRenderer>().sprite = smileMelonSprite;
			}

			// The answer is correct only when it equals diffNum, and the counter value goes along
			// as text.
			yield return SubmitAnswer(playerAns == diffNum, playerAns.ToString());
		}
	}
}

/*
 * Holds the state of the one-stroke puzzle. LoadQuestion resets the counters and the path,
 * instantiates a panel prefab chosen by the map's row count and lets ApplyMap attach a
 * SuperOneStrokeButton to each cell. The buttons read isPlaying, isDragging, selectedBtns and
 * numberChecked from here and add themselves to the path. IsCorrect compares the path against the
 * totals from ApplyMap, and Correct lights every path cell and submits. OnReleaseAll throws away
 * the whole path.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SuperOneStrokeController : IGameController
{
	[SerializeField] GameObject[] panels = new GameObject[3];
	[SerializeField] Canvas canvas;
	[SerializeField] Sprite battery;
	[SerializeField] Sprite light_on0;
	[SerializeField] Sprite light_on1;
	[SerializeField] Sprite light_on2;
	[SerializeField] Sprite light_off0;
	[SerializeField] Sprite light_off1;
	[SerializeField] Sprite light_off2;
	public Material linematerial;

	readonly IList<int> ptToLevel = new List<int>() { 0, 60, 200, 400, 600 };
	int currentLevel = 1;

	GameObject panel;
	int currentLinePos;
	int numOfActiveBtn;

	[HideInInspector]
	public List<SuperOneStrokeButton> selectedBtns;
	[HideInInspector]
	public bool isPlaying;
	[HideInInspector]
	public bool isDragging;
	[HideInInspector]
	public int numberOfNumbers;
	[HideInInspector]
	public int numberChecked;

	void Start()
	{
		isDragging = false;
	}

    void Update()
    {
        // isDragging follows whether the pointer is held down; OnPointerEnter relies on it for
        // every move after the start cell.
        isDragging = Input.GetMouseButton (0) || Input.touchCount > 0;
    }

	public void OnReleaseAll()
	{
		if (isPlaying)
		{
			// Each button hides its own line and clears its selection before the list is replaced
			// with an empty one.
			foreach (SuperOneStrokeButton b in selectedBtns)
			{
				b.OnRelease ();
			}

			selectedBtns = new List<SuperOneStrokeButton> ();
		}
	}

	public IEnumerator Correct()
	{
		OnClickAnswer();
		isPlaying = false;

		foreach (SuperOneStrokeButton b in selectedBtns)
		{
			// Plain and goal cells get light_on0. Numbered cells get light_on1 or light_on2, and
			// other numbers keep their sprite. The start cell gets the battery sprite.
			if (!b.isStart && !b.isNumbered)
				b.lightImage.sprite = light_on0;
			else if (b.isNumbered) {
				switch (b.number)
				{
				case 1:
					b.lightImage.sprite = light_on1;
					break;
				case 2:
					b.lightImage.sprite = light_on2;
					break;
				default:
					break;
				}
			}
			else
				b.lightImage.sprite = battery;
		}

		yield return SubmitAnswer (true, null);
  }

  public override void LoadQuestion(Dictionary<string, object> question)
  {
    base.LoadQuestion(question);
		Debug.Log("name: " + nextQuestion["name"] + " level: " + question["level"]);
		isPlaying = true;
		currentLinePos = 0;
		numberOfNumbers = 0;
		numberChecked = 0;
		selectedBtns = new List<SuperOneStrokeButton>();

		Destroy (panel);
		IList mapdata = (IList)nextQuestion ["map"];
		// The prefab is picked by row count: 3 rows use panels[0], 4 use panels[1] and 5 use
		// panels[2].
		panel = Instantiate (panels [mapdata.Count-3]);

		// Passing false to SetParent keeps the prefab's local layout under the canvas.
		if (canvas != null)
			panel.transform.SetParent (canvas.transform, false);

		numOfActiveBtn = ApplyMap (mapdata);
	}

  public bool IsCorrect()
	{
		// The puzzle is solved when the path covers every active cell and the last checkpoint
		// reached is the highest. For example, 12 active cells with 2 numbered ones needs 12 cells
		// selected and numberChecked at 2.
		if (selectedBtns.Count == numOfActiveBtn && numberChecked == numberOfNumbers)
			return true;

		return false;
	}

	int ApplyMap(IList mapdata)
	{
		int count = 0;
		for (int h = 0; h < mapdata.Count; h++)
		{
			// Each row string is comma-separated, and row h, column w maps to the child named
			// "h+1-w+1", so row 0, column 2 is "1-3". Codes: "0" hides the cell and leaves it out
			// of the count. "2" is the start, "3" is the goal and "n" followed by a digit is a
			// numbered checkpoint. Anything else is a plain cell. Every code except "0" adds one
			// to the count.
			string[] btnString = mapdata[h].ToString().Split(',');

			for (int w = 0; w < btnString.Length; w++)
			{
				GameObject btnPoint = panel.transform.Find((h+1) + "-" + (w+1)).gameObject;
				btnPoint.AddComponent<SuperOneStrokeButton>();

				if(btnString[w].Equals("0"))
				{
					btnPoint.GetComponent<SuperOneStrokeButton>().isDisabled = true;
					btnPoint.SetActive(false);
				}
				else if (btnString[w].Equals("2"))
				{
					btnPoint.GetComponent<SuperOneStrokeButton>().isStart = true;
					btnPoint.transform.Find("Light_Image").gameObject.GetComponent<Image>().sprite = battery;
					btnPoint.SetActive(true);
					count++;
				}
				else if (btnString[w].Equals("3"))
				{
					btnPoint.GetComponent<SuperOneStrokeButton>().isGoal = true;
					btnPoint.SetActive(true);
					count++;
				}
				else if (btnString[w][0].Equals('n'))
				{
					SuperOneStrokeButton btn = btnPoint.GetComponent<SuperOneStrokeButton>();
					btn.isNumbered = true;
					// Only the single character after "n" is read, so "n1" gives 1.
					btn.number = int.Parse (btnString [w] [1].ToString ());
					if (btn.number == 1)
						btnPoint.transform.Find ("Light_Image").gameObject.GetComponent<Image> ().sprite = light_off1;
					if (btn.number == 2)
						btnPoint.transform.Find ("Light_Image").gameObject.GetComponent<Image> ().sprite = light_off2;
					btnPoint.SetActive(true);
					count++;
					numberOfNumbers++;
				}
				else
				{
					btnPoint.SetActive(true);
					count++;
				}
			}
		}
		return count;
	}
}

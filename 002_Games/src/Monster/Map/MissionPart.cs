/*
 * Fills one mission row with an icon, a name and a progress bar, and reports whether the mission
 * is complete. A null sprite keeps the current icon.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Monster.Map
{
	public class MissionPart : MonoBehaviour
	{
		[SerializeField] private Image icon;
		[SerializeField] private Text missionName;
		[SerializeField] private Text progress;
		[SerializeField] private RectTransform bar;
		[SerializeField] private LayoutElement progressBar;

		public bool Set(Sprite sprite, string name, float completed, float total)
		{
			var completedMission = false;
			if (sprite != null)
			{
				icon.sprite = sprite;
			}
			missionName.text = name;

			var barWidth = bar.rect.width;
			// Reaching or passing the total fills the bar and shows "OK!". Otherwise the width is
			// proportional: 3 of 5 on a 200-wide bar gives 120 and "3/5".
			if(total <= completed)
			{
				progressBar.minWidth = barWidth;
				progress.text = "OK!";
				completedMission = true;
			}
			else
			{
				if(completed == 0)
				{
					progressBar.minWidth = 0;
				}
				else
				{
					progressBar.minWidth = bar.rect.width * (completed / total);
				}
				progress.text = completed + "/" + total;
			}


			gameObject.SetActive(true);

			return completedMission;
		}
	}
}

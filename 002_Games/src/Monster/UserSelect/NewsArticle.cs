/*
 * Displays one news entry. Populate stores the view, the JSON and the new flag, fills in the date
 * and message, and shows the new icon. The "notice" flag enables the button and the see-more icon,
 * and the image is shown only for a non-empty "url". SetImage caches the sprite so that OnSelect
 * can pass it, with the JSON and flag, to NewsView.OpenNotice.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Monster.UserSelect
{
public class NewsArticle : MonoBehaviour
{
	[SerializeField]
	private Button button;

	[SerializeField]
	private GameObject newIcon;

	[SerializeField]
	private GameObject seeMoreIcon;

	[SerializeField]
	private Image newsImage;

	[SerializeField]
	private Text date;

	[SerializeField]
	private Text message;

	private NewsView newsView;

	private JsonNode jsonNode;

	private Sprite sprite;

	private bool isNew;

	public void Populate(NewsView newsView, JsonNode jsonNode, bool isNew)
	{
		this.newsView = newsView;
		this.jsonNode = jsonNode;
		this.isNew = isNew;
		date.text = jsonNode ["start_date"].Get<string>();
        message.text = jsonNode ["message"].Get<string>();

        bool notice = jsonNode ["notice"].Get<bool>();

        newIcon.SetActive(isNew);

		// Each of these three references may be left unassigned, and the null checks skip the
		// missing ones.
		if (seeMoreIcon != null)
		{
			seeMoreIcon.SetActive(notice);
		}

		if (button != null)
		{
			button.interactable = notice;
		}

		if (newsImage != null)
		{
			newsImage.gameObject.SetActive(!string.IsNullOrEmpty(jsonNode["url"].Get<string>()));
		}
	}

	public string Url()
	{
		return jsonNode ["url"].Get<string>();
	}

	/// <summary>
	/// Unlike Populate, this does not check newsImage for null. The cached sprite is used later by
	/// OnSelect.
	/// </summary>
	public void SetImage(Sprite sprite)
	{
		newsImage.sprite = sprite;
		this.sprite = sprite;
	}

	public void OnSelect()
	{
		newsView.OpenNotice(sprite, jsonNode, isNew);
	}
}
}

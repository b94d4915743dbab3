/*
 * Fills one result card from a results JSON node: the user's face parts and name, and a weapon
 * icon loaded from Resources by the weapon name plus "_icon". The player type is both appended to
 * the "resultType" localization key and used as an index into typeSprites, so typeSprites needs an
 * entry for every type value received.
 */
using I2.Loc;
using Monster.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Core.Boss
{
	public class ResultPanel : MonoBehaviour
	{
		[SerializeField]
		private UserFace face;
		[SerializeField]
		private Text playerName;
		[SerializeField]
		private Image playerTypeImage;
		[SerializeField]
		private Image weapon;
		[SerializeField]
		private Text typeText;
		[SerializeField]
		private Sprite[] typeSprites;
		[SerializeField]
		private Image gameIcon;

		public void SetPanel(JsonNode results, Sprite gameSprite)
		{
			this.face.SetCustom (results ["user"] ["face"].Get<string> (), results ["user"] ["eye"].Get<string> (), results ["user"] ["hatcolor"].Get<string> (), results ["user"] ["hat"].Get<string> ());
			this.playerName.text = results ["user"] ["name"].Get<string> ();
			this.weapon.sprite = Resources.Load<Sprite> ("Boss/Player/Weapons/" + results["weapon"].Get<string> () + "_icon");
			int type = (int)results ["playertype"].Get<long> ();
			this.typeText.text = LocalizationManager.GetTranslation ("resultType" + type);
			this.playerTypeImage.sprite = typeSprites [type];
			this.gameIcon.sprite = gameSprite;
		}
	}
}

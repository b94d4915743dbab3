/*
 * Shows a popup for buying extra users. The first open, once purchasing is initialized, registers
 * OnComplete as the add-users callback. It then fetches "payments/user_options", looks up each
 * returned product id in Purchaser.Products and fills one price label and button per option. The
 * ready flag lets later opens reuse that list. A finished purchase closes the popup, clears ready
 * so the next open fetches again, and reports the added count to UserSelect.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Monster.IAP;
using Monster.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Monster.UserSelect
{
public class BuyUser : MonoBehaviour
{
    [SerializeField]
    private UserSelect userSelect;

    [SerializeField]
    private GameObject popup;

	[SerializeField]
	private GameObject[] buttons;

	[SerializeField]
	private Text[] prices;

    private List<ProductDetails> options;

    private bool ready;

    private Action lastAction;
		
    public void OpenPopup()
    {
        // Before purchasing is initialized the call does nothing, so no popup appears.
        if (!Purchaser.Instance.IsInitialized())
        {
            return;
        }

        if (ready)
        {
            popup.SetActive(true);
            lastAction = AndroidEscape.Instance.GetAction();
            AndroidEscape.Instance.SetAction(OnCancel);
        } else
		{
			Purchaser.OnAddUsers = OnComplete;
			MonsterSceneLoader.Instance.LoadingSub(true);
			StartCoroutine(GetAvailableOptions());
		}


    }

	private IEnumerator GetAvailableOptions()
	{
		HTTP.WWWManager manager = HTTP.WWWManager.Instance;
		yield return manager.SendData(null, "payments/user_options");

		if (manager.Cancelled())
		{
			// A cancelled request reloads the UserSelect scene instead of showing the popup.
			MonsterSceneLoader.Instance.Replace(Scene.UserSelect);
			yield break;
		}

		JsonNode results = manager.GetResponse()["options"];
		options = new List<ProductDetails>();

		for (int i = 0; i < results.Count; i++)
		{
			string id = results[i].Get<string>();
			options.Add(Purchaser.Products[id]);
		}

		ShowPopup();
	}

	void ShowPopup()
	{
		// The option count must not exceed the length of prices or buttons. Buttons beyond the
		// count keep their current state.
		for (int i = 0; i < options.Count; i++)
		{
			prices[i].text = options[i].price;
			buttons[i].SetActive(true);
		}

		popup.SetActive(true);
		MonsterSceneLoader.Instance.LoadingSub(false);
		ready = true;
		// The back action is saved so that OnCancel can restore it.
		lastAction = AndroidEscape.Instance.GetAction();
		AndroidEscape.Instance.SetAction(OnCancel);
	}

	public void OnBuy(int index)
	{
		// The index refers to the options list order, which is the server's order.
		Purchaser.Instance.BuyNonConsumable(options[index].id);
	}

	public void OnComplete(int added)
    {
        OnCancel();
		ready = false;
		userSelect.OnAddedUsers(added);
    }

    public void OnCancel()
    {
        popup.SetActive(false);
        AndroidEscape.Instance.SetAction(lastAction);
    }
}
}

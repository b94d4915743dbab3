/*
 * Shows the popup for buying extra lives. The first open fetches the allowed product ids from the
 * server, looks up their store details in Purchaser and builds one BuyLifeButton per product.
 * Later opens reuse those rows until a purchase completes. When the store reports the lives added,
 * the popup closes, the ready flag clears so the list is refetched next time, and MapButtons is
 * told the count. While the popup is open, the Android back action is swapped for OnCancel and
 * restored on close.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Monster.Utils;
using Monster.IAP;
using Monster.HTTP;
using System;
using I2.Loc;

namespace Monster.Map
{
    public class BuyLives : MonoBehaviour
    {
        [SerializeField]
        private MapButtons mapButtons = null;
        [SerializeField]
        private GameObject popup = null;
        [SerializeField]
        private Transform content = null;
        [SerializeField]
        private BuyLifeButton buttonPrefab = null;

        private List<ProductDetails> options = null;
        private GameObject[] buttons = null;
        private bool ready = false;
        private Action lastAction = null;

        /// <summary>
        /// Does nothing until the purchaser is initialized. The content's local y is reset to 0 on
        /// every open.
        /// </summary>
        public void OpenPopup()
        {
            if (!Purchaser.Instance.IsInitialized())
            {
                return;
            }

            Vector3 pos = content.localPosition;
            pos.y = 0f;
            content.localPosition = pos;

            if (ready)
            {
                popup.SetActive(true);
                lastAction = AndroidEscape.Instance.GetAction();
                AndroidEscape.Instance.SetAction(OnCancel);
            }
            else
            {
                // Registers the completion callback before any purchase can start.
                Purchaser.OnAddLives = OnComplete;
                MonsterSceneLoader.Instance.LoadingSub(true);
                StartCoroutine(GetAvailableOptions());
            }
        }

        private IEnumerator GetAvailableOptions()
        {
            WWWManager manager = WWWManager.Instance;
            yield return manager.SendData(null, "payments/life_options");
            // On a cancelled request the loading overlay is hidden and ready stays false, so the
            // next open tries again.
            if (manager.Cancelled())
            {
                MonsterSceneLoader.Instance.LoadingSub(false);
                yield break;
            }

            JsonNode response = manager.GetResponse();
            JsonNode results = response["options"];
            options = new List<ProductDetails>();
            for (int i = 0; i < results.Count; i++)
            {
                string productId = results[i].Get<string>();
                // Each id returned by the server must be a key in Purchaser.Products.
                options.Add(Purchaser.Products[productId]);
            }

            ShowPopup();
        }

        private void ShowPopup()
        {
            // Rows from an earlier fetch are destroyed so that rebuilding does not duplicate them.
            if (buttons != null)
            {
                for (int i = 0; i < buttons.Length; i++)
                {
                    Destroy(buttons[i]);
                }
            }

            buttons = new GameObject[options.Count];
            for (int i = 0; i < options.Count; i++)
            {
                BuyLifeButton button = Instantiate(buttonPrefab, content);
                // The visible label is built by stripping fixed prefix and suffix text from the
                // product id.
                string text = options[i].id.Replace("com.bellelin.monster.add", "ｘ").Replace("life", string.Empty).Replace("lives", string.Empty);
                button.SetButton(this, text, options[i].price, options[i].id);
                buttons[i] = button.gameObject;
            }

            popup.SetActive(true);
            MonsterSceneLoader.Instance.LoadingSub(false);
            ready = true;
            // The back action saved here is the one OnCancel restores.
            lastAction = AndroidEscape.Instance.GetAction();
            AndroidEscape.Instance.SetAction(OnCancel);
        }

        public void OnBuy(string id)
        {
            Purchaser.Instance.BuyConsumable(id);
        }

        /// <summary>
        /// ready is cleared after a purchase, so the next OpenPopup goes back to the server.
        /// </summary>
        public void OnComplete(int added)
        {
            OnCancel();
            ready = false;
            mapButtons.OnAddedLives(added);
        }

        public void OnCancel()
        {
            popup.SetActive(false);
            AndroidEscape.Instance.SetAction(lastAction);
        }
    }
}

/*
 * A single offer row in the lives popup. SetButton fills its label and price texts and stores the
 * owner and product id, and OnBuy passes that id back to the owning BuyLives.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Monster.Map
{
    public class BuyLifeButton : MonoBehaviour
    {
        [SerializeField]
        private Text label = null;
        [SerializeField]
        private Text price = null;

        private BuyLives buyLives = null;
        private string id = null;

        public void SetButton(BuyLives buyLives, string label, string price, string id)
        {
            this.buyLives = buyLives;
            this.label.text = label;
            this.price.text = price;
            this.id = id;
        }

        public void OnBuy()
        {
            buyLives.OnBuy(id);
        }
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using Monster.Utils;
using UnityEngine;
using UnityEngine.Purchasing;

namespace Monster.IAP
{
	/// <summary>
	/// The store through Unity IAP: registers the products, buys them and hands the lives or user
	/// slots that a purchase adds to OnAddLives or OnAddUsers. Each purchase is logged to Analytics.
	/// </summary>
	public class Purchaser : Singleton<Purchaser>, IStoreListener
	{
		/// <summary>
		/// The products and what each adds. BuyLives cuts "com.bellelin.monster.add" and the
		/// life/lives word from an id to show its count.
		/// </summary>
		private static readonly Dictionary<string, int> lifeProducts = new Dictionary<string, int>
		{
			{ "com.bellelin.monster.add1life", 1 },
			{ "com.bellelin.monster.add5lives", 5 },
		};
		private static readonly Dictionary<string, int> userProducts = new Dictionary<string, int>
		{
			{ "com.bellelin.monster.add1user", 1 },
			{ "com.bellelin.monster.add2users", 2 },
		};

		public static Action OnReady;
		public static OnAddLives OnAddLives;
		public static OnAddUsers OnAddUsers;
		/// <summary>
		/// The products that the store offers, by id; filled when the store is initialized.
		/// </summary>
		public static Dictionary<string, ProductDetails> Products = new Dictionary<string, ProductDetails>();

		private IStoreController controller;
		private bool answered;

		/// <summary>
		/// Waits for the store's answer, then calls OnReady, also when the store could not be
		/// initialized: IsInitialized tells the two apart.
		/// </summary>
		public IEnumerator InitializePurchasing()
		{
			if (!IsInitialized())
			{
				answered = false;
				ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
				foreach (string id in lifeProducts.Keys)
				{
					builder.AddProduct(id, ProductType.Consumable);
				}
				foreach (string id in userProducts.Keys)
				{
					builder.AddProduct(id, ProductType.NonConsumable);
				}
				UnityPurchasing.Initialize(this, builder);
				yield return new WaitUntil(() => answered);
			}

			if (OnReady != null)
			{
				OnReady();
			}
		}

		public bool IsInitialized()
		{
			return controller != null;
		}

		public void BuyConsumable(string id)
		{
			Buy(controller.products.WithID(id));
		}

		public void BuyNonConsumable(string id)
		{
			Buy(controller.products.WithID(id));
		}

		private void Buy(Product product)
		{
			ProductMetadata data = product.metadata;
			Analytics.StartCheckout(data.localizedPrice, data.isoCurrencyCode, data.localizedTitle,
				product.definition.type.ToString(), product.definition.id);
			controller.InitiatePurchase(product);
		}

		public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
		{
			this.controller = controller;
			Products = new Dictionary<string, ProductDetails>();
			foreach (Product product in controller.products.all)
			{
				Products[product.definition.id] = new ProductDetails(product.definition.id, product.metadata.localizedPriceString);
			}
			answered = true;
		}

		public void OnInitializeFailed(InitializationFailureReason error)
		{
			Debug.Log("Purchaser: initialization failed: " + error);
			answered = true;
		}

		public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
		{
			Product product = e.purchasedProduct;
			string id = product.definition.id;
			LogPurchase(product, true, null);

			if (userProducts.ContainsKey(id))
			{
				if (OnAddUsers != null)
				{
					OnAddUsers(userProducts[id]);
				}
			}
			else if (OnAddLives != null)
			{
				OnAddLives(lifeProducts[id]);
			}
			return PurchaseProcessingResult.Complete;
		}

		public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
		{
			LogPurchase(product, false, reason.ToString());
		}

		private void LogPurchase(Product product, bool success, string failReason)
		{
			ProductMetadata data = product.metadata;
			Analytics.Purchase(data.localizedPrice, data.isoCurrencyCode, success, data.localizedTitle,
				product.definition.type.ToString(), product.definition.id, failReason);
		}
	}
}

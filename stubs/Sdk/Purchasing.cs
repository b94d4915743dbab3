// Stand-in for Unity IAP (UnityEngine.Purchasing): answers unpaid; initialisation succeeds with the configured products, a purchase fails as cancelled by the user unless a test sets UnityPurchasing.TestApproves; the listener is called back in the frame loop.
using System.Collections.Generic;
using System.Linq;
using SdkStandIns;

namespace UnityEngine.Purchasing
{
	/// <summary>
	/// These enums hold only the values the stub uses; Unity IAP's own have more, such as
	/// ProductType.Subscription and PurchaseProcessingResult.Pending.
	/// </summary>
	public enum ProductType { Consumable, NonConsumable }
	public enum PurchaseProcessingResult { Complete }
	public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable }
	public enum PurchaseFailureReason { PurchasingUnavailable, ProductUnavailable, UserCancelled }

	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
	}

	public interface IExtensionProvider { }
	public interface IPurchasingModule { }

	public class StandardPurchasingModule : IPurchasingModule
	{
		static readonly StandardPurchasingModule instance = new StandardPurchasingModule();
		public static StandardPurchasingModule Instance() { return instance; }
	}

	public class ConfigurationBuilder
	{
		internal readonly List<ProductDefinition> definitions = new List<ProductDefinition>();
		/// <summary>
		/// The modules are ignored here; in Unity IAP the module chooses the store that purchases
		/// go through.
		/// </summary>
		public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) { return new ConfigurationBuilder(); }
		public ConfigurationBuilder AddProduct(string id, ProductType type)
		{
			definitions.RemoveAll(d => d.id == id);
			definitions.Add(new ProductDefinition(id, type));
			return this;
		}
	}

	public class ProductDefinition
	{
		public string id { get; }
		public ProductType type { get; }
		public ProductDefinition(string id, ProductType type) { this.id = id; this.type = type; }
	}

	// Unpaid: every product is priced 0 yen and titled with its id.
	public class ProductMetadata
	{
		public string localizedPriceString { get; } = "¥0";
		public string localizedTitle { get; }
		public string isoCurrencyCode { get; } = "JPY";
		public decimal localizedPrice { get; } = 0m;
		internal ProductMetadata(string title) { localizedTitle = title; }
	}

	public class Product
	{
		public ProductDefinition definition { get; }
		public ProductMetadata metadata { get; }
		internal Product(ProductDefinition definition) { this.definition = definition; metadata = new ProductMetadata(definition.id); }
	}

	public class ProductCollection
	{
		public Product[] all { get; }
		internal ProductCollection(Product[] all) { this.all = all; }
		public Product WithID(string id) { return all.FirstOrDefault(p => p.definition.id == id); }
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct { get; }
		internal PurchaseEventArgs(Product product) { purchasedProduct = product; }
	}

	public static class UnityPurchasing
	{
		// Only tests set this: purchases then succeed.
		public static bool TestApproves;

		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			Store store = new Store(listener, new ProductCollection(builder.definitions.Select(d => new Product(d)).ToArray()));
			FrameQueue.Post(() =>
			{
				if (store.products.all.Length == 0) listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
				else listener.OnInitialized(store, store);
			});
		}
	}

	class Store : IStoreController, IExtensionProvider
	{
		readonly IStoreListener listener;
		public ProductCollection products { get; }
		public Store(IStoreListener listener, ProductCollection products) { this.listener = listener; this.products = products; }

		public void InitiatePurchase(Product product)
		{
			bool approved = UnityPurchasing.TestApproves;
			FrameQueue.Post(() =>
			{
				// The result ProcessPurchase returns is not read here; in Unity IAP a Pending
				// result keeps the transaction open until it is confirmed.
				if (product == null || !products.all.Contains(product)) listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable);
				else if (!approved) listener.OnPurchaseFailed(product, PurchaseFailureReason.UserCancelled);
				else listener.ProcessPurchase(new PurchaseEventArgs(product));
			});
		}
	}
}

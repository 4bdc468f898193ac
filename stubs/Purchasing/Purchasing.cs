// Stand-in for Unity IAP (UnityEngine.Purchasing), written from the game's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.Purchasing
{
	public enum ProductType { Consumable, NonConsumable, Subscription }
	public enum PurchaseProcessingResult { Complete, Pending }
	public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }
	public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product i, PurchaseFailureReason p);
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(string productId);
		void InitiatePurchase(string productId, string payload);
		void FetchAdditionalProducts(HashSet<ProductDefinition> additionalProducts, Action successCallback, Action<InitializationFailureReason> failCallback);
	}

	public interface IStoreExtension { }
	public interface IAppleExtensions : IStoreExtension { }
	public interface IExtensionProvider { T GetExtension<T>() where T : IStoreExtension; }
	public interface IStoreConfiguration { }
	public interface IGooglePlayConfiguration : IStoreConfiguration { void SetPublicKey(string key); }
	public interface IPurchasingModule { }

	public static class GooglePlay { public const string Name = "GooglePlay"; }
	public static class AppleAppStore { public const string Name = "AppleAppStore"; }

	public class StandardPurchasingModule : IPurchasingModule
	{
		public static StandardPurchasingModule Instance() => new StandardPurchasingModule();
		public bool useMockBillingSystem { get; set; }
	}

	/// <summary>A product's ids per store.</summary>
	public class IDs : IEnumerable<KeyValuePair<string, string>>
	{
		readonly Dictionary<string, string> _ids = new Dictionary<string, string>();
		public void Add(string id, params string[] stores) { foreach (var s in stores) _ids[s] = id; }
		public IEnumerator<KeyValuePair<string, string>> GetEnumerator() => _ids.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public class ProductDefinition
	{
		public ProductDefinition(string id, string storeSpecificId, ProductType type) { this.id = id; this.storeSpecificId = storeSpecificId; this.type = type; }
		public string id { get; }
		public string storeSpecificId { get; }
		public ProductType type { get; }
		public override bool Equals(object obj) => obj is ProductDefinition d && d.id == id;
		public override int GetHashCode() => id.GetHashCode();
	}

	public class ProductMetadata
	{
		public ProductMetadata(string priceString, string title, string description, string currencyCode, decimal localizedPrice)
		{
			localizedPriceString = priceString; localizedTitle = title; localizedDescription = description; isoCurrencyCode = currencyCode; this.localizedPrice = localizedPrice;
		}
		public string localizedPriceString { get; }
		public string localizedTitle { get; }
		public string localizedDescription { get; }
		public string isoCurrencyCode { get; }
		public decimal localizedPrice { get; }
	}

	public class Product
	{
		internal Product(ProductDefinition definition)
		{
			this.definition = definition;
			// Metadata is fixed here: the price string "-", the product id as the title, an empty
			// description and currency code, and a price of 0. Unity IAP fills these from the
			// store.
			metadata = new ProductMetadata("-", definition.id, "", "", 0m);
		}
		public ProductDefinition definition { get; }
		public ProductMetadata metadata { get; }
		public string transactionID { get; internal set; }
		public string receipt { get; internal set; }
	}

	public class ProductCollection
	{
		readonly List<Product> _all = new List<Product>();
		public Product WithID(string id) => _all.Find(p => p.definition.id == id);
		public Product[] all => _all.ToArray();
		internal void Add(ProductDefinition d) { if (WithID(d.id) == null) _all.Add(new Product(d)); }
	}

	public class PurchaseEventArgs
	{
		internal PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }
		public Product purchasedProduct { get; }
	}

	public class ConfigurationBuilder
	{
		readonly Dictionary<Type, IStoreConfiguration> _configs = new Dictionary<Type, IStoreConfiguration>();
		ConfigurationBuilder() { }

		/// <summary>
		/// The modules passed in are ignored here, while Unity IAP sets up its store from them.
		/// </summary>
		public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) => new ConfigurationBuilder();

		public HashSet<ProductDefinition> products { get; } = new HashSet<ProductDefinition>();

		public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
		{
			string storeId = id;
			// Only the GooglePlay entry of storeIDs becomes the store-specific id, whichever store
			// runs, and the product id is used if that entry is missing. Unity IAP takes the entry
			// for the store in use.
			foreach (var kv in storeIDs) if (kv.Key == GooglePlay.Name) storeId = kv.Value;
			products.Add(new ProductDefinition(id, storeId, type));
			return this;
		}

		public T Configure<T>() where T : IStoreConfiguration
		{
			if (typeof(T) == typeof(IGooglePlayConfiguration) && !_configs.ContainsKey(typeof(T))) _configs[typeof(T)] = new GooglePlayConfiguration();
			return (T)_configs[typeof(T)];
		}

		/// <summary>
		/// The key is ignored here. In Unity IAP it sets the Google Play public key.
		/// </summary>
		sealed class GooglePlayConfiguration : IGooglePlayConfiguration { public void SetPublicKey(string key) { } }
	}

	/// <summary>
	/// The store answers unpaid: initialising succeeds (next frame) with the configured products, and every purchase
	/// fails with PurchasingUnavailable, unless a test called <see cref="TestPaysNextPurchase"/>: then the next purchase
	/// goes through ProcessPurchase with a receipt that the validator accepts.
	/// </summary>
	public static class UnityPurchasing
	{
		static int _paysLeft, _transactions;

		/// <summary>Test hook: the next purchase is paid. Nothing else sets it.</summary>
		public static void TestPaysNextPurchase() => _paysLeft++;

		/// <summary>The receipts of the purchases a test paid: the only ones the validator accepts.</summary>
		internal static readonly Dictionary<string, Security.IPurchaseReceipt> TestPaidReceipts = new Dictionary<string, Security.IPurchaseReceipt>();

		/// <summary>Every purchase asked for, by product id.</summary>
		public static readonly List<string> Purchases = new List<string>();

		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			var controller = new Controller(listener);
			foreach (var d in builder.products) controller.products.Add(d);
			Later(listener, () => listener.OnInitialized(controller, controller));
		}

		static void Later(IStoreListener listener, Action a)
		{
			Action h = null;
			h = () =>
			{
				EngineLoop.OnFrame -= h;
				if (!(listener is Object o) || o != null) a();
			};
			EngineLoop.OnFrame += h;
		}

		sealed class AppleExtensions : IAppleExtensions { }

		sealed class Controller : IStoreController, IExtensionProvider
		{
			readonly IStoreListener _listener;
			public Controller(IStoreListener listener) { _listener = listener; }

			public ProductCollection products { get; } = new ProductCollection();

			public void InitiatePurchase(string productId) => InitiatePurchase(productId, "");

			/// <summary>
			/// The payload is ignored here.
			/// </summary>
			public void InitiatePurchase(string productId, string payload)
			{
				Purchases.Add(productId);
				var p = products.WithID(productId);
				if (p == null)
				{
					var unknown = new Product(new ProductDefinition(productId, productId, ProductType.Consumable));
					Later(_listener, () => _listener.OnPurchaseFailed(unknown, PurchaseFailureReason.ProductUnavailable));
					return;
				}
				if (_paysLeft > 0)
				{
					_paysLeft--;
					p.transactionID = "test-transaction-" + ++_transactions;
					p.receipt = Newtonsoft.Json.JsonConvert.SerializeObject(new Dictionary<string, string>
					{
						{ "Store", GooglePlay.Name }, { "TransactionID", p.transactionID }, { "Payload", "{\"json\":\"{}\",\"signature\":\"\"}" }
					});
					TestPaidReceipts[p.receipt] = new Security.TestReceipt { productID = productId, purchaseDate = DateTime.UtcNow, transactionID = p.transactionID };
					Later(_listener, () => _listener.ProcessPurchase(new PurchaseEventArgs(p)));
					return;
				}
				Later(_listener, () => _listener.OnPurchaseFailed(p, PurchaseFailureReason.PurchasingUnavailable));
			}

			/// <summary>
			/// Fetching always succeeds here and failCallback is never called. Unity IAP calls it
			/// when the store cannot fetch the products.
			/// </summary>
			public void FetchAdditionalProducts(HashSet<ProductDefinition> additionalProducts, Action successCallback, Action<InitializationFailureReason> failCallback)
			{
				foreach (var d in additionalProducts) products.Add(d);
				Later(_listener, () => successCallback?.Invoke());
			}

			public T GetExtension<T>() where T : IStoreExtension
				=> typeof(T) == typeof(IAppleExtensions) ? (T)(IStoreExtension)new AppleExtensions() : default(T);
		}
	}
}

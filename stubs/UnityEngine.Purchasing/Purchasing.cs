// Stand-in for Unity IAP (UnityEngine.Purchasing): no store here, so billing answers unpaid (every purchase fails, restore fails).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.Purchasing
{
	public enum ProductType { Consumable, NonConsumable }
	public enum PurchaseProcessingResult { Pending }
	public enum InitializationFailureReason { PurchasingUnavailable }
	public enum PurchaseFailureReason { PaymentDeclined }

	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
	}

	public interface IPurchasingModule { }
	public interface IStoreExtension { }

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
		void ConfirmPendingPurchase(Product product);
	}

	public interface IExtensionProvider
	{
		T GetExtension<T>() where T : IStoreExtension;
	}

	public interface IAppleExtensions : IStoreExtension
	{
		void RestoreTransactions(Action<bool> callback);
	}

	public class StandardPurchasingModule : IPurchasingModule
	{
		public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
	}

	public static class AppleAppStore { public const string Name = "AppleAppStore"; }
	public static class GooglePlay { public const string Name = "GooglePlay"; }

	public class IDs : IEnumerable<KeyValuePair<string, string>>
	{
		private readonly Dictionary<string, string> mByStore = new Dictionary<string, string>();

		public void Add(string id, string store) { mByStore[store] = id; }

		public string Get(string store) { string id; return mByStore.TryGetValue(store, out id) ? id : null; }

		public IEnumerator<KeyValuePair<string, string>> GetEnumerator() { return mByStore.GetEnumerator(); }
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}

	public class ProductDefinition
	{
		public string id;
		public string storeSpecificId;
		public ProductType type;
	}

	public class ProductMetadata
	{
		// No store answered, so there is no localized price.
		public string localizedPriceString = string.Empty;
		public decimal localizedPrice;
		public string isoCurrencyCode = string.Empty;
		public string localizedTitle = string.Empty;
	}

	public class Product
	{
		public ProductDefinition definition = new ProductDefinition();
		public ProductMetadata metadata = new ProductMetadata();
		public bool availableToPurchase = true;
		public string receipt;
		public string transactionID;
	}

	public class ProductCollection
	{
		private readonly List<Product> mProducts = new List<Product>();

		public Product WithID(string id) { return mProducts.Find(p => p.definition.id == id); }

		internal void Add(Product product) { mProducts.Add(product); }
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct { get; private set; }

		internal PurchaseEventArgs(Product product) { purchasedProduct = product; }
	}

	public class ConfigurationBuilder
	{
		internal readonly List<ProductDefinition> definitions = new List<ProductDefinition>();

		public static ConfigurationBuilder Instance(IPurchasingModule module) { return new ConfigurationBuilder(); }

		public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
		{
			string storeId = storeIDs.Get(Application.platform == RuntimePlatform.IPhonePlayer ? AppleAppStore.Name : GooglePlay.Name);
			definitions.Add(new ProductDefinition { id = id, storeSpecificId = string.IsNullOrEmpty(storeId) ? id : storeId, type = type });
			return this;
		}
	}

	public static class UnityPurchasing
	{
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			var controller = new StoreController(listener);
			foreach (ProductDefinition definition in builder.definitions)
				controller.products.Add(new Product { definition = definition });
			Debug.Log("Purchasing: store stand-in lists " + builder.definitions.Count + " products (no prices: no store here)");
			listener.OnInitialized(controller, controller);
		}

		private class StoreController : IStoreController, IExtensionProvider, IAppleExtensions
		{
			private readonly IStoreListener mListener;
			private readonly ProductCollection mProducts = new ProductCollection();

			public StoreController(IStoreListener listener) { mListener = listener; }

			public ProductCollection products { get { return mProducts; } }

			public void InitiatePurchase(Product product)
			{
				Debug.Log("Purchasing: purchase of " + product.definition.id + " asked: not paid (no store or payment here)");
				mListener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
			}

			public void ConfirmPendingPurchase(Product product)
			{
				Debug.Log("Purchasing: confirmed " + product.definition.id);
			}

			public T GetExtension<T>() where T : IStoreExtension { return (T)(object)this; }

			public void RestoreTransactions(Action<bool> callback)
			{
				Debug.Log("Purchasing: restore asked: no store account here, nothing restored");
				callback(false);
			}
		}
	}
}

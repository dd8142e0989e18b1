// Stands in for Unity IAP (UnityEngine.Purchasing), only the members the game calls.
// No store: UnityPurchasing.Initialize hands the listener, at once, a controller holding the products
// the builder added (each available, priced "$0.99" in "USD") and an extension provider.
// InitiatePurchase never charges: it answers OnPurchaseFailed(product, UserCancelled) and records the
// product id in UnityPurchasing.purchaseAttempts. A purchase is delivered only by a test calling
// UnityPurchasing.DeliverPurchaseForTest(productId); nothing in the game or host calls it.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	public enum ProductType
	{
		NonConsumable,
	}

	public enum PurchaseProcessingResult
	{
		Complete,
		Pending,
	}

	public enum PurchaseFailureReason
	{
		UserCancelled,
	}

	/// <summary>The stand-in store never fails to initialize, so no reason is ever given.</summary>
	public enum InitializationFailureReason
	{
	}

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
		void InitiatePurchase(Product product);
	}

	public interface IExtensionProvider
	{
		T GetExtension<T>();
	}

	public interface IAppleExtensions
	{
		void RestoreTransactions(Action<bool> callback);
	}

	public class StandardPurchasingModule
	{
		static readonly StandardPurchasingModule instance = new StandardPurchasingModule();

		StandardPurchasingModule()
		{
		}

		public static StandardPurchasingModule Instance()
		{
			return instance;
		}
	}

	public class ConfigurationBuilder
	{
		internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

		ConfigurationBuilder()
		{
		}

		public static ConfigurationBuilder Instance(StandardPurchasingModule module)
		{
			return new ConfigurationBuilder();
		}

		public ConfigurationBuilder AddProduct(string id, ProductType type)
		{
			products.RemoveAll(p => p.id == id);
			products.Add(new ProductDefinition(id));
			return this;
		}
	}

	public class ProductDefinition
	{
		public string id { get; private set; }
		/// <summary>The same as id: the stand-in store has no store-specific ids.</summary>
		public string storeSpecificId { get { return id; } }

		internal ProductDefinition(string id)
		{
			this.id = id;
		}
	}

	public class ProductMetadata
	{
		public string localizedPriceString { get; private set; }
		public string isoCurrencyCode { get; private set; }

		internal ProductMetadata(string localizedPriceString, string isoCurrencyCode)
		{
			this.localizedPriceString = localizedPriceString;
			this.isoCurrencyCode = isoCurrencyCode;
		}
	}

	public class Product
	{
		public ProductDefinition definition { get; private set; }
		public ProductMetadata metadata { get; private set; }
		public bool availableToPurchase { get; private set; }

		internal Product(ProductDefinition definition)
		{
			this.definition = definition;
			metadata = new ProductMetadata("$0.99", "USD");
			availableToPurchase = true;
		}
	}

	public class ProductCollection
	{
		readonly List<Product> all = new List<Product>();

		internal ProductCollection(IEnumerable<ProductDefinition> definitions)
		{
			foreach (ProductDefinition d in definitions)
				all.Add(new Product(d));
		}

		/// <summary>Null when no product has that id.</summary>
		public Product WithID(string id)
		{
			return all.Find(p => p.definition.id == id);
		}
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct { get; private set; }

		internal PurchaseEventArgs(Product purchasedProduct)
		{
			this.purchasedProduct = purchasedProduct;
		}
	}

	public static class UnityPurchasing
	{
		static IStoreListener listener;
		static StoreController controller;

		/// <summary>Ids of the products the game asked to buy, in order.</summary>
		public static readonly List<string> purchaseAttempts = new List<string>();

		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			UnityPurchasing.listener = listener;
			controller = new StoreController(new ProductCollection(builder.products));
			listener.OnInitialized(controller, new ExtensionProvider());
		}

		/// <summary>
		/// Test-only: delivers a paid purchase of productId to the initialized listener's ProcessPurchase
		/// and returns its answer. Throws when the store is not initialized or has no such product.
		/// </summary>
		public static PurchaseProcessingResult DeliverPurchaseForTest(string productId)
		{
			if (listener == null)
				throw new InvalidOperationException("UnityPurchasing is not initialized");
			Product product = controller.products.WithID(productId);
			if (product == null)
				throw new ArgumentException("no product with id '" + productId + "'", "productId");
			return listener.ProcessPurchase(new PurchaseEventArgs(product));
		}

		class StoreController : IStoreController
		{
			public ProductCollection products { get; private set; }

			public StoreController(ProductCollection products)
			{
				this.products = products;
			}

			public void InitiatePurchase(Product product)
			{
				purchaseAttempts.Add(product.definition.id);
				listener.OnPurchaseFailed(product, PurchaseFailureReason.UserCancelled);
			}
		}

		class ExtensionProvider : IExtensionProvider
		{
			public T GetExtension<T>()
			{
				object extension = new AppleExtensions();
				return extension is T ? (T)extension : default(T);
			}
		}

		/// <summary>Nothing to restore: the callback gets true at once.</summary>
		class AppleExtensions : IAppleExtensions
		{
			public void RestoreTransactions(Action<bool> callback)
			{
				if (callback != null)
					callback(true);
			}
		}
	}
}

// Stand-in for the Unity billing module (UnityEngine.Purchasing), written from the calls that
// IngameStore makes. It answers unpaid: no product has a receipt and every purchase fails, unless
// a test's own call to BillingHost says otherwise. Nothing is bought or charged.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	public enum ProductType { Consumable, NonConsumable }
	public enum FakeStoreUIMode { Default }
	public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }
	public enum PurchaseFailureReason { ProductUnavailable, PaymentDeclined }
	public enum PurchaseProcessingResult { Complete, Pending }

	public interface IStoreListener
	{
		void OnInitialized(IStoreController _controller, IExtensionProvider _extensions);
		void OnInitializeFailed(InitializationFailureReason _error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs _e);
		void OnPurchaseFailed(Product _product, PurchaseFailureReason _reason);
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(string _productId);
	}

	public interface IExtensionProvider
	{
	}

	public interface IGooglePlayConfiguration
	{
		void SetPublicKey(string _key);
	}

	public class ProductDefinition
	{
		public string id { get; internal set; }
		public string storeSpecificId { get; internal set; }
	}

	public class ProductMetadata
	{
		public string localizedTitle { get; internal set; } = string.Empty;
		public string localizedDescription { get; internal set; } = string.Empty;
		public string localizedPriceString { get; internal set; } = string.Empty;
		public decimal localizedPrice { get; internal set; }
		public string isoCurrencyCode { get; internal set; } = string.Empty;
	}

	public class Product
	{
		public ProductDefinition definition { get; internal set; }
		public ProductMetadata metadata { get; internal set; }
		public string receipt { get; internal set; }
		public bool availableToPurchase { get; internal set; } = true;
	}

	public class ProductCollection
	{
		public Product[] all { get; internal set; }
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct { get; internal set; }
	}

	public class IDs : IEnumerable<KeyValuePair<string, string>>
	{
		readonly List<KeyValuePair<string, string>> ids = new List<KeyValuePair<string, string>>();

		public void Add(string _id, params string[] _stores)
		{
			foreach (string store in _stores)
				ids.Add(new KeyValuePair<string, string>(store, _id));
		}

		public IEnumerator<KeyValuePair<string, string>> GetEnumerator() { return ids.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return ids.GetEnumerator(); }
	}

	public class StandardPurchasingModule
	{
		public FakeStoreUIMode useFakeStoreUIMode { get; set; }

		public static StandardPurchasingModule Instance()
		{
			return new StandardPurchasingModule();
		}
	}

	public class ConfigurationBuilder : IGooglePlayConfiguration
	{
		internal readonly List<Product> products = new List<Product>();

		public static ConfigurationBuilder Instance(StandardPurchasingModule _module)
		{
			return new ConfigurationBuilder();
		}

		public T Configure<T>()
		{
			return (T)(object)this;
		}

		public void SetPublicKey(string _key)
		{
		}

		/// <summary>
		/// The product type is ignored here, so consumable and non-consumable products act alike,
		/// while Unity keeps the type in the product's definition. The store-specific id is the
		/// last one in _storeIDs, or _id when that list is empty.
		/// </summary>
		public ConfigurationBuilder AddProduct(string _id, ProductType _type, IDs _storeIDs)
		{
			string sku = _id;
			foreach (var pair in _storeIDs)
				sku = pair.Value;
			products.Add(new Product { definition = new ProductDefinition { id = _id, storeSpecificId = sku }, metadata = BillingHost.Details(_id) });
			return this;
		}
	}

	public static class UnityPurchasing
	{
		/// <summary>
		/// Calls back at once: the products added, or NoProductsAvailable when there are none.
		/// </summary>
		public static void Initialize(IStoreListener _listener, ConfigurationBuilder _builder)
		{
			if (_builder.products.Count == 0)
			{
				_listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
				return;
			}
			foreach (Product p in _builder.products)
			{
				if (BillingHost.receipts.Contains(p.definition.id))
					p.receipt = BillingHost.Receipt(p);
			}
			// The extension provider handed over is null, where Unity passes a working one, and
			// the callback comes before Initialize returns.
			_listener.OnInitialized(new StoreController(_listener, _builder.products.ToArray()), null);
		}
	}

	class StoreController : IStoreController
	{
		readonly IStoreListener listener;

		public ProductCollection products { get; private set; }

		public StoreController(IStoreListener _listener, Product[] _products)
		{
			listener = _listener;
			products = new ProductCollection { all = _products };
		}

		/// <summary>
		/// Answers on the next frame, as a store's dialog would: failed, unless paid.
		/// </summary>
		public void InitiatePurchase(string _productId)
		{
			Product product = Array.Find(products.all, p => p.definition.id == _productId);
			var answer = new GameObject("Billing").AddComponent<BillingAnswer>();
			answer.StartCoroutine(Answer(answer, product, _productId));
		}

		IEnumerator Answer(BillingAnswer _answer, Product _product, string _productId)
		{
			yield return null;
			Object.Destroy(_answer.gameObject);
			if (_product == null)
			{
				listener.OnPurchaseFailed(new Product { definition = new ProductDefinition { id = _productId } }, PurchaseFailureReason.ProductUnavailable);
			}
			else if (BillingHost.payNextPurchase)
			{
				BillingHost.payNextPurchase = false;
				_product.receipt = BillingHost.Receipt(_product);
				// ProcessPurchase's result is ignored, so Pending acts like Complete; Unity would
				// hand a pending purchase back on later starts until it is confirmed.
				listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = _product });
			}
			else
			{
				listener.OnPurchaseFailed(_product, PurchaseFailureReason.PaymentDeclined);
			}
		}
	}

	class BillingAnswer : MonoBehaviour
	{
	}

	/// <summary>
	/// The store console's side, which is no Unity API: the product details that the console holds,
	/// and, for tests only, receipts and a paid purchase.
	/// </summary>
	public static class BillingHost
	{
		static readonly Dictionary<string, ProductMetadata> details = new Dictionary<string, ProductMetadata>();
		internal static readonly HashSet<string> receipts = new HashSet<string>();
		internal static bool payNextPurchase;

		public static void SetDetails(string _id, string _title, string _price, decimal _value, string _currency)
		{
			details[_id] = new ProductMetadata { localizedTitle = _title, localizedPriceString = _price, localizedPrice = _value, isoCurrencyCode = _currency };
		}

		internal static ProductMetadata Details(string _id)
		{
			return details.TryGetValue(_id, out ProductMetadata m) ? m : new ProductMetadata { localizedTitle = _id };
		}

		internal static string Receipt(Product _product)
		{
			// This receipt has no Payload field, which Unity's receipts carry beside Store and
			// TransactionID.
			return "{\"Store\":\"GooglePlay\",\"ProductId\":\"" + _product.definition.storeSpecificId + "\",\"TransactionID\":\"" + Guid.NewGuid() + "\"}";
		}

		/// <summary>
		/// For a test only: the product is owned when billing next initialises.
		/// </summary>
		public static void GiveReceipt(string _id)
		{
			receipts.Add(_id);
		}

		/// <summary>
		/// For a test only: the next purchase is paid.
		/// </summary>
		public static void PayNextPurchase()
		{
			payNextPurchase = true;
		}

		public static void Reset()
		{
			details.Clear();
			receipts.Clear();
			payNextPurchase = false;
		}
	}
}

// Stand-in for Unity IAP (UnityEngine.Purchasing): billing answers unpaid. Initialize hands the listener the builder's
// products at a plain local price, every InitiatePurchase fails (PurchasingUnavailable); only a test's own
// StandIn.StandInStore.CompletePurchaseForTest makes the store call ProcessPurchase.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using StandIn;

namespace UnityEngine.Purchasing
{
    /// <summary>
    /// StandInStore.Controller serves as store controller, extension provider and Apple extensions
    /// at once, and Loop.ResetHooks empties the catalog, attempts, price and current store between
    /// runs.
    /// </summary>
    public enum ProductType { Consumable, NonConsumable, Subscription }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }
    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }
    public enum PurchaseProcessingResult { Complete, Pending }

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

    public interface IStoreExtension { }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public interface IAppleExtensions : IStoreExtension
    {
        void RegisterPurchaseDeferredListener(Action<Product> callback);
        void RestoreTransactions(Action<bool> callback);
    }

    public class ProductDefinition
    {
        public ProductDefinition(string id, ProductType type) { this.id = id; this.type = type; }
        public string id { get; }
        public ProductType type { get; }
    }

    public class ProductMetadata
    {
        public ProductMetadata(string priceString, string title, string description, string currencyCode, decimal localizedPrice)
        {
            localizedPriceString = priceString; localizedTitle = title; localizedDescription = description;
            isoCurrencyCode = currencyCode; this.localizedPrice = localizedPrice;
        }
        public string localizedPriceString { get; }
        public string localizedTitle { get; }
        public string localizedDescription { get; }
        public string isoCurrencyCode { get; }
        public decimal localizedPrice { get; }
    }

    public class Product
    {
        internal Product(ProductDefinition definition, ProductMetadata metadata) { this.definition = definition; this.metadata = metadata; }
        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; }
        /// <summary>
        /// Always true here; in Unity IAP it reflects whether the store offered the product.
        /// </summary>
        public bool availableToPurchase { get { return true; } }
        /// <summary>Null until a test completes a purchase of it (StandInStore.CompletePurchaseForTest).</summary>
        public string receipt { get; internal set; }
        public string transactionID { get; internal set; }
    }

    public class ProductCollection
    {
        private readonly Product[] _products;
        internal ProductCollection(Product[] products) { _products = products; }
        public Product[] all { get { return _products; } }
        public Product WithID(string id) { return _products.FirstOrDefault(p => p.definition.id == id); }
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }
        public Product purchasedProduct { get; }
    }

    /// <summary>Store-specific product ids (store name → id).</summary>
    public class IDs
    {
        internal readonly Dictionary<string, string> ByStore = new Dictionary<string, string>();
        public void Add(string id, params string[] stores) { foreach (string store in stores) ByStore[store] = id; }
    }

    public class StoreID
    {
        public StoreID(string store, string id) { this.store = store; this.id = id; }
        public string store { get; }
        public string id { get; }
    }

    public class ProductCatalogItem
    {
        public string id;
        public ProductType type;
        public ICollection<StoreID> allStoreIDs { get; } = new List<StoreID>();
    }

    public class ProductCatalog
    {
        public ICollection<ProductCatalogItem> allProducts { get; } = new List<ProductCatalogItem>();

        /// <summary>The items the host registered in StandInStore.Catalog; empty otherwise.</summary>
        public static ProductCatalog LoadDefaultCatalog()
        {
            var catalog = new ProductCatalog();
            foreach (ProductCatalogItem item in StandInStore.Catalog) catalog.allProducts.Add(item);
            return catalog;
        }
    }

    public class StandardPurchasingModule
    {
        private static readonly StandardPurchasingModule _instance = new StandardPurchasingModule();
        public static StandardPurchasingModule Instance() { return _instance; }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> Products = new List<ProductDefinition>();
        private ConfigurationBuilder() { }
        /// <summary>
        /// The module is ignored here; Unity IAP configures its stores from it.
        /// </summary>
        public static ConfigurationBuilder Instance(StandardPurchasingModule module) { return new ConfigurationBuilder(); }
        public ConfigurationBuilder AddProduct(string id, ProductType type) { return AddProduct(id, type, null); }
        /// <summary>
        /// The store-specific ids are dropped here, so every store sees the plain id; Unity IAP
        /// maps each store to its own id.
        /// </summary>
        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            Products.RemoveAll(p => p.id == id);
            Products.Add(new ProductDefinition(id, type));
            return this;
        }
    }

    public static class UnityPurchasing
    {
        /// <summary>Initialises the listener at once with the builder's products, each at StandInStore's local price.</summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            string price = StandInStore.Price.ToString("0.00", CultureInfo.InvariantCulture);
            var products = builder.Products.Select(d => new Product(d, new ProductMetadata("$" + price, d.id, string.Empty, "USD", StandInStore.Price)));
            var store = new StandInStore.Controller(listener, new ProductCollection(products.ToArray()));
            StandInStore.Listener = listener;
            StandInStore.Current = store;
            // Calls OnInitialized at once, inside this call, and never OnInitializeFailed; Unity
            // IAP reports back asynchronously after asking the store.
            listener.OnInitialized(store, store);
        }
    }
}

namespace UnityEngine.Purchasing.Security
{
    public interface IPurchaseReceipt
    {
        string productID { get; }
        DateTime purchaseDate { get; }
        string transactionID { get; }
    }

    public class IAPSecurityException : Exception
    {
        public IAPSecurityException() { }
        public IAPSecurityException(string message) : base(message) { }
    }

    /// <summary>The generated key class: there is no key here.</summary>
    public class GooglePlayTangle { public static byte[] Data() { return new byte[0]; } }

    /// <summary>The generated key class: there is no key here.</summary>
    public class AppleTangle { public static byte[] Data() { return new byte[0]; } }

    /// <summary>Has no key to check a signature with, so it refuses every receipt.</summary>
    public class CrossPlatformValidator
    {
        public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId) { }

        public IPurchaseReceipt[] Validate(string unityIAPReceipt)
        {
            throw new IAPSecurityException("Receipt not valid: no key to verify it with (stand-in store)");
        }
    }
}

namespace StandIn
{
    using UnityEngine.Purchasing;

    /// <summary>Stand-in only, not a Unity API: the host's side of the stand-in store.</summary>
    public static class StandInStore
    {
        static StandInStore() { Loop.ResetHooks += Clear; }

        /// <summary>Items that ProductCatalog.LoadDefaultCatalog returns (the host registers them).</summary>
        public static readonly List<ProductCatalogItem> Catalog = new List<ProductCatalogItem>();
        /// <summary>Ids of the products that InitiatePurchase was asked for (each of them failed).</summary>
        public static readonly List<string> PurchaseAttempts = new List<string>();
        /// <summary>The local price every product is given at Initialize.</summary>
        public static decimal Price = 0.99m;
        public static IStoreListener Listener { get; internal set; }
        public static IStoreController Current { get; internal set; }

        public static void Clear()
        {
            Catalog.Clear(); PurchaseAttempts.Clear(); Price = 0.99m; Listener = null; Current = null;
        }

        /// <summary>TEST-ONLY: pays for a product as a store would and calls the listener's ProcessPurchase with a receipt
        /// (which the validator, having no key, still refuses). Nothing but a test's own code may call this.</summary>
        public static PurchaseProcessingResult CompletePurchaseForTest(string productId)
        {
            if (Listener == null) throw new InvalidOperationException("The store is not initialised");
            Product product = Current.products.WithID(productId);
            if (product == null) throw new ArgumentException("No product " + productId + " in the store");
            product.transactionID = "standin-" + Guid.NewGuid().ToString("N");
            product.receipt = "{\"Store\":\"StandIn\",\"TransactionID\":\"" + product.transactionID + "\",\"Payload\":\"\"}";
            return Listener.ProcessPurchase(new PurchaseEventArgs(product));
        }

        internal class Controller : IStoreController, IExtensionProvider, IAppleExtensions
        {
            private readonly IStoreListener _listener;
            internal Action<Product> Deferred;

            internal Controller(IStoreListener listener, ProductCollection products) { _listener = listener; this.products = products; }

            public ProductCollection products { get; }

            public void InitiatePurchase(Product product)
            {
                PurchaseAttempts.Add(product?.definition.id);
                UnityEngine.Debug.Log("Purchasing: no billing here, purchase of " + product?.definition.id + " fails");
                _listener.OnPurchaseFailed(product, PurchaseFailureReason.PurchasingUnavailable);
            }

            /// <summary>
            /// Gives back this controller for IAppleExtensions and default for any other extension;
            /// Unity IAP returns the extensions of the store in use.
            /// </summary>
            public T GetExtension<T>() where T : IStoreExtension { return this is T t ? t : default(T); }

            public void RegisterPurchaseDeferredListener(Action<Product> callback) { Deferred = callback; }

            /// <summary>
            /// Reports false at once without restoring anything; on Apple stores Unity IAP restores
            /// past purchases before it reports.
            /// </summary>
            public void RestoreTransactions(Action<bool> callback) { callback?.Invoke(false); }
        }
    }
}

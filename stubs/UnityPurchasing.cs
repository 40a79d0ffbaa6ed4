// Stand-in for Unity IAP: a store on this machine that never takes payment unless a test sets
// TakesPayment itself. Initialize answers OnInitialized with the products the builder added.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing {

    public enum ProductType { NonConsumable }
    public enum PurchaseProcessingResult { Complete }
    public enum InitializationFailureReason { PurchasingUnavailable }
    public enum PurchaseFailureReason { PaymentDeclined }

    public interface IStoreListener {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
    }

    public interface IStoreController {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public interface IStoreExtension { }

    public interface IAppleExtensions : IStoreExtension {
        void RestoreTransactions(Action<bool> callback);
    }

    public interface IExtensionProvider {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public static class AppleAppStore { public const string Name = "AppleAppStore"; }
    public static class GooglePlay { public const string Name = "GooglePlay"; }

    /// <summary>The product's id in each store, by the store's name.</summary>
    public class IDs : IEnumerable {
        internal readonly Dictionary<string, string> ids = new Dictionary<string, string>();
        public void Add(string id, string store) { ids[store] = id; }
        public IEnumerator GetEnumerator() { return ids.GetEnumerator(); }
    }

    public class ProductDefinition {
        public string id;
        public string storeSpecificId;
    }

    public class Product {
        public ProductDefinition definition;
        public bool availableToPurchase = true;
    }

    public class ProductCollection {
        internal readonly List<Product> all = new List<Product>();
        public Product WithID(string id) { return all.FirstOrDefault(p => p.definition.id == id); }
    }

    public class PurchaseEventArgs {
        public Product purchasedProduct;
    }

    public class StandardPurchasingModule {
        public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
    }

    public class ConfigurationBuilder {
        internal readonly ProductCollection products = new ProductCollection();

        public static ConfigurationBuilder Instance(StandardPurchasingModule module) { return new ConfigurationBuilder(); }

        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs) {
            string store = Application.platform == RuntimePlatform.Android ? GooglePlay.Name : AppleAppStore.Name;
            string storeId;
            products.all.Add(new Product { definition = new ProductDefinition { id = id, storeSpecificId = storeIDs.ids.TryGetValue(store, out storeId) ? storeId : id } });
            return this;
        }
    }

    public static class UnityPurchasing {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder) {
            var store = new LocalStore { listener = listener, products = builder.products };
            // OnInitialized is answered inside this call here, while Unity IAP answers later.
            listener.OnInitialized(store, store);
        }
    }

    /// <summary>The store on this machine. It answers unpaid: only a test's own call sets TakesPayment.</summary>
    public class LocalStore : IStoreController, IExtensionProvider, IAppleExtensions {
        public static bool TakesPayment;
        internal IStoreListener listener;
        public ProductCollection products { get; internal set; }

        public void InitiatePurchase(Product product) {
            if (TakesPayment) listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = product });
            else listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
        }

        public T GetExtension<T>() where T : IStoreExtension { return (T)(object)this; }

        /// <summary>Nothing was paid, so nothing is restored.</summary>
        public void RestoreTransactions(Action<bool> callback) { callback(true); }
    }
}

namespace UnityEngine.Purchasing.Security { }

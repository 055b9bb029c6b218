// Stands in for Unity IAP (UnityEngine.Purchasing): a store that knows the products it is given and answers every purchase failed, unless a test sets StubStore.PayNext.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable }
    public enum PurchaseProcessingResult { Complete }
    public enum PurchaseFailureReason { ProductUnavailable, PaymentDeclined }
    public enum InitializationFailureReason { PurchasingUnavailable }

    public interface IPurchasingModule
    {
    }

    public interface IExtensionProvider
    {
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        public static StandardPurchasingModule Instance() => new StandardPurchasingModule();
    }

    public class ProductDefinition
    {
        public ProductDefinition(string id)
        {
            this.id = id;
        }

        public string id { get; }
    }

    public class Product
    {
        public Product(ProductDefinition definition)
        {
            this.definition = definition;
        }

        public ProductDefinition definition { get; }
    }

    public class ProductCollection
    {
        private readonly Dictionary<string, Product> byId = new Dictionary<string, Product>();

        public ProductCollection(IEnumerable<ProductDefinition> definitions)
        {
            foreach (var definition in definitions)
                byId[definition.id] = new Product(definition);
        }

        public Product WithID(string id) => byId.TryGetValue(id, out var product) ? product : null;
    }

    public class PurchaseEventArgs
    {
        public PurchaseEventArgs(Product purchasedProduct)
        {
            this.purchasedProduct = purchasedProduct;
        }

        public Product purchasedProduct { get; }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> definitions = new List<ProductDefinition>();

        public static ConfigurationBuilder Instance(IPurchasingModule module) => new ConfigurationBuilder();

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            // The product type is dropped here, whereas Unity IAP keeps it on the definition.
            definitions.Add(new ProductDefinition(id));
            return this;
        }
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            // This calls OnInitialized at once, inside Initialize, and passes null for the
            // extensions. Unity IAP reports success later, asynchronously, and passes an extension
            // provider.
            listener.OnInitialized(new StubStore(listener, new ProductCollection(builder.definitions)), null);
        }
    }

    // The store itself (not part of Unity IAP). Only a test sets PayNext: the next purchase is then paid.
    public class StubStore : IStoreController
    {
        public static bool PayNext;

        private readonly IStoreListener listener;

        public StubStore(IStoreListener listener, ProductCollection products)
        {
            this.listener = listener;
            this.products = products;
        }

        public ProductCollection products { get; }

        public void InitiatePurchase(Product product)
        {
            if (product == null)
            {
                Debug.Log("Store: unknown product");
                listener.OnPurchaseFailed(null, PurchaseFailureReason.ProductUnavailable);
            }
            else if (PayNext)
            {
                PayNext = false;
                Debug.Log("Store: " + product.definition.id + " paid");
                listener.ProcessPurchase(new PurchaseEventArgs(product));
            }
            else
            {
                Debug.Log("Store: " + product.definition.id + " unpaid");
                listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
            }
        }
    }
}

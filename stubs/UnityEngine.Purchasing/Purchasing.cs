// Stand-in for Unity IAP (UnityEngine.Purchasing), the billing service: the store initialises with the products it
// is given (failing with none), and every purchase answers unpaid unless a test has set BillingStandIn.AnswerPaid.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable }

    public enum InitializationFailureReason { NoProductsAvailable }

    public enum PurchaseFailureReason { PaymentDeclined, ProductUnavailable }

    public enum PurchaseProcessingResult { Complete }

    /// <summary>The stand-in's own switch, for tests only: while false (always, outside a test), purchases fail unpaid.</summary>
    public static class BillingStandIn
    {
        public static bool AnswerPaid { get; set; }
    }

    public sealed class ProductMetadata
    {
        public ProductMetadata(string priceString, string title) => (localizedPriceString, localizedTitle) = (priceString, title);

        public string localizedPriceString { get; }
        public string localizedTitle { get; }
    }

    public sealed class ProductDefinition
    {
        internal ProductDefinition(string id, ProductType type) => (this.id, this.type) = (id, type);

        public string id { get; }
        public ProductType type { get; }
    }

    public sealed class Product
    {
        internal Product(ProductDefinition definition, ProductMetadata metadata) => (this.definition, this.metadata) = (definition, metadata);

        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; }
    }

    public sealed class ProductCollection
    {
        internal ProductCollection(IEnumerable<Product> products) => all = products.ToArray();

        public Product[] all { get; }

        public Product WithID(string id) => all.FirstOrDefault(p => p.definition.id == id);
    }

    public interface IPurchasingModule
    {
    }

    public sealed class StandardPurchasingModule : IPurchasingModule
    {
        public static StandardPurchasingModule Instance() => new StandardPurchasingModule();
    }

    public sealed class ConfigurationBuilder
    {
        internal readonly List<Product> Products = new List<Product>();

        public static ConfigurationBuilder Instance(IPurchasingModule module) => new ConfigurationBuilder();

        /// <summary>The metadata is what the store's console holds for the product.</summary>
        public ConfigurationBuilder AddProduct(string id, ProductType type, ProductMetadata metadata)
        {
            Products.Add(new Product(new ProductDefinition(id, type), metadata));
            return this;
        }
    }

    public sealed class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product product) => purchasedProduct = product;

        public Product purchasedProduct { get; }
    }

    public interface IExtensionProvider
    {
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(string productId);
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
    }

    public static class UnityPurchasing
    {
        /// <summary>
        /// The listener is called back before Initialize returns, with null for the extensions.
        /// Unity IAP initialises asynchronously and passes a real extension provider.
        /// </summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            if (builder.Products.Count == 0) listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
            else listener.OnInitialized(new Store(listener, new ProductCollection(builder.Products)), null);
        }

        private sealed class Store : IStoreController
        {
            private readonly IStoreListener _listener;

            public Store(IStoreListener listener, ProductCollection products) => (_listener, this.products) = (listener, products);

            public ProductCollection products { get; }

            /// <summary>
            /// Every outcome reaches the listener before this call returns, whereas Unity IAP
            /// reports a purchase later, once the store has answered.
            /// </summary>
            public void InitiatePurchase(string productId)
            {
                var product = products.WithID(productId);
                if (product == null) _listener.OnPurchaseFailed(null, PurchaseFailureReason.ProductUnavailable);
                else if (BillingStandIn.AnswerPaid) _listener.ProcessPurchase(new PurchaseEventArgs(product));
                else _listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
            }
        }
    }
}

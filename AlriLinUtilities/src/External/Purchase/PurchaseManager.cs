/*
 * Brings up Unity IAP once per run and exposes it through observables. PurchaseManager creates a
 * PurchaseManage while it binds and keeps its own object alive across scene loads. PurchaseManage
 * reads the JSON catalog, registers every product with the store and receives the store's
 * callbacks. After OnInitialized, LocalAccess hands out the PurchaseManage itself: its
 * LocalPurchaseRouter holds the catalog and the store's products, and its Buyer starts purchases.
 * Purchase results come back through ProcessPurchase or OnPurchaseFailed, which pass them to
 * Buyer.Answer to settle the pending request.
 */
using System;
using System.Collections.Generic;
using AlriLin.DI;
using UniRx;
using UnityEngine;
using UnityEngine.Purchasing;

namespace AlriLinExternal.Purchase
{
    /// <summary>
    /// Starts the store once for the whole run.
    /// </summary>
    public class PurchaseManager : BaseManager
    {
        public PurchaseManage PurchaseManage { get; private set; }

        protected override void InstallBindings(ModuleInject inject)
        {
            base.InstallBindings(inject);
            // Created during Bind, so the store starts initializing as soon as the manager is
            // first requested.
            PurchaseManage = new PurchaseManage();
        }

        protected override void SetupLifeCycle(Scope scope)
        {
            base.SetupLifeCycle(scope);
            scope.DontDestroy();
        }
    }

    public interface IPurchaseAccessGetter
    {
        LocalPurchaseRouter LocalPurchaseRouter { get; }
        Buyer Buyer { get; }
    }

    public interface IPurchaseAccess : IPurchaseAccessGetter
    {
    }

    /// <summary>
    /// Gives the store the products of the catalog in Resources (Purchase/ProductCatalog) and hands out access to the
    /// store once it is up, or the error when it cannot start.
    /// </summary>
    public class PurchaseManage : IStoreListener, IPurchaseAccess
    {
        private const string CatalogPath = "Purchase/ProductCatalog";

        private readonly Subject<IPurchaseAccess> _started = new Subject<IPurchaseAccess>();
        private bool _isStarted;
        private Exception _error;

        internal PurchaseManage()
        {
            var catalog = Resources.Load<TextAsset>(CatalogPath);
            // A missing catalog asset gives an empty product list, so the store is still
            // initialized, just with no products.
            var products = catalog ? JsonUtility.FromJson<ProductCatalog>(catalog.text).Products : new List<ProductInfo>();
            LocalPurchaseRouter = new LocalPurchaseRouter(products);
            var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
            products.ForEach(p => builder.AddProduct(p.productId, p.type, new ProductMetadata(p.price, p.info)));
            // Initialization is asynchronous; the outcome arrives later through OnInitialized or
            // OnInitializeFailed on this object.
            UnityPurchasing.Initialize(this, builder);
        }

        /// <summary>
        /// Defer reads the state when subscribed: a recorded failure is rethrown, a started store
        /// answers at once, and otherwise the subscriber waits for the first start signal. Without
        /// the _isStarted branch, late subscribers would never hear anything, because the Subject
        /// does not replay past signals.
        /// </summary>
        public IObservable<IPurchaseAccess> LocalAccess => Observable.Defer(() =>
            _error != null ? Observable.Throw<IPurchaseAccess>(_error)
            : _isStarted ? Observable.Return<IPurchaseAccess>(this)
            : _started.Take(1));

        public LocalPurchaseRouter LocalPurchaseRouter { get; }
        public Buyer Buyer { get; private set; }

        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            LocalPurchaseRouter.ProductCollection = controller.products;
            Buyer = new Buyer(controller);
            // Set before OnNext so that a subscriber reacting to the signal, or subscribing right
            // after it, sees the started state.
            _isStarted = true;
            _started.OnNext(this);
        }

        public void OnInitializeFailed(InitializationFailureReason error)
        {
            // Kept so that subscribers arriving after the failure still receive it through
            // LocalAccess.
            _error = new InvalidOperationException($"The store could not start: {error}");
            _started.OnError(_error);
        }

        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
        {
            // Every processed purchase is reported as paid and returned as Complete, so the store
            // treats it as finished.
            Buyer.Answer(e.purchasedProduct.definition.id, null);
            return PurchaseProcessingResult.Complete;
        }

        public void OnPurchaseFailed(Product product, PurchaseFailureReason reason) =>
            Buyer.Answer(product?.definition.id, new InvalidOperationException($"Purchase failed: {reason}"));
    }

    public class LocalPurchaseRouter
    {
        private readonly List<ProductInfo> _productInfos;

        internal LocalPurchaseRouter(List<ProductInfo> productInfos) => _productInfos = productInfos;

        public List<ProductInfo> ProductInfos() => _productInfos;

        public ProductCollection ProductCollection { get; internal set; }
    }

    public class Buyer
    {
        private readonly IStoreController _controller;
        /// <summary>
        /// Holds only the most recent request. A new subscription replaces it, and Answer clears
        /// it, so each answer reaches at most one request.
        /// </summary>
        private Subject<string> _request;

        internal Buyer(IStoreController controller) => _controller = controller;

        /// <summary>The product id once the store answers paid; an error when it does not.</summary>
        public IObservable<string> PurchaseAsObservable(string productId) => Observable.Create<string>(observer =>
        {
            _request = new Subject<string>();
            var subscription = _request.Subscribe(observer);
            _controller.InitiatePurchase(productId);
            return subscription;
        });

        internal void Answer(string productId, Exception error)
        {
            var request = _request;
            _request = null;
            if (error != null)
            {
                request?.OnError(error);
                return;
            }
            request?.OnNext(productId);
            request?.OnCompleted();
        }
    }

    [Serializable]
    public class ProductCatalog
    {
        public List<ProductInfo> Products = new List<ProductInfo>();
    }

    /// <summary>
    /// One product of the catalog: Value is what it gives (coins), price what the store asks.
    /// </summary>
    [Serializable]
    public class ProductInfo
    {
        public string productId;
        public string info;
        public string Value;
        public string price;
        public ProductType type;
    }
}

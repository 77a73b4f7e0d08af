// Stand-in for Unity IAP, the app store's billing (not the store itself): it answers unpaid, so every
// purchase fails; only a test's own call to BillingStandIn.PayNextPurchase lets one purchase go through.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

    public interface IPurchasingModule { }
    public interface IExtensionProvider { }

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

    public class StandardPurchasingModule : IPurchasingModule
    {
        public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
    }

    public class ProductDefinition
    {
        public string id { get; private set; }
        public ProductType type { get; private set; }
        public ProductDefinition(string id, ProductType type) { this.id = id; this.type = type; }
    }

    public class Product
    {
        public ProductDefinition definition { get; private set; }
        /// <summary>
        /// Every product reads as purchasable here, while in Unity IAP this depends on what the
        /// store reports for it.
        /// </summary>
        public bool availableToPurchase { get { return true; } }
        internal Product(ProductDefinition definition) { this.definition = definition; }
    }

    public class ProductCollection
    {
        internal readonly List<Product> all = new List<Product>();
        public Product WithID(string id) { return all.FirstOrDefault(p => p.definition.id == id); }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; private set; }
        internal PurchaseEventArgs(Product product) { purchasedProduct = product; }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> definitions = new List<ProductDefinition>();
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) { return new ConfigurationBuilder(); }
        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            definitions.Add(new ProductDefinition(id, type));
            return this;
        }
    }

    public static class UnityPurchasing
    {
        /// <summary>The store knows every product it is given and says so at once.</summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var controller = new StoreController(listener);
            foreach (var d in builder.definitions) controller.products.all.Add(new Product(d));
            // The listener gets null for its extensions, where Unity IAP passes a provider of
            // store extensions.
            listener.OnInitialized(controller, null);
        }
    }

    class StoreController : IStoreController
    {
        readonly IStoreListener _listener;
        public ProductCollection products { get; private set; }
        public StoreController(IStoreListener listener) { _listener = listener; products = new ProductCollection(); }

        public void InitiatePurchase(Product product)
        {
            // ProcessPurchase's result is ignored here, so a Pending answer never leaves the
            // purchase waiting for confirmation as it would in Unity IAP.
            if (BillingStandIn.TakePayment()) _listener.ProcessPurchase(new PurchaseEventArgs(product));
            else _listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
        }
    }

    /// <summary>Not part of Unity IAP: the one switch a test may use to have the next purchase paid.</summary>
    public static class BillingStandIn
    {
        static bool _payNext;
        public static void PayNextPurchase() { _payNext = true; }
        internal static bool TakePayment() { var paid = _payNext; _payNext = false; return paid; }
    }
}

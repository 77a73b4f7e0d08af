/*
 * Sets up a consumable store for the five product ids when the object starts, and keeps the
 * controller once the store reports ready. The UI then starts purchases by id. A completed
 * purchase is handed to whoever listens on OnPurchaseConsumable and then confirmed to the store.
 * An unavailable product or a store error shows a purchase-failed message with the reason.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// The store's listener for coins (550, 1100, 2200, 5500) and the tournament ticket. Each paid
/// purchase goes to OnPurchaseConsumable; a failed one is told to the player.
/// </summary>
public class CoinsPurchaser : MonoBehaviour, IStoreListener
{
    public static event Action<PurchaseEventArgs> OnPurchaseConsumable;

    private static readonly string[] Products = { "550_coins", "1100_coins", "2200_coins", "5500_coins", "ticket" };

    private IStoreController _controller;

    private void Start()
    {
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        foreach (var id in Products)
        {
            builder.AddProduct(id, ProductType.Consumable);
        }
        UnityPurchasing.Initialize(this, builder);
    }

    public void BuyConsumable(int coins)
    {
        // The coin count picks the product id: 1100 gives "1100_coins", and a count not in
        // Products finds no product and ends as a failure message.
        BuyProduct(coins + "_coins");
    }

    public void BuyTicket()
    {
        BuyProduct("ticket");
    }

    private void BuyProduct(string productId)
    {
        // Until OnInitialized has run the controller is null, so a purchase asked for that early
        // is reported as unavailable instead of started.
        var product = _controller != null ? _controller.products.WithID(productId) : null;
        if (product == null || !product.availableToPurchase)
        {
            OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable);
            return;
        }
        _controller.InitiatePurchase(product);
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        _controller = controller;
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log("The store did not start: " + error);
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        if (OnPurchaseConsumable != null)
        {
            OnPurchaseConsumable(args);
        }
        // The purchase is confirmed to the store once the listeners have run, whether or not any
        // were registered.
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
    {
        MessageNotify.Instance.ShowMessage("msg_title_purchase_info", "msg_descr_purchase_failed", null, reason.ToString());
    }

    // The listeners belong to this scene's objects; the next menu load adds its own.
    private void OnDestroy()
    {
        OnPurchaseConsumable = null;
    }
}

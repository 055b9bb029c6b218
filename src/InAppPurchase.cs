/*
 * Sets up Unity IAP with every configured product as a consumable and buys one by index, running
 * the caller's callback once the store reports the purchase. One instance lives on across scene
 * loads.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;

public class InAppPurchase : MonoBehaviour, IStoreListener
{
    public static InAppPurchase instance;

    [SerializeField] private StoreProduct[] products;

    private IStoreController storeController;
    private Action onPaid;

    [Serializable]
    public struct StoreProduct
    {
        public string productID;
        public string price;
    }

    private void Awake()
    {
        // A later copy, as when the scene loads again, destroys itself and leaves the first one in
        // place.
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }
    }

    private void Start()
    {
        ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        for (int i = 0; i < products.Length; i++)
            builder.AddProduct(products[i].productID, ProductType.Consumable);
        UnityPurchasing.Initialize(this, builder);
    }

    public void BuyProduct(int index, Action onPaid)
    {
        this.onPaid = onPaid;
        storeController.InitiatePurchase(storeController.products.WithID(products[index].productID));
    }

    public string GetLocalizePrice(int index)
    {
        // This returns the configured price string, not a price read from the store.
        return products[index].price;
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        storeController = controller;
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log("Store not available: " + error);
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        // Any processed purchase sets the Paid flag and runs the stored callback, which is then
        // dropped. Returning Complete tells the store that the purchase is finished.
        PlayerPrefs.SetInt("Paid", 1);
        onPaid();
        onPaid = null;
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
    {
        // A failed purchase drops the callback so it cannot run later.
        onPaid = null;
        Debug.Log("Purchase failed: " + reason);
        Notify.instance.ShowNotification("Purchase failed.");
        Sound.instance.Play("Notification");
    }
}

/*
 * Runs the in-game shop: it fills the booths from the configured products, sells boosts and
 * instant cash for super cash, sells super cash through in-app purchases, and grants super cash
 * for one free claim per day plus rewarded ads. The claim and ad state lives in PlayerPrefs
 * through the four string-keyed properties, so it survives restarts. On start the code fetches the
 * current time as Unix seconds and, when the stored claim date is a different day, makes the free
 * claim available again. Rewarded videos are requested here but paid out in handleReward, which
 * the ad helper calls back. After three ad rewards, CheckAdsCount and the Cooldown coroutine
 * disable the ad button for 14400 seconds.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class Shop : MonoBehaviour
{
    [SerializeField] private Network network;
    [SerializeField] private Graphic graphic;
    [SerializeField] private RectTransform freeCashRect;
    [SerializeField] private GameObject chestInfoPopup;
    [SerializeField] private GameObject chestInfoOverlay;
    [SerializeField] private SuperCashAds superCashAds;
    /// <summary>
    /// Products bought with super cash; entry i is drawn into superCashBooth[i], so that array
    /// needs at least as many entries.
    /// </summary>
    [SerializeField] private Product[] superCashProduct;
    /// <summary>
    /// Products sold for real money; index i is also the index passed to InAppPurchase for its
    /// price and purchase, so the two orders must match.
    /// </summary>
    [SerializeField] private Product[] purchasedProduct;
    [SerializeField] private GameObject[] superCashBooth;
    [SerializeField] private GameObject[] purchasedBooth;
    [SerializeField] private string timeUrl = "http://timeserver.example/index.php?index=get_time";

    /// <summary>
    /// PlayerPrefs keys backing the properties below; renaming one loses the value already saved
    /// under the old key.
    /// </summary>
    private string lastGetAds = "LastGetAds";
    private string lastWatchAds = "LastWatchAds";
    private string freeSuperCash = "FreeSuperCash";
    private string bonusAdsCount = "BonusAdsCount";

    /// <summary>
    /// True while the Cooldown coroutine runs, so CheckAdsCount never starts a second countdown.
    /// </summary>
    private bool cooldown;
    private System.DateTime current, lastGet;
    private WaitForSeconds waitForSeconds;

    public enum ProductTYPE { Boost, SuperCash, InstantCash }
    [System.Serializable]
    public struct Product
    {
        public ProductTYPE productTYPE;
        public Sprite iconProduct;
        public Sprite iconBoost;
        public string appStoreID;
        public string googlePlayID;
        public int superCash;
        public int productPrice;
        public int boostDuration;
        public int boostEffective;
        public double instantCash;
        public float instantCashFactor;
    }
    [System.Serializable]
    public struct SuperCashAds
    {
        public int bonusSuperCash;
        public Text superCashBonus;
        public Text cooldownRemaining;
        public Button watchAdsButton;
        public GameObject free;
        public GameObject available;
        public GameObject unavailable;
        public GameObject[] notification;
    }

    /// <summary>
    /// 0 means today's free claim is still open, 1 means it was taken; each get and set goes
    /// straight to PlayerPrefs, defaulting to 0.
    /// </summary>
    public int FreeSuperCash
    {
        get { return PlayerPrefs.GetInt(freeSuperCash, 0); }
        set { PlayerPrefs.SetInt(freeSuperCash, value); }
    }
    /// <summary>
    /// Number of ad rewards taken in the current window; reaching 3 starts the cooldown.
    /// </summary>
    public int BonusAdsCount
    {
        get { return PlayerPrefs.GetInt(bonusAdsCount, 0); }
        set { PlayerPrefs.SetInt(bonusAdsCount, value); }
    }
    /// <summary>
    /// Local time of the first free claim, stored as text; empty means none recorded. Initializing
    /// compares its date with the server date.
    /// </summary>
    public string LastGetAds
    {
        get { return PlayerPrefs.GetString(lastGetAds, string.Empty); }
        set { PlayerPrefs.SetString(lastGetAds, value); }
    }
    /// <summary>
    /// Device-clock time when the ad limit was reached, stored as text; empty means no cooldown is
    /// running.
    /// </summary>
    public string LastWatchAds
    {
        get { return PlayerPrefs.GetString(lastWatchAds, string.Empty); }
        set { PlayerPrefs.SetString(lastWatchAds, value); }
    }

    /// <summary>
    /// Subscribes to the ad helper's callbacks before Initialize, so that a reward arriving later
    /// is handled.
    /// </summary>
    void Start()
    {
        waitForSeconds = new WaitForSeconds(1);
        GalriTraUtils.THIS.handleReward += handleReward;
        GalriTraUtils.THIS.handleFalse += handleFalse;
        Initialize();
    }

    public void Initialize()
    {
        StartCoroutine(Initializing());
    }

    /// <summary>
    /// If the request fails, nothing is reset and the stored claim state stays as it was.
    /// </summary>
    IEnumerator Initializing() // get Current Datetime ...
    {
        using WWW www = new WWW(timeUrl);
        yield return www;
        if (www.error == null)
        {
            // The response text is read as seconds since the Unix epoch in UTC, then converted to
            // local time so its date matches LastGetAds, which is saved in local time.
            current = new System.DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
            current = current.AddSeconds(System.Convert.ToDouble(www.text)).ToLocalTime();

            if (LastGetAds != string.Empty)
            {
                lastGet = System.Convert.ToDateTime(LastGetAds);
                // A claim from an earlier day reopens the free claim. If the claim was made today,
                // nothing changes here.
                if (lastGet.Date != current.Date)
                {
                    FreeSuperCash = 0;
                    LastGetAds = string.Empty;
                    CheckAdsCount();
                }
            }
            else
            {
                CheckAdsCount();
            }
        }
    }

    /// <summary>
    /// Each booth's children are read by position: child 0 holds the value text, child 1's child 1
    /// the icon image, and child 2's child 0 the price text. Changing the prefab's hierarchy breaks
    /// these lookups.
    /// </summary>
    void Display()
    {
        for (int i = 0; i < superCashProduct.Length; i++)
        {
            if (superCashProduct[i].productTYPE == ProductTYPE.Boost)
            {
                superCashBooth[i].transform.GetChild(0).GetComponent<Text>().text = superCashProduct[i].boostDuration.ConvertTime();
            }
            if (superCashProduct[i].productTYPE == ProductTYPE.InstantCash)
            {
                // The instant cash amount scales with current idle income; for example, an income
                // of 1000 with a factor of 2 shows 2000.
                superCashProduct[i].instantCash = Controller.instance.GetInstantCash() * superCashProduct[i].instantCashFactor;
                superCashBooth[i].transform.GetChild(0).GetComponent<Text>().text = superCashProduct[i].instantCash.ConvertCash();
            }
            superCashBooth[i].transform.GetChild(2).GetChild(0).GetComponent<Text>().text = superCashProduct[i].productPrice.ToString();
            superCashBooth[i].transform.GetChild(1).GetChild(1).GetComponent<Image>().sprite = superCashProduct[i].iconProduct;
            superCashBooth[i].transform.GetChild(1).GetChild(1).GetComponent<Image>().SetNativeSize();
        }

        for (int i = 0; i < purchasedProduct.Length; i++)
        {
            purchasedBooth[i].transform.GetChild(0).GetComponent<Text>().text = purchasedProduct[i].superCash.ToString();
            purchasedBooth[i].transform.GetChild(1).GetChild(1).GetComponent<Image>().sprite = purchasedProduct[i].iconProduct;
            purchasedBooth[i].transform.GetChild(1).GetChild(1).GetComponent<Image>().SetNativeSize();
            purchasedBooth[i].transform.GetChild(2).GetChild(0).GetComponent<Text>().text = InAppPurchase.instance.GetLocalizePrice(i);
        }
        
        superCashAds.superCashBonus.text = superCashAds.bonusSuperCash.ToString();
    }

    /// <summary>
    /// Refreshes only the instant cash amounts, since they change with income while the other booth
    /// values are fixed.
    /// </summary>
    void UpdateInstantCash()
    {
        for (int i = 0; i < superCashProduct.Length; i++)
        {
            if (superCashProduct[i].productTYPE == ProductTYPE.InstantCash)
            {
                superCashProduct[i].instantCash = Controller.instance.GetInstantCash() * superCashProduct[i].instantCashFactor;
                superCashBooth[i].transform.GetChild(0).GetComponent<Text>().text = superCashProduct[i].instantCash.ConvertCash();
            }
        }
    }

    public void OpenShop(RectTransform rect)
    {
        UpdateInstantCash();
        Display();
        // Runs before the positioning below so the free/available/unavailable states are correct
        // when the popup appears.
        CheckAdsCount();

        // While the free claim is still open, the popup is positioned at the free cash booth
        // instead of the requested one.
        if (FreeSuperCash == 0)
        {
            graphic.SetShopBoothPosition(freeCashRect);
        }
        else
        {
            graphic.SetShopBoothPosition(rect);
        }
        
        graphic.ShowPopup(true, Graphic.Dialog.Shop);
    }
    public void CloseShop()
    {
        chestInfoPopup.SetActive(false);
        chestInfoOverlay.SetActive(false);
        graphic.ShowPopup(false, Graphic.Dialog.Shop);
    }
    /// <summary>
    /// The balance is checked when the item is chosen, but super cash is deducted only if the
    /// player confirms.
    /// </summary>
    public void SelectProduct(int index)
    {
        int price = superCashProduct[index].productPrice;
        int supercash = Controller.instance.GetSuperCash;
        if (price > supercash)
        {
            Notify.instance.ShowNotification("Not enough super cash.");
            Sound.instance.Play("Notification");
            return;
        }
        Confirm.instance.ShowConfirm(()=> 
        {
            BuyBoostAndInstantCash(index, price);
        },
        "Do you want to buy this item for " + "<color=#5CEC1FFF>" + price.ToString() + "</color>" + " super cash?");
    }
    /// <summary>
    /// The instant cash amount is recomputed from current income instead of the cached value, so it
    /// reflects income at confirmation time. A SuperCash-type entry matches neither branch but is
    /// still charged.
    /// </summary>
    void BuyBoostAndInstantCash(int index, int price)
    {
        Item item = new Item();
        if (superCashProduct[index].productTYPE == ProductTYPE.Boost)
        {
            item.boostDuration = superCashProduct[index].boostDuration;
            item.boostEffective = superCashProduct[index].boostEffective;
            item.itemTYPE = ItemTYPE.BoostIncome;
            item.itemCount = 1;
            Inventory.instance.Add(item);
            Notify.instance.ShowNotification("Item moved to inventory.");
            // The tracking label joins effect and duration; for example, effect 2 and duration
            // 3600 give "Boost2_3600".
            Tracking.instance.SuperCashUseBuyBoost(price, "Boost" + item.boostEffective.ToString() + "_" + item.boostDuration.ToString());
        }
        if (superCashProduct[index].productTYPE == ProductTYPE.InstantCash)
        {
            double instantCash = superCashProduct[index].instantCashFactor * Controller.instance.GetInstantCash();
            Controller.instance.SetCash(instantCash);
            Notify.instance.ShowNotification("Purchase Complete.");
            Tracking.instance.SuperCashUseBuyCash (price, "x" + superCashProduct[index].instantCashFactor.ToString() + "IdleCashIn12h");
        }
        // Spending passes a negative amount; rewards elsewhere in this class pass positive
        // amounts.
        Controller.instance.SetSuperCash(-price);
        Sound.instance.Play("Purchased");
    }
    /// <summary>
    /// The purchase starts only after the connection check succeeds, and super cash is granted only
    /// in the store's success callback.
    /// </summary>
    public void BuySuperCash(int index)
    {
        network.CheckInternetConnection(delegate ()
        {
            InAppPurchase.instance.BuyProduct(index, () =>
            {
                Notify.instance.ShowNotification("Purchase Complete.");
                Controller.instance.SetSuperCash(purchasedProduct[index].superCash);
                Sound.instance.Play("Purchased");
                Tracking.instance.IAP("SuperCash_" + purchasedProduct[index].superCash.ToString());
            });
        });
    }
    /// <summary>
    /// The first press each day grants the bonus at once with no ad. Later presses request rewarded
    /// video type 19, whose reward arrives through handleReward.
    /// </summary>
    public void WatchAdsToGetSuperCash()
    {
        if (FreeSuperCash == 0)
        {
            FreeSuperCash = 1;
            // With FreeSuperCash now 1, this switches the booth from its free state to the
            // ad-count state.
            CheckAdsCount();
            // Set only when empty, so it keeps the time of the first claim, which the daily reset
            // compares against.
            if (LastGetAds == string.Empty)
            {
                LastGetAds = System.DateTime.Now.ToString();
            }
            Controller.instance.SetSuperCash(superCashAds.bonusSuperCash);
            Notify.instance.ShowNotification("Received " + superCashAds.bonusSuperCash.ToString() + " Super Cash");
            Sound.instance.Play("Purchased");
            return;
        }
        
        if (GalriTraUtils.THIS.isVideoLoaded)
        {
            GalriTraUtils.THIS.CallShowVideoReward(19);
            return;
        }
        Notify.instance.ShowNotification("No video rewarded.");
        Sound.instance.Play("Notification");
    }
    /// <summary>
    /// Only after the free claim does the ad limit apply. At three or more rewards, the first call
    /// stamps the device time and starts the countdown. Later calls either clear the limit once
    /// more than 14400 seconds have passed, or make sure the countdown is running.
    /// </summary>
    void CheckAdsCount()
    {
        int firstUse = FreeSuperCash;
        if (firstUse != 0)
        {
            int count = BonusAdsCount;
            if (count >= 3)
            {
                if (LastWatchAds == string.Empty)
                {
                    LastWatchAds = System.DateTime.Now.ToString();
                    if (!cooldown)
                    {
                        StartCoroutine(Cooldown());
                    }
                }
                else
                {
                    // Example: a stamp five hours old gives 18000 seconds, which exceeds 14400, so
                    // the count is cleared and the button is enabled again below.
                    double total = System.DateTime.Now.Subtract(System.Convert.ToDateTime(LastWatchAds)).TotalSeconds;
                    if (total > 14400)
                    {
                        // The local copy is reset too, so the UI lines below use the cleared
                        // count.
                        count = 0;
                        BonusAdsCount = 0;
                        LastWatchAds = string.Empty;
                    }
                    else if (!cooldown)
                    {
                        StartCoroutine(Cooldown());
                    }
                }
            }

            superCashAds.free.SetActive(false);
            superCashAds.available.SetActive(count < 3);
            superCashAds.unavailable.SetActive(count >= 3);
            superCashAds.watchAdsButton.interactable = count < 3;
        }
        
        // Notification markers show only while the free claim is still open.
        for (int i = 0; i < superCashAds.notification.Length; i++)
        {
            superCashAds.notification[i].SetActive(firstUse==0);
        }
    }

    /// <summary>
    /// The remaining time is worked out once from the stored stamp and then counted down one tick
    /// per second. For example, a stamp 3600 seconds old gives 10800 ticks. The clamp keeps a stale
    /// or future stamp between 0 and 14400.
    /// </summary>
    IEnumerator Cooldown()
    {
        cooldown = true;
        int duration = (int)System.DateTime.Now.Subtract(System.Convert.ToDateTime(LastWatchAds)).TotalSeconds;
        duration = Mathf.Clamp(14400 - duration, 0, 14400);
        while (duration > 0)
        {
            superCashAds.cooldownRemaining.text = duration.ConvertTime();
            yield return waitForSeconds;
            duration--;
        }

        // On expiry, the coroutine clears the limit itself so the button works again even if
        // CheckAdsCount is not called.
        cooldown = false;
        BonusAdsCount = 0;
        LastWatchAds = string.Empty;
        superCashAds.available.SetActive(true);
        superCashAds.unavailable.SetActive(false);
        superCashAds.watchAdsButton.interactable = true;
    }

    /// <summary>
    /// Other reward types are ignored here.
    /// </summary>
    void handleReward(int type)
    {
        if (type == 19)
        {
            // The count is raised before CheckAdsCount, so the third reward disables the button
            // and starts the cooldown at once.
            BonusAdsCount++;
            CheckAdsCount();
            Controller.instance.SetSuperCash(superCashAds.bonusSuperCash);
            Notify.instance.ShowNotification("Received " + superCashAds.bonusSuperCash.ToString() + " Super Cash");
            Sound.instance.Play("Purchased");
            Tracking.instance.AdsRevenue("GetSuperCash");
        }
    }
    void handleFalse()
    {
        Notify.instance.ShowNotification("No video rewarded.");
        Sound.instance.Play("Notification");
    }
    /// <summary>
    /// Unsubscribes from the ad helper so that a disabled shop no longer receives reward callbacks.
    /// </summary>
    void OnDisable()
    {
        GalriTraUtils.THIS.handleReward -= handleReward;
        GalriTraUtils.THIS.handleFalse -= handleFalse;
    }
}

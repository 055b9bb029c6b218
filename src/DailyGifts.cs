/*
 * Keeps a seven-day gift calendar. Initialize fetches the current time from a time server and
 * compares its local date with the date of the last collected gift to decide whether a gift is
 * waiting. DailyGiftDisplay then fills each day slot with its gift icon and amount, and
 * CollectGift grants the waiting day's gifts and moves the counter on. All three methods share
 * dailyGift, collectable, current and lastGift. DailyGift and LastGift should be assigned before
 * Initialize runs, and the coroutine must finish before a gift is collected, because CollectGift
 * copies current into lastGift.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DailyGifts : MonoBehaviour
{
    #region Privates Variables

    /// <summary>
    /// Index of the day slot to collect next. It reaches 7 after the seventh collection, and
    /// Initializing wraps it back to 0 only once a new day's gift is available.
    /// </summary>
    private int dailyGift;
    /// <summary>
    /// True when the server's date differs from lastGift's date. CollectGift clears it so the same
    /// day cannot be collected twice.
    /// </summary>
    private bool collectable;
    private bool ratingShown;
    private DateTime current;
    private DateTime lastGift;


    #endregion

    #region Serialized Variables

    [SerializeField] private Rating rating;
    [SerializeField] private Graphic graphic;
    [SerializeField] private Button collectButton;
    [SerializeField] private RectTransform currentDay;
    [SerializeField] private Animation giftAnimation;
    [SerializeField] private GameObject dailyButton;
    [SerializeField] private GameObject[] daysItem;
    [SerializeField] private Days[] days;
    /// <summary>
    /// The response body is parsed as a number of seconds since the Unix epoch (UTC).
    /// </summary>
    [SerializeField] private string timeUrl = "http://time-server.example/index.php?index=get_time";

    #endregion

    #region Properties

    public int DailyGift { get => dailyGift; set => dailyGift = value; }
    public DateTime LastGift { get => lastGift; set => lastGift = value; }

    #endregion

    #region Events

    public void Initialize()
    {
        StartCoroutine(Initializing());
    }

    IEnumerator Initializing()
    {
        using WWW www = new WWW(timeUrl);
        yield return www;

        // On a failed request nothing here changes, so collectable keeps its previous value and
        // the daily button is not shown.
        if (www.error == null)
        {
            dailyButton.SetActive(true);
            current = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
            current = current.AddSeconds(Convert.ToDouble(www.text)).ToLocalTime();
            // Only calendar dates in local time are compared, so collecting at 23:59 and again at
            // 00:01 counts as two separate days.
            collectable = current.Date != lastGift.Date;
            // Example: dailyGift 7 with a new date resets to 0 and the cycle restarts at the first
            // slot; with the same date it stays 7 and the highlight falls on slot 6.
            if (collectable && dailyGift == 7)
            {
                dailyGift = 0;
            }
            // The highlight sits on the waiting slot when a gift is collectable, otherwise on the
            // last collected one (dailyGift 3, same day: slot 2).
            currentDay.anchoredPosition=daysItem[collectable ? dailyGift : dailyGift - 1].GetComponent<RectTransform>().anchoredPosition;
           // The highlight is made 10 units wider and taller than the slot it frames.
           currentDay.sizeDelta= daysItem[collectable ? dailyGift : dailyGift - 1].GetComponent<RectTransform>().sizeDelta + new Vector2(10, 10);
            // The gift animation loops while a gift is waiting and plays once otherwise.
            giftAnimation.wrapMode = collectable ? WrapMode.Loop : WrapMode.Once;
        }
    } 

    public void DailyGiftDisplay()
    {
        collectButton.interactable = collectable;

        for (int i = 0; i < daysItem.Length; i++)
        {
            // Every slot except the last shows only its day's first gift, on child 1. The last
            // slot shows all of its day's gifts, one per child index j.
            if (i < daysItem.Length - 1)
            {
                daysItem[i].transform.GetChild(1).GetComponent<Image>().sprite = days[i].gifts[0].sprite;
                daysItem[i].transform.GetChild(1).GetComponent<Image>().SetNativeSize();

                switch (days[i].gifts[0].itemTYPE)
                {
                    case ItemTYPE.InstantCash:
                        daysItem[i].transform.GetChild(1).GetChild(0).GetComponent<Text>().text = Utilities.ConvertCash(days[i].gifts[0].instantCashFactor * Controller.instance.GetInstantCash());
                        break;
                    case ItemTYPE.BoostIncome:
                        daysItem[i].transform.GetChild(1).GetChild(0).GetComponent<Text>().text = days[i].gifts[0].count.ToString();
                        break;
                    case ItemTYPE.SuperCash:
                        daysItem[i].transform.GetChild(1).GetChild(0).GetComponent<Text>().text = days[i].gifts[0].superCash.ToString();
                        break;
                }
            }
            else
            {
                for (int j = 0; j < days[i].gifts.Length; j++)
                {
                    daysItem[i].transform.GetChild(j).GetComponent<Image>().sprite = days[i].gifts[j].sprite;
                    daysItem[i].transform.GetChild(j).GetComponent<Image>().SetNativeSize();

                    switch (days[i].gifts[j].itemTYPE)
                    {
                        case ItemTYPE.InstantCash:
                            daysItem[i].transform.GetChild(j).GetChild(0).GetComponent<Text>().text = Utilities.ConvertCash(days[i].gifts[j].instantCashFactor * Controller.instance.GetInstantCash());
                            break;
                        case ItemTYPE.BoostIncome:
                            daysItem[i].transform.GetChild(j).GetChild(0).GetComponent<Text>().text = days[i].gifts[j].count.ToString();
                            break;
                        case ItemTYPE.SuperCash:
                            daysItem[i].transform.GetChild(j).GetChild(0).GetComponent<Text>().text = days[i].gifts[j].superCash.ToString();
                            break;
                    }
                }
            }
            // The last child of each slot is the collected marker, active for days before
            // dailyGift (dailyGift 3 marks slots 0 to 2).
            daysItem[i].transform.GetChild(daysItem[i].transform.childCount - 1).gameObject.SetActive(i < dailyGift);
        }
        graphic.ShowPopup(true, Graphic.Dialog.DailyGift);
    }

    public void CollectGift()
    {
        collectable = false;

        collectButton.interactable = collectable;

        // The marker is set from the index before it is incremented at the end of this method.
        daysItem[dailyGift].transform.GetChild(daysItem[dailyGift].transform.childCount - 1).gameObject.SetActive(true);

        // Index 6, the seventh day, grants every gift listed for that day. Other days grant only
        // the first gift.
        if (dailyGift == 6)
        {
            for (int i = 0; i < days[dailyGift].gifts.Length; i++)
            {
                Collect(days[dailyGift].gifts[i]);
            }
        }
        else
        {
            Collect(days[dailyGift].gifts[0]);
        }

        Sound.instance.Play("Rewarded");
        Notify.instance.ShowNotification("Collect successfully.");

        giftAnimation.wrapMode = WrapMode.Once;

        // Storing the server time makes the next Initializing see the same date, so nothing more
        // is collectable until the date changes.
        lastGift = current;

        dailyGift += 1;

    }

    /// <summary>
    /// Applies one gift by type. Instant cash passes the product of the controller's instant-cash
    /// value and the gift's factor to SetCash, while a boost becomes an inventory Item.
    /// </summary>
    private void Collect(Gifts gift)
    {
        Item item = new Item();

        switch (gift.itemTYPE)
        {
            case ItemTYPE.InstantCash:
                double cash = Controller.instance.GetInstantCash();
                Controller.instance.SetCash(cash * gift.instantCashFactor);
                break;
            case ItemTYPE.BoostIncome:
                item.itemTYPE = ItemTYPE.BoostIncome;
                item.itemCount = gift.count;
                item.boostDuration = gift.boostDuration;
                item.boostEffective = gift.boostEffective;
                Inventory.instance.Add(item);
                break;
            case ItemTYPE.SuperCash:
                Controller.instance.SetSuperCash(gift.superCash);
                break;
        }

        // Counts once per gift, so a day granting several gifts raises the counter by that many.
        Tracking.instance.DailyRewardCount += 1;
    }

    public void CloseDailyGiftPopup()
    {
        graphic.ShowPopup(false, Graphic.Dialog.DailyGift);

        // Because && binds tighter than ||, the rating dialog opens after the third or seventh
        // collection if the player has not rated. ratingShown limits it to once per lifetime of
        // this object.
        if (dailyGift == 3 && rating.Rated == 0 && !ratingShown || dailyGift == 7 && rating.Rated == 0 && !ratingShown)
        {
            ratingShown = true;
            graphic.ShowPopup(true, Graphic.Dialog.Rating);
        }
    }
    #endregion

    #region Structs

    [Serializable]
    public struct Days
    {
        public Gifts[] gifts;
    }

    [Serializable]
    public struct Gifts
    {
        public ItemTYPE itemTYPE;
        public Sprite sprite;
        public int count;
        [Header("Super Cash")]
        public int superCash;
        [Header("Boost Income")]
        public int boostDuration;
        public int boostEffective;
        [Header("Instant Cash")]
        public int instantCashFactor;
    }

    #endregion


}

/*
 * Tracks the income multiplier from item boosts, a forever boost and a time-limited boost earned
 * by watching rewarded videos, and draws it in a popup. Initialize sets the limits of the ad boost
 * from skill percentages. AddItemBoost and the type-1 video reward add time, and each starts the
 * one-second Boosting coroutine if it is not already running. That coroutine counts every boost
 * down, drops spent item boosts and stops when none is left, and the boosting flag keeps a second
 * copy from starting.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Boost : MonoBehaviour
{
    public static Boost instance;

    [SerializeField] private Graphic graphic;
    [SerializeField] private GameObject boostBorder;
    [SerializeField] private Text boostTotalLabel, boostRemaining;
    [SerializeField] private Text boostTimeBonus, boostEffectiveBonus;
    [SerializeField] private RectTransform fillBarInner, fillBarOuter;

    /// <summary>
    /// Boosting sets this before its first yield and clears it at its end, and StartCoroutine runs
    /// to that first yield at once, so the flag is already true when the caller returns.
    /// </summary>
    private bool boosting;
    private int adsBoostBonusTime;
    private int adsBoostMaxDuration;
    private int adsBoostRemaining;
    private float adsBoostEffective;
    private WaitForSeconds waitForSeconds;

    public int AdsBoostRemaining { get { return adsBoostRemaining; } set { adsBoostRemaining = value; } }
    public int ForeverBoost { get; set; }
    public int IdleCashBoost { get; set; }
    public List<ItemBoost> ItemBoosts { get; set; }

    //  Income multiplier: item boosts added up, times the forever boost, raised by the tower's production percentage, times the ads boost while it runs
    public float BoostEffective
    {
        get
        {
            int items = 0;
            for (int i = 0; i < ItemBoosts.Count; i++)
                items += ItemBoosts[i].boostEffective;

            // A zero item sum or a zero forever boost counts as 1. Example: item boosts 2 and 3
            // give 5, and forever boost 0 gives 1, so with no production bonus the total is 5; a
            // running x2 ad boost makes it 10.
            float total = (items == 0 ? 1 : items) * (ForeverBoost != 0 ? ForeverBoost : 1) * (1 + SkillBuilder.instance.Property.productionAllMine / 100);
            return adsBoostRemaining > 0 ? total * adsBoostEffective : total;
        }
    }

    private void Awake()
    {
        instance = this;
        waitForSeconds = new WaitForSeconds(1);
    }

    private void OnEnable()
    {
        GalriTraUtils.THIS.handleReward += handleReward;
        // Unity stops coroutines when the object is disabled while boosting stays true, so the
        // countdown is restarted here.
        if (boosting)
            StartCoroutine(Boosting());
    }

    public void Initialize(int duration, int maxDuration, int effective)
    {
        SkillBuilder.Properties skill = SkillBuilder.instance.Property;
        // Skill percentages stretch the base values, and the (int) cast truncates: duration 3600
        // with adsBoostTime 10 gives 3960, and effective 2 with adsBoostBonus 50 gives 3.
        adsBoostBonusTime = duration + (int)(duration * skill.adsBoostTime / 100);
        adsBoostMaxDuration = maxDuration + (int)(maxDuration * skill.maximumAdsBoostTime / 100);
        adsBoostEffective = effective + effective * skill.adsBoostBonus / 100;
        // Remaining time set earlier through AdsBoostRemaining is held within the newly computed
        // maximum.
        adsBoostRemaining = Mathf.Clamp(adsBoostRemaining, 0, adsBoostMaxDuration);

        if (!boosting && (adsBoostRemaining > 0 || ItemBoosts.Count > 0))
            StartCoroutine(Boosting());
        BoostDisplay();
    }

    public void AddAdsBoost()
    {
        if (adsBoostRemaining >= adsBoostMaxDuration)
        {
            Notify.instance.ShowNotification("Boost Maximium");
            Sound.instance.Play("Notification");
        }
        else if (GalriTraUtils.THIS.isVideoLoaded)
            GalriTraUtils.THIS.CallShowVideoReward(1);
        else
        {
            Notify.instance.ShowNotification("No video rewarded.");
            Sound.instance.Play("Notification");
        }
    }

    public void AddItemBoost(Item item)
    {
        // Boosts with the same multiplier share one entry and their durations add, so two x2 items
        // of 600 seconds leave one x2 entry with 1200.
        ItemBoost itemBoost = ItemBoosts.Find(target => target.boostEffective == item.boostEffective);
        if (itemBoost == null)
        {
            itemBoost = new ItemBoost();
            itemBoost.boostEffective = item.boostEffective;
            ItemBoosts.Add(itemBoost);
        }
        itemBoost.boostRemaining += item.boostDuration;

        if (!boosting)
            StartCoroutine(Boosting());
        BoostDisplay();
    }

    private void BoostDisplay()
    {
        boostBorder.SetActive(boosting);
        boostTotalLabel.text = "x" + BoostEffective;
        boostRemaining.text = adsBoostRemaining > 0 ? Utilities.ConvertTime(adsBoostRemaining) : "BOOST";

        // The bonus shown is the ad time a video could still add: max 14400, remaining 12000 and
        // bonus 3600 show 2400.
        int bonusTime = Mathf.Clamp(adsBoostMaxDuration - adsBoostRemaining, 0, adsBoostBonusTime);
        boostTimeBonus.text = "for an additional " + Utilities.ConvertTime(bonusTime);
        boostEffectiveBonus.text = "x" + adsBoostEffective + " income";

        // The inner bar shows what remains plus one more video and the outer bar what remains now,
        // each as a share of 380 units with a floor of 25. With the numbers above, the inner bar
        // is full at 380 and the outer bar is about 317.
        float width = Mathf.Clamp(adsBoostRemaining + adsBoostBonusTime, adsBoostBonusTime, adsBoostMaxDuration) / (float)adsBoostMaxDuration;
        fillBarInner.sizeDelta = new Vector2(Mathf.Clamp(380 * width, 25, 380), fillBarInner.sizeDelta.y);

        width = (float)adsBoostRemaining / adsBoostMaxDuration;
        fillBarOuter.sizeDelta = new Vector2(Mathf.Clamp(380 * width, 25, 380), fillBarOuter.sizeDelta.y);
    }

    private IEnumerator Boosting()
    {
        boosting = true;
        while (adsBoostRemaining > 0 || ItemBoosts.Count > 0)
        {
            // The display updates before the wait, so the label shows the second about to pass;
            // after the wait the ad time and every item boost lose one second.
            BoostDisplay();
            yield return waitForSeconds;

            if (adsBoostRemaining > 0)
                adsBoostRemaining--;
            for (int i = 0; i < ItemBoosts.Count; i++)
                ItemBoosts[i].boostRemaining--;
            ItemBoosts.RemoveAll(target => target.boostRemaining <= 0);
        }
        boosting = false;
        BoostDisplay();
    }

    public void OpenBoostPopup()
    {
        BoostDisplay();
        graphic.ShowPopup(true, Graphic.Dialog.Boost);
    }

    public void CloseBoostPopup()
    {
        graphic.ShowPopup(false, Graphic.Dialog.Boost);
    }

    private void handleReward(int type)
    {
        // Type 1 is the code AddAdsBoost passes to CallShowVideoReward, and the added time is
        // capped at the maximum.
        if (type == 1)
        {
            adsBoostRemaining = Mathf.Clamp(adsBoostRemaining + adsBoostBonusTime, 0, adsBoostMaxDuration);
            if (!boosting)
                StartCoroutine(Boosting());
            BoostDisplay();
            Tracking.instance.AdsRevenue("BoostIncome");
        }
    }

    private void OnDisable()
    {
        GalriTraUtils.THIS.handleReward -= handleReward;
    }
}

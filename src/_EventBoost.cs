/*
 * Runs the event's ad-funded income boost. A rewarded video adds bonus seconds up to a cap, and
 * the Boosting coroutine counts them down each second while BoostEffective reports the multiplier.
 * The ad callbacks are subscribed in OnEnable and removed in OnDisable. Initialize builds the
 * one-second wait that Boosting uses and resumes any boost left over.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class _EventBoost : MonoBehaviour
{
    public static _EventBoost instance;
    bool boosting;
    /// <summary>
    /// Stays 1 unless a boost is running, so readers can always multiply by it.
    /// </summary>
    float totalBoostEffective = 1;
    int adsBoostRemaining;
    WaitForSeconds waitForSeconds;

    [Header("Screen")]
    [SerializeField] _EventGraphic graphic;
    [SerializeField] GameObject boostBorder;
    [SerializeField] Text boostTotalLabel, boostRemaining;

    [Header("Boost")]
    [SerializeField] Text boostTimeBonus;
    [SerializeField] Text boostEffectiveBonus;
    [SerializeField] RectTransform fillBarInner, fillBarOuter;

    [Header("Configuration")]
    [SerializeField] int adsBoostBonusTime;
    [SerializeField] int adsBoostMaxDuration;
    [SerializeField] float adsBoostEffective;

    public float BoostEffective
    {
        get { return totalBoostEffective; }
    }

    public int AdsBoostRemaining
    {
        get { return adsBoostRemaining; }
        set { adsBoostRemaining = value; }
    }

    private void Awake()
    {
        instance = this;
    }

    private void OnEnable()
    {
        // Pairs with the unsubscriptions in OnDisable, so repeated enabling does not stack
        // handlers.
        GalriTraUtils.THIS.handleFalse += handleFalse;
        GalriTraUtils.THIS.handleReward += handleReward;
        // Restarts the countdown when the object comes back while a boost is still flagged.
        if (boosting)
            StartCoroutine(Boosting());
    }

    public void Initialize()
    {
        waitForSeconds = new WaitForSeconds(1);
        boostTotalLabel.text = "x" + adsBoostEffective.ToString();
        if (adsBoostRemaining > 0 && !boosting)
            StartCoroutine(Boosting());
    }

    public void AddAdsBoost()
    {
        // When a video is loaded it is shown with the boost reward id; the time is granted later
        // in handleReward.
        if(GalriTraUtils.THIS.isVideoLoaded)
            GalriTraUtils.THIS.CallShowVideoReward((int)Controller.Reward.BoostIncomeEvent);
        else
        {
            Notify.instance.ShowNotification("No video rewarded.");
            Sound.instance.Play("Notification");
        }
       
    }

    void AdsBoostPopupDisplay()
    {
        // The bonus that still fits under the cap. Example: max 14400, bonus 3600 and remaining
        // 12000 give 2400.
        int boostTime = adsBoostMaxDuration - adsBoostRemaining;
        boostTime = Mathf.Clamp(boostTime, 0, adsBoostBonusTime);
        boostTimeBonus.text = "for an additional " + Utilities.ConvertTime(boostTime);
        boostEffectiveBonus.text = "x" + adsBoostEffective.ToString() + " income";
        float previewBuffer = (adsBoostRemaining + adsBoostBonusTime);
        // The inner bar previews the time after one more video. Using the same numbers, 15600
        // clamps to 14400, so the width is the full 380.
        float innerScale = Mathf.Clamp(previewBuffer, adsBoostBonusTime, adsBoostMaxDuration) / adsBoostMaxDuration;
        Vector2 innerSize = fillBarInner.sizeDelta;
        innerSize.x = Mathf.Clamp(380 * innerScale, 25f, 380);
        fillBarInner.sizeDelta = innerSize;

        // The outer bar shows the current time, 12000/14400 or about 317 units. Both bars keep at
        // least 25 units.
        float outerScale = (adsBoostRemaining / (float)adsBoostMaxDuration);
        Vector2 outerSize = fillBarOuter.sizeDelta;
        outerSize.x = Mathf.Clamp(380 * outerScale, 25f, 380);
        fillBarOuter.sizeDelta = outerSize;
    }

    void AdsBoostRemainingDisplay()
    {
        boostRemaining.text = Utilities.ConvertTime(adsBoostRemaining);
    }

    IEnumerator Boosting()
    {
        EnableBoost(true);
        while (adsBoostRemaining > 0)
        {
            AdsBoostPopupDisplay();
            AdsBoostRemainingDisplay();
            // The counter drops before the wait, so a 3-second boost shows 3, 2 and 1, then
            // "BOOST".
            adsBoostRemaining--;
            yield return waitForSeconds;
            if (adsBoostRemaining == 0)
                boostRemaining.text = "BOOST";
        }
        EnableBoost(false);
    }

    void EnableBoost(bool value)
    {
        boosting = value;
        boostBorder.SetActive(value);
        // Turning the boost off returns the multiplier to 1.
        totalBoostEffective = value ? adsBoostEffective : 1;
    }

    public void OpenBoostPopup()
    {
        graphic.ShowPopup(true, _EventGraphic.Dialog.Boost);
    }

    public void CloseBoostPopup()
    {
        graphic.ShowPopup(false, _EventGraphic.Dialog.Boost);
    }

    void handleReward(int type)
    {
        if (type == (int)Controller.Reward.BoostIncomeEvent)
        {
            adsBoostRemaining += adsBoostBonusTime;
            // Adding time never raises the total past adsBoostMaxDuration.
            adsBoostRemaining = Mathf.Clamp(adsBoostRemaining, 0, adsBoostMaxDuration);
            AdsBoostRemainingDisplay();
            AdsBoostPopupDisplay();
            if (adsBoostRemaining > 0 && !boosting)
                StartCoroutine(Boosting());
            Tracking.instance.AdsRevenue("BoostIncomeEvent");
        }
    }

    void handleFalse()
    {
        Notify.instance.ShowNotification("No video rewarded.");
        Sound.instance.Play("Notification");

    }

    private void OnDisable()
    {
        GalriTraUtils.THIS.handleReward -= handleReward;
        GalriTraUtils.THIS.handleFalse -= handleFalse;
        
    }
}

/*
 * Manages a rewarded-video income boost: each reward of type 2 adds bonus seconds to a capped
 * pool, and a coroutine spends the pool one second at a time while BoostEffective returns the
 * configured multiplier instead of 1. The reward handlers are attached on enable and removed on
 * disable, and a boost that was running resumes when the object is enabled again. The popup's two
 * fill bars show the pool before and after one more reward.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class _Boost : MonoBehaviour
{
    [Header("Screen")]

    [SerializeField]
    private _Graphic graphic;

    [SerializeField]
    private GameObject boostBorder;

    [SerializeField]
    private Text boostTotalLabel, boostRemaining;

    [Header("Boost")]

    [SerializeField]
    private Text boostTimeBonus;

    [SerializeField]
    private Text boostEffectiveBonus;

    [SerializeField]
    private RectTransform fillBarInner, fillBarOuter;

    [Header("Configuration")]

    [SerializeField]
    private int adsBoostBonusTime;

    [SerializeField]
    private int adsBoostMaxDuration;

    [SerializeField]
    private float adsBoostEffective;

    public static _Boost instance;

    private bool boosting;
    private int adsBoostRemaining;
    /// <summary>
    /// Stays 1 while no boost runs, which makes it a neutral multiplier.
    /// </summary>
    private float totalBoostEffective = 1;
    private WaitForSeconds waitForSeconds;

    public float BoostEffective
    {
        get
        {
            return totalBoostEffective;
        }
    }

    private void Awake()
    {
        instance = this;
    }

    private void OnEnable()
    {
        GalriTraUtils.THIS.handleFalse += handleFalse;
        GalriTraUtils.THIS.handleReward += handleReward;

        if (boosting)
            StartCoroutine(Boosting());
    }

    private void Start()
    {
        waitForSeconds = new WaitForSeconds(1);

        boostTotalLabel.text = "x" + adsBoostEffective;
        AdsBoostPopupDisplay();
    }

    public void AddAdsBoost()
    {
        // Type 2 is the reward type that handleReward turns into boost time.
        if (GalriTraUtils.THIS.isVideoLoaded)
            GalriTraUtils.THIS.CallShowVideoReward(2);
        else
        {
            Notify.instance.ShowNotification("No video rewarded.");
            Sound.instance.Play("Notification");
        }
    }

    /// <summary>
    /// The text shows what one more reward would add, limited by the room left under the cap. For
    /// example, max 3600, remaining 3000 and bonus 1200 give 600. The inner bar shows the remaining
    /// time plus one reward and the outer bar shows the current remaining time; both are scaled to
    /// 380 units and never drop below 25.
    /// </summary>
    private void AdsBoostPopupDisplay()
    {
        int additionalTime = adsBoostMaxDuration - adsBoostRemaining;
        additionalTime = Mathf.Clamp(additionalTime, 0, adsBoostBonusTime);
        boostTimeBonus.text = "for an additional " + Utilities.ConvertTime(additionalTime);
        boostEffectiveBonus.text = "x" + adsBoostEffective + " income";

        float width = adsBoostRemaining + adsBoostBonusTime;
        width = Mathf.Clamp(width, adsBoostBonusTime, adsBoostMaxDuration) / adsBoostMaxDuration;

        Vector2 newWidth = fillBarInner.sizeDelta;
        newWidth.x = Mathf.Clamp(380 * width, 25, 380);
        fillBarInner.sizeDelta = newWidth;

        width = (float)adsBoostRemaining / adsBoostMaxDuration;

        newWidth = fillBarOuter.sizeDelta;
        newWidth.x = Mathf.Clamp(380 * width, 25, 380);
        fillBarOuter.sizeDelta = newWidth;
    }

    private void AdsBoostRemainingDisplay()
    {
        boostRemaining.text = Utilities.ConvertTime(adsBoostRemaining);
    }

    private IEnumerator Boosting()
    {
        EnableBoost(true);

        // The count drops before each wait, so the label shows the value at the start of that
        // second and reads BOOST once it reaches zero.
        while (adsBoostRemaining > 0)
        {
            AdsBoostPopupDisplay();
            AdsBoostRemainingDisplay();

            adsBoostRemaining--;

            yield return waitForSeconds;

            if (adsBoostRemaining == 0)
                boostRemaining.text = "BOOST";
        }

        EnableBoost(false);
    }

    private void EnableBoost(bool value)
    {
        boosting = value;
        boostBorder.SetActive(value);
        totalBoostEffective = value == false ? 1 : adsBoostEffective;
    }

    public void OpenBoostPopup()
    {
        graphic.ShowPopup(true, _Graphic.Dialog.Boost);
    }

    public void CloseBoostPopup()
    {
        graphic.ShowPopup(false, _Graphic.Dialog.Boost);
    }

    #region GalriTraUtils

    private void OnDisable()
    {
        GalriTraUtils.THIS.handleFalse -= handleFalse;
        GalriTraUtils.THIS.handleReward -= handleReward;
    }
    private void handleReward(int type)
    {
        if (type == 2)
        {
            adsBoostRemaining += adsBoostBonusTime;
            // The pool is capped at adsBoostMaxDuration, so any time past the cap is lost.
            adsBoostRemaining = Mathf.Clamp(adsBoostRemaining, 0, adsBoostMaxDuration);

            AdsBoostRemainingDisplay();
            AdsBoostPopupDisplay();

            // A second coroutine is not started while one is already running.
            if(adsBoostRemaining > 0 && boosting == false)
                StartCoroutine(Boosting());

            Tracking.instance.AdsRevenue("BoostIncomeMission");
        }
    }

    private void handleFalse()
    {
        Notify.instance.ShowNotification("No video rewarded.");
        Sound.instance.Play("Notification");

    }

    #endregion
}

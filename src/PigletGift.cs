/*
 * Shows a gift pig button now and then and pays out cash when the player opens and collects it.
 * After Initialize, a coroutine wakes every appearInterval seconds and rolls a percent chance
 * against AppearRate, then shows the pig for showDuration seconds. Clicking the pig calls
 * OpenPiggyBank, which fixes the gift amount and opens the popup. While opened is true no new pig
 * appears, until Collect or ForceClose clears it. CollectFiveTimes asks for rewarded video 4, and
 * handleReward pays five times the amount when that reward arrives while the popup is still open.
 */
using System.Collections;
using UnityEngine;

public class PigletGift : MonoBehaviour
{
    [SerializeField] private Graphic graphic;
    [SerializeField] private GUIButton pig;
    [SerializeField] private int appearInterval;
    [SerializeField] private int appearRate;
    [SerializeField] private int showDuration;
    [SerializeField] private float cashFactor;

    private double cash;
    private bool opened;

    public void Initialize()
    {
        pig.gameObject.SetActive(false);
        pig.onClicked.AddListener(OpenPiggyBank);
        GalriTraUtils.THIS.handleReward += handleReward;
        StartCoroutine(Appearing());
    }

    //  A gift pig card adds its super manager effective (percent) to the appear rate
    private int AppearRate()
    {
        if (Manager.instance.Cards.Exists(target => target.skill == Skill.GiftPigAppearRate))
            return appearRate + Manager.instance.GetSuperManagerEffective(Skill.GiftPigAppearRate);
        return appearRate;
    }

    private IEnumerator Appearing()
    {
        WaitForSeconds interval = new WaitForSeconds(appearInterval);
        while (true)
        {
            yield return interval;
            // Random.Range(0, 100) returns 0 to 99, so an AppearRate of 30 shows the pig on 30 of
            // 100 rolls, and a rate of 100 or more passes every roll.
            if (opened || Random.Range(0, 100) >= AppearRate())
                continue;

            pig.gameObject.SetActive(true);
            Sound.instance.Play("Notification");
            // An unclicked pig hides after showDuration, and the next roll then waits another full
            // interval.
            yield return new WaitForSeconds(showDuration);
            pig.gameObject.SetActive(false);
        }
    }

    public void OpenPiggyBank()
    {
        pig.gameObject.SetActive(false);
        opened = true;
        // The amount is fixed when the popup opens, so Collect pays this value even if instant
        // cash changes in the meantime.
        cash = Controller.instance.GetInstantCash() * cashFactor;
        graphic.CashPiggyBankDisplay(cash);
        graphic.ShowPopup(true, Graphic.Dialog.PiggyBank);
        Sound.instance.Play("Popup");
    }

    public void Collect()
    {
        Controller.instance.SetCash(cash);
        Notify.instance.ShowNotification("Received " + Utilities.ConvertCash(cash) + " cash");
        ForceClose();
        Sound.instance.Play("Collect");
    }

    public void CollectFiveTimes()
    {
        if (GalriTraUtils.THIS.isVideoLoaded)
            GalriTraUtils.THIS.CallShowVideoReward(4);
        else
        {
            Notify.instance.ShowNotification("No video rewarded.");
            Sound.instance.Play("Notification");
        }
    }

    public void ForceClose()
    {
        opened = false;
        cash = 0;
        graphic.ShowPopup(false, Graphic.Dialog.PiggyBank);
    }

    private void handleReward(int type)
    {
        if (type == 4 && opened)
        {
            // Example: a gift of 2000 becomes 10000 before Collect pays it, and ForceClose then
            // resets it to 0.
            cash *= 5;
            Collect();
            Tracking.instance.AdsRevenue("PiggyBank");
        }
    }

    private void OnDisable()
    {
        // The handler is only added in Initialize, so enabling the object again does not subscribe
        // it again.
        GalriTraUtils.THIS.handleReward -= handleReward;
    }
}

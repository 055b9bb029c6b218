using System.Collections;
using UnityEngine;

public class Recollect : MonoBehaviour
{
    [SerializeField] private float delay;
    [SerializeField] private int minOfflineTime;
    [SerializeField] private Graphic graphic;
    [SerializeField] private _CollectGift collectGift;

    private double cash;

    private void OnEnable()
    {
        GalriTraUtils.THIS.handleReward += handleReward;
    }

    private void OnDisable()
    {
        GalriTraUtils.THIS.handleReward -= handleReward;
    }

    public void Initialize(int time, double cash)
    {
        if (time < minOfflineTime || cash <= 0)
            return;

        this.cash = cash;
        StartCoroutine(Show());
    }

    private IEnumerator Show()
    {
        yield return new WaitForSeconds(delay);

        graphic.RecollectDisplay(cash);
        graphic.ShowPopup(true, Graphic.Dialog.Recollect);
    }

    public void WatchAdsToRecollect()
    {
        if (GalriTraUtils.THIS.isVideoLoaded)
            GalriTraUtils.THIS.CallShowVideoReward(23);
        else
        {
            Notify.instance.ShowNotification("No video rewarded.");
            Sound.instance.Play("Notification");
        }
    }

    public void Close()
    {
        cash = 0;
        graphic.ShowPopup(false, Graphic.Dialog.Recollect);
    }

    private void handleReward(int type)
    {
        if (type != 23 || cash <= 0)
            return;

        collectGift.Collect(cash, null);
        Tracking.instance.AdsRevenue("Recollect");
        Sound.instance.Play("Collect");
        Close();
    }
}

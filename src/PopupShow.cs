/*
 * Picks in-app pack offers and sells them. CloseOfflinePopup counts a session and, when no pack
 * popup is open, stores in shown the index of the first pack whose condition in Offer holds.
 * BuyPack checks the connection, buys that pack's product and, on success, saves it as bought,
 * grants super cash and the pack's boost or gacha boxes, and closes the popup. ClosePopup sets
 * shown back to -1, so a later CloseOfflinePopup can offer again.
 */
using System;
using UnityEngine;

public class PopupShow : MonoBehaviour
{
    [SerializeField] private Graphic graphic;
    [SerializeField] private Network network;
    [SerializeField] private Gacha gacha;
    [SerializeField] private Boost boost;
    [SerializeField] private int onOfflineTime;
    [SerializeField] private int starterPackSessions;
    [SerializeField] private int offlinePackSessions;
    [SerializeField] private int expertPackHires;
    [SerializeField] private Pack[] packs;

    public bool bougthChest;

    /// <summary>
    /// -1 means no pack popup is open; any other value is an index into packs.
    /// </summary>
    private int shown = -1;

    //  Offered in this order; superCash and boost are what a pack gives (boost: forever income or offline income multiplier)
    [Serializable]
    public struct Pack
    {
        public Graphic.Dialog dialog;
        public int productIndex;
        public int superCash;
        public int boost;
    }

    private bool Offer(Graphic.Dialog dialog)
    {
        switch (dialog)
        {
            case Graphic.Dialog.OnOfflinePack: return Controller.instance.GetLastOfflineTime() >= onOfflineTime;
            case Graphic.Dialog.StarterPack: return PopupData.instance.sessionCount >= starterPackSessions;
            case Graphic.Dialog.ExpertPack1: return PopupData.instance.hiredManagerByAds >= expertPackHires;
            case Graphic.Dialog.ExpertPack2: return bougthChest;
            case Graphic.Dialog.OfflinePack: return PopupData.instance.sessionCount >= offlinePackSessions;
        }
        // A dialog without a case here is never offered.
        return false;
    }

    //  After the offline income popup (or instead of it) one pack offer not bought yet shows
    public void CloseOfflinePopup()
    {
        // The session count rises on every call, even when a popup is already open and nothing new
        // is offered.
        PopupData.instance.sessionCount++;
        if (shown >= 0)
            return;

        // FindIndex returns -1 when every pack is bought or no condition holds, so no popup opens.
        shown = Array.FindIndex(packs, target => !PopupData.instance.IsBought(target.productIndex) && Offer(target.dialog));
        if (shown >= 0)
            graphic.ShowPopup(true, packs[shown].dialog);
    }

    public void BuyPack()
    {
        // Requires shown >= 0. The struct is copied here, so the purchase callback grants this
        // pack even after ClosePopup resets shown.
        Pack pack = packs[shown];
        network.CheckInternetConnection(() =>
        {
            InAppPurchase.instance.BuyProduct(pack.productIndex, () =>
            {
                PopupData.instance.SetBought(pack.productIndex);
                Controller.instance.SetSuperCash(pack.superCash);
                switch (pack.dialog)
                {
                    // StarterPack sets a forever boost and both offline packs an idle cash boost;
                    // the expert packs grant gacha boxes below instead.
                    case Graphic.Dialog.StarterPack: boost.ForeverBoost = pack.boost; break;
                    case Graphic.Dialog.OfflinePack:
                    case Graphic.Dialog.OnOfflinePack: boost.IdleCashBoost = pack.boost; break;
                }
                ClosePopup();
                if (pack.dialog == Graphic.Dialog.ExpertPack1) gacha.BuyBox(2);
                if (pack.dialog == Graphic.Dialog.ExpertPack2) gacha.BuyBox(3);
                Notify.instance.ShowNotification("Purchase Complete.");
                Sound.instance.Play("Purchased");
                Tracking.instance.IAP(pack.dialog.ToString());
            });
        });
    }

    public void ClosePopup()
    {
        if (shown < 0)
            return;

        graphic.ShowPopup(false, packs[shown].dialog);
        shown = -1;
    }
}

/*
 * Blocks a mine area until it is unlocked. Paying cash starts a timed process that ticks each
 * second; a rewarded video shortens it, and time spent away is taken off through Return. Paying
 * super cash after a confirmation finishes it at once. Finish sets the flags and calls
 * Controller.UnlockFence.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;

public class Fence : MonoBehaviour
{
    [Serializable]
    public struct Properties
    {
        public double cashPrice;
        public int superCashPrice;
        public int duration;
        public int remaining;
        public int reduced;
        public bool process;
        public bool locked;
        public bool unlock;
    }

    /// <summary>
    /// This is set from outside through CanUnlock, and UnlockWithCash relies on it rather than
    /// reading the cash itself.
    /// </summary>
    private bool canUnlock;
    private Controller controller;
    private Properties properties;
    private WaitForSeconds waitForSeconds = new WaitForSeconds(1);

    [SerializeField]
    private GUIButton unlockButton;

    [SerializeField]
    private GameObject lockedGroup, processGroup;

    [SerializeField]
    private TextMeshPro cashPriceLabel, superCashPriceLabel, timerLabel;

    public Properties Property
    {
        get { return properties; }
        set { properties = value; }
    }

    private void Start()
    {
        GalriTraUtils.THIS.handleReward += handleReward;
    }

    private void OnDisable()
    {
        GalriTraUtils.THIS.handleReward -= handleReward;
    }

    public void Initialize(Controller controller)
    {
        this.controller = controller;

        cashPriceLabel.text = Utilities.ConvertCash(properties.cashPrice);
        superCashPriceLabel.text = properties.superCashPrice.ToString();
        // The process flag picks which group is visible and whether the countdown runs.
        lockedGroup.SetActive(!properties.process);
        processGroup.SetActive(properties.process);

        if (properties.process)
            StartCoroutine(Process());
    }

    public void CanUnlock(bool value)
    {
        canUnlock = value;
        unlockButton.Interactable(value);
    }

    public void Return(int secondsAway)
    {
        // Only a running process loses time, and it never goes below zero.
        if (properties.process)
            properties.remaining = Mathf.Max(properties.remaining - secondsAway, 0);
    }

    public void UnlockWithCash()
    {
        if (!canUnlock)
        {
            Notify.instance.ShowNotification("Not enough cash.");
            Sound.instance.Play("Notification");
            return;
        }

        // This is cleared so a second tap cannot pay twice. Initialize is then called again to
        // switch groups and start the countdown.
        canUnlock = false;
        properties.process = true;
        controller.SetCash(-properties.cashPrice);
        Initialize(controller);
        Sound.instance.Play("Upgrade");
    }

    public void UnlockWithSuperCash()
    {
        if (controller.GetSuperCash < properties.superCashPrice)
        {
            Notify.instance.ShowNotification("Not enough super cash.");
            Sound.instance.Play("Notification");
            return;
        }

        Confirm.instance.ShowConfirm(() =>
        {
            // Super cash is charged only when the player confirms.
            controller.SetSuperCash(-properties.superCashPrice);
            Finish();
        }, "Do you want to open the fence for <color=#5CEC1FFF>" + properties.superCashPrice +
            "</color> super cash?");
    }

    public void WatchAdsToReduceTime()
    {
        // Videos are offered only while the process runs.
        if (properties.process && GalriTraUtils.THIS.isVideoLoaded)
            GalriTraUtils.THIS.CallShowVideoReward(24);
        else
        {
            Notify.instance.ShowNotification("No video rewarded.");
            Sound.instance.Play("Notification");
        }
    }

    private void handleReward(int type)
    {
        // Type 24 is the code WatchAdsToReduceTime passes. One video removes the reduced seconds,
        // so 600 left with reduced 300 leaves 300.
        if (type != 24 || !properties.process)
            return;

        properties.remaining = Mathf.Max(properties.remaining - properties.reduced, 0);
        Tracking.instance.AdsRevenue("ReduceFenceTime");
    }

    private IEnumerator Process()
    {
        // Controller.UnlockFence must not run while Controller is still loading.
        yield return null;

        while (properties.remaining > 0)
        {
            timerLabel.text = Utilities.ConvertTime(properties.remaining);
            yield return waitForSeconds;
            properties.remaining--;
        }

        Finish();
    }

    private void Finish()
    {
        // The flags leave the fence unlocked and not in process, which is the state Initialize
        // reads.
        properties.remaining = 0;
        properties.process = false;
        properties.locked = false;
        properties.unlock = true;
        timerLabel.text = string.Empty;
        controller.UnlockFence();
    }
}

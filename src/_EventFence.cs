/*
 * Runs a fence that opens in two stages: paying cash starts a timed process, and the fence opens
 * when the timer reaches zero or when super cash is paid to skip the rest. All state lives in the
 * Properties struct, so Initialize must follow any change made through Property to redraw the
 * groups and resume the countdown. While the process runs, Countdown ticks once a second and
 * reprices the skip from the seconds left, and Return subtracts time spent away. Both endings go
 * through Open, which sets the flags and notifies _Events.
 */
using System.Collections;
using UnityEngine;
using TMPro;

public class _EventFence : MonoBehaviour
{
    [System.Serializable]
    public struct Properties
    {
        public double cashPrice;
        public int superCashPrice;
        public int remaining;
        public int reduced;         // Seconds of the timer that one super cash takes off
        public bool process;
        public bool locked;
        public bool unlock;
    }

    private bool               canUnlock;
    private Properties         properties;
    private Coroutine          countdown;
    private WaitForSeconds     waitForSeconds;

    [SerializeField] GUIButton    unlockButton = null;
    [SerializeField] GUIButton    superCashButton = null;
    [SerializeField] GameObject   lockedGroup = null;
    [SerializeField] GameObject   processGroup = null;
    [SerializeField] TextMeshPro  cashPriceLabel = null;
    [SerializeField] TextMeshPro  superCashPriceLabel = null;
    [SerializeField] TextMeshPro  timerLabel = null;

    /// <summary>
    /// The getter returns a copy of the struct, so changes only take effect when the value is
    /// assigned back.
    /// </summary>
    public Properties Property { get { return properties; } set { properties = value; } }

    private void Awake()
    {
        waitForSeconds = new WaitForSeconds(1f);

        unlockButton.onClicked.AddListener(UnlockWithCash);
        superCashButton.onClicked.AddListener(UnlockWithSuperCash);
    }

    public void Initialize()
    {
        cashPriceLabel.text = Utilities.ConvertCash(properties.cashPrice);

        lockedGroup.SetActive(!properties.process);
        processGroup.SetActive(properties.process);

        // The null check keeps a repeated Initialize from starting a second countdown on the same
        // state.
        if (properties.process && countdown == null) countdown = StartCoroutine(Countdown());
    }

    public void CanUnlock(bool value)
    {
        canUnlock = value;
        unlockButton.Interactable(value);
    }

    public void UnlockWithCash()
    {
        if (!canUnlock || properties.process || !properties.locked) return;

        properties.process = true;
        _Events.instance.SetCash(-properties.cashPrice);

        Initialize();

        Sound.instance.Play("Upgrade");
    }

    public void UnlockWithSuperCash()
    {
        if (!properties.process) return;

        Database.Data data = Database.instance.GetData;

        if (data.superCash < properties.superCashPrice)
        {
            Notify.instance.ShowNotification("Not enough super cash.");
            Sound.instance.Play("Notification");
            return;
        }

        data.superCash -= properties.superCashPrice;
        Database.instance.SetData(data);

        // Stopping the coroutine first keeps its loop from reaching Open a second time later.
        StopCoroutine(countdown);
        Open();
    }

    // Seconds spent away while the timer runs
    public void Return(int time)
    {
        if (!properties.process || properties.unlock) return;

        // The value is clamped at zero. For example, remaining 100 with time 250 gives 0, and the
        // running loop then exits and opens the fence.
        properties.remaining = Mathf.Max(properties.remaining - time, 0);
    }

    private IEnumerator Countdown()
    {
        while (properties.remaining > 0)
        {
            // The skip price is the remaining seconds divided by reduced, rounded up. For example,
            // 125 seconds with reduced 60 gives 2.08, so the price is 3.
            properties.superCashPrice = Mathf.CeilToInt(properties.remaining / (float)properties.reduced);
            superCashPriceLabel.text = properties.superCashPrice.ToString();
            timerLabel.text = Utilities.ConvertTime(properties.remaining);

            yield return waitForSeconds;

            // This check is needed because Return may already have cut remaining to zero during
            // the wait.
            if (properties.remaining > 0) properties.remaining--;
        }

        Open();
    }

    private void Open()
    {
        countdown = null;
        properties.process = false;
        properties.locked = false;
        properties.unlock = true;

        _Events.instance.UnlockFence();
    }
}

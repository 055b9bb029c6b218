/*
 * Drives the event screen's UI by writing values from other scripts into Inspector-wired Text,
 * Image, Button and GameObject references, grouped in serializable structs. Most methods only
 * format and assign. The exceptions are the level-bar widths and the step-handle slot, which are
 * computed here. ShowPopup and the Escape handling in Update share the popupIsShow and exitIsShow
 * flags and switch flyCam.CanDrag off while a popup is up. Awake hooks the Sound mute callbacks.
 * OnEnable and OnDisable pair the subscribe and unsubscribe of the GalriTraUtils.THIS handlers
 * that answer SupportUsAds' reward request of type 5.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds no game data of its own apart from two flags; every reference comes from the Inspector,
/// and an unassigned one throws a NullReferenceException the first time a method touches it.
/// </summary>
public class _EventGraphic : MonoBehaviour
{
    /// <summary>
    /// Texts that stay on the main HUD: total cash, per-second idle cash, and a "left/right"
    /// counter.
    /// </summary>
    [Serializable]
    public struct MainScreen
    {
        public Text cash;
        public Text idleCash;
        public Text condition;
    }

    /// <summary>
    /// Root objects that are shown and hidden with SetActive. The overlay is the shared backdrop
    /// raised with any dialog. quitPopup has no Dialog value and is switched only by Update and
    /// QuitCancel.
    /// </summary>
    [Serializable]
    public struct Popup
    {
        public GameObject overlay;
        //Exit
        public GameObject exitPopup;
        //Quit
        public GameObject quitPopup;
        //Boost
        public GameObject boostPopup;
        //Collect
        public GameObject collectPopup;
        //Setting
        public GameObject settingPopup;
        //Manager
        public GameObject managerPopup;
        //Overview
        public GameObject overviewPopup;
        //Elevator
        public GameObject elevatorPopup;
        //Complete
        public GameObject completePopup;
        //MineShaft
        public GameObject mineShaftPopup;
        //Warehouse
        public GameObject warehousePopup;
        //Recollect
        public GameObject recollectPopup;
    }

    /// <summary>
    /// Picks which Popup root ShowPopup toggles, one field per value; Exit maps to exitPopup, not
    /// quitPopup.
    /// </summary>
    public enum Dialog
    {
        Exit,
        Boost,
        Setting,
        Manager,
        Collect,
        Elevator,
        Overview,
        Complete,
        Warehouse,
        MineShaft,
        Recollect
    }

    /// <summary>
    /// A channel reported as muted gets the disableButton sprite and an "OFF" label; otherwise it
    /// gets normalButton and "ON".
    /// </summary>
    [Serializable]
    public struct SettingPopup
    {
        public Text musicLabel;
        public Text soundLabel;
        public Image musicIcon;
        public Image soundIcon;
        public Sprite normalButton;
        public Sprite disableButton;
    }

    /// <summary>
    /// The two buttons are swapped by DoubleIdleCashRewardedDisplay and
    /// DoubleIdleCashRefreshDisplay, and each of those leaves exactly one of them active.
    /// </summary>
    [Serializable]
    public struct CollectPopup
    {
        public Text offlineCash;
        public Text offlineTime;
        public Text doubleOfflineCash;
        public GameObject claimButton;
        public GameObject doubleButton;
    }

    [Serializable]
    public struct RecollectPopup
    {
        public Text offlineCash;
        public Text storageCash;
    }

    /// <summary>
    /// levelSlideInner and levelSlideOuter are the two progress-bar widths set by
    /// LevelSlideDisplay. The children of upgradeSteps are the slots that upgradeHandle is
    /// re-parented into by UpgradeStepDisplay.
    /// </summary>
    [Serializable]
    public struct MineShaftPopup
    {
        [Header("Infomation")]
        public Text level;
        public Text nextBoostAtLevel;
        public RectTransform levelSlideInner;
        public RectTransform levelSlideOuter;
        [Header("Properties")]
        public Text totalExtraction;
        public Text bonusTotalExtraction;
        public Text miners;
        public Text bonusMiners;
        public Text walkingSpeed;
        public Text bonusWalkingSpeed;
        public Text miningSpeed;
        public Text bonusMiningSpeed;
        public Text workerCapacity;
        public Text bonusWorkerCapacity;
        [Header("Features")]
        public Text upgradePrice;
        public Text upgradeLevel;
        public Button upgradeButton;
        public RectTransform upgradeSteps;
        public RectTransform upgradeHandle;
    }

    /// <summary>
    /// Has the same Information and Features layout as the mine shaft panel, so the Position-keyed
    /// methods treat all three panels alike.
    /// </summary>
    [Serializable]
    public struct ElevatorPopup
    {
        [Header("Infomation")]
        public Text level;
        public Text nextBoostAtLevel;
        public RectTransform levelSlideInner;
        public RectTransform levelSlideOuter;
        [Header("Properties")]
        public Text movementSpeed;
        public Text bonusMovementSpeed;
        public Text load;
        public Text bonusLoad;
        public Text loadingSpeed;
        public Text bonusLoadingSpeed;
        public Text totalTransportation;
        public Text bonusTotalTransportation;
        [Header("Features")]
        public Text upgradePrice;
        public Text upgradeLevel;
        public Button upgradeButton;
        public RectTransform upgradeSteps;
        public RectTransform upgradeHandle;
    }

    /// <summary>
    /// Matches the other two panels except for its property texts, which only
    /// WarehousePropertiesDisplay fills.
    /// </summary>
    [Serializable]
    public struct WarehousePopup
    {
        [Header("Infomation")]
        public Text level;
        public Text nextBoostAtLevel;
        public RectTransform levelSlideInner;
        public RectTransform levelSlideOuter;
        [Header("Properties")]
        public Text totalTransportation;
        public Text bonusTotalTransportation;
        public Text transporter;
        public Text bonusTransporter;
        public Text walkingSpeed;
        public Text bonusWalkingSpeed;
        public Text loadPerTransporter;
        public Text bonusloadPerTransporter;
        public Text loadingSpeed;
        public Text bonusLoadingSpeed;
        [Header("Features")]
        public Text upgradePrice;
        public Text upgradeLevel;
        public Button upgradeButton;
        public RectTransform upgradeSteps;
        public RectTransform upgradeHandle;
    }

    [Serializable]
    public struct CompletePopup
    {
        public Text bonusPointLabel;
        public Text totalPointLabel;
    }

    /// <summary>
    /// Set when Escape raises the quit prompt, so further presses neither reopen it nor replay the
    /// sound; only QuitCancel clears it.
    /// </summary>
    private bool exitIsShow;
    /// <summary>
    /// Mirrors the last value passed to ShowPopup; Escape uses it to choose between closing popups
    /// and opening the quit prompt.
    /// </summary>
    private bool popupIsShow;

    [SerializeField]
    private FlyCam flyCam;
    [SerializeField]
    private Popup popup;
    [SerializeField]
    private MainScreen mainScreen;
    [SerializeField]
    private CollectPopup collectPopup;
    [SerializeField]
    private SettingPopup settingPopup;
    [SerializeField]
    private CompletePopup completePopup;
    [SerializeField]
    private ElevatorPopup elevatorPopup;
    [SerializeField]
    private RecollectPopup recollectPopup;
    [SerializeField]
    private MineShaftPopup mineShaftPopup;
    [SerializeField]
    private WarehousePopup warehousePopup;

    /// <summary>
    /// Plain assignment replaces any callback already on the Sound singleton, so this component
    /// becomes the only mute listener. Sound.instance must already exist when this Awake runs.
    /// </summary>
    private void Awake()
    {
        Sound.instance.onMuteMusic = MusicButtonDisplay;
        Sound.instance.onMuteSound = SoundButtonDisplay;
    }

    /// <summary>
    /// The += here is undone by the -= in OnDisable, so disabling and re-enabling the component
    /// does not stack duplicate handlers.
    /// </summary>
    private void OnEnable()
    {
        GalriTraUtils.THIS.handleFalse += handleFalse;
        GalriTraUtils.THIS.handleReward += handleReward;
    }

    /// <summary>
    /// The total is wrapped in a Unity rich-text color tag, so only the number is tinted while the
    /// label text keeps its normal color.
    /// </summary>
    public void CompleteDisplay(int bonusPoint, int totalPoint)
    {
        //Eventpoint
        completePopup.bonusPointLabel.text = bonusPoint.ToString();
        completePopup.totalPointLabel.text = "Total Event Points:  <color=#F1FF00FF>" + totalPoint.ToString() + "</color>";
    }

    /// <summary>
    /// Both labels receive the same formatted amount.
    /// </summary>
    public void RecollectDisplay(double leftCash)
    {
        recollectPopup.offlineCash.text = Utilities.ConvertCash(leftCash);
        recollectPopup.storageCash.text = Utilities.ConvertCash(leftCash);
    }

    /// <summary>
    /// After a successful double reward, only the plain claim button remains.
    /// </summary>
    public void DoubleIdleCashRewardedDisplay()
    {
        collectPopup.claimButton.SetActive(true);
        collectPopup.doubleButton.SetActive(false);
    }

    /// <summary>
    /// Resets the collect popup so the double button is offered again and the claim button is
    /// hidden.
    /// </summary>
    public void DoubleIdleCashRefreshDisplay()
    {
        collectPopup.claimButton.SetActive(false);
        collectPopup.doubleButton.SetActive(true);
    }

    /// <summary>
    /// The doubled figure is computed here; for example, 1500 is shown as ConvertCash(1500) and
    /// ConvertCash(3000).
    /// </summary>
    public void OfflineCashDisplay(double offlineCash)
    {
        collectPopup.offlineCash.text = Utilities.ConvertCash(offlineCash);
        collectPopup.doubleOfflineCash.text = Utilities.ConvertCash(offlineCash * 2);
    }

    /// <summary>
    /// All formatting of the duration is left to Utilities.ConvertTime.
    /// </summary>
    public void OfflineTimeDisplay(int offlineTime)
    {
        collectPopup.offlineTime.text = Utilities.ConvertTime(offlineTime);
    }

    /// <summary>
    /// When a video is loaded, this requests reward type 5 and returns. The thank-you message comes
    /// later through handleReward(5). Otherwise the player is told at once, with the notification
    /// sound.
    /// </summary>
    public void SupportUsAds()
    {
        if(GalriTraUtils.THIS.isVideoLoaded)
        {
            GalriTraUtils.THIS.CallShowVideoReward (5);
            return;
        }
        Notify.instance.ShowNotification("No video rewarded.");
        Sound.instance.Play("Notification");
    }

    public void CashDisplay(double cash)
    {
        mainScreen.cash.text = Utilities.ConvertCash(cash);
    }

    /// <summary>
    /// Same formatting as the cash label, with a per-second suffix.
    /// </summary>
    public void IdleCashDisplay(double idleCash)
    {
        mainScreen.idleCash.text = Utilities.ConvertCash(idleCash) + "/s";
    }

    /// <summary>
    /// For example, left 3 and right 10 display as "3/10".
    /// </summary>
    public void ConditionDisplay(int left, int right)
    {
        mainScreen.condition.text = left.ToString() + "/" + right.ToString();
    }

    /// <summary>
    /// Each guard calls SetActive only when activeInHierarchy differs from the requested value. An
    /// object under an inactive parent counts as hidden and is set active again. The overlay
    /// follows value for every dialog, so hiding any one dialog also drops the backdrop.
    /// </summary>
    public void ShowPopup(bool value, Dialog dialog)
    {
        if (value && !popup.overlay.activeInHierarchy || !value && popup.overlay.activeInHierarchy)
        { popup.overlay.SetActive(value); }
        switch (dialog)
        {
            case Dialog.Exit:
                if (value && !popup.exitPopup.activeInHierarchy || !value && popup.exitPopup.activeInHierarchy)
                { popup.exitPopup.SetActive(value); }
                break;
            case Dialog.Boost:
                if (value && !popup.boostPopup.activeInHierarchy || !value && popup.boostPopup.activeInHierarchy)
                { popup.boostPopup.SetActive(value); }
                break;
            case Dialog.Setting:
                if (value && !popup.settingPopup.activeInHierarchy || !value && popup.settingPopup.activeInHierarchy)
                { popup.settingPopup.SetActive(value); }
                break;
            case Dialog.Manager:
                if (value && !popup.managerPopup.activeInHierarchy || !value && popup.managerPopup.activeInHierarchy)
                { popup.managerPopup.SetActive(value); }
                break;
            case Dialog.Collect:
                if (value && !popup.collectPopup.activeInHierarchy || !value && popup.collectPopup.activeInHierarchy)
                { popup.collectPopup.SetActive(value); }
                break;
            case Dialog.Elevator:
                if (value && !popup.elevatorPopup.activeInHierarchy || !value && popup.elevatorPopup.activeInHierarchy)
                { popup.elevatorPopup.SetActive(value); }
                break;
            case Dialog.Overview:
                if (value && !popup.overviewPopup.activeInHierarchy || !value && popup.overviewPopup.activeInHierarchy)
                { popup.overviewPopup.SetActive(value); }
                break;
            case Dialog.Complete:
                if (value && !popup.completePopup.activeInHierarchy || !value && popup.completePopup.activeInHierarchy)
                { popup.completePopup.SetActive(value); }
                break;
            case Dialog.Warehouse:
                if (value && !popup.warehousePopup.activeInHierarchy || !value && popup.warehousePopup.activeInHierarchy)
                { popup.warehousePopup.SetActive(value); }
                break;
            case Dialog.MineShaft:
                if (value && !popup.mineShaftPopup.activeInHierarchy || !value && popup.mineShaftPopup.activeInHierarchy)
                { popup.mineShaftPopup.SetActive(value); }
                break;
            case Dialog.Recollect:
                if (value && !popup.recollectPopup.activeInHierarchy || !value && popup.recollectPopup.activeInHierarchy)
                { popup.recollectPopup.SetActive(value); }
                break;
        }
        // Runs for every dialog value: dragging is blocked while something is shown, and the flag
        // records the last request.
        flyCam.CanDrag = !value;
        popupIsShow = value;
    }

    /// <summary>
    /// Called by Sound through onMuteMusic. A true value shows "MUSIC OFF" with the disabled
    /// sprite.
    /// </summary>
    public void MusicButtonDisplay(bool value)
    {
        settingPopup.musicLabel.text = value ? "MUSIC OFF" : "MUSIC ON";
        settingPopup.musicIcon.sprite = value ? settingPopup.disableButton : settingPopup.normalButton;
    }

    /// <summary>
    /// The sound-effects counterpart of MusicButtonDisplay, fed through onMuteSound with the same
    /// true means OFF mapping.
    /// </summary>
    public void SoundButtonDisplay(bool value)
    {
        settingPopup.soundLabel.text = value ? "SOUND OFF" : "SOUND ON";
        settingPopup.soundIcon.sprite = value ? settingPopup.disableButton : settingPopup.normalButton;
    }

    /// <summary>
    /// Only the three listed Position values have a panel; any other value changes nothing.
    /// </summary>
    public void LevelDisplay(int level, Position position)
    {
        switch (position)
        {
            case Position.MineShaft:
                mineShaftPopup.level.text = "Level " + level.ToString();
                break;
            case Position.Elevator:
                elevatorPopup.level.text = "Level " + level.ToString();
                break;
            case Position.Warehouse:
                warehousePopup.level.text = "Level " + level.ToString();
                break;
        }
    }

    /// <summary>
    /// For example, nextLevel 25, currentLevel 18 and maxLevel 400 give "Next boost at level 25".
    /// When currentLevel equals maxLevel, the maxed text replaces it.
    /// </summary>
    public void NextBoostAtLevelDisplay(int nextLevel, int currentLevel, int maxLevel, Position position)
    {
        switch (position)
        {
            case Position.MineShaft:
                mineShaftPopup.nextBoostAtLevel.text = currentLevel != maxLevel ? "Next boost at level " + nextLevel.ToString() : "Boost Maximium";
                break;
            case Position.Elevator:
                elevatorPopup.nextBoostAtLevel.text = currentLevel != maxLevel ? "Next boost at level " + nextLevel.ToString() : "Boost Maximium";
                break;
            case Position.Warehouse:
                warehousePopup.nextBoostAtLevel.text = currentLevel != maxLevel ? "Next boost at level " + nextLevel.ToString() : "Boost Maximium";
                break;
        }
    }

    /// <summary>
    /// Both bars measure progress from last to next on a 300-wide track. The outer bar shows the
    /// current level, and the inner bar previews current plus step. For example, last 10, next 25,
    /// current 13 and step 5 give inner (18-10)/15*300 = 160 and outer (13-10)/15*300 = 60.
    /// </summary>
    public void LevelSlideDisplay(int current, int next, int last, int step, Position position)
    {
        switch (position)
        {
            case Position.MineShaft:
                // int.MaxValue as next marks that there is no further target, so both bars are
                // drawn full.
                if (next == int.MaxValue)
                {
                    mineShaftPopup.levelSlideInner.sizeDelta = new Vector2(300.0f, mineShaftPopup.levelSlideInner.sizeDelta.y);
                    mineShaftPopup.levelSlideOuter.sizeDelta = new Vector2(300.0f, mineShaftPopup.levelSlideOuter.sizeDelta.y);
                }
                else
                {
                    Vector2 innerSize = mineShaftPopup.levelSlideInner.sizeDelta;
                    // Multiplying by 1.0f first makes the division floating-point; in integer
                    // division every partial fraction would truncate to 0.
                    innerSize.x = (current + step - last) * 1.0f / (next - last) * 300.0f;
                    // The clamp keeps a minimum visible width of 36 even at zero progress, and
                    // caps a preview that passes next at the full 300.
                    innerSize.x = Mathf.Clamp(innerSize.x, 36.0f, 300.0f);
                    mineShaftPopup.levelSlideInner.sizeDelta = innerSize;
                    Vector2 outerSize = mineShaftPopup.levelSlideOuter.sizeDelta;
                    // Without step added, this width is never wider than the inner bar for a
                    // positive step.
                    outerSize.x = (current - last) * 1.0f / (next - last) * 300.0f;
                    outerSize.x = Mathf.Clamp(outerSize.x, 36.0f, 300.0f);
                    mineShaftPopup.levelSlideOuter.sizeDelta = outerSize;
                }
                break;
            // Same sentinel check and formula as the MineShaft case, applied to the elevator bars.
            case Position.Elevator:
                if (next == int.MaxValue)
                {
                    elevatorPopup.levelSlideInner.sizeDelta = new Vector2(300.0f, elevatorPopup.levelSlideInner.sizeDelta.y);
                    elevatorPopup.levelSlideOuter.sizeDelta = new Vector2(300.0f, elevatorPopup.levelSlideOuter.sizeDelta.y);
                }
                else
                {
                    Vector2 innerSize = elevatorPopup.levelSlideInner.sizeDelta;
                    innerSize.x = (current + step - last) * 1.0f / (next - last) * 300.0f;
                    innerSize.x = Mathf.Clamp(innerSize.x, 36.0f, 300.0f);
                    elevatorPopup.levelSlideInner.sizeDelta = innerSize;
                    Vector2 outerSize = elevatorPopup.levelSlideOuter.sizeDelta;
                    outerSize.x = (current - last) * 1.0f / (next - last) * 300.0f;
                    outerSize.x = Mathf.Clamp(outerSize.x, 36.0f, 300.0f);
                    elevatorPopup.levelSlideOuter.sizeDelta = outerSize;
                }
                break;
            // Same sentinel check and formula again, for the warehouse bars.
            case Position.Warehouse:
                if (next == int.MaxValue)
                {
                    warehousePopup.levelSlideInner.sizeDelta = new Vector2(300.0f, warehousePopup.levelSlideInner.sizeDelta.y);
                    warehousePopup.levelSlideOuter.sizeDelta = new Vector2(300.0f, warehousePopup.levelSlideOuter.sizeDelta.y);
                }
                else
                {
                    Vector2 innerSize = warehousePopup.levelSlideInner.sizeDelta;
                    innerSize.x = (current + step - last) * 1.0f / (next - last) * 300.0f;
                    innerSize.x = Mathf.Clamp(innerSize.x, 36.0f, 300.0f);
                    warehousePopup.levelSlideInner.sizeDelta = innerSize;
                    Vector2 outerSize = warehousePopup.levelSlideOuter.sizeDelta;
                    outerSize.x = (current - last) * 1.0f / (next - last) * 300.0f;
                    outerSize.x = Mathf.Clamp(outerSize.x, 36.0f, 300.0f);
                    warehousePopup.levelSlideOuter.sizeDelta = outerSize;
                }
                break;
        }
    }

    /// <summary>
    /// The price arrives already formatted by the caller and is shown verbatim.
    /// </summary>
    public void UpgradePriceDisplay(string price, Position position)
    {
        switch(position)
        {
            case Position.MineShaft:
                mineShaftPopup.upgradePrice.text = price;
                break;
            case Position.Elevator:
                elevatorPopup.upgradePrice.text = price;
                break;
            case Position.Warehouse:
                warehousePopup.upgradePrice.text = price;
                break;
        }
       
    }

    /// <summary>
    /// Setting interactable to false greys the button out and blocks clicks without hiding it.
    /// </summary>
    public void UpgradeButtonDisplay(bool upgrade, Position position)
    {
        switch (position)
        {
            case Position.MineShaft:
                mineShaftPopup.upgradeButton.interactable = upgrade;
                break;
            case Position.Elevator:
                elevatorPopup.upgradeButton.interactable = upgrade;
                break;
            case Position.Warehouse:
                warehousePopup.upgradeButton.interactable = upgrade;
                break;
        }

    }

    /// <summary>
    /// For example, level 10 displays as "x10 Level".
    /// </summary>
    public void UpgradeLevelDisplay(int level, Position position)
    {
        switch (position)
        {
            case Position.MineShaft:
                mineShaftPopup.upgradeLevel.text = "x" + level.ToString() + " Level";
                break;
            case Position.Elevator:
                elevatorPopup.upgradeLevel.text = "x" + level.ToString() + " Level";
                break;
            case Position.Warehouse:
                warehousePopup.upgradeLevel.text = "x" + level.ToString() + " Level";
                break;
        }
    }

    public void UpgradeStepDisplay(int step, Position position)
    {
        // Maps step 1 to child 0, 10 to child 1 and 50 to child 2; any other value goes to child
        // 3. Each upgradeSteps therefore needs at least four children, or GetChild throws.
        int child = step == 50 ? 2 : step == 10 ? 1 : step == 1 ? 0 : 3;
        switch(position)
        {
            case Position.MineShaft:
                // Re-parenting moves the handle into the chosen slot. Zeroing localPosition then
                // centres it on that slot.
                mineShaftPopup.upgradeHandle.SetParent(mineShaftPopup.upgradeSteps.GetChild(child));
                mineShaftPopup.upgradeHandle.localPosition = Vector3.zero;
                // UI siblings render in order, so making the handle the first sibling draws it
                // behind the slot's own graphics.
                mineShaftPopup.upgradeHandle.SetAsFirstSibling();
                break;
            case Position.Elevator:
                elevatorPopup.upgradeHandle.SetParent(elevatorPopup.upgradeSteps.GetChild(child));
                elevatorPopup.upgradeHandle.localPosition = Vector3.zero;
                elevatorPopup.upgradeHandle.SetAsFirstSibling();
                break;
            case Position.Warehouse:
                warehousePopup.upgradeHandle.SetParent(warehousePopup.upgradeSteps.GetChild(child));
                warehousePopup.upgradeHandle.localPosition = Vector3.zero;
                warehousePopup.upgradeHandle.SetAsFirstSibling();
                break;
        }
    }

    /// <summary>
    /// Each property shows its current value and, prefixed with "+", the difference to the upgraded
    /// value. For example, loadingSpeed 120 going to 150 shows ConvertCash(120) + "/s" and "+" +
    /// ConvertCash(30). walkingSpeed and transporter use plain ToString.
    /// </summary>
    public void WarehousePropertiesDisplay(_EventWarehouse.Properties current, _EventWarehouse.Properties upgrade)
    {
        warehousePopup.loadingSpeed.text = Utilities.ConvertCash(current.loadingSpeed) + "/s";
        warehousePopup.bonusLoadingSpeed.text = "+" + Utilities.ConvertCash(upgrade.loadingSpeed - current.loadingSpeed);
        warehousePopup.loadPerTransporter.text = Utilities.ConvertCash(current.loadPerTransporter);
        warehousePopup.bonusloadPerTransporter.text = "+" + Utilities.ConvertCash(upgrade.loadPerTransporter - current.loadPerTransporter);
        warehousePopup.walkingSpeed.text = current.walkingSpeed.ToString();
        warehousePopup.bonusWalkingSpeed.text = "+" + (upgrade.walkingSpeed - current.walkingSpeed).ToString();
        warehousePopup.transporter.text = current.transporter.ToString();
        warehousePopup.bonusTransporter.text = "+" + (upgrade.transporter - current.transporter).ToString();
        warehousePopup.totalTransportation.text = Utilities.ConvertCash(current.totalTransportation) + "/s";
        warehousePopup.bonusTotalTransportation.text = "+" + Utilities.ConvertCash(upgrade.totalTransportation - current.totalTransportation);
    }

    /// <summary>
    /// Overwrites the texts that NextBoostAtLevelDisplay, UpgradeLevelDisplay and
    /// UpgradePriceDisplay set, and the button state from UpgradeButtonDisplay. Calling any of
    /// those afterwards undoes the maxed look, so this must come last.
    /// </summary>
    public void MaxLevel(Position position)
    {
        switch (position)
        {
            case Position.MineShaft:
                mineShaftPopup.upgradeButton.interactable = false;
                mineShaftPopup.nextBoostAtLevel.text = "Boost Maximium";
                mineShaftPopup.upgradeLevel.text = "Max";
                mineShaftPopup.upgradePrice.text = "0";
                break;
            case Position.Elevator:
                elevatorPopup.upgradeButton.interactable = false;
                elevatorPopup.nextBoostAtLevel.text = "Boost Maximium";
                elevatorPopup.upgradeLevel.text = "Max";
                elevatorPopup.upgradePrice.text = "0";
                break;
            case Position.Warehouse:
                warehousePopup.upgradeButton.interactable = false;
                warehousePopup.nextBoostAtLevel.text = "Boost Maximium";
                warehousePopup.upgradeLevel.text = "Max";
                warehousePopup.upgradePrice.text = "0";
                break;
        }
    }

    /// <summary>
    /// Same current-plus-difference layout as the warehouse method.
    /// </summary>
    public void ElevatorPropertiesDisplay(_EventElevator.Properties current, _EventElevator.Properties upgrade)
    {
        elevatorPopup.load.text = Utilities.ConvertCash(current.load);
        elevatorPopup.bonusLoad.text = "+" + Utilities.ConvertCash(upgrade.load - current.load);
        elevatorPopup.movementSpeed.text = current.movementSpeed.ToString();
        // Only the speed difference is rounded to two decimals; for example, 1.5 going to 1.8
        // shows "+0.3". The current speed is printed unrounded.
        elevatorPopup.bonusMovementSpeed.text = "+" + Math.Round(upgrade.movementSpeed - current.movementSpeed, 2).ToString();
        elevatorPopup.loadingSpeed.text = Utilities.ConvertCash(current.loadingSpeed) + "/s";
        elevatorPopup.bonusLoadingSpeed.text = "+" + Utilities.ConvertCash(upgrade.loadingSpeed - current.loadingSpeed);
        elevatorPopup.totalTransportation.text = Utilities.ConvertCash(current.totalTransportation) + "/s";
        elevatorPopup.bonusTotalTransportation.text = "+" + Utilities.ConvertCash(upgrade.totalTransportation - current.totalTransportation);
    }

    /// <summary>
    /// Same current-plus-difference layout: extraction and mining speed get "/s", miners and
    /// walking speed are plain numbers.
    /// </summary>
    public void MineShaftPropertiesDisplay(_EventMineShaft.Properties current, _EventMineShaft.Properties upgrade)
    {
        mineShaftPopup.totalExtraction.text = Utilities.ConvertCash(current.totalExtraction) + "/s";
        mineShaftPopup.bonusTotalExtraction.text = "+" + Utilities.ConvertCash(upgrade.totalExtraction - current.totalExtraction);
        mineShaftPopup.miners.text = current.miners.ToString();
        mineShaftPopup.bonusMiners.text = "+" + (upgrade.miners - current.miners).ToString();
        mineShaftPopup.walkingSpeed.text = current.walkingSpeed.ToString();
        mineShaftPopup.bonusWalkingSpeed.text = "+" + (upgrade.walkingSpeed - current.walkingSpeed).ToString();
        mineShaftPopup.miningSpeed.text = Utilities.ConvertCash(current.miningSpeed) + "/s";
        mineShaftPopup.bonusMiningSpeed.text = "+" + Utilities.ConvertCash(upgrade.miningSpeed - current.miningSpeed);
        mineShaftPopup.workerCapacity.text = Utilities.ConvertCash(current.workerCapacity);
        mineShaftPopup.bonusWorkerCapacity.text = "+" + Utilities.ConvertCash(upgrade.workerCapacity - current.workerCapacity);
    }

    private void Update()
    {
        // Escape has two roles. It closes the open popups, or otherwise it raises the quit prompt.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // The complete popup is excluded, so Escape cannot dismiss it and falls through to the
            // quit prompt instead.
            if(popupIsShow && !popup.completePopup.activeInHierarchy)
            {
                // The flag and drag state are reset directly here rather than through ShowPopup.
                _Events.instance.CloseAllPopup();
                flyCam.CanDrag = true;
                popupIsShow = false;
                // The return keeps the same key press from also opening the quit prompt.
                return;
            }
            // The flag stops repeated presses from replaying the popup sound while the prompt is
            // already up.
            if (!exitIsShow)
            {
                exitIsShow = true;
                popup.overlay.SetActive(true);
                popup.quitPopup.SetActive(true);
                Sound.instance.Play("Popup");
            }
        }
    }

    public void QuitGame()
    {
        // Application.Quit has no effect when running inside the Unity Editor.
        Application.Quit();
    }

    public void QuitCancel()
    {
        exitIsShow = false;
        // The backdrop stays up only if the complete popup is showing. That matches Update, where
        // it is the only open popup that lets Escape reach the quit prompt.
        popup.overlay.SetActive(popup.completePopup.activeInHierarchy);
        popup.quitPopup.SetActive(false);
    }

    void OnDisable()
    {
        // Removes the handlers added in OnEnable so a disabled component no longer reacts to
        // reward events.
        GalriTraUtils.THIS.handleFalse -= handleFalse;
        GalriTraUtils.THIS.handleReward -= handleReward;
    }

    /// <summary>
    /// Reacts only to type 5, the type SupportUsAds requests; the reward is logged to Tracking
    /// under the "SupportUsAds" label.
    /// </summary>
    private void handleReward(int type)
    {
        if (type == 5)
        {
            Notify.instance.ShowNotification("Thank you for your support!!!");
            Tracking.instance.AdsRevenue("SupportUsAds");
        }
    }

    /// <summary>
    /// Shows the same message and sound as the no-video branch of SupportUsAds, whichever reward
    /// type was requested.
    /// </summary>
    private void handleFalse()
    {
        Notify.instance.ShowNotification("No video rewarded.");
        Sound.instance.Play("Notification");
    }
}

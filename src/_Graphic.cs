/*
 * Drives the game's on-screen interface. It writes cash, level, upgrade and per-building property
 * values into labels and bars, and opens or closes popup dialogs behind a shared overlay. Callers
 * pass already computed numbers to the public display methods, and most of them switch on Position
 * to pick the mine shaft, elevator or warehouse popup, whose references live in serialized structs
 * in the other part of this partial class. ShowPopup and the Escape handling in Update share the
 * popupIsShow and exitIsShow flags and toggle camera dragging while a dialog is up. It also offers
 * a rewarded video, listening to the ad helper's reward and failure events while enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public partial class _Graphic : MonoBehaviour
{
    /// <summary>
    /// Camera whose CanDrag flag is turned off while a popup is open and back on when popups close;
    /// it starts null and must be assigned in the Inspector.
    /// </summary>
    [SerializeField] private FlyCam flyCam = null;
    [SerializeField] private Popup popup = new Popup();
    [SerializeField] private MainScreen mainScreen = new MainScreen();
    [SerializeField] private SettingPopup settingPopup = new SettingPopup();
    [SerializeField] private ElevatorPopup elevatorPopup = new ElevatorPopup();
    [SerializeField] private CompletePopup completePopup = new CompletePopup();
    [SerializeField] private MineShaftPopup mineShaftPopup = new MineShaftPopup();
    [SerializeField] private WarehousePopup warehousePopup = new WarehousePopup();
    /// <summary>
    /// True while the quit confirmation raised by Escape is showing, so Escape cannot reopen it;
    /// only QuitCancel clears it.
    /// </summary>
    private bool exitIsShow = false;
    /// <summary>
    /// Holds the value of the last ShowPopup call, so it records whether the last call opened or
    /// closed a dialog; Update reads it to decide whether Escape closes popups or asks to quit.
    /// </summary>
    private bool popupIsShow = false;

    /// <summary>
    /// Selects which object ShowPopup toggles; Exit maps to exitPopup, which is a separate object
    /// from the quitPopup that Escape opens.
    /// </summary>
    public enum Dialog
    {
        Exit,
        Boost,
        Setting,
        Manager,
        Elevator,
        Overview,
        Complete,
        Warehouse,
        MineShaft
    }
    /// <summary>
    /// Plain assignment rather than +=, so these replace any handlers already set on the shared
    /// Sound instance; each callback receives a bool that the matching display method turns into
    /// label text and a sprite.
    /// </summary>
    private void Awake()
    {
        Sound.instance.onMuteMusic = MusicButtonDisplay;
        Sound.instance.onMuteSound = SoundButtonDisplay;
    }
    /// <summary>
    /// Subscribed here and removed in OnDisable, so disabling and re-enabling the object does not
    /// stack duplicate handlers.
    /// </summary>
    private void OnEnable()
    {
        GalriTraUtils.THIS.handleReward += handleReward;
        GalriTraUtils.THIS.handleFalse += handleFalse;
    }
    /// <summary>
    /// Requests a rewarded video of type 3, the only type handleReward reacts to; when no video is
    /// loaded it shows the same notice and sound as handleFalse.
    /// </summary>
    public void SupportUsAds()
    {
        if (GalriTraUtils.THIS.isVideoLoaded)
        {
            GalriTraUtils.THIS.CallShowVideoReward(3);
        }
        else
        {
            Notify.instance.ShowNotification("No video rewarded.");
            Sound.instance.Play("Notification");
        }
    }
    /// <summary>
    /// Fills the completion dialog; reward decides whether its reward button is visible at all.
    /// </summary>
    public void CompleteDisplay(double cash, int superCash, bool reward)
    {
        completePopup.cashLabel.text = Utilities.ConvertCash(cash);
        completePopup.superCashLabel.text = superCash.ToString();
        completePopup.rewardButton.SetActive(reward);
    }
    public void CashDisplay(double cash)
    {
        mainScreen.cash.text = Utilities.ConvertCash(cash);
    }
    public void IdleCashDisplay(double idleCash)
    {
        mainScreen.idleCash.text = $"{Utilities.ConvertCash(idleCash)}/s";
    }
    /// <summary>
    /// Shows the pair as a fraction, e.g. 3 and 5 become 3/5.
    /// </summary>
    public void ConditionDisplay(int left, int right)
    {
        mainScreen.condition.text = $"{left}/{right}";
    }
    /// <summary>
    /// Opens or closes the overlay and one dialog together. Each test of the form value &amp;&amp;
    /// !active || !value &amp;&amp; active holds only when the requested state differs from the
    /// current one, so SetActive runs only on a real change.
    /// </summary>
    public void ShowPopup(bool value, Dialog dialog)
    {
        if (value && !popup.overlay.activeInHierarchy || !value && popup.overlay.activeInHierarchy)
        {
            popup.overlay.SetActive(value);
        }

        switch (dialog)
        {
            case Dialog.Exit:
                if (value && !popup.exitPopup.activeInHierarchy || !value &&
                    popup.exitPopup.activeInHierarchy)
                {
                    popup.exitPopup.SetActive(value);
                }

                break;
            case Dialog.Boost:
                if (value && !popup.boostPopup.activeInHierarchy || !value &&
                    popup.boostPopup.activeInHierarchy)
                {
                    popup.boostPopup.SetActive(value);
                }

                break;
            case Dialog.Setting:
                if (value && !popup.settingPopup.activeInHierarchy || !value &&
                    popup.settingPopup.activeInHierarchy)
                {
                    popup.settingPopup.SetActive(value);
                }

                break;
            case Dialog.Manager:
                if (value && !popup.managerPopup.activeInHierarchy || !value &&
                    popup.managerPopup.activeInHierarchy)
                {
                    popup.managerPopup.SetActive(value);
                }

                break;
            case Dialog.Elevator:
                if (value && !popup.elevatorPopup.activeInHierarchy || !value &&
                    popup.elevatorPopup.activeInHierarchy)
                {
                    popup.elevatorPopup.SetActive(value);
                }

                break;
            case Dialog.Overview:
                if (value && !popup.overviewPopup.activeInHierarchy || !value &&
                    popup.overviewPopup.activeInHierarchy)
                {
                    popup.overviewPopup.SetActive(value);
                }

                break;
            case Dialog.Complete:
                if (value && !popup.completePopup.activeInHierarchy || !value &&
                    popup.completePopup.activeInHierarchy)
                {
                    popup.completePopup.SetActive(value);
                }

                break;
            case Dialog.Warehouse:
                if (value && !popup.warehousePopup.activeInHierarchy || !value &&
                    popup.warehousePopup.activeInHierarchy)
                {
                    popup.warehousePopup.SetActive(value);
                }

                break;
            case Dialog.MineShaft:
                if (value && !popup.mineShaftPopup.activeInHierarchy || !value &&
                    popup.mineShaftPopup.activeInHierarchy)
                {
                    popup.mineShaftPopup.SetActive(value);
                }

                break;
        }

        // Dragging is the inverse of value: opening any dialog freezes the camera and closing one
        // frees it again.
        flyCam.CanDrag = !value;
        popupIsShow = value;
    }
    /// <summary>
    /// value true shows MUSIC OFF with the disabled sprite, false shows MUSIC ON with the normal
    /// sprite; Sound calls it through the onMuteMusic callback set in Awake.
    /// </summary>
    public void MusicButtonDisplay(bool value)
    {
        settingPopup.musicLabel.text = value ? "MUSIC OFF" : "MUSIC ON";
        settingPopup.musicIcon.sprite = value ? settingPopup.disableButton : settingPopup.normalButton;
    }
    public void SoundButtonDisplay(bool value)
    {
        settingPopup.soundLabel.text = value ? "SOUND OFF" : "SOUND ON";
        settingPopup.soundIcon.sprite = value ? settingPopup.disableButton : settingPopup.normalButton;
    }
    /// <summary>
    /// A Position other than MineShaft, Elevator or Warehouse matches no case and changes nothing;
    /// the same holds for every Position switch below.
    /// </summary>
    public void LevelDisplay(int level, Position position)
    {
        switch (position)
        {
            case Position.MineShaft:
                mineShaftPopup.level.text = $"Level {level}";
                break;
            case Position.Elevator:
                elevatorPopup.level.text = $"Level {level}";
                break;
            case Position.Warehouse:
                warehousePopup.level.text = $"Level {level}";
                break;
        }
    }
    /// <summary>
    /// When currentLevel equals maxLevel the maximum text is shown and nextLevel is ignored; e.g.
    /// current 24, max 25, next 25 gives Next boost at level 25.
    /// </summary>
    public void NextBoostAtLevelDisplay(int nextLevel, int currentLevel, int maxLevel, Position position)
    {
        switch (position)
        {
            case Position.MineShaft:
                mineShaftPopup.nextBoostAtLevel.text =
                    (currentLevel != maxLevel) ? $"Next boost at level {nextLevel}" : "Boost Maximium";
                break;
            case Position.Elevator:
                elevatorPopup.nextBoostAtLevel.text =
                    (currentLevel != maxLevel) ? $"Next boost at level {nextLevel}" : "Boost Maximium";
                break;
            case Position.Warehouse:
                warehousePopup.nextBoostAtLevel.text =
                    (currentLevel != maxLevel) ? $"Next boost at level {nextLevel}" : "Boost Maximium";
                break;
        }
    }
    /// <summary>
    /// Sizes two bars of at most 300 units. Outer shows progress from the last boost level:
    /// (current - last) / (next - last) * 300. Inner shows where progress would be after upgrading
    /// by step: (current + step - last) / (next - last) * 300. Example: last 10, next 25, current
    /// 15, step 5 gives outer 100 and inner 200; with current 10 the outer result 0 is clamped up
    /// to 36.
    /// </summary>
    public void LevelSlideDisplay(int current, int next, int last, int step, Position position)
    {
        switch (position)
        {
            case Position.MineShaft:
                // next equal to int.MaxValue means there is no further boost level, so both bars
                // are filled to 300 without computing a ratio; the height is kept from the current
                // sizeDelta.
                if (next == int.MaxValue)
                {
                    mineShaftPopup.levelSlideInner.sizeDelta = new Vector2(300, mineShaftPopup.levelSlideInner.sizeDelta.y);
                    mineShaftPopup.levelSlideOuter.sizeDelta = new Vector2(300, mineShaftPopup.levelSlideOuter.sizeDelta.y);
                }
                else
                {
                    Vector2 size = mineShaftPopup.levelSlideInner.sizeDelta;
                    // Casting to float before dividing avoids integer division, which would cut
                    // every partial ratio down to 0.
                    size.x = (float)(current + step - last) / (next - last) * 300;
                    // The 36 to 300 clamp keeps a visible sliver when there is no progress and
                    // stops the bar running past full width.
                    size.x = Mathf.Clamp(size.x, 36f, 300);
                    mineShaftPopup.levelSlideInner.sizeDelta = size;

                    size = mineShaftPopup.levelSlideOuter.sizeDelta;
                    size.x = (float)(current - last) / (next - last) * 300;
                    size.x = Mathf.Clamp(size.x, 36f, 300);
                    mineShaftPopup.levelSlideOuter.sizeDelta = size;
                }
               
                break;
            case Position.Elevator:
                if (next == int.MaxValue)
                {
                    elevatorPopup.levelSlideInner.sizeDelta = new Vector2(300, elevatorPopup.levelSlideInner.sizeDelta.y);
                    elevatorPopup.levelSlideOuter.sizeDelta = new Vector2(300, elevatorPopup.levelSlideOuter.sizeDelta.y);
                }
                else
                {
                    Vector2 size = elevatorPopup.levelSlideInner.sizeDelta;
                    size.x = (float)(current + step - last) / (next - last) * 300;
                    size.x = Mathf.Clamp(size.x, 36f, 300);
                    elevatorPopup.levelSlideInner.sizeDelta = size;

                    size = elevatorPopup.levelSlideOuter.sizeDelta;
                    size.x = (float)(current - last) / (next - last) * 300;
                    size.x = Mathf.Clamp(size.x, 36f, 300);
                    elevatorPopup.levelSlideOuter.sizeDelta = size;
                }
                break;
            case Position.Warehouse:
                if (next == int.MaxValue)
                {
                    warehousePopup.levelSlideInner.sizeDelta = new Vector2(300, warehousePopup.levelSlideInner.sizeDelta.y);
                    warehousePopup.levelSlideOuter.sizeDelta = new Vector2(300, warehousePopup.levelSlideOuter.sizeDelta.y);
                }
                else
                {
                    Vector2 size = warehousePopup.levelSlideInner.sizeDelta;
                    size.x = (float)(current + step - last) / (next - last) * 300;
                    size.x = Mathf.Clamp(size.x, 36f, 300);
                    warehousePopup.levelSlideInner.sizeDelta = size;

                    size = warehousePopup.levelSlideOuter.sizeDelta;
                    size.x = (float)(current - last) / (next - last) * 300;
                    size.x = Mathf.Clamp(size.x, 36f, 300);
                    warehousePopup.levelSlideOuter.sizeDelta = size;
                }

                break;
        }
    }
    /// <summary>
    /// Takes already formatted text; unlike the cash displays it does no ConvertCash itself.
    /// </summary>
    public void UpgradePriceDisplay(string price, Position position)
    {
        switch (position)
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
    /// false leaves the button visible but not clickable.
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
    /// e.g. level 10 shows x10 Level.
    /// </summary>
    public void UpgradeLevelDisplay(int level, Position position)
    {
        switch (position)
        {
            case Position.MineShaft:
                mineShaftPopup.upgradeLevel.text = $"x{level} Level";
                break;
            case Position.Elevator:
                elevatorPopup.upgradeLevel.text = $"x{level} Level";
                break;
            case Position.Warehouse:
                warehousePopup.upgradeLevel.text = $"x{level} Level";
                break;
        }
    }
    /// <summary>
    /// Maps the step size to a child index of upgradeSteps: 1 to 0, 10 to 1, 50 to 2 and any other
    /// value to 3, so upgradeSteps needs at least four children in that order.
    /// </summary>
    public void UpgradeStepDisplay(int step, Position position)
    {
        int index;
        switch (step)
        {
            case 1:
                index = 0;
                break;
            case 10:
                index = 1;
                break;
            case 50:
                index = 2;
                break;
            default:
                index = 3;
                break;
        }

        switch (position)
        {
            case Position.MineShaft:
                // The handle is moved under the chosen step, centred there by zeroing
                // localPosition, and made first sibling so it draws beneath that step's other
                // children.
                mineShaftPopup.upgradeHandle.SetParent(mineShaftPopup.upgradeSteps.GetChild(index));
                mineShaftPopup.upgradeHandle.localPosition = Vector3.zero;
                mineShaftPopup.upgradeHandle.SetAsFirstSibling();
                break;
            case Position.Elevator:
                elevatorPopup.upgradeHandle.SetParent(elevatorPopup.upgradeSteps.GetChild(index));
                elevatorPopup.upgradeHandle.localPosition = Vector3.zero;
                elevatorPopup.upgradeHandle.SetAsFirstSibling();
                break;
            case Position.Warehouse:
                warehousePopup.upgradeHandle.SetParent(warehousePopup.upgradeSteps.GetChild(index));
                warehousePopup.upgradeHandle.localPosition = Vector3.zero;
                warehousePopup.upgradeHandle.SetAsFirstSibling();
                break;
        }
    }
    /// <summary>
    /// Each stat shows its current value and, in the bonus label, upgrade minus current with a plus
    /// sign. Amounts go through ConvertCash, while conveyorSpeed and box are printed raw;
    /// conveyorSpeed fills the walkingSpeed label and loadPerBox the loadPerTransporter label.
    /// </summary>
    public void WarehousePropertiesDisplay(_Warehouse.Properties current, _Warehouse.Properties upgrade)
    {
        warehousePopup.loadingSpeed.text = $"{Utilities.ConvertCash(current.loadingSpeed)}/s";
        warehousePopup.bonusLoadingSpeed.text = $"+{Utilities.ConvertCash(upgrade.loadingSpeed - current.loadingSpeed)}";

        warehousePopup.loadPerTransporter.text = $"{Utilities.ConvertCash(current.loadPerBox)}";
        warehousePopup.bonusloadPerTransporter.text = $"+{Utilities.ConvertCash(upgrade.loadPerBox - current.loadPerBox)}";

        warehousePopup.walkingSpeed.text = current.conveyorSpeed.ToString();
        warehousePopup.bonusWalkingSpeed.text = $"+{upgrade.conveyorSpeed - current.conveyorSpeed}";

        warehousePopup.transporter.text = current.box.ToString();
        warehousePopup.bonusTransporter.text = $"+{upgrade.box - current.box}";

        warehousePopup.totalTransportation.text = $"{Utilities.ConvertCash(current.totalTransportation)}/s";
        warehousePopup.bonusTotalTransportation.text = $"+{Utilities.ConvertCash(upgrade.totalTransportation - current.totalTransportation)}";
    }
    /// <summary>
    /// Puts a popup into its final state: upgrade disabled, maximum texts and a price of 0. A later
    /// UpgradeButtonDisplay or UpgradePriceDisplay call for the same position would overwrite
    /// these.
    /// </summary>
    public void MaxLevel(Position position)
    {
        switch (position)
        {
            case Position.MineShaft:
                mineShaftPopup.upgradeButton.interactable = false;
                mineShaftPopup.nextBoostAtLevel.text = "Boost Maximium";
                mineShaftPopup.upgradeLevel.text = "Max";
                mineShaftPopup.upgradePrice.text = 0.ToString();
                break;
            case Position.Elevator:
                elevatorPopup.upgradeButton.interactable = false;
                elevatorPopup.nextBoostAtLevel.text = "Boost Maximium";
                elevatorPopup.upgradeLevel.text = "Max";
                elevatorPopup.upgradePrice.text = 0.ToString();
                break;
            case Position.Warehouse:
                warehousePopup.upgradeButton.interactable = false;
                warehousePopup.nextBoostAtLevel.text = "Boost Maximium";
                warehousePopup.upgradeLevel.text = "Max";
                warehousePopup.upgradePrice.text = 0.ToString();
                break;
        }
    }
    /// <summary>
    /// Same current-plus-bonus layout as the warehouse; only the movement speed gain is rounded to
    /// two decimals so floating point leftovers do not print long fractions, while the current
    /// movement speed is printed unrounded.
    /// </summary>
    public void ElevatorPropertiesDisplay(_Elevator.Properties current, _Elevator.Properties upgrade)
    {
        elevatorPopup.load.text = $"{Utilities.ConvertCash(current.load)}";
        elevatorPopup.bonusLoad.text = $"+{Utilities.ConvertCash(upgrade.load - current.load)}";

        elevatorPopup.movementSpeed.text = $"{current.movementSpeed}";
        elevatorPopup.bonusMovementSpeed.text = $"+{System.Math.Round(upgrade.movementSpeed - current.movementSpeed, 2)}";

        elevatorPopup.loadingSpeed.text = $"{Utilities.ConvertCash(current.loadingSpeed)}/s";
        elevatorPopup.bonusLoadingSpeed.text = $"+{Utilities.ConvertCash(upgrade.loadingSpeed - current.loadingSpeed)}";

        elevatorPopup.totalTransportation.text = $"{Utilities.ConvertCash(current.totalTransportation)}/s";
        elevatorPopup.bonusTotalTransportation.text = $"+{Utilities.ConvertCash(upgrade.totalTransportation - current.totalTransportation)}";
    }
    /// <summary>
    /// miners and walkingSpeed are printed raw, the rest pass through ConvertCash, and
    /// workerCapacity has no /s suffix.
    /// </summary>
    public void MineShaftPropertiesDisplay(_MineShaft.Properties current, _MineShaft.Properties upgrade)
    {
        mineShaftPopup.totalExtraction.text = $"{Utilities.ConvertCash(current.totalExtraction)}/s";
        mineShaftPopup.bonusTotalExtraction.text = $"+{Utilities.ConvertCash(upgrade.totalExtraction - current.totalExtraction)}";

        mineShaftPopup.miners.text = current.miners.ToString();
        mineShaftPopup.bonusMiners.text = $"+{upgrade.miners - current.miners}";

        mineShaftPopup.walkingSpeed.text = current.walkingSpeed.ToString();
        mineShaftPopup.bonusWalkingSpeed.text = $"+{upgrade.walkingSpeed - current.walkingSpeed}";

        mineShaftPopup.miningSpeed.text = $"{Utilities.ConvertCash(current.miningSpeed)}/s";
        mineShaftPopup.bonusMiningSpeed.text = $"+{Utilities.ConvertCash(upgrade.miningSpeed - current.miningSpeed)}";

        mineShaftPopup.workerCapacity.text = Utilities.ConvertCash(current.workerCapacity);
        mineShaftPopup.bonusWorkerCapacity.text = $"+{Utilities.ConvertCash(upgrade.workerCapacity - current.workerCapacity)}";
    }
    /// <summary>
    /// Escape closes all popups when one is marked open, except while the completion dialog is
    /// active, which Escape never closes. In that case, or when no popup is marked open, Escape
    /// shows the quit confirmation, at most once until QuitCancel.
    /// </summary>
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (popupIsShow && !popup.completePopup.activeInHierarchy)
            {
                _Controller.instance.CloseAllPopup();
                // Dragging and popupIsShow are reset here too, so they stay correct whatever path
                // CloseAllPopup takes.
                flyCam.CanDrag = true;
                popupIsShow = false;
            }
            else
            {
                if (!exitIsShow)
                {
                    exitIsShow = true;
                    popup.overlay.SetActive(true);
                    popup.quitPopup.SetActive(true);
                }
            }
        }
    }
    public void QuitGame()
    {
        // Application.Quit has no effect inside the Unity editor.
        Application.Quit();
    }
    public void QuitCancel()
    {
        exitIsShow = false;
        // The overlay stays on if the completion dialog is still active underneath; otherwise it
        // is hidden along with the quit popup.
        popup.overlay.SetActive(popup.completePopup.activeInHierarchy);
        popup.quitPopup.SetActive(false);
    }

    /// <summary>
    /// Only reward type 3, the one SupportUsAds requests, is acted on; this handler ignores every
    /// other type.
    /// </summary>
    private void handleReward(int type)
    {
        if (type == 3)
        {
            Notify.instance.ShowNotification("Thank you for your support!!!");
            Tracking.instance.AdsRevenue("SupportUsAds");
            return;
        }
    }
    /// <summary>
    /// Runs on the ad helper's failure event and shows the same notice as SupportUsAds does when no
    /// video is loaded.
    /// </summary>
    private void handleFalse()
    {
        Notify.instance.ShowNotification("No video rewarded.");
        Sound.instance.Play("Notification");
    }
    /// <summary>
    /// Removes what OnEnable added, so the ad helper keeps no handler pointing at a disabled
    /// instance.
    /// </summary>
    private void OnDisable()
    {
        GalriTraUtils.THIS.handleFalse -= handleFalse;
        GalriTraUtils.THIS.handleReward -= handleReward;
    }
}

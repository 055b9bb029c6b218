/*
 * Pushes game state into the scene's UI: cash and super cash labels, offline and piggy bank
 * amounts, the settings toggles, and the upgrade panels for the mine shaft, elevator and
 * warehouse. ShowPopup is the single switch for opening and closing dialogs; it toggles the shared
 * overlay, logs each opening with Tracking, unlocks or locks camera dragging and records whether a
 * popup is up. Closing the manager, overview or inventory dialog goes through ForceAds, which
 * counts those closes and shows an interstitial once the count passes a remote rate. Update maps
 * the Escape key to closing popups or opening the exit prompt, using the popupIsShow and
 * exitIsShow flags. Reward callbacks from GalriTraUtils are hooked in OnEnable and unhooked in
 * OnDisable.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class Graphic : MonoBehaviour
{
    /// <summary>
    /// Camera whose CanDrag is switched off while a popup is open and back on when it closes, both
    /// in ShowPopup and in the Escape handling in Update.
    /// </summary>
    [SerializeField]
    private FlyCam flyCam;

    /// <summary>
    /// Scene objects for every dialog plus the shared overlay; ShowPopup and the exit prompt
    /// activate and deactivate these directly.
    /// </summary>
    [SerializeField]
    private Popup popup;

    [SerializeField]
    private WorldMap worldMap;

    [SerializeField]
    private ShopPopup shopPopup;

    [SerializeField]
    private MainScreen mainScreen;

    [SerializeField]
    private CollectPopup collectPopup;

    [SerializeField]
    private SettingPopup settingPopup;

    [SerializeField]
    private ElevatorPopup elevatorPopup;

    [SerializeField]
    private MineShaftPopup mineShaftPopup;

    [SerializeField]
    private WarehousePopup warehousePopup;

    [SerializeField]
    private PiggyBankPopup piggyBankPopup;

    [SerializeField]
    private RecollectPopup recollectPopup;

    /// <summary>
    /// Counts qualifying dialog closes in ForceAds; it is reset to 0 each time it passes the remote
    /// ads rate, whether or not an interstitial is ready.
    /// </summary>
    private int forceAdsCount;

    /// <summary>
    /// True while the exit prompt opened by Escape is up; it blocks a second prompt and is cleared
    /// only by QuitCancel.
    /// </summary>
    private bool exitIsShow;

    /// <summary>
    /// Mirrors the last value passed to ShowPopup, so after closing any single dialog it reads
    /// false even if another dialog is still open. Update uses it to choose between closing popups
    /// and opening the exit prompt.
    /// </summary>
    private bool popupIsShow;

    /// <summary>
    /// Write-only access, so other code can clear or set the Escape behaviour flag, for example
    /// after closing popups by its own route.
    /// </summary>
    public bool PopupIsShow
    {
        set { popupIsShow = value; }
    }

    /// <summary>
    /// The mute callbacks are assigned with = rather than +=, so any handler set on Sound before
    /// this runs is replaced. Sound.instance must exist by Start.
    /// </summary>
    private void Start()
    {
        //Suscribe events for musictoggle.
        Sound.instance.onMuteMusic = MusicButtonDisplay;
        Sound.instance.onMuteSound = SoundButtonDisplay;
    }

    /// <summary>
    /// OnEnable runs before Start, so GalriTraUtils.THIS must already exist when this component is
    /// enabled; OnDisable removes both handlers so re-enabling does not subscribe them twice.
    /// </summary>
    private void OnEnable()
    {
        GalriTraUtils.THIS.handleFalse += handleFalse;
        GalriTraUtils.THIS.handleReward += handleReward;
    }
    
    #region Support Ads
    /// <summary>
    /// Plays a rewarded video tagged with type 25 when one is loaded; handleReward recognises the
    /// same 25 to thank the player, so the two numbers must stay in step.
    /// </summary>
    public void SupportUsAds()
    {
        // When no video is ready the player gets the same notification and sound that handleFalse
        // uses for a failed video.
        if (GalriTraUtils.THIS.isVideoLoaded)
        {
            GalriTraUtils.THIS.CallShowVideoReward(25);
        }
        else
        {
            Notify.instance.ShowNotification("No video rewarded.");
            Sound.instance.Play("Notification");
        }
    }
    #endregion
    #region Recollect Support
    //Display cash on the account in recollect popup.
    public void RecollectDisplay(double leftCash)
    {
        // Both recollect labels get the same formatted amount.
        recollectPopup.offlineCash.text = Utilities.ConvertCash(leftCash);
        recollectPopup.storageCash.text = Utilities.ConvertCash(leftCash);
    }
    #endregion

    #region Bonus Effect
    //Display upgrade effect for mine shaft.
    public void UpgradeMineShaftEffect(MineShaft.Properties current, MineShaft.Properties target)
    {
        // Each row's UpgradeEffect receives the target value first and the current value second;
        // the same argument order is used in the warehouse and elevator versions below.
        mineShaftPopup.totalExtraction.GetComponent<UpgradeEffect>().Refresh(target.totalExtraction, current.totalExtraction);
        mineShaftPopup.miners.GetComponent<UpgradeEffect>().Refresh(target.miners, current.miners);
        mineShaftPopup.walkingSpeed.GetComponent<UpgradeEffect>().Refresh(target.walkingSpeed, current.walkingSpeed);
        mineShaftPopup.miningSpeed.GetComponent<UpgradeEffect>().Refresh(target.miningSpeed, current.miningSpeed);
        mineShaftPopup.workerCapacity.GetComponent<UpgradeEffect>().Refresh(target.workerCapacity, current.workerCapacity);
    }
    //Display upgrade effect for warehouse.
    public void UpgradeWarehouseEffect(Warehouse.Properties current, Warehouse.Properties target)
    {
        warehousePopup.totalTransportation.GetComponent<UpgradeEffect>().Refresh(target.totalTransportation, current.totalTransportation);
        warehousePopup.transporter.GetComponent<UpgradeEffect>().Refresh(target.transporter, current.transporter);
        warehousePopup.walkingSpeed.GetComponent<UpgradeEffect>().Refresh(target.walkingSpeed, current.walkingSpeed);
        warehousePopup.loadingSpeed.GetComponent<UpgradeEffect>().Refresh(target.loadingSpeed, current.loadingSpeed);
        warehousePopup.loadPerTransporter.GetComponent<UpgradeEffect>().Refresh(target.loadPerTransporter, current.loadPerTransporter);
    }
    //Display upgrade effect for elevator.
    public void UpgradeElevatorEffect(Elevator.Properties current, Elevator.Properties target)
    {
        elevatorPopup.totalTransportation.GetComponent<UpgradeEffect>().Refresh(target.totalTransportation, current.totalTransportation);
        elevatorPopup.loadingSpeed.GetComponent<UpgradeEffect>().Refresh(target.loadingSpeed, current.loadingSpeed);
        elevatorPopup.movementSpeed.GetComponent<UpgradeEffect>().Refresh(target.movementSpeed, current.movementSpeed);
        elevatorPopup.load.GetComponent<UpgradeEffect>().Refresh(target.load, current.load);
    }
    #endregion
    #region Piggy Bank Display
    /// <summary>
    /// Fills the piggy bank popup with the stored amount and a second label with a larger amount.
    /// </summary>
    public void CashPiggyBankDisplay(double cash)
    {
        piggyBankPopup.cashLabel.text = Utilities.ConvertCash(cash);
        // The second label is five times the amount, for example 200 shows alongside 1000, both
        // run through ConvertCash.
        piggyBankPopup.doubleCashLabel.text = Utilities.ConvertCash(cash * 5);
    }
    #endregion
    #region Cash Display
    //Display cash on main screen, worldmap and shop popup.
    public void CashDisplay(double cash)
    {
        // Formats once and reuses the string for the main screen, shop and world map, so all three
        // always show the same value.
        string text = Utilities.ConvertCash(cash);
        mainScreen.cash.text = text;
        shopPopup.cash.text = text;
        worldMap.cash.text = text;
    }
    #endregion
    #region Idle Cash Display
    //Display idle cash on main screen.
    public void IdleCashDisplay(double idleCash)
    {
        // Idle income is shown as a per-second rate by appending "/s" to the formatted amount.
        mainScreen.idleCash.text = Utilities.ConvertCash(idleCash) + "/s";
    }
    #endregion
    #region Super Cash Display
    //Display super cash on the account in main screen and shop popup.
    public void SuperCashDisplay(int superCash)
    {
        // Super cash is an int and is shown with plain ToString, without the ConvertCash
        // formatting used for regular cash.
        shopPopup.superCash.text = superCash.ToString();
        mainScreen.superCash.text = superCash.ToString();
    }
    #endregion
    #region Offline Cash Display

    //Display cash offline in collect popup.
    public void OfflineCashDisplay(double offlineCash)
    {
        collectPopup.offlineCash.text = Utilities.ConvertCash(offlineCash);
        // The second label shows twice the offline earnings, for example 500 beside 1000.
        collectPopup.doubleOfflineCash.text = Utilities.ConvertCash(offlineCash * 2);
    }
    #endregion
    #region Offline Time Display

    //Display time offline in collect popup.
    public void OfflineTimeDisplay(int offlineTime)
    {
        // offlineTime is an int passed to Utilities.ConvertTime for display.
        collectPopup.offlineTime.text = Utilities.ConvertTime(offlineTime);
    }
    #endregion
    #region Double Idle Cash Behaviour
    /// <summary>
    /// After the doubling reward the double button is hidden and only the claim button stays
    /// visible.
    /// </summary>
    public void DoubleIdleCashRewardedDisplay()
    {
        collectPopup.claimButton.SetActive(true);
        collectPopup.doubleButton.SetActive(false);
    }
    /// <summary>
    /// Restores the collect popup to its starting state, with the double button shown and the claim
    /// button hidden; the two methods are opposites.
    /// </summary>
    public void DoubleIdleCashRefreshDisplay()
    {
        collectPopup.claimButton.SetActive(false);
        collectPopup.doubleButton.SetActive(true);
    }
    #endregion
    #region Popup Management
    /// <summary>
    /// Opens (value true) or closes (value false) one dialog. Each branch only calls SetActive when
    /// the dialog's current active state differs from value, so repeated calls do nothing and do
    /// not log a second opening. Every switch case follows that pattern; Manager, Overview and
    /// Inventory also call ForceAds on close, and the five pack dialogs at the end are not tracked.
    /// </summary>
    public void ShowPopup(bool value, Dialog dialog)
    {
        // The overlay is left alone for Shop, WorldMap, SkillBuilder and Collectible; for every
        // other dialog it follows value, but only when its state actually changes.
        if (
            (value && !popup.overlay.activeInHierarchy && dialog != Dialog.Shop && dialog != Dialog.WorldMap && dialog != Dialog.SkillBuilder && dialog != Dialog.Collectible) ||
            (!value && popup.overlay.activeInHierarchy && dialog != Dialog.Shop && dialog != Dialog.WorldMap && dialog != Dialog.SkillBuilder && dialog != Dialog.Collectible)
        )
        {
            popup.overlay.SetActive(value);
        }
        // A Dialog value without a case here would still change the overlay, the drag flag and
        // popupIsShow, but no dialog object.
        switch (dialog)
        {
            case Dialog.Shop:
                if ((value && !popup.shopPopup.activeInHierarchy) || (!value && popup.shopPopup.activeInHierarchy))
                {
                    popup.shopPopup.SetActive(value);

                    if (value)
                    {
                        // Tracking is only called on opening, and only when the dialog was not
                        // already active, with the dialog's name and
                        // Database.instance.FirstOpen().
                        Tracking.instance.SessionAction("Shop", Database.instance.FirstOpen());
                    }
                }
                break;
            case Dialog.Boost:
                if ((value && !popup.boostPopup.activeInHierarchy) || (!value && popup.boostPopup.activeInHierarchy))
                {
                    popup.boostPopup.SetActive(value);

                    if (value)
                    {
                        Tracking.instance.SessionAction("Boost", Database.instance.FirstOpen());
                    }
                }
                break;
            case Dialog.Gacha:
                if ((value && !popup.gachaPopup.activeInHierarchy) || (!value && popup.gachaPopup.activeInHierarchy))
                {
                    popup.gachaPopup.SetActive(value);

                    if (value)
                    {
                        Tracking.instance.SessionAction("Gacha", Database.instance.FirstOpen());
                    }
                }
                break;
            case Dialog.Rating:
                if ((value && !popup.ratingPopup.activeInHierarchy) || (!value && popup.ratingPopup.activeInHierarchy))
                {
                    popup.ratingPopup.SetActive(value);

                    if (value)
                    {
                        Tracking.instance.SessionAction("Rating", Database.instance.FirstOpen());
                    }
                }
                break;
            case Dialog.Social:
                if ((value && !popup.socialPopup.activeInHierarchy) || (!value && popup.socialPopup.activeInHierarchy))
                {
                    popup.socialPopup.SetActive(value);

                    if (value)
                    {
                        Tracking.instance.SessionAction("Social", Database.instance.FirstOpen());
                    }
                }
                break;
            case Dialog.Setting:
                if ((value && !popup.settingPopup.activeInHierarchy) || (!value && popup.settingPopup.activeInHierarchy))
                {
                    popup.settingPopup.SetActive(value);

                    if (value)
                    {
                        Tracking.instance.SessionAction("Setting", Database.instance.FirstOpen());
                    }
                }
                break;
            case Dialog.Collect:
                if ((value && !popup.collectPopup.activeInHierarchy) || (!value && popup.collectPopup.activeInHierarchy))
                {
                    popup.collectPopup.SetActive(value);

                    if (value)
                    {
                        Tracking.instance.SessionAction("Collect", Database.instance.FirstOpen());
                    }
                }
                break;
            case Dialog.Manager:
                if ((value && !popup.managerPopup.activeInHierarchy) || (!value && popup.managerPopup.activeInHierarchy))
                {
                    popup.managerPopup.SetActive(value);

                    // Closing the manager dialog counts toward a forced interstitial; the same
                    // applies to Overview and Inventory below.
                    if (!value)
                    {
                        ForceAds();
                    }
                    if (value)
                    {
                        Tracking.instance.SessionAction("Manager", Database.instance.FirstOpen());
                    }
                }
                break;
            case Dialog.MoreGame:
                if ((value && !popup.moreGamePopup.activeInHierarchy) || (!value && popup.moreGamePopup.activeInHierarchy))
                {
                    popup.moreGamePopup.SetActive(value);

                    if (value)
                    {
                        Tracking.instance.SessionAction("MoreGame", Database.instance.FirstOpen());
                    }
                }
                break;
            case Dialog.WorldMap:
                if ((value && !popup.worldMap.activeInHierarchy) || (!value && popup.worldMap.activeInHierarchy))
                {
                    popup.worldMap.SetActive(value);

                    if (value)
                    {
                        Tracking.instance.SessionAction("WorldMap", Database.instance.FirstOpen());
                    }
                }
                break;
            case Dialog.Elevator:
                if ((value && !popup.elevatorPopup.activeInHierarchy) || (!value && popup.elevatorPopup.activeInHierarchy))
                {
                    popup.elevatorPopup.SetActive(value);

                    if (value)
                    {
                        Tracking.instance.SessionAction("Elevator", Database.instance.FirstOpen());
                    }
                }
                break;
            case Dialog.Overview:
                if ((value && !popup.overviewPopup.activeInHierarchy) || (!value && popup.overviewPopup.activeInHierarchy))
                {
                    popup.overviewPopup.SetActive(value);

                    if (!value)
                    {
                        ForceAds();
                    }
                    if (value)
                    {
                        Tracking.instance.SessionAction("Overview", Database.instance.FirstOpen());
                    }
                }
                break;
            case Dialog.Warehouse:
                if ((value && !popup.warehousePopup.activeInHierarchy) || (!value && popup.warehousePopup.activeInHierarchy))
                {
                    popup.warehousePopup.SetActive(value);

                    if (value)
                    {
                        Tracking.instance.SessionAction("Warehouse", Database.instance.FirstOpen());
                    }
                }
                break;
            case Dialog.MineShaft:
                if ((value && !popup.mineShaftPopup.activeInHierarchy) || (!value && popup.mineShaftPopup.activeInHierarchy))
                {
                    popup.mineShaftPopup.SetActive(value);

                    if (value)
                    {
                        Tracking.instance.SessionAction("MineShaft", Database.instance.FirstOpen());
                    }
                }
                break;
            case Dialog.Inventory:
                if ((value && !popup.inventoryPopup.activeInHierarchy) || (!value && popup.inventoryPopup.activeInHierarchy))
                {
                    popup.inventoryPopup.SetActive(value);

                    if (!value)
                    {
                        ForceAds();
                    }
                    if (value)
                    {
                        Tracking.instance.SessionAction("Inventory", Database.instance.FirstOpen());
                    }
                }
                break;
            case Dialog.DailyGift:
                if ((value && !popup.dailyGiftPopup.activeInHierarchy) || (!value && popup.dailyGiftPopup.activeInHierarchy))
                {
                    popup.dailyGiftPopup.SetActive(value);

                    if (value)
                    {
                        Tracking.instance.SessionAction("DailyGift", Database.instance.FirstOpen());
                    }
                }
                break;
            case Dialog.PiggyBank:
                if ((value && !popup.piggyBankPopup.activeInHierarchy) || (!value && popup.piggyBankPopup.activeInHierarchy))
                {
                    popup.piggyBankPopup.SetActive(value);
                    if (value)
                    {
                        Tracking.instance.SessionAction("PiggyBank", Database.instance.FirstOpen());
                    }
                }
                break;
            case Dialog.Recollect:
                if ((value && !popup.recollectPopup.activeInHierarchy) || (!value && popup.recollectPopup.activeInHierarchy))
                {
                    popup.recollectPopup.SetActive(value);
                    if (value)
                    {
                        Tracking.instance.SessionAction("Recollect", Database.instance.FirstOpen());
                    }
                }
                break;
            case Dialog.Collectible:
                if ((value && !popup.collectiblePopup.activeInHierarchy) || (!value && popup.collectiblePopup.activeInHierarchy))
                {
                    popup.collectiblePopup.SetActive(value);
                    if (value)
                    {
                        // The tracked name here is "Collectibles", which differs from the enum
                        // name Collectible.
                        Tracking.instance.SessionAction("Collectibles", Database.instance.FirstOpen());
                    }
                }
                break;
            case Dialog.SkillBuilder:
                if ((value && !popup.skillBuilderPopup.activeInHierarchy) || (!value && popup.skillBuilderPopup.activeInHierarchy))
                {
                    popup.skillBuilderPopup.SetActive(value);
                    if (value)
                    {
                        Tracking.instance.SessionAction("SkillBuilder", Database.instance.FirstOpen());
                    }
                }
                break;
            case Dialog.DailyMission:
                if ((value && !popup.dailyMissionPopup.activeInHierarchy) || (!value && popup.dailyMissionPopup.activeInHierarchy))
                {
                    popup.dailyMissionPopup.SetActive(value);
                    if (value)
                    {
                        Tracking.instance.SessionAction("DailyMission", Database.instance.FirstOpen());
                    }
                }
                break;
            // The five pack dialogs at the end of the switch only toggle their object and send no
            // tracking event.
            case Dialog.ExpertPack1:
                if ((value && !popup.expertPack1.activeInHierarchy) || (!value && popup.expertPack1.activeInHierarchy))
                {
                    popup.expertPack1.SetActive(value);
                }
                break;
            case Dialog.ExpertPack2:
                if ((value && !popup.expertPack2.activeInHierarchy) || (!value && popup.expertPack2.activeInHierarchy))
                {
                    popup.expertPack2.SetActive(value);
                }
                break;
            case Dialog.StarterPack:
                if ((value && !popup.starterPack.activeInHierarchy) || (!value && popup.starterPack.activeInHierarchy))
                {
                    popup.starterPack.SetActive(value);
                }
                break;
            case Dialog.OfflinePack:
                if ((value && !popup.offlinePack.activeInHierarchy) || (!value && popup.offlinePack.activeInHierarchy))
                {
                    popup.offlinePack.SetActive(value);
                }
                break;
            case Dialog.OnOfflinePack:
                if ((value && !popup.onOfflinePack.activeInHierarchy) || (!value && popup.onOfflinePack.activeInHierarchy))
                {
                    popup.onOfflinePack.SetActive(value);
                }
                break;
        }

        // Closing the shop while the inventory is still open keeps dragging disabled so the camera
        // stays locked behind the inventory; in every other case dragging is the inverse of value.
        if (dialog == Dialog.Shop && popup.inventoryPopup.activeInHierarchy && !value)
        {
            flyCam.CanDrag = false;
        }
        else
        {
            flyCam.CanDrag = !value;
        }
        // Set on every call, so closing one dialog marks no popup as shown even if another is
        // still active.
        popupIsShow = value;
    }
	#endregion
    #region Force Ads
	/// <summary>
	/// Shows an interstitial at most once per adsRate plus one qualifying dialog closes. With
	/// adsRate 2, the first and second closes raise forceAdsCount to 1 and 2, and the third raises
	/// it to 3, which passes 2, resets it to 0 and shows the ad if one is loaded.
	/// </summary>
	private void ForceAds()
	{
		// True when PlayerPrefs has no "Paid" key at all; the key's stored value is not read.
		bool hasPaid = !PlayerPrefs.HasKey("Paid");
		// Forcing stops once Tracking has counted 20 ads.
		bool enoughForceAds = Tracking.instance.AdsCount < 20;
		bool premitForce = RemoteController.instance.forceAds;
		// Time.time is seconds since the app started, so no forced ad appears until the remote
		// delay has passed in this run.
		bool enoughForceTime = Time.time > RemoteController.instance.adsDelay;
		// The null check on Controller.instance comes first, so MineShafts is only read when the
		// controller exists; at least five mine shafts are required.
		bool enoughForceLevel = Controller.instance != null && Controller.instance.MineShafts.Count >= 5;
		// All six conditions must hold before the close is even counted; a close that fails any of
		// them leaves forceAdsCount unchanged.
		if (
            hasPaid 
            && enoughForceAds 
            && premitForce 
            && enoughForceTime 
            && enoughForceLevel 
            && !MyAdvertisement.instance.watchedAds)
		{
			// The counter is only increased on closes that pass every condition above.
			forceAdsCount++;
			// Strictly greater, so the ad appears on the close after the counter reaches adsRate,
			// not on the one that reaches it.
			if(forceAdsCount > RemoteController.instance.adsRate)
			{
				forceAdsCount = 0;
                // If no interstitial is loaded, the counter has already been reset and the chance
                // is skipped until another full round of closes.
                if (GalriTraUtils.THIS.isFullLoaded)
                {
                    GalriTraUtils.THIS.ShowAdsInterstitial();
                }
			}
		}
	}
    #endregion
    #region Setting Popup Behaviour
    /// <summary>
    /// Called through Sound's onMuteMusic; true shows "MUSIC OFF" with the disabled sprite, false
    /// shows "MUSIC ON" with the normal one.
    /// </summary>
    public void MusicButtonDisplay(bool value)
    {
        settingPopup.musicLabel.text = value ? "MUSIC OFF" : "MUSIC ON";
        settingPopup.musicIcon.sprite = value ? settingPopup.disableButton : settingPopup.normalButton;
    }

    /// <summary>
    /// Same mapping as the music button, for the sound toggle through onMuteSound.
    /// </summary>
    public void SoundButtonDisplay(bool value)
    {
        settingPopup.soundLabel.text = value ? "SOUND OFF" : "SOUND ON";
        settingPopup.soundIcon.sprite = value ? settingPopup.disableButton : settingPopup.normalButton;
    }
    #endregion
    #region Scrolling Setting
    public void SetShopBoothPosition(RectTransform rect)
    {
        // Scrolls the shop so the given booth sits near the top: content y becomes the negated
        // booth y minus 30. A booth at y -400 gives content y 370; x is kept.
        shopPopup.content.anchoredPosition = new Vector2(shopPopup.content.anchoredPosition.x, -(rect.anchoredPosition.y + 30f));
    }
    #endregion
    #region Level
    /// <summary>
    /// Writes "Level N" into the panel chosen by position; a Position outside these three cases
    /// changes nothing, and the same holds for the other per-panel methods below.
    /// </summary>
    public void LevelDisplay(int level, Position position)
    {
        switch (position)
        {
            case Position.MineShaft:
                mineShaftPopup.level.text = "Level " + level;
                break;
            case Position.Warehouse:
                warehousePopup.level.text = "Level " + level;
                break;
            case Position.Elevator:
                elevatorPopup.level.text = "Level " + level;
                break;
        }
    }
    #endregion
    #region NextBoostAtLevel
    public void NextBoostAtLevelDisplay(int level, Position position)
    {
        switch (position)
        {
            case Position.MineShaft:
                // int.MaxValue acts as a sentinel for no further boost and replaces the level text
                // with the maximum message.
                mineShaftPopup.nextBoostAtLevel.text = level == int.MaxValue ? "Boost Maximium" : "Next boost at level " + level;
                break;
            case Position.Warehouse:
                warehousePopup.nextBoostAtLevel.text = level == int.MaxValue ? "Boost Maximium" : "Next boost at level " + level;
                break;
            case Position.Elevator:
                elevatorPopup.nextBoostAtLevel.text = level == int.MaxValue ? "Boost Maximium" : "Next boost at level " + level;
                break;
        }
    }
    #endregion
    #region LevelSlide
    /// <summary>
    /// Sizes two progress bars between the last boost level (last) and the next one (next), each at
    /// most 300 wide. The outer bar shows current progress and the inner bar shows progress after
    /// buying step levels. If next is int.MaxValue both bars are drawn full at 300 and only their
    /// widths change.
    /// </summary>
    public void LevelSlideDisplay(int current, int next, int last, int step, Position position)
    {
        switch (position)
        {
            case Position.MineShaft:
                // The same sentinel as in NextBoostAtLevelDisplay; the width fractions are not
                // computed in that case.
                if (next == int.MaxValue)
                {
                    mineShaftPopup.levelSlideInner.sizeDelta = new Vector2(300f, mineShaftPopup.levelSlideInner.sizeDelta.y);
                    mineShaftPopup.levelSlideOuter.sizeDelta = new Vector2(300f, mineShaftPopup.levelSlideOuter.sizeDelta.y);
                }
                else
                {
                    Vector2 size = mineShaftPopup.levelSlideInner.sizeDelta;
                    // Progress after the pending upgrade. With current 15, step 10, last 10 and
                    // next 25: (15 + 10 - 10) / (25 - 10) * 300 = 300, a full bar.
                    size.x = (float)(current + step - last) / (next - last) * 300f;
                    // Clamped to 36..300 so a bar never looks empty and never spills past the
                    // track; 36 is the smallest width drawn.
                    size.x = Mathf.Clamp(size.x, 36f, 300f);
                    mineShaftPopup.levelSlideInner.sizeDelta = size;

                    size = mineShaftPopup.levelSlideOuter.sizeDelta;
                    // Current progress with the same numbers: (15 - 10) / 15 * 300 = 100. The cast
                    // to float before dividing avoids integer division, which would give 0 here.
                    size.x = (float)(current - last) / (next - last) * 300f;
                    size.x = Mathf.Clamp(size.x, 36f, 300f);
                    mineShaftPopup.levelSlideOuter.sizeDelta = size;
                }
                break;
            case Position.Warehouse:
                if (next == int.MaxValue)
                {
                    warehousePopup.levelSlideInner.sizeDelta = new Vector2(300f, warehousePopup.levelSlideInner.sizeDelta.y);
                    warehousePopup.levelSlideOuter.sizeDelta = new Vector2(300f, warehousePopup.levelSlideOuter.sizeDelta.y);
                }
                else
                {
                    Vector2 size = warehousePopup.levelSlideInner.sizeDelta;
                    size.x = (float)(current + step - last) / (next - last) * 300f;
                    size.x = Mathf.Clamp(size.x, 36f, 300f);
                    warehousePopup.levelSlideInner.sizeDelta = size;

                    size = warehousePopup.levelSlideOuter.sizeDelta;
                    size.x = (float)(current - last) / (next - last) * 300f;
                    size.x = Mathf.Clamp(size.x, 36f, 300f);
                    warehousePopup.levelSlideOuter.sizeDelta = size;
                }
                break;
            case Position.Elevator:
                if (next == int.MaxValue)
                {
                    elevatorPopup.levelSlideInner.sizeDelta = new Vector2(300f, elevatorPopup.levelSlideInner.sizeDelta.y);
                    elevatorPopup.levelSlideOuter.sizeDelta = new Vector2(300f, elevatorPopup.levelSlideOuter.sizeDelta.y);
                }
                else
                {
                    Vector2 size = elevatorPopup.levelSlideInner.sizeDelta;
                    size.x = (float)(current + step - last) / (next - last) * 300f;
                    size.x = Mathf.Clamp(size.x, 36f, 300f);
                    elevatorPopup.levelSlideInner.sizeDelta = size;

                    size = elevatorPopup.levelSlideOuter.sizeDelta;
                    size.x = (float)(current - last) / (next - last) * 300f;
                    size.x = Mathf.Clamp(size.x, 36f, 300f);
                    elevatorPopup.levelSlideOuter.sizeDelta = size;
                }
                break;
        }
    }
    #endregion

    /// <summary>
    /// The price arrives already formatted, so this only assigns text to the chosen panel.
    /// </summary>
    public void UpgradePriceDisplay(string price, Position position)
    {
        switch (position)
        {
            case Position.MineShaft:
                mineShaftPopup.upgradePrice.text = price;
                break;
            case Position.Warehouse:
                warehousePopup.upgradePrice.text = price;
                break;
            case Position.Elevator:
                elevatorPopup.upgradePrice.text = price;
                break;
        }
    }

    /// <summary>
    /// Enables or disables the upgrade button of the chosen panel; the caller decides
    /// affordability.
    /// </summary>
    public void UpgradeButtonDisplay(bool upgrade, Position position)
    {
        switch (position)
        {
            case Position.MineShaft:
                mineShaftPopup.upgradeButton.interactable = upgrade;
                break;
            case Position.Warehouse:
                warehousePopup.upgradeButton.interactable = upgrade;
                break;
            case Position.Elevator:
                elevatorPopup.upgradeButton.interactable = upgrade;
                break;
        }
    }

    /// <summary>
    /// Shows the number of levels one purchase buys, for example "x10 Level".
    /// </summary>
    public void UpgradeLevelDisplay(int level, Position position)
    {
        switch (position)
        {
            case Position.MineShaft:
                mineShaftPopup.upgradeLevel.text = "x" + level + " Level";
                break;
            case Position.Warehouse:
                warehousePopup.upgradeLevel.text = "x" + level + " Level";
                break;
            case Position.Elevator:
                elevatorPopup.upgradeLevel.text = "x" + level + " Level";
                break;
        }
    }

    public void UpgradeStepDisplay(int step, Position position)
    {
        // Maps the step to a child slot of upgradeSteps: 1 becomes 0, 10 becomes 1, 50 becomes 2,
        // and any other value, for example a max-buy step, falls to 3. upgradeSteps needs at least
        // four children.
        int index = step == 1 ? 0 : step == 10 ? 1 : step == 50 ? 2 : 3;

        switch (position)
        {
            case Position.MineShaft:
                // The handle is moved under the selected slot and centred there by zeroing its
                // local position.
                mineShaftPopup.upgradeHandle.SetParent(mineShaftPopup.upgradeSteps.GetChild(index));
                mineShaftPopup.upgradeHandle.localPosition = Vector3.zero;
                // Being the first sibling makes the handle draw first, so it sits behind the
                // slot's other children such as the label.
                mineShaftPopup.upgradeHandle.SetAsFirstSibling();
                break;
            case Position.Warehouse:
                warehousePopup.upgradeHandle.SetParent(warehousePopup.upgradeSteps.GetChild(index));
                warehousePopup.upgradeHandle.localPosition = Vector3.zero;
                warehousePopup.upgradeHandle.SetAsFirstSibling();
                break;
            case Position.Elevator:
                elevatorPopup.upgradeHandle.SetParent(elevatorPopup.upgradeSteps.GetChild(index));
                elevatorPopup.upgradeHandle.localPosition = Vector3.zero;
                elevatorPopup.upgradeHandle.SetAsFirstSibling();
                break;
        }
    }

    /// <summary>
    /// The label is hidden when the bonus is 0, but its text is still set to "+0".
    /// </summary>
    public void BonusSuperCashDisplay(int value, Position position)
    {
        switch (position)
        {
            case Position.Warehouse:
                warehousePopup.superCashBonusLabel.gameObject.SetActive(value != 0);
                warehousePopup.superCashBonusLabel.text = "+" + value;
                break;
            case Position.Elevator:
                elevatorPopup.superCashBonusLabel.gameObject.SetActive(value != 0);
                elevatorPopup.superCashBonusLabel.text = "+" + value;
                break;
            case Position.MineShaft:
                mineShaftPopup.superCashBonusLabel.gameObject.SetActive(value != 0);
                mineShaftPopup.superCashBonusLabel.text = "+" + value;
                break;
        }
    }

    /// <summary>
    /// Every cash-style value is multiplied by the transporter skin's effectiveness before
    /// formatting, and each bonus label shows the scaled upgrade value minus the scaled current
    /// value. Walking speed and transporter count are shown unscaled, as raw differences.
    /// </summary>
    public void WarehousePropertyDisplay(Warehouse.Properties current, Warehouse.Properties upgrade)
    {
        // Read once per call; the icon is refreshed too, so equipping another skin shows up the
        // next time this runs.
        float bonus = Collectible.instance.GetSkinEffective(Collectible.SkinTYPE.Transporter);

        warehousePopup.transporterIcon.sprite = Collectible.instance.GetSkinIcon(Collectible.SkinTYPE.Transporter);
        // SetNativeSize resizes the image to the new sprite's own pixel size, since skin icons can
        // differ in size.
        warehousePopup.transporterIcon.SetNativeSize();

        // For example, a loading speed of 10 with a multiplier of 1.5 shows 15 per second, and an
        // upgraded 12 gives a bonus of 18 - 15 = 3, each formatted by ConvertCash.
        warehousePopup.loadingSpeed.text = Utilities.ConvertCash(current.loadingSpeed * bonus) + "/s";
        warehousePopup.bonusLoadingSpeed.text = "+" + Utilities.ConvertCash(upgrade.loadingSpeed * bonus - current.loadingSpeed * bonus);
        warehousePopup.loadPerTransporter.text = Utilities.ConvertCash(current.loadPerTransporter * bonus);
        warehousePopup.bonusloadPerTransporter.text = "+" + Utilities.ConvertCash(upgrade.loadPerTransporter * bonus - current.loadPerTransporter * bonus);
        // Walking speed is not scaled by the skin and uses plain ToString.
        warehousePopup.walkingSpeed.text = current.walkingSpeed.ToString();
        warehousePopup.bonusWalkingSpeed.text = "+" + (upgrade.walkingSpeed - current.walkingSpeed).ToString();
        warehousePopup.transporter.text = current.transporter.ToString();
        warehousePopup.bonusTransporter.text = "+" + (upgrade.transporter - current.transporter).ToString();
        warehousePopup.totalTransportation.text = Utilities.ConvertCash(current.totalTransportation * bonus) + "/s";
        warehousePopup.bonusTotalTransportation.text = "+" + Utilities.ConvertCash(upgrade.totalTransportation * bonus - current.totalTransportation * bonus);
    }

    /// <summary>
    /// Same pattern as the warehouse panel, using the assistant skin's multiplier for load, loading
    /// speed and total transportation.
    /// </summary>
    public void ElevatorPropertyDisplay(Elevator.Properties current, Elevator.Properties upgrade)
    {
        float bonus = Collectible.instance.GetSkinEffective(Collectible.SkinTYPE.Assistant);

        elevatorPopup.assistantIcon.sprite = Collectible.instance.GetSkinIcon(Collectible.SkinTYPE.Assistant);
        elevatorPopup.assistantIcon.SetNativeSize();

        elevatorPopup.load.text = Utilities.ConvertCash(current.load * bonus);
        elevatorPopup.bonusLoad.text = "+" + Utilities.ConvertCash(upgrade.load * bonus - current.load * bonus);
        elevatorPopup.movementSpeed.text = current.movementSpeed.ToString();
        // Movement speed is unscaled; its difference is rounded to two decimals so float noise
        // does not show as a long fraction.
        elevatorPopup.bonusMovementSpeed.text = "+" + Math.Round(upgrade.movementSpeed - current.movementSpeed,2);
        elevatorPopup.loadingSpeed.text = Utilities.ConvertCash(current.loadingSpeed * bonus) + "/s";
        elevatorPopup.bonusLoadingSpeed.text = "+" + Utilities.ConvertCash(upgrade.loadingSpeed * bonus - current.loadingSpeed * bonus);
        elevatorPopup.totalTransportation.text = Utilities.ConvertCash(current.totalTransportation * bonus) + "/s";
        elevatorPopup.bonusTotalTransportation.text = "+" + Utilities.ConvertCash(upgrade.totalTransportation * bonus - current.totalTransportation * bonus);
    }

    public void MineShaftPropertyDisplay(MineShaft.Properties current, MineShaft.Properties upgrade)
    {
        // The miner skin's multiplier scales extraction, mining speed and worker capacity; miner
        // count and walking speed stay raw.
        float bonus = Collectible.instance.GetSkinEffective(Collectible.SkinTYPE.Miner);

        mineShaftPopup.minerIcon.sprite = Collectible.instance.GetSkinIcon(Collectible.SkinTYPE.Miner);
        mineShaftPopup.minerIcon.SetNativeSize();

        // The total is shown as a rate with "/s", like mining speed below; worker capacity has no
        // suffix.
        mineShaftPopup.totalExtraction.text = Utilities.ConvertCash(current.totalExtraction * bonus) + "/s";
        mineShaftPopup.bonusTotalExtraction.text = "+" + Utilities.ConvertCash(upgrade.totalExtraction * bonus - current.totalExtraction * bonus);
        mineShaftPopup.miners.text = current.miners.ToString();
        mineShaftPopup.bonusMiners.text = "+" + (upgrade.miners - current.miners).ToString();
        mineShaftPopup.walkingSpeed.text = current.walkingSpeed.ToString();
        mineShaftPopup.bonusWalkingSpeed.text = "+" + (upgrade.walkingSpeed - current.walkingSpeed).ToString();
        mineShaftPopup.miningSpeed.text = Utilities.ConvertCash(current.miningSpeed * bonus) + "/s";
        mineShaftPopup.bonusMiningSpeed.text = "+" + Utilities.ConvertCash(upgrade.miningSpeed * bonus - current.miningSpeed * bonus);
        mineShaftPopup.workerCapacity.text = Utilities.ConvertCash(current.workerCapacity * bonus);
        mineShaftPopup.bonusWorkerCapacity.text = "+" + Utilities.ConvertCash(upgrade.workerCapacity * bonus - current.workerCapacity * bonus);
    }

    /// <summary>
    /// Escape first closes open popups; only when none are flagged does it open the exit prompt, or
    /// close a showing confirm dialog instead.
    /// </summary>
    void Update()
    {
        // On ESC keypress
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Closes everything through Controller and restores dragging and the flag directly,
            // without going through ShowPopup.
            if (popupIsShow == true)
            {
                Controller.instance.CloseAllPopup();
                flyCam.CanDrag = true;
                popupIsShow = false;
            }
            else
            {
                // While the exit prompt is up, Escape does nothing; the prompt is closed only
                // through QuitCancel or QuitGame.
                if (!exitIsShow)
                {
                    // A visible confirm dialog takes precedence: Escape closes it and the exit
                    // prompt is not opened on that press.
                    if (!Confirm.instance.isShowing)
                    {
                        exitIsShow = true;
                        // The overlay is switched on together with the exit prompt, and QuitCancel
                        // switches both off.
                        popup.overlay.SetActive(true);
                        popup.exitPopup.SetActive(true);
                        Sound.instance.Play("Popup");
                    }
                    else
                    {
                        Confirm.instance.CloseConfirm();
                    }
                }
            }

        }
    }

    /// <summary>
    /// Application.Quit closes a built player; in the Unity editor it has no effect.
    /// </summary>
    public void QuitGame()
    {
        Application.Quit();
    }

    /// <summary>
    /// Undoes the exit prompt opened in Update and clears exitIsShow, so the next Escape can open
    /// it again.
    /// </summary>
    public void QuitCancel()
    {
        exitIsShow = false;
        popup.overlay.SetActive(false);
        popup.exitPopup.SetActive(false);
    }

    /// <summary>
    /// Only reward type 25, the one requested by SupportUsAds, is handled here; other types are
    /// ignored.
    /// </summary>
    private void handleReward(int type)
    {
        if (type == 25)
        {
            Notify.instance.ShowNotification("Thank you for your support!!!");
            // The revenue event is sent only after the reward arrives, never on a failed video.
            Tracking.instance.AdsRevenue("SupportUsAds");
        }
    }

    /// <summary>
    /// Shows the same message and sound as SupportUsAds does when no video is loaded.
    /// </summary>
    private void handleFalse()
    {
        Notify.instance.ShowNotification("No video rewarded.");
        Sound.instance.Play("Notification");
    }

    /// <summary>
    /// Removes the handlers added in OnEnable so a disabled component is not called back; the mute
    /// callbacks set in Start are not removed here.
    /// </summary>
    private void OnDisable()
    {
        GalriTraUtils.THIS.handleReward -= handleReward;
        GalriTraUtils.THIS.handleFalse -= handleFalse;
    }

    #region Define
    /// <summary>
    /// The popup structs are serializable so their references can be set as grouped fields in the
    /// Unity inspector.
    /// </summary>
    [Serializable]
    public struct Popup
    {
        /// <summary>
        /// Shared dim background; ShowPopup switches it for most dialogs, and the exit prompt uses
        /// it as well.
        /// </summary>
        public GameObject overlay;
        public GameObject worldMap;
        public GameObject exitPopup;
        public GameObject shopPopup;
        public GameObject gachaPopup;
        public GameObject boostPopup;
        public GameObject socialPopup;
        public GameObject ratingPopup;
        public GameObject collectPopup;
        public GameObject settingPopup;
        public GameObject managerPopup;
        public GameObject moreGamePopup;
        public GameObject overviewPopup;
        public GameObject elevatorPopup;
        public GameObject mineShaftPopup;
        public GameObject warehousePopup;
        public GameObject inventoryPopup;
        public GameObject dailyGiftPopup;
        public GameObject piggyBankPopup;
        public GameObject recollectPopup;
        public GameObject collectiblePopup;
        public GameObject skillBuilderPopup;
        public GameObject dailyMissionPopup;
        public GameObject expertPack1;
        public GameObject expertPack2;
        public GameObject starterPack;
        public GameObject offlinePack;
        public GameObject onOfflinePack;
    }

    /// <summary>
    /// Only the cash label of the world map is updated here, by CashDisplay.
    /// </summary>
    [Serializable]
    public struct WorldMap
    {
        public Text cash;
    }

    [Serializable]
    public struct ShopPopup
    {
        public Text cash;
        public Text superCash;
        public RectTransform content;
    }

    /// <summary>
    /// boostTime is declared for the inspector but not written by any method here.
    /// </summary>
    [Serializable]
    public struct MainScreen
    {
        public Text cash;
        public Text idleCash;
        public Text superCash;
        public Text boostTime;        
    }

    [Serializable]
    public struct CollectPopup
    {
        public Text offlineCash;
        public Text offlineTime;
        public Text doubleOfflineCash;
        /// <summary>
        /// claimButton and doubleButton are whole GameObjects, switched by the two double idle cash
        /// methods.
        /// </summary>
        public GameObject claimButton;
        public GameObject doubleButton;
    }
    [Serializable]
    public struct PiggyBankPopup
    {
        public Text cashLabel;
        public Text doubleCashLabel;
    }
    [Serializable]
    public struct RecollectPopup
    {
        public Text offlineCash;
        public Text storageCash;
    }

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
    /// The elevator, mine shaft and warehouse panels share the same information and feature fields,
    /// so the Position switches can address them in the same way.
    /// </summary>
    [Serializable]
    public struct ElevatorPopup
    {
        [Header("Infomation")]
        public Text level;
        public Text nextBoostAtLevel;
        public RectTransform levelSlideInner;
        public RectTransform levelSlideOuter;
        public Text superCashBonusLabel;
        public Image assistantIcon;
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
        /// <summary>
        /// Parent of the step slots; UpgradeStepDisplay reads its children by index 0 to 3.
        /// </summary>
        public RectTransform upgradeSteps;
        public RectTransform upgradeHandle;
    }

    [Serializable]
    public struct MineShaftPopup
    {
        [Header("Infomation")]
        public Text level;
        public Text nextBoostAtLevel;
        public RectTransform levelSlideInner;
        public RectTransform levelSlideOuter;
        public Text superCashBonusLabel;        
        public Image minerIcon;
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

    [Serializable]
    public struct WarehousePopup
    {
        [Header("Infomation")]
        public Text level;
        public Text nextBoostAtLevel;
        public RectTransform levelSlideInner;
        public RectTransform levelSlideOuter;
        public Text superCashBonusLabel;
        public Image transporterIcon;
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

    /// <summary>
    /// Each value selects one case in ShowPopup.
    /// </summary>
    public enum Dialog
    {
        Shop,
        Boost,
        Gacha,
        Rating,
        Social,
        Setting,
        Collect,
        Manager,
        MoreGame,
        WorldMap,
        Elevator,
        Overview,
        Warehouse,
        MineShaft,
        Inventory,
        DailyGift,
        PiggyBank,
        Recollect,
        Collectible,
        SkillBuilder,
        DailyMission,
        ExpertPack1,
        ExpertPack2,
        StarterPack,
        OfflinePack,
        OnOfflinePack
    }
    #endregion
}

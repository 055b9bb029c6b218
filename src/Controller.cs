/*
 * Runs one mine scene of an idle mining game: at start it loads the saved data for the selected
 * mine, builds the mine shafts, elevator, warehouse, fences, managers and boosts from it, and
 * copies the live state back in SaveData on pause, on quit and before any scene change. Cash and
 * super cash live here. Every cash change goes through SetCash, which refreshes the affordability
 * of every upgrade, unlock and hire button. Upgrade popups share one step count,
 * targetUpgradeStep, which a property display sets and the matching Upgrade method then spends.
 * Offline earnings come from the time since the saved offline timestamp, the idle income rate and
 * the active boosts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;

public class Controller : MonoBehaviour
{
    [SerializeField] private Shop shop;
    [SerializeField] private Model model;
    [SerializeField] private Sound sound;
    [SerializeField] private Boost boost;
    [SerializeField] private Gacha gacha;
    [SerializeField] private Rating rating;
    [SerializeField] private Setting setting;
    [SerializeField] private Graphic graphic;
    [SerializeField] private Manager manager;
    [SerializeField] private WorldMap worldMap;
    [SerializeField] private Elevator elevator;
    [SerializeField] private Warehouse warehouse;
    [SerializeField] private Inventory inventory;
    [SerializeField] private DailyGifts dailyGifts;
    [SerializeField] private Environment environment;
    [SerializeField] private _CollectGift collectCash;
    [SerializeField] private DailyMission dailyMission;
    [SerializeField] private SkillBuilder skillBuilder;
    [SerializeField] private EventController events;
    [SerializeField] private Collectible collectible;
    [SerializeField] private PigletGift pigGift;
    [SerializeField] private PopupShow popupShow;
    [SerializeField] private Recollect recollect;

    [SerializeField] private Transform barrier;
    [SerializeField] private GUIButton unlockButton;
    [SerializeField] private GameObject debrisParticle;
    [SerializeField] private GameObject mineShaftPrefab;
    [SerializeField] private TextMeshPro unlockSuperCash;
    [SerializeField] private TextMeshPro unlockPriceLabel;
    [SerializeField] private SCBonus superCashBonus;
    [SerializeField] private Fence[] fenceGroup;

    /// <summary>
    /// Multiplier on the pending offline cash: 1 normally, 2 after a rewarded video in
    /// DoubleIdleCash, and reset to 1 after collection.
    /// </summary>
    private int offlineCashFactor = 1;
    /// <summary>
    /// Chosen step per upgrade popup; 1, 10 and 50 are used as fixed level counts, and any other
    /// value makes the display compute the most levels the current cash can buy.
    /// </summary>
    private int upgradeElevatorStep = 1;
    private int upgradeMineShaftStep = 1;
    private int upgradeWarehouseStep = 1;

    /// <summary>
    /// Soft currency; changed only by adding deltas, through SetCash everywhere except UnlockMine.
    /// </summary>
    private double cash;
    /// <summary>
    /// Cash per second earned while away, rounded, and zero unless both the elevator and the
    /// warehouse have a manager.
    /// </summary>
    private double idleCash;
    /// <summary>
    /// Offline earnings waiting in the collect popup, before offlineCashFactor is applied.
    /// </summary>
    private double offlineCash;

    private float activeTime;

    private int superCash;
    /// <summary>
    /// Level count the next Upgrade call buys; shared by all three popups, so it holds whatever the
    /// last property display computed.
    /// </summary>
    private int targetUpgradeStep;
    /// <summary>
    /// Clamped offline seconds from the last UpdateOfflineCash, kept for GetLastOfflineTime.
    /// </summary>
    private int lastOfflineDuration;

    /// <summary>
    /// Set in Start and checked when the app resumes, so the resume refresh only runs once Start
    /// has loaded everything.
    /// </summary>
    private bool firstStartGame;
    /// <summary>
    /// Open-popup flags: while set, the matching CheckUpdate method re-renders that popup after
    /// each cash change.
    /// </summary>
    private bool elevatorPropertyDisplay;
    private bool warehousePropertyDisplay;
    private bool mineShaftPropertyDisplay;

    private Mineral mineral;
    private Database.Data data;
    /// <summary>
    /// Shaft shown in the mine shaft popup and the one UpgradeMineShaft acts on; cleared when that
    /// popup closes.
    /// </summary>
    private MineShaft targetMineShaft;
    /// <summary>
    /// Set in Awake so other components can reach this object before or during Start.
    /// </summary>
    public static Controller instance;

    private List<ItemBoost> itemBoost;
    /// <summary>
    /// Live shafts in floor order; index i matches data.mine[targetMine].mineShaft[i] and the floor
    /// used in manager profiles.
    /// </summary>
    private List<MineShaft> mineShafts;

    private void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// The load order matters: shafts are built before the elevator, warehouse, fences, managers
    /// and missions that read mineShafts; managers are assigned before Initialize, whose idle cash
    /// needs their Profiles; and offline cash is computed before LoadBoost subtracts the time away
    /// from the boost timers.
    /// </summary>
    private void Start()
    {
        firstStartGame = true;

        data = Database.instance.GetData;
        if (data.pigGift)
            pigGift.Initialize();

        // Rewarded-video callbacks; removed again in OnDisable.
        GalriTraUtils.THIS.handleFalse += handleFalse;
        GalriTraUtils.THIS.handleReward += handleReward;

        LoadMineFirstTime();
        LoadSkillBuilder();
        LoadCollectible();
        LoadEnvironment();
        LoadDailyGifts();
        LoadMineShaft();
        LoadElevator();
        LoadWarehouse();
        LoadInventory();
        LoadManager();
        LoadFence();
        LoadDailyMission();
        Initialize();
        LoadBoost();
    }

    /// <summary>
    /// SetCash and SetSuperCash add to fields that start at zero, so the saved totals are loaded as
    /// one delta each. SetCash also runs every affordability check.
    /// </summary>
    private void Initialize()
    {
        SetCash(data.cash);
        SetSuperCash(data.superCash);
        UpdateIdleCash();
        UpdateOfflineCash();
    }

    /// <summary>
    /// An empty mine list means a new save: it gets the configured starting cash and freshly built
    /// mine data.
    /// </summary>
    private void LoadMineFirstTime()
    {
        if (data.mine.Count > 0)
            return;

        data.cash = setting.configuration.startedCash;
        data.Initialize();
    }

    /// <summary>
    /// Each saved shaft is placed mineShaftOffset lower than the one before, starting at the
    /// barrier, e.g. offset 3 puts floor 2 at barrier.y minus 6.
    /// </summary>
    private void LoadMineShaft()
    {
        mineShafts = new List<MineShaft>();

        for (var i = 0; i < data.mine[data.targetMine].mineShaft.Count; i++)
        {
            var position = barrier.position + Vector3.down * setting.mineShaft.mineShaftOffset * i;

            var mineShaft = Instantiate(mineShaftPrefab, position, Quaternion.identity);
            mineShafts.Add(mineShaft.GetComponent<MineShaft>());
            mineShafts[i].Property = data.mine[data.targetMine].mineShaft[i];
            mineShafts[i].Initialize(this);
        }

        UpdateBarrier();
    }

    /// <summary>
    /// With no shafts yet, a default level-1 elevator is built for a depth of one shaft offset
    /// instead of using saved data.
    /// </summary>
    private void LoadElevator()
    {
        if (mineShafts.Count != 0)
            elevator.Property = data.mine[data.targetMine].elevator;
        else
            elevator.Property = model.GetElevatorProperty(
                setting.mineShaft.mineShaftOffset, 1, 0);

        elevator.MineShafts = mineShafts;
        elevator.Initialize(setting.mineShaft.mineShaftOffset);
    }

    private void LoadEnvironment()
    {
        mineral = (Mineral)data.targetMine;
        environment.Initialize(mineral);
    }

    /// <summary>
    /// Warehouse width is the horizontal distance from its exploited point to its gathering point,
    /// and the model uses it to build a default level-1 warehouse when the mine has no shafts.
    /// </summary>
    private void LoadWarehouse()
    {
        if (mineShafts.Count == 0)
        {
            var width = warehouse.GatheringPoint.x - warehouse.ExploitedPoint.x;
            warehouse.Property = model.GetWarehouseProperty(width, 1, 0);
        }
        else
            warehouse.Property = data.mine[data.targetMine].warehouse;

        warehouse.Initialize();
    }

    /// <summary>
    /// fenceIndex is the shaft count at which the next fence blocks new shafts. A zero value is set
    /// to the first step and written back into the mine list.
    /// </summary>
    private void LoadFence()
    {
        if (data.mine[data.targetMine].fenceIndex == 0)
        {
            var mine = data.mine[data.targetMine];
            mine.fenceIndex = setting.mineShaft.barrierUnlockStep;
            data.mine[data.targetMine] = mine;
        }

        if (mineShafts.Count < setting.mineShaft.barrierUnlockStep)
            return;

        // With barrierUnlockStep 5 and fenceIndex 10, step is 1: fenceGroup[0] is already passed
        // and hidden, and fenceGroup[1] is set up only if exactly 10 shafts exist.
        var step = data.mine[data.targetMine].fenceIndex / setting.mineShaft.barrierUnlockStep - 1;
        for (var i = 0; i < fenceGroup.Length; i++)
        {
            if (step == i && mineShafts.Count == 
                data.mine[data.targetMine].fenceIndex)
            {
                // An unlocked fence ends the whole loop, so fences after it are not touched.
                if (!data.mine[data.targetMine].fence.locked)
                    return;

                var property = data.mine[data.targetMine].fence;
                // A fence still counting down loses the time spent away from its remaining time,
                // floored at 0.
                if (data.mine[data.targetMine].fence.process && !data.mine[data.targetMine].fence.unlock)
                {
                    property.remaining -= Utilities.GetOfflineTime(
                        data.mine[data.targetMine].offline);

                    if (property.remaining < 0)
                        property.remaining = 0;
                }

                fenceGroup[i].Property = property;
                fenceGroup[i].Initialize(this);
            }
            else if (step > i)
                fenceGroup[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// When there is no global item list, it is built by concatenating every mine's own item list
    /// in mine order.
    /// </summary>
    private void LoadInventory()
    {
        if (data.itemList == null)
        {
            data.itemList = new List<Item>();
            for (var i = 0; i < data.mine.Count; i++)
            {
                if (data.mine[i].itemList.Count > 0)
                    for (var j = 0; j < data.mine[i].itemList.Count; j++)
                        data.itemList.Add(data.mine[i].itemList[j]);
            }
        }

        inventory.Items = data.itemList;
    }

    /// <summary>
    /// Profiles are cleared only for a mine that has no shafts and a resetCount of exactly 1.
    /// </summary>
    private void LoadManager()
    {
        if (data.mine[data.targetMine].profile.Count > 0 &&
            mineShafts.Count == 0 && data.mine[data.targetMine].resetCount == 1)
            data.mine[data.targetMine].profile.Clear();

        manager.Profiles = data.mine[data.targetMine].profile;

        if (data.cards == null)
            data.cards = new List<ManagerCard>();

        manager.Cards = data.cards;

        for (var i = 0; i < data.mine[data.targetMine].profile.Count; i++)
        {
            if (data.mine[data.targetMine].profile[i].assign)
            {
                if (data.mine[data.targetMine].profile[i].position == Position.MineShaft)
                {
                    // The floor is copied into a local so the skill callback uses this profile's
                    // floor when it runs later.
                    var profile = data.mine[data.targetMine].profile[i];
                    var floor = profile.floor;
                    profile.skillAction = () => { mineShafts[floor].ManagerSkill(); };

                    mineShafts[data.mine[data.targetMine].profile[i].floor].Profiles = profile;
                    mineShafts[data.mine[data.targetMine].profile[i].floor].ManagerAssign();
                }
                
                if (data.mine[data.targetMine].profile[i].position == Position.Elevator)
                {
                    data.mine[data.targetMine].profile[i].skillAction = () => { elevator.ManagerSkill(); };

                    elevator.Profiles = data.mine[data.targetMine].profile[i];
                    elevator.ManagerAssign();
                }
                
                if (data.mine[data.targetMine].profile[i].position == Position.Warehouse)
                {
                    data.mine[data.targetMine].profile[i].skillAction = () => { warehouse.ManagerSkill(); };

                    warehouse.Profiles = data.mine[data.targetMine].profile[i];
                    warehouse.ManagerAssign();
                }
            }
        }
    }

    /// <summary>
    /// Offline seconds come from the saved offline timestamp; both the ads boost and each item
    /// boost lose that time, floored at 0.
    /// </summary>
    private void LoadBoost()
    {
        var pass = Utilities.GetOfflineTime(data.mine[data.targetMine].offline);

        var remaining = data.mine[data.targetMine].adsBoostRemaining;
        remaining -= pass;
        if (remaining < 0)
            remaining = 0;

        boost.AdsBoostRemaining = remaining;
        itemBoost = data.mine[data.targetMine].itemBoost;
        for (var i = 0; i < itemBoost.Count; i++)
        {
            itemBoost[i].boostRemaining -= pass;
            if (itemBoost[i].boostRemaining < 0)
                itemBoost[i].boostRemaining = 0;
        }

        // Expired item boosts are dropped from the saved list itself, because itemBoost is the
        // same list object held in the mine data.
        itemBoost.RemoveAll(target => target.boostRemaining == 0);
        boost.ItemBoosts = itemBoost;
        boost.ForeverBoost = data.foreverBoost;
        boost.IdleCashBoost = data.idleCashBoost;
        boost.Initialize(setting.boost.duration, setting.boost.maxDuration, setting.boost.effective);
    }

    private void LoadDailyGifts()
    {
        dailyGifts.DailyGift = data.dailyGifts;
        
        // An empty date is replaced with the string form of the default DateTime, so the parse
        // below always has a value.
        if (data.lastGift == string.Empty)
            data.lastGift = new DateTime().ToString();

        dailyGifts.LastGift = Convert.ToDateTime(data.lastGift);
        dailyGifts.Initialize();
    }

    private void LoadDailyMission()
    {
        // Daily missions switch on for good once a mine has more than five shafts, and the flag is
        // stored at once.
        if (mineShafts.Count > 5 && !data.mission)
        {
            data.mission = true;
            Database.instance.SetData(data);
        }

        if (!data.mission)
            return;

        dailyMission.Property = data.quest;
        dailyMission.Initialize();
    }

    private void LoadSkillBuilder()
    {
        skillBuilder.Property = data.skill;
        skillBuilder.Initialize();
    }

    private void LoadCollectible()
    {
        if (data.collectible.minerUnlockSkin == null)
            data.collectible.Initialize();

        collectible.Property = data.collectible;
        collectible.Initialize();
    }

    /// <summary>
    /// Only shafts with a manager add to extraction, and the result is capped by the slower
    /// transport stage. Example: extraction 500, elevator 300, warehouse 400 gives 300; with
    /// idleCashRate 10 that is 300/100*10 = 30 per second.
    /// </summary>
    public void UpdateIdleCash()
    {
        if (elevator.Profiles != null && warehouse.Profiles != null)
        {
            var extraction = 0d;
            for (var i = 0; i < mineShafts.Count; i++)
                if (mineShafts[i].Profiles != null)
                    extraction += mineShafts[i].Property.totalExtraction;

            var performance = extraction;
            if (performance > elevator.Property.totalTransportation)
                performance = elevator.Property.totalTransportation;

            if (performance > warehouse.Property.totalTransportation)
                performance = warehouse.Property.totalTransportation;

            idleCash = Math.Round(performance / 100d * setting.configuration.idleCashRate);
        }
        else
            idleCash = 0;

        // The super-cash unlock price depends on idle cash, so its label is only filled in and
        // shown while idle cash is positive.
        if (idleCash > 0)
            unlockSuperCash.text = model.GetMineShaftPriceWithSuperCash(
                mineShafts.Count, idleCash).ToString();

        unlockSuperCash.transform.parent.gameObject.SetActive(idleCash > 0);
        graphic.IdleCashDisplay(idleCash);
    }

    /// <summary>
    /// Hides the barrier at the maximum floor, and also while the fence for the current shaft count
    /// is still standing (fenceIndex equals the count); otherwise moves it one offset below the
    /// lowest shaft and refreshes its price and button.
    /// </summary>
    private void UpdateBarrier()
    {
        if (mineShafts.Count == setting.mineShaft.maxFloor)
        {
            barrier.gameObject.SetActive(false);
            return;
        }
        
        if (mineShafts.Count % setting.mineShaft.barrierUnlockStep == 0 &&
            mineShafts.Count > 0)
        {
            if (data.mine[data.targetMine].fenceIndex == mineShafts.Count)
            {
                barrier.gameObject.SetActive(false);
                return;
            }
            else
                if (!barrier.gameObject.activeInHierarchy)
                    barrier.gameObject.SetActive(true);
        }

        if (mineShafts.Count > 0)
            barrier.position = mineShafts[mineShafts.Count - 1].transform.position +
                Vector3.down * setting.mineShaft.mineShaftOffset;

        var priceMineShaftCash = model.GetMineShaftPriceWithCash(mineShafts.Count);
        unlockButton.Interactable(cash >= priceMineShaftCash);
        unlockPriceLabel.text = Utilities.ConvertCash(priceMineShaftCash);
    }

    /// <summary>
    /// Moves fenceIndex on by one step and removes the fence for the current count, e.g. 5 shafts
    /// with step 5 clear fenceGroup[0]. The first fence removed also turns daily missions on and
    /// saves.
    /// </summary>
    public void UnlockFence()
    {
        var mine = data.mine[data.targetMine];
        mine.fenceIndex += setting.mineShaft.barrierUnlockStep;
        data.mine[data.targetMine] = mine;

        var step = mineShafts.Count / setting.mineShaft.barrierUnlockStep - 1;
        Instantiate(debrisParticle, fenceGroup[step].transform.position, Quaternion.identity);

        fenceGroup[step].gameObject.SetActive(false);

        UpdateBarrier();

        if (data.mission)
            return;

        data.mission = true;
        SaveData();
        Database.instance.SetData(data);
        dailyMission.Initialize();
    }

    /// <summary>
    /// Runs after a new shaft is added: when the count lands on a fence step below the maximum,
    /// that fence gets a fresh property priced for this count.
    /// </summary>
    private void UpdateFence()
    {
        if (mineShafts.Count == setting.mineShaft.maxFloor)
            return;

        if (mineShafts.Count % setting.mineShaft.barrierUnlockStep != 0)
            return;

        var step = data.mine[data.targetMine].fenceIndex / setting.mineShaft.barrierUnlockStep - 1;
        
        fenceGroup[step].Property = model.GetFenceProperty(mineShafts.Count);
        fenceGroup[step].CanUnlock(fenceGroup[step].Property.cashPrice <= cash);
        fenceGroup[step].Initialize(this);
    }

    /// <summary>
    /// The raw time away is kept in away for the boost checks, while the payout uses that time
    /// clamped to maxStorageTime. Times below minStorageTime pay nothing and lead to the event
    /// popup or closing the offline popup.
    /// </summary>
    private void UpdateOfflineCash()
    {
        var away = Utilities.GetOfflineTime(data.mine[data.targetMine].offline);
        var offlineTime = Mathf.Clamp(away, 0, setting.configuration.maxStorageTime);
        lastOfflineDuration = offlineTime;

        if (offlineTime == 0 || offlineTime < setting.configuration.minStorageTime)
        {
            // The completed flag is cleared and saved before the event popup is scheduled.
            if (_Database.instance.GetData.completed)
            {
                var eventData = _Database.instance.GetData;
                eventData.completed = false;
                _Database.instance.SetData(eventData);
                StartCoroutine(DelayToShowEventPopup());
            }
            else
                popupShow.CloseOfflinePopup();
            return;
        }

        // Item boosts count only if they outlast the whole absence, and their effects add up.
        // Example: active boosts of 2 and 3 give 5; foreverBoost 2 makes 10; an ads boost with
        // effective 2 makes 20.
        var boost = 0;
        itemBoost = data.mine[data.targetMine].itemBoost;
        for (var i = 0; i < itemBoost.Count; i++)
            if (itemBoost[i].boostRemaining > away)
                boost += itemBoost[i].boostEffective;

        if (boost == 0)
            boost = 1;

        boost *= data.foreverBoost != 0 ? data.foreverBoost : 1;

        if (data.mine[data.targetMine].adsBoostRemaining > away)
            boost *= setting.boost.effective;

        // Example: idle cash 30, 3600 seconds, boost 20 and idleCashBoost 1 give 2,160,000.
        offlineCash = idleCash * offlineTime * boost * data.idleCashBoost;
        if (offlineCash == 0)
            return;

        graphic.OfflineCashDisplay(offlineCash);
        graphic.OfflineTimeDisplay(offlineTime);
        CloseAllPopup();
        graphic.ShowPopup(true, Graphic.Dialog.Collect);
    }

    /// <summary>
    /// Gives the text for the most one absence could pay: the full maxStorageTime, every stored
    /// item boost regardless of time left, and the ads boost if any of it remains.
    /// </summary>
    public string GetFullOfflineCash()
    {
        var boost = 0;
        itemBoost = data.mine[data.targetMine].itemBoost;
        for (var i = 0; i < itemBoost.Count; i++)
            boost += itemBoost[i].boostEffective;

        if (boost == 0)
            boost = 1;

        boost *= data.foreverBoost != 0 ? data.foreverBoost : 1;

        if (data.mine[data.targetMine].adsBoostRemaining > 0)
            boost *= setting.boost.effective;

        return Utilities.ConvertCash(idleCash * setting.configuration.maxStorageTime *
            boost * data.idleCashBoost);
    }

    public int GetLastOfflineTime()
    {
        return lastOfflineDuration;
    }

    private void CheckUnlockNewShaft()
    {
        var nextMineShaftCost = model.GetMineShaftPriceWithCash(mineShafts.Count);
        unlockButton.Interactable(nextMineShaftCost <= cash);
    }

    /// <summary>
    /// For each shaft, reports whether one level is affordable after the percentage discount, plus
    /// the most levels cash can buy, then refreshes the open shaft popup.
    /// </summary>
    public void CheckUpdateMineShaft()
    {
        for (var i = 0; i < mineShafts.Count; i++)
        {
            var toMaxLevel = model.GetMaxUpgradeLevel(cash, mineShafts[i].Property.floor,
                mineShafts[i].Property.level, Position.MineShaft,
                mineShafts[i].Boosts.upgradeCost);

            var upgradeCost = model.GetUpgradePrice(mineShafts[i].Property.floor,
                mineShafts[i].Property.level, 1, Position.MineShaft);
            // The discount is a percentage: cost 2000 with upgradeCost boost 15 becomes 2000 -
            // 20*15 = 1700.
            upgradeCost -= upgradeCost / 100 * mineShafts[i].Boosts.upgradeCost;

            mineShafts[i].CanUpgrade(upgradeCost <= cash, toMaxLevel);
        }

        if (mineShaftPropertyDisplay && targetMineShaft != null)
            MineShaftPropertyDisplay(targetMineShaft);
    }

    public void CheckUpdateElevator()
    {
        var toMaxLevel = model.GetMaxUpgradeLevel(cash, 0, elevator.Property.level,
            Position.Elevator, elevator.Boosts.upgradeCost);

        var upgradeCost = model.GetUpgradePrice(0, elevator.Property.level,
            1, Position.Elevator);
        upgradeCost -= upgradeCost / 100 * elevator.Boosts.upgradeCost;

        elevator.CanUpgrade(upgradeCost <= cash, toMaxLevel);
        if (elevatorPropertyDisplay)
            ElevatorPropertyDisplay();
    }

    public void CheckUpdateWarehouse()
    {
        var toMaxLevel = model.GetMaxUpgradeLevel(cash, 0,
            warehouse.Property.level, Position.Warehouse, warehouse.Boosts.upgradeCost);

        var upgradeCost = model.GetUpgradePrice(0,
            warehouse.Property.level, 1, Position.Warehouse);
        upgradeCost -= upgradeCost / 100 * warehouse.Boosts.upgradeCost;

        warehouse.CanUpgrade(upgradeCost <= cash, toMaxLevel);
        if (warehousePropertyDisplay)
            WarehousePropertyDisplay();
    }

    private void CheckUnlockFence()
    {
        if (mineShafts.Count == setting.mineShaft.maxFloor)
            return;

        if (mineShafts.Count < setting.mineShaft.barrierUnlockStep)
            return;

        var step = mineShafts.Count / setting.mineShaft.barrierUnlockStep - 1;

        if (fenceGroup[step].Property.process)
            return;

        var cashPrice = fenceGroup[step].Property.cashPrice;
        fenceGroup[step].CanUnlock(cashPrice <= cash);
    }

    /// <summary>
    /// Only one hire popup is expected at a time; if several flags are set, the warehouse price
    /// wins, and with none set the cost stays 0.
    /// </summary>
    public void CheckHireManager()
    {
        var hireCost = 0d;
        if (manager.ElevatorManagerDisplay)
            hireCost = model.GetManagerPrice(data.mine[data.targetMine].elevatorRecruitment, Position.Elevator);

        if (manager.MineShaftManagerDisplay)
            hireCost = model.GetManagerPrice(data.mine[data.targetMine].mineShaftRecruitment,
                Position.MineShaft);

        if (manager.WarehouseManagerDisplay)
            hireCost = model.GetManagerPrice(data.mine[data.targetMine].warehouseRecruitment, Position.Warehouse);

        manager.UpdateHireManager(hireCost, hireCost <= cash);
    }

    public void SetSuperCash(int value)
    {
        superCash += value;
        graphic.SuperCashDisplay(superCash);
    }

    /// <summary>
    /// Video id 22 is the one handleReward maps to DoubleIdleCash.
    /// </summary>
    public void DoubleIdleCashReward()
    {
        if (GalriTraUtils.THIS.isVideoLoaded)
        {
            GalriTraUtils.THIS.CallShowVideoReward(22);
        }
        else
        {
            Notify.instance.ShowNotification("No video rewarded.");
            Sound.instance.Play("Notification");
        }
    }


    private void DoubleIdleCash()
    {
        offlineCashFactor = 2;
        graphic.OfflineCashDisplay(offlineCash * offlineCashFactor);
        graphic.DoubleIdleCashRewardedDisplay();
    }

    /// <summary>
    /// Only an undoubled collection is passed to recollect, together with the time away and the
    /// base amount.
    /// </summary>
    public void CollectIdleCash()
    {
        if (offlineCashFactor == 1)
        {
            var time = Utilities.GetOfflineTime(data.mine[data.targetMine].offline);
            recollect.Initialize(time, offlineCash);
        }

        collectCash.Collect(offlineCash * offlineCashFactor, null);
        offlineCash = 0;
        offlineCashFactor = 1;

        graphic.DoubleIdleCashRefreshDisplay();
        graphic.ShowPopup(false, Graphic.Dialog.Collect);
        Sound.instance.Play("Collect");

        if (_Database.instance.GetData.completed)
        {
            var eventData = _Database.instance.GetData;
            eventData.completed = false;
            _Database.instance.SetData(eventData);
            StartCoroutine(DelayToShowEventPopup());
        }
        else
            popupShow.CloseOfflinePopup();
    }

    private IEnumerator DelayToShowEventPopup()
    {
        yield return new WaitForSeconds(0.5f);
        events.EventPopupDisplay();
    }

    public double GetInstantCash()
    {
        return model.GetInstantCash(idleCash);
    }

    public double GetIdleCash()
    {
        return idleCash;
    }

    public Mineral GetMineral
    {
        get { return mineral; }
    }

    public Database.Data Data
    {
        get { return data; }
        set { data = value; }
    }

    public List<MineShaft> MineShafts
    {
        get { return mineShafts; }
    }

    /// <summary>
    /// The price uses the recruitment count before its increment, so each hire for a position costs
    /// the next tier. The paid path charges cash and returns straight away; its SetCash call
    /// already refreshes the hire button.
    /// </summary>
    public Profile GetManagerProfile(Position position, bool noJunior = false)
    {
        var recruitment = 0;
        switch (position)
        {
            case Position.MineShaft:
                recruitment = data.mine[data.targetMine].mineShaftRecruitment;
                var mineData = data.mine[data.targetMine];
                mineData.mineShaftRecruitment++;
                data.mine[data.targetMine] = mineData;
                break;

            case Position.Elevator:
                recruitment = data.mine[data.targetMine].elevatorRecruitment;
                mineData = data.mine[data.targetMine];
                mineData.elevatorRecruitment++;
                data.mine[data.targetMine] = mineData;
                break;

            case Position.Warehouse:
                recruitment = data.mine[data.targetMine].warehouseRecruitment;
                mineData = data.mine[data.targetMine];
                mineData.warehouseRecruitment++;
                data.mine[data.targetMine] = mineData;
                break;
        }

        Profile profile;
        if (noJunior == false)
        {
            var hireCost = model.GetManagerPrice(recruitment, position);
            SetCash(-hireCost);

            return model.GetManagerProfile(position, hireCost);
        }
        else
        {
            // The free path keeps drawing random profiles at zero cost until one is not a Junior.
            do
            {
                profile = model.GetManagerProfile(position, 0d);
            } while (profile.experience == Experience.Junior);
        }

        CheckHireManager();
        return profile;
    }

    public int GetSuperCash
    {
        get { return superCash; }
    }

    /// <summary>
    /// Takes a signed delta; spending passes a negative value. Afterwards every upgrade, unlock and
    /// hire button is re-checked against the new total.
    /// </summary>
    public void SetCash(double value)
    {
        cash += value;
        graphic.CashDisplay(cash);

        CheckUpdateMineShaft();
        CheckUpdateElevator();
        CheckUpdateWarehouse();
        CheckUnlockNewShaft();
        CheckUnlockFence();
        CheckHireManager();
    }

    public void SetUpgradeElevatorStep(int step)
    {
        upgradeElevatorStep = step;
        graphic.UpgradeStepDisplay(step, Position.Elevator);
        ElevatorPropertyDisplay();
    }

    public void SetUpgradeMineShaftStep(int step)
    {
        upgradeMineShaftStep = step;
        graphic.UpgradeStepDisplay(step, Position.MineShaft);
        MineShaftPropertyDisplay(targetMineShaft);
    }

    public void SetUpgradeWarehouseStep(int step)
    {
        upgradeWarehouseStep = step;
        graphic.UpgradeStepDisplay(step, Position.Warehouse);
        WarehousePropertyDisplay();
    }

    /// <summary>
    /// Unlocking happens only after the player confirms. The price is fixed when the dialog opens
    /// and is charged inside the callback.
    /// </summary>
    public void UnlockMineShaftWithSuperCash()
    {
        var newMineShaftCost = model.GetMineShaftPriceWithSuperCash(mineShafts.Count, idleCash);
        if (newMineShaftCost > superCash)
        {
            Notify.instance.ShowNotification("Not enough super cash.");
            Sound.instance.Play("Notification");
            return;
        }

        Confirm.instance.ShowConfirm(() =>
        {
            // The shaft is added before the fence and barrier updates, because both read the new
            // shaft count.
            UnlockMineShaft();
            UpdateFence();
            SetSuperCash(-newMineShaftCost);
            UpdateIdleCash();
            UpdateBarrier();

            Tracking.instance.SuperCashUseUnlockRoom(newMineShaftCost, mineShafts.Count);
        }, "Do you want to unlock mine shaft for <color=#5CEC1FFF>" + newMineShaftCost +
            "</color> super cash?");
    }

    public void UnlockMineShaftWithCash()
    {
        var newMineShaftCost = model.GetMineShaftPriceWithCash(mineShafts.Count);
        if (newMineShaftCost > cash)
            return;

        UnlockMineShaft();
        UpdateFence();
        SetCash(-newMineShaftCost);
        UpdateIdleCash();
        UpdateBarrier();
    }

    /// <summary>
    /// The first shaft goes at the barrier and each later one one offset below the last. The new
    /// shaft gets floor count-1 and level 1, its property is appended to the saved list, and the
    /// elevator cable is stretched to the new depth.
    /// </summary>
    private void UnlockMineShaft()
    {
        Vector3 position;
        if (mineShafts.Count == 0)
            position = barrier.position;
        else
            position = mineShafts[mineShafts.Count - 1].transform.position +
                Vector3.down * setting.mineShaft.mineShaftOffset;

        var mineShaft = Instantiate(mineShaftPrefab, position, Quaternion.identity);
        // The debris effect is placed at x = 0 and z = 0, at the new shaft's height.
        Instantiate(debrisParticle, Vector3.up * position.y, Quaternion.identity);

        mineShafts.Add(mineShaft.GetComponent<MineShaft>());

        var width = mineShafts[mineShafts.Count - 1].ExploitedPoint.x - 
            mineShafts[mineShafts.Count - 1].GatheringPoint.x;

        var multiplier = model.GetMineMultiplier((Mineral)data.targetMine, 
            data.mine[data.targetMine].resetCount);

        var properties = model.GetMineShaftProperty(width, mineShafts.Count - 1, 1, 0, multiplier);
        mineShafts[mineShafts.Count - 1].Property = properties;
        mineShafts[mineShafts.Count - 1].Initialize(this);

        data.mine[data.targetMine].mineShaft.Add(properties);

        var depth = setting.mineShaft.mineShaftOffset * mineShafts.Count;
        var totalTransportation = model.GetTotalPerformance(1, depth,
            elevator.Property.movementSpeed, elevator.Property.loadingSpeed,
            elevator.Property.load);

        elevator.UpdateCable(mineShafts.Count - 1, setting.mineShaft.mineShaftOffset, totalTransportation);

        sound.Play("Explosion");

        // A manager on the shaft just above with the above/below income skill still active also
        // boosts the new shaft's extraction.
        if (mineShafts.Count >= 2)
        {
            if (mineShafts[mineShafts.Count - 2].Profiles != null)
            {
                if (mineShafts[mineShafts.Count - 2].Profiles.maintainRemaining > 0)
                {
                    if (mineShafts[mineShafts.Count - 2].Profiles.skill ==
                        Skill.MultiplyIncomesCurrentAboveBelowShafts)
                    {
                        var bonusValue = mineShafts[mineShafts.Count - 2].Profiles.effective;
                        mineShafts[mineShafts.Count - 1].BonusTotalExtraction(bonusValue);
                    }
                }
            }
        }

        if (mineShafts.Count >= 3 && !data.pigGift)
        {
            data.pigGift = true;
            pigGift.Initialize();
        }

        // The rating popup opens only when the shaft count becomes exactly 5 and no rating is
        // recorded.
        if (mineShafts.Count == 5 && rating.Rated == 0)
            graphic.ShowPopup(true, Graphic.Dialog.Rating);
    }

    /// <summary>
    /// Buys targetUpgradeStep levels, so ElevatorPropertyDisplay must have run for the elevator
    /// just before this. A super-cash bonus is paid when the levels passed include a bonus level.
    /// </summary>
    public void UpgradeElevator()
    {
        var upgradeCost = model.GetUpgradePrice(0, elevator.Property.level,
            targetUpgradeStep, Position.Elevator);
        upgradeCost -= upgradeCost / 100 * elevator.Boosts.upgradeCost;

        if (cash < upgradeCost)
            return;

        var superCashBonus = model.GetSuperCashBonus(elevator.Property.level + 
            targetUpgradeStep, elevator.Property.level, Position.Elevator);
        if (superCashBonus > 0)
        {
            SetSuperCash(superCashBonus);
            sound.Play("Bonus");
            this.superCashBonus.Show(superCashBonus);
        }

        var currentElevator = elevator.Property;
        var nextElevator = model.GetElevatorProperty(setting.mineShaft.mineShaftOffset *
            mineShafts.Count, elevator.Property.level, targetUpgradeStep);

        elevator.Upgrade(nextElevator);
        SetCash(-upgradeCost);
        ElevatorPropertyDisplay();
        graphic.UpgradeElevatorEffect(currentElevator, nextElevator);
        UpdateIdleCash();
        Sound.instance.Play("Upgrade");
    }

    /// <summary>
    /// Acts on targetMineShaft with the step from the last MineShaftPropertyDisplay; both are set
    /// when that popup opens.
    /// </summary>
    public void UpgradeMineShaft()
    {
        var upgradeCost = model.GetUpgradePrice(targetMineShaft.Property.floor,
            targetMineShaft.Property.level, targetUpgradeStep, Position.MineShaft);
        upgradeCost -= upgradeCost / 100 * targetMineShaft.Boosts.upgradeCost;

        if (cash < upgradeCost)
            return;

        var width = targetMineShaft.ExploitedPoint.x - 
            targetMineShaft.GatheringPoint.x;

        var superCashBonus = model.GetSuperCashBonus(targetMineShaft.Property.level + 
            targetUpgradeStep, targetMineShaft.Property.level, Position.MineShaft);
        if (superCashBonus > 0)
        {
            SetSuperCash(superCashBonus);
            sound.Play("Bonus");
            this.superCashBonus.Show(superCashBonus);
        }

        var multiplier = model.GetMineMultiplier((Mineral)data.targetMine,
            data.mine[data.targetMine].resetCount);

        var currentMineShaft = targetMineShaft.Property;
        var nextMineShaft = model.GetMineShaftProperty(width, targetMineShaft.Property.floor, 
            targetMineShaft.Property.level, targetUpgradeStep, multiplier);

        targetMineShaft.Upgrade(nextMineShaft);
        SetCash(-upgradeCost);
        MineShaftPropertyDisplay(targetMineShaft);
        graphic.UpgradeMineShaftEffect(currentMineShaft, nextMineShaft);
        UpdateIdleCash();
        Sound.instance.Play("Upgrade");
    }

    /// <summary>
    /// Like the other upgrades, buys the level count left by the last WarehousePropertyDisplay and
    /// then refreshes the popup and idle cash.
    /// </summary>
    public void UpgradeWarehouse()
    {
        var upgradeCost = model.GetUpgradePrice(0, warehouse.Property.level,
            targetUpgradeStep, Position.Warehouse);
        upgradeCost -= upgradeCost / 100 * warehouse.Boosts.upgradeCost;

        if (cash < upgradeCost)
            return;

        var width = warehouse.GatheringPoint.x - warehouse.ExploitedPoint.x;
        var superCashBonus = model.GetSuperCashBonus(warehouse.Property.level +
            targetUpgradeStep, warehouse.Property.level, Position.Warehouse);
        if (superCashBonus > 0)
        {
            SetSuperCash(superCashBonus);
            sound.Play("Bonus");
            this.superCashBonus.Show(superCashBonus);
        }

        var currentWarehouse = warehouse.Property;
        var nextWarehouse = model.GetWarehouseProperty(width,
            warehouse.Property.level, targetUpgradeStep);

        warehouse.Upgrade(nextWarehouse);
        SetCash(-upgradeCost);
        WarehousePropertyDisplay();
        graphic.UpgradeWarehouseEffect(currentWarehouse, nextWarehouse);
        UpdateIdleCash();
        Sound.instance.Play("Upgrade");
    }

    /// <summary>
    /// Step 1, 10 or 50 is used as chosen; any other step becomes the most affordable levels,
    /// clamped to at least 1. The shown price is rounded after the discount and compared with cash
    /// for the button.
    /// </summary>
    public void WarehousePropertyDisplay()
    {
        warehousePropertyDisplay = true;
        if (upgradeWarehouseStep != 1 && upgradeWarehouseStep != 10 && upgradeWarehouseStep != 50)
            targetUpgradeStep = model.GetMaxUpgradeLevel(cash, 0, warehouse.Property.level,
                Position.Warehouse, warehouse.Boosts.upgradeCost);
        else
            targetUpgradeStep = upgradeWarehouseStep;

        targetUpgradeStep = Mathf.Clamp(targetUpgradeStep, 1, int.MaxValue);
        var superCashBonus = model.GetSuperCashBonus(warehouse.Property.level + targetUpgradeStep,
            warehouse.Property.level, Position.Warehouse);
        var upgradeCost = model.GetUpgradePrice(0, warehouse.Property.level,
                targetUpgradeStep, Position.Warehouse);
        upgradeCost -= upgradeCost / 100 * warehouse.Boosts.upgradeCost;
        upgradeCost = Math.Round(upgradeCost);

        var width = warehouse.GatheringPoint.x - warehouse.ExploitedPoint.x;
        var nextWarehouse = model.GetWarehouseProperty(width,
            warehouse.Property.level, targetUpgradeStep);

        graphic.BonusSuperCashDisplay(superCashBonus, Position.Warehouse);
        graphic.LevelDisplay(warehouse.Property.level, Position.Warehouse);
        graphic.NextBoostAtLevelDisplay(model.GetNextBoostAtLevel(warehouse.Property.level,
            Position.Warehouse), Position.Warehouse);
        graphic.LevelSlideDisplay(warehouse.Property.level, model.GetNextBoostAtLevel(warehouse.Property.level,
            Position.Warehouse), model.GetLastBoostAtLevel(warehouse.Property.level,
            Position.Warehouse), targetUpgradeStep, Position.Warehouse);
        graphic.WarehousePropertyDisplay(warehouse.Property, nextWarehouse);
        graphic.UpgradePriceDisplay(Utilities.ConvertCash(upgradeCost), Position.Warehouse);
        graphic.UpgradeLevelDisplay(targetUpgradeStep, Position.Warehouse);
        graphic.UpgradeButtonDisplay(upgradeCost <= cash, Position.Warehouse);
        graphic.ShowPopup(true, Graphic.Dialog.Warehouse);
    }

    /// <summary>
    /// Elevator variant: the next property is computed for the full depth, mineShaftOffset times
    /// the shaft count.
    /// </summary>
    public void ElevatorPropertyDisplay()
    {
        elevatorPropertyDisplay = true;
        if (upgradeElevatorStep != 1 && upgradeElevatorStep != 10 && upgradeElevatorStep != 50)
            targetUpgradeStep = model.GetMaxUpgradeLevel(cash, 0, elevator.Property.level,
                Position.Elevator, elevator.Boosts.upgradeCost);
        else
            targetUpgradeStep = upgradeElevatorStep;

        targetUpgradeStep = Mathf.Clamp(targetUpgradeStep, 1, int.MaxValue);
        var superCashBonus = model.GetSuperCashBonus(elevator.Property.level + targetUpgradeStep,
            elevator.Property.level, Position.Elevator);
        var upgradeCost = model.GetUpgradePrice(0, elevator.Property.level,
                targetUpgradeStep, Position.Elevator);
        upgradeCost -= upgradeCost / 100 * elevator.Boosts.upgradeCost;
        upgradeCost = Math.Round(upgradeCost);

        var nextElevator = model.GetElevatorProperty(setting.mineShaft.mineShaftOffset * mineShafts.Count,
            elevator.Property.level, targetUpgradeStep);

        graphic.BonusSuperCashDisplay(superCashBonus, Position.Elevator);
        graphic.LevelDisplay(elevator.Property.level, Position.Elevator);
        graphic.NextBoostAtLevelDisplay(model.GetNextBoostAtLevel(elevator.Property.level, 
            Position.Elevator), Position.Elevator);
        graphic.LevelSlideDisplay(elevator.Property.level, model.GetNextBoostAtLevel(elevator.Property.level,
            Position.Elevator), model.GetLastBoostAtLevel(elevator.Property.level, 
            Position.Elevator), targetUpgradeStep, Position.Elevator);
        graphic.ElevatorPropertyDisplay(elevator.Property, nextElevator);
        graphic.UpgradePriceDisplay(Utilities.ConvertCash(upgradeCost), Position.Elevator);
        graphic.UpgradeLevelDisplay(targetUpgradeStep, Position.Elevator);
        graphic.UpgradeButtonDisplay(upgradeCost <= cash, Position.Elevator);
        graphic.ShowPopup(true, Graphic.Dialog.Elevator);
    }

    /// <summary>
    /// Also stores the shaft as targetMineShaft, which UpgradeMineShaft and the step buttons then
    /// use.
    /// </summary>
    public void MineShaftPropertyDisplay(MineShaft mineShaft)
    {
        mineShaftPropertyDisplay = true;
        targetMineShaft = mineShaft;
        if (upgradeMineShaftStep != 1 && upgradeMineShaftStep != 10 && upgradeMineShaftStep != 50)
            targetUpgradeStep = model.GetMaxUpgradeLevel(cash, mineShaft.
                Property.floor, mineShaft.Property.level, Position.MineShaft,
                targetMineShaft.Boosts.upgradeCost);
        else
            targetUpgradeStep = upgradeMineShaftStep;

        targetUpgradeStep = Mathf.Clamp(targetUpgradeStep, 1, int.MaxValue);
        var superCashBonus = model.GetSuperCashBonus(mineShaft.Property.level + targetUpgradeStep, 
            mineShaft.Property.level, Position.MineShaft);
        var upgradeCost = model.GetUpgradePrice(mineShaft.Property.floor, mineShaft.Property.level,
                targetUpgradeStep, Position.MineShaft);
        upgradeCost -= upgradeCost / 100 * mineShaft.Boosts.upgradeCost;
        upgradeCost = Math.Round(upgradeCost);

        var width = mineShaft.ExploitedPoint.x - mineShaft.GatheringPoint.x;

        var multiplier = model.GetMineMultiplier((Mineral)data.targetMine,
            data.mine[data.targetMine].resetCount);

        var nextMineShaft = model.GetMineShaftProperty(width, mineShaft.Property.floor,
            mineShaft.Property.level, targetUpgradeStep, multiplier);

        graphic.BonusSuperCashDisplay(superCashBonus, Position.MineShaft);
        graphic.LevelDisplay(mineShaft.Property.level, Position.MineShaft);
        graphic.NextBoostAtLevelDisplay(model.GetNextBoostAtLevel(mineShaft.Property.level,
            Position.MineShaft), Position.MineShaft);
        graphic.LevelSlideDisplay(mineShaft.Property.level, model.GetNextBoostAtLevel(mineShaft.Property.level,
            Position.MineShaft), model.GetLastBoostAtLevel(mineShaft.Property.level, 
            Position.MineShaft), targetUpgradeStep, Position.MineShaft);
        graphic.MineShaftPropertyDisplay(mineShaft.Property, nextMineShaft);
        graphic.UpgradePriceDisplay(Utilities.ConvertCash(upgradeCost), Position.MineShaft);
        graphic.UpgradeLevelDisplay(targetUpgradeStep, Position.MineShaft);
        graphic.UpgradeButtonDisplay(upgradeCost <= cash, Position.MineShaft);
        graphic.ShowPopup(true, Graphic.Dialog.MineShaft);
    }

    public void InventoryDisplay()
    {
        graphic.ShowPopup(true, Graphic.Dialog.Inventory);
    }

    public void SettingDisplay()
    {
        graphic.ShowPopup(true, Graphic.Dialog.Setting);
    }

    public void CloseElevatorPopup()
    {
        elevatorPropertyDisplay = false;
        graphic.ShowPopup(false, Graphic.Dialog.Elevator);
    }

    public void CloseMineShaftPopup()
    {
        targetMineShaft = null;
        mineShaftPropertyDisplay = false;
        graphic.ShowPopup(false, Graphic.Dialog.MineShaft);
    }

    public void CloseWarehousePopup()
    {
        warehousePropertyDisplay = false;
        graphic.ShowPopup(false, Graphic.Dialog.Warehouse);
    }

    public void CloseSettingPopup()
    {
        graphic.ShowPopup(false, Graphic.Dialog.Setting);
    }

    public void CloseInventoryPopup()
    {
        graphic.ShowPopup(false, Graphic.Dialog.Inventory);
    }

    /// <summary>
    /// Pausing saves and stores the data. Resuming after start-up resumes the fence timer by the
    /// time away, then refreshes missions, offline cash, daily gifts and the shop.
    /// </summary>
    private void OnApplicationPause(bool paused)
    {
        if (paused)
        {
            SaveData();
            Database.instance.SetData(data);
        }

        if (paused == false && firstStartGame)
        {
            // The range check keeps a fenceIndex past the last fence from indexing outside
            // fenceGroup.
            var step = data.mine[data.targetMine].fenceIndex / setting.mineShaft.barrierUnlockStep - 1;
            if (step <= fenceGroup.Length - 1)
                fenceGroup[step].Return(Utilities.GetOfflineTime(data.mine[data.targetMine].offline));

            if (data.mission)
                dailyMission.Initialize();

            UpdateOfflineCash();
            dailyGifts.Initialize();
            shop.Initialize();
        }
    }

    private void OnApplicationQuit()
    {
        SaveData();
        Database.instance.SetData(data);
    }

    /// <summary>
    /// Copies live state into data, but only Database.SetData stores it, so callers do both. The
    /// current time is saved as the offline timestamp that offline time is measured from on the
    /// next load.
    /// </summary>
    public void SaveData()
    {
        data.cash = cash;
        data.superCash = superCash;
        data.dailyGifts = dailyGifts.DailyGift;
        data.foreverBoost = boost.ForeverBoost;
        data.idleCashBoost = boost.IdleCashBoost;
        data.lastGift = dailyGifts.LastGift.ToString();
        data.skill = skillBuilder.Property;
        data.collectible = collectible.Property;
        data.quest = dailyMission.Property;
        data.cards = manager.Cards;
        data.itemList = inventory.Items;

        var mine = data.mine[data.targetMine];
        mine.idleCash = idleCash;
        mine.elevator = elevator.Property;
        mine.warehouse = warehouse.Property;
        mine.profile = manager.Profiles;
        mine.itemBoost = boost.ItemBoosts;
        mine.offline = DateTime.Now.ToString();
        mine.adsBoostRemaining = boost.AdsBoostRemaining;

        // A fence is saved only while it is blocking: shaft count equal to fenceIndex, above zero
        // and below the maximum floor.
        if (mineShafts.Count == data.mine[data.targetMine].fenceIndex &&
            mineShafts.Count < setting.mineShaft.maxFloor && mineShafts.Count > 0)
        {
            var currentFence = mineShafts.Count / setting.mineShaft.barrierUnlockStep - 1;
            mine.fence = fenceGroup[currentFence].Property;
        }

        // Shaft properties are copied by index; every live shaft already has a saved entry, since
        // UnlockMineShaft adds one.
        for (var i = 0; i < mine.mineShaft.Count; i++)
            mine.mineShaft[i] = mineShafts[i].Property;

        data.mine[data.targetMine] = mine;
    }

    private void handleReward(int type)
    {
        if (type == 22)
        {
            DoubleIdleCash();
            Tracking.instance.AdsRevenue("DoubleOfflineCash");
        }
    }


    private void handleFalse()
    {
        Notify.instance.ShowNotification("No video rewarded.");
        Sound.instance.Play("Notification");
    }

    private void OnDisable()
    {
        GalriTraUtils.THIS.handleReward -= handleReward;
        GalriTraUtils.THIS.handleFalse -= handleFalse;
    }

    /// <summary>
    /// The price is taken from cash directly and the new mine data is appended; EnterMine then
    /// saves, so the lower cash is stored before the scene reloads.
    /// </summary>
    public void UnlockMine(int index)
    {
        var priceCost = model.GetMineUnlockPrice((Mineral)index);
        if (priceCost <= cash)
        {
            cash -= priceCost;
            var mine = new Database.Mine();
            mine.Initialize();
            data.mine.Add(mine);

            EnterMine(index);
        }
        else
        {
            Notify.instance.ShowNotification("Not enough cash.");
            Sound.instance.Play("Notification");
        }
    }

    /// <summary>
    /// The price rises with the reset count. Everything is saved first, then the mine is
    /// reinitialized while keeping resetCount + 1, made the target mine, stored, and the scene
    /// reloads.
    /// </summary>
    public void ResetMine(int index)
    {
        var priceCost = model.GetPrestigePrice((Mineral)index, 
            data.mine[index].resetCount + 1);

        if (priceCost <= cash)
        {
            SetCash(-priceCost);
            SetSuperCash(model.GetSuperCashBonusOnReset((Mineral)index));
            skillBuilder.UpgradeSkillTree();
            SaveData();

            var mine = data.mine[index];
            var resetCount = mine.resetCount;
            mine.Initialize();
            mine.resetCount = resetCount + 1;
            data.mine[index] = mine;

            data.targetMine = index;
            Database.instance.SetData(data);
            SceneManager.LoadScene("Splash");
        }
        else
        {
            Notify.instance.ShowNotification("Not enough cash.");
            Sound.instance.Play("Notification");
        }
    }

    /// <summary>
    /// Choosing a different mine saves, switches the target mine, stores and reloads; choosing the
    /// current one only closes the map.
    /// </summary>
    public void EnterMine(int index)
    {
        if (index != data.targetMine)
        {
            SaveData();
            data.targetMine = index;
            Database.instance.SetData(data);
            SceneManager.LoadScene("Splash");
        }
        else
            worldMap.CloseWorldMap();
    }

    public void ComeInMission()
    {
        SaveData();
        Database.instance.SetData(data);
        SceneManager.LoadScene("Splash");
    }

    public void ComeInEventMine()
    {
        SaveData();
        Database.instance.SetData(data);
        SceneManager.LoadScene("Events");
    }

    /// <summary>
    /// Closes every popup and dialog this object knows, e.g. before the offline collect popup
    /// opens; this also clears the three open-popup flags and targetMineShaft.
    /// </summary>
    public void CloseAllPopup()
    {
        collectible.CloseCollectible();
        skillBuilder.ClosePrestigeTower();
        worldMap.PrestigePopupClose();
        worldMap.CloseWorldMap();
        pigGift.ForceClose();
        events.CloseAllPopup();
        manager.CloseConfirm();
        manager.CloseOverview();
        manager.CloseManagerPopup();
        gacha.CloseGachaPopup();
        Confirm.instance.CloseConfirm();
        popupShow.ClosePopup();
        graphic.QuitCancel();
        CloseSettingPopup();
        CloseElevatorPopup();
        CloseMineShaftPopup();
        CloseWarehousePopup();
        CloseInventoryPopup();
        shop.CloseShop();
        graphic.ShowPopup(false, Graphic.Dialog.Boost);
        graphic.ShowPopup(false, Graphic.Dialog.Social);
        graphic.ShowPopup(false, Graphic.Dialog.Recollect);
        graphic.ShowPopup(false, Graphic.Dialog.DailyMission);
        dailyGifts.CloseDailyGiftPopup();
        graphic.ShowPopup(false, Graphic.Dialog.Rating);
        graphic.ShowPopup(false, Graphic.Dialog.MoreGame);
    }

    public enum Reward
    {
        BoostIncomeEvent = 16
    }
}

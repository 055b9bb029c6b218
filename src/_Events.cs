/*
 * Runs one mining event scene from load to exit. At Start it reads the saved event data, rebuilds
 * shafts, elevator, warehouse, managers and fences from it, then loads the saved balance and works
 * out idle and offline earnings. The balance lives in one running total that only SetCash changes,
 * and each change re-checks every unlock, upgrade, fence and hire button. The three properties
 * popups share one targetUpgradeStep, which the matching Upgrade method then spends, so a popup
 * must be drawn before its upgrade acts. Live state is copied back into the data object and handed
 * to the database on pause, quit and exit.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;

public class _Events : MonoBehaviour
{
    #region PUBLIC

    /// <summary>
    /// Set in Awake, before any Start runs, so other components can reach this controller during
    /// their own Start.
    /// </summary>
    public static _Events instance;

    #endregion

    #region VARIABLES
    /// <summary>
    /// Multiplier used when offline cash is collected: DoubleIdleCash raises it to 2 after a
    /// rewarded video, and CollectIdleCash puts it back to 1.
    /// </summary>
    private int offlineCashFactor = 1;

    /// <summary>
    /// Running balance that only SetCash changes; it starts at 0, so Start's SetCash(data.cash)
    /// loads the saved balance as a delta.
    /// </summary>
    private double cash = 0;
    /// <summary>
    /// Income per unit of offline time, recomputed by UpdateIdleCash; it is 0 unless both the
    /// elevator and the warehouse have a manager.
    /// </summary>
    private double idleCash = 0;
    /// <summary>
    /// Earnings from the time away, held for the collect popup and cleared to 0 once collected.
    /// </summary>
    private double offlineCash = 0;

    /// <summary>
    /// Target count from the current mission's configuration. It is compared with the number of
    /// shafts that reached max level and also with the shaft count, where it marks the last floor.
    /// </summary>
    private int unlockCondition;

    /// <summary>
    /// Chosen step per building: 1, 10 and 50 are used as they are, and any other value asks for
    /// the largest affordable step.
    /// </summary>
    private int upgradeElevatorStep = 1;
    private int upgradeMineShaftStep = 1;
    private int upgradeWarehouseStep = 1;
    /// <summary>
    /// Step computed by whichever properties popup was drawn last and read by all three Upgrade
    /// methods.
    /// </summary>
    private int targetUpgradeStep = 0;

    /// <summary>
    /// Set in Start so that OnApplicationPause handles a resume only after the data has been
    /// loaded.
    /// </summary>
    private bool firstStartGame = false;
    /// <summary>
    /// Once set, SetCash and UpdateOfflineCash return at once, which freezes the balance.
    /// </summary>
    private bool missionComplete = false;
    /// <summary>
    /// These three flags are true while the matching popup is open, so each cash change redraws it;
    /// the Close methods clear them.
    /// </summary>
    private bool elevatorPropertyDisplay = false;
    private bool warehousePropertyDisplay = false;
    private bool mineShaftPropertyDisplay = false;

    private _Database.Data data;

    /// <summary>
    /// Shaft whose popup is open; it is null when the popup is closed, and UpgradeMineShaft
    /// dereferences it.
    /// </summary>
    private _EventMineShaft targetMineShaft;

    /// <summary>
    /// Scene shafts in floor order, where index i matches data.mineShaft[i].
    /// </summary>
    private List<_EventMineShaft> mineShafts;

    public List<_EventMineShaft> MineShafts
    {
        get { return mineShafts; }
    }
    #endregion

    #region SERIALIZED

    [SerializeField] private _EventSystem system;
    [SerializeField] private _EventBoost boost;
    [SerializeField] private _EventGraphic graphic;
    [SerializeField] private _EventManager manager;
    [SerializeField] private _EventElevator elevator;
    [SerializeField] private _EventWarehouse warehouse;
    [SerializeField] private _EventConfiguration configuration;
    [SerializeField] private _CollectGift collectGift;
    [SerializeField] private _Recollect recollect;

    /// <summary>
    /// Marks the next unbuilt floor: it is the spawn point of the first shaft and the origin for
    /// placing loaded shafts.
    /// </summary>
    [SerializeField] private Transform barrier;

    [SerializeField] private GUIButton unlockButton;

    [SerializeField] private GameObject debrisParticle;
    [SerializeField] private GameObject mineShaftPrefab;

    [SerializeField] private TextMeshPro unlockPriceText;
    /// <summary>
    /// Indexed by mission type in Start: Intermediate hides element 0, and Advanced hides elements
    /// 0 and 1.
    /// </summary>
    [SerializeField] private GameObject[] barrierGroup;
    /// <summary>
    /// One fence per group of floorStep floors; fence k stands after (k+1)*floorStep shafts.
    /// </summary>
    [SerializeField] private _EventFence[] fenceGroup;

    #endregion

    #region SYSTEM

    private void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Order matters here. Shafts must exist before the elevator, warehouse, managers and fences
    /// read mineShafts. Managers must be assigned before UpdateIdleCash checks their profiles, and
    /// idle cash must be known before offline cash multiplies it.
    /// </summary>
    private void Start()
    {
        firstStartGame = true;

        // Rewarded video results come back through these handlers; OnDisable removes them.
        GalriTraUtils.THIS.handleFalse += handleFalse;
        GalriTraUtils.THIS.handleReward += handleReward;

        data = _Database.instance.GetData;

        switch (data.missionTYPE)
        {
            case MissionTYPE.Beginner:
                Tracking.instance.EventDifficult("Beginner");
                break;
            case MissionTYPE.Intermediate:
                barrierGroup[0].SetActive(false);

                Tracking.instance.EventDifficult("Intermediate");
                break;
            case MissionTYPE.Advanced:
                barrierGroup[0].SetActive(false);
                barrierGroup[1].SetActive(false);

                Tracking.instance.EventDifficult("Advanced");
                break;
        }

        // Read before LoadFence and UpdateBarrierPosition, which compare the shaft count with it.
        unlockCondition = Array.Find(configuration.mission, target => target.missionTYPE == data.missionTYPE).missionUnlockCondition;
        graphic.ConditionDisplay(data.currentUnlocked, unlockCondition);

        // Must come before LoadMineShaft, so that a fresh save is initialized and given start cash
        // before shafts are built from it.
        LoadEventFirstTime();
        LoadMineShaft();
        LoadElevator();
        LoadWarehouse();
        LoadManager();
        LoadFence();

        // Because cash starts at 0, adding data.cash sets the balance and runs every affordability
        // check once all objects exist.
        SetCash(data.cash);
        UpdateIdleCash();
        UpdateOfflineCash();
        LoadBoost();

        Tracking.instance.EventCount();
    }

    /// <summary>
    /// An empty shaft list is treated as a new event: data is reset and seeded with start cash. A
    /// save that has shafts is left untouched.
    /// </summary>
    private void LoadEventFirstTime()
    {
        if (data.mineShaft.Count > 0)
            return;

        data.Initialize();
        data.cash = configuration.general.startCash;
    }

    private void UpdateOfflineCash()
    {
        if (missionComplete)
            return;

        int totalTime = Utilities.GetOfflineTime(data.offline);
        // The time away is capped at maxStorageTime, so earnings stop growing past that limit.
        totalTime = Mathf.Clamp(totalTime, 0, configuration.general.maxStorageTime);

        // Absences shorter than minStorageTime give no popup and no earnings.
        if (totalTime == 0 || totalTime < configuration.general.minStorageTime)
            return;

        int boost = 1;
        if(data.adsBoostRemaining > 0)
        {
            boost = 2;
        }

        // Example: idleCash 5, 120 units away and an active ad boost give 5 * 120 * 2 = 1200.
        offlineCash = idleCash * totalTime * boost;

        // This is zero when there is no idle income, for example when the elevator or the
        // warehouse has no manager, so the popup is skipped.
        if (offlineCash == 0)
            return;

        graphic.OfflineCashDisplay(offlineCash);
        graphic.OfflineTimeDisplay(totalTime);

        // Other popups are closed first so the collect dialog shows alone.
        CloseAllPopup();
        graphic.ShowPopup(true, _EventGraphic.Dialog.Collect);
    }

    /// <summary>
    /// fenceIndex is the shaft count where the pending fence stands, and 0 means unset. Example
    /// with floorStep 5 and fenceIndex 10: targetFloorGroup is 1, fence 0 is hidden as passed, and
    /// fence 1 is restored from its saved properties only if exactly 10 shafts exist.
    /// </summary>
    private void LoadFence()
    {
        if (data.fenceIndex == 0)
        {
            data.fenceIndex = configuration.mineShaft.floorStep;
        }

        // With fewer shafts than one group, no fence has been reached, so all fences keep their
        // scene state.
        if (mineShafts.Count < configuration.mineShaft.floorStep)
            return;

        int targetFloorGroup = data.fenceIndex / configuration.mineShaft.floorStep - 1;
        
        for (int i = 0; i < fenceGroup.Length; i++)
        {
            if (targetFloorGroup == i && mineShafts.Count == data.fenceIndex)
            {
                // A saved fence that is no longer locked needs no restoring; returning also skips
                // the later fences, which stay as placed anyway.
                if (!data.fence.locked)
                    return;

                _EventFence.Properties fence = data.fence;

                // A running fence timer is wound down by the offline time and floored at 0, so a
                // long absence finishes it.
                if(data.fence.process && !data.fence.unlock)
                {
                    fence.remaining -= Utilities.GetOfflineTime(data.offline);
                    if(fence.remaining < 0)
                    {
                        fence.remaining = 0;
                    }
                }

                fenceGroup[i].Property = fence;

                fenceGroup[i].Initialize();
            }
            else
            {
                if (targetFloorGroup > i)
                    fenceGroup[i].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Each assigned profile gets a skillAction bound to its building and is handed to that
    /// building, and ManagerAssign then activates it. Unassigned profiles stay only in
    /// manager.Profiles.
    /// </summary>
    private void LoadManager()
    {
        manager.Profiles = data.profile;

        for (int i = 0; i < data.profile.Count; i++)
        {
            if (data.profile[i].assign == true)
            {
                if (data.profile[i].position == Position.MineShaft)
                {
                    // floor is copied into a local so the lambda captures that value and not the
                    // loop variable i, which keeps changing.
                    int floor = data.profile[i].floor;

                    Profile temporaryProfile = data.profile[i];
                    temporaryProfile.skillAction = () => { mineShafts[floor].ManagerSkill(); };

                    // The saved floor indexes mineShafts, so it must be below the number of loaded
                    // shafts.
                    mineShafts[data.profile[i].floor].Profiles = temporaryProfile;

                    mineShafts[data.profile[i].floor].ManagerAssign();
                }
                if (data.profile[i].position == Position.Elevator)
                {
                    data.profile[i].skillAction = () => { elevator.ManagerSkill(); };
                    elevator.Profiles = data.profile[i];

                    elevator.ManagerAssign();
                }
                if (data.profile[i].position == Position.Warehouse)
                {
                    data.profile[i].skillAction = () => { warehouse.ManagerSkill(); };
                    warehouse.Profiles = data.profile[i];

                    warehouse.ManagerAssign();
                }
            }
        }
    }

    /// <summary>
    /// Remaining ad boost time counts down while away. Example: 300 left and 120 away leaves 180,
    /// while 100 left and 120 away becomes 0.
    /// </summary>
    private void LoadBoost()
    {
        int offlineTime = Utilities.GetOfflineTime(data.offline);
        int remaining = data.adsBoostRemaining;

        remaining -= offlineTime;

        if (remaining < 0)
        {
            remaining = 0;
        }

        boost.AdsBoostRemaining = remaining;

        boost.Initialize();
    }

    /// <summary>
    /// Shaft i is placed i offsets below the barrier's scene position, so this must run before
    /// UpdateBarrierPosition moves the barrier.
    /// </summary>
    private void LoadMineShaft()
    {
        mineShafts = new List<_EventMineShaft>();

        for (int i = 0; i < data.mineShaft.Count; i++)
        {
            Vector3 position = barrier.position + (Vector3.down * configuration.mineShaft.mineShaftOffset * i);

            GameObject targetMineShaft = Instantiate(mineShaftPrefab, position, Quaternion.identity);

            mineShafts.Add(targetMineShaft.GetComponent<_EventMineShaft>());

            mineShafts[i].Property = data.mineShaft[i];
            mineShafts[i].Initialize();
        }

        UpdateBarrierPosition();
    }

    private void LoadElevator()
    {
        // With no shafts the saved elevator is ignored, and level-1 properties are built for a
        // height of one offset.
        if (mineShafts.Count != 0)
            elevator.Property = data.elevator;
        else
            elevator.Property = system.GetElevatorProperties(configuration.mineShaft.mineShaftOffset, 1);

        elevator.MineShafts = mineShafts;
        elevator.Initialize(configuration.mineShaft.mineShaftOffset);
    }

    private void LoadWarehouse()
    {
        if (mineShafts.Count == 0)
        {
            // With no shafts, level-1 warehouse properties are built from the distance between its
            // gathering and exploited points.
            float distance = warehouse.GatheringPoint.x - warehouse.ExploitedPoint.x;

            warehouse.Property = system.GetWarehouseProperties(distance, 1);
        }
        else
        {
            warehouse.Property = data.warehouse;
        }

        warehouse.Initialize();
    }

    /// <summary>
    /// Opens the fence at the current group boundary and moves fenceIndex to the next one. Example
    /// with floorStep 5 and 10 shafts: fenceIndex goes from 10 to 15 and fence 1 is hidden. The
    /// barrier then reappears because fenceIndex no longer equals the count.
    /// </summary>
    public void UnlockFence()
    {
        data.fenceIndex += configuration.mineShaft.floorStep;

        int targetFloorGroup = mineShafts.Count / configuration.mineShaft.floorStep - 1;

        Instantiate(debrisParticle, fenceGroup[targetFloorGroup].transform.position, Quaternion.identity);
        fenceGroup[targetFloorGroup].gameObject.SetActive(false);

        UpdateBarrierPosition();
    }

    /// <summary>
    /// Runs after a shaft is added. At a group boundary that is not the last floor, it prices the
    /// fence for that boundary. Example with floorStep 5, 5 shafts and fenceIndex 5: group 0 gets
    /// properties priced for 5 shafts.
    /// </summary>
    private void UpdateFence()
    {
        if (mineShafts.Count == unlockCondition)
            return;

        if (mineShafts.Count % configuration.mineShaft.floorStep != 0)
            return;

        int targetFloorGroup = data.fenceIndex / configuration.mineShaft.floorStep - 1;

        fenceGroup[targetFloorGroup].Property = system.GetFenceProperties(mineShafts.Count);
        // cash is still the balance before the shaft price is taken, because UnlockMineShaft calls
        // SetCash after this; CheckUnlockFence inside that SetCash then re-evaluates the fence.
        fenceGroup[targetFloorGroup].CanUnlock(fenceGroup[targetFloorGroup].Property.cashPrice <= cash);

        fenceGroup[targetFloorGroup].Initialize();
    }

    /// <summary>
    /// This only starts the video with code 14; the doubling happens in handleReward when that same
    /// code comes back.
    /// </summary>
    public void DoubleIdleCashReward()
    {
        if (GalriTraUtils.THIS.isVideoLoaded)
        {
            GalriTraUtils.THIS.CallShowVideoReward(14);
        }
        else
        {
            Notify.instance.ShowNotification("No video rewarded.");
            Sound.instance.Play("Notification");
            return;
        }
    }

    /// <summary>
    /// Only the factor and the display change here; CollectIdleCash applies the amount.
    /// </summary>
    private void DoubleIdleCash()
    {
        offlineCashFactor = 2;
        graphic.OfflineCashDisplay(offlineCash * offlineCashFactor);

        graphic.DoubleIdleCashRewardedDisplay();
    }

    public void CollectIdleCash()
    {
        // recollect gets the undoubled amount and time only when no video doubling took place.
        if(offlineCashFactor == 1)
        {
            int totalTime = Utilities.GetOfflineTime(data.offline);
            recollect.Initialize(totalTime, offlineCash);
        }

        // Example: offlineCash 1200 with factor 2 passes 2400 to collectGift.
        collectGift.Collect(offlineCash * offlineCashFactor, null);

        // Both values are reset so that a second collect pays nothing extra and the next doubling
        // starts fresh.
        offlineCash = 0;
        offlineCashFactor = 1;
        graphic.DoubleIdleCashRefreshDisplay();
        graphic.ShowPopup(false, _EventGraphic.Dialog.Collect);

        Sound.instance.Play("Collect");
    }

    #endregion

    #region CASH

    /// <summary>
    /// Takes a signed delta, not a new balance, so costs are passed as negative values. Each call
    /// re-runs every affordability check, so spending on one building also updates the buttons of
    /// the others.
    /// </summary>
    public void SetCash(double value)
    {
        if (missionComplete)
            return;

        cash += value;

        graphic.CashDisplay(cash);

        CheckUnlockMineShaft();
        CheckUpdateMineShaft();
        CheckUpdateElevator();
        CheckUpdateWarehouse();
        CheckUnlockFence();
        CheckHireManager();
    }

    /// <summary>
    /// Income is limited by the slowest stage: the sum of the managed shafts' extraction, capped by
    /// elevator and warehouse transportation, then taken as idleCashRate percent. Example: shafts
    /// 300, elevator 200, warehouse 250 and rate 50 give 200 / 100 * 50 = 100.
    /// </summary>
    public void UpdateIdleCash()
    {
        if (elevator.Profiles != null && warehouse.Profiles != null)
        {
            double totalExtraction = 0;

            for (int i = 0; i < mineShafts.Count; i++)
            {
                // Only shafts that have a manager count toward idle income.
                if (mineShafts[i].Profiles != null)
                    totalExtraction += mineShafts[i].Property.totalExtraction;
            }

            double income = totalExtraction;

            if (income > elevator.Property.totalTransportation)
                income = elevator.Property.totalTransportation;

            if (income > warehouse.Property.totalTransportation)
                income = warehouse.Property.totalTransportation;

            idleCash = Math.Round((income / 100) * configuration.general.idleCashRate);
        }
        else
        {
            idleCash = 0;
        }

        graphic.IdleCashDisplay(idleCash);
    }

    #endregion

    #region MINE_SHAFT

    /*
     * BARRIER
     */

    private void UpdateBarrierPosition()
    {
        // Once the last floor is built the barrier goes away for good. At a group boundary where
        // fenceIndex equals the count, the fence stands there and the barrier hides; after
        // UnlockFence it shows again. Otherwise it sits one offset below the last shaft.
        if (mineShafts.Count == unlockCondition)
        {
            barrier.gameObject.SetActive(false);
            return;
        }

        if (mineShafts.Count % configuration.mineShaft.floorStep == 0 && mineShafts.Count > 0)
        {
            if (data.fenceIndex == mineShafts.Count)
            {
                barrier.gameObject.SetActive(false);
                return;
            }
            else
            {
                if (!barrier.gameObject.activeInHierarchy)
                    barrier.gameObject.SetActive(true);
            }
        }

        if (mineShafts.Count > 0)
            barrier.position = mineShafts[mineShafts.Count - 1].transform.position + (Vector3.down * configuration.mineShaft.mineShaftOffset);
    }

    /*
     * MINE_SHAFT
     */

    public void UnlockMineShaft()
    {
        // The price depends on the current count, which is the index of the shaft about to be
        // built.
        double price = _EventSystem.instance.GetMineShaftUnlockPrice(mineShafts.Count);

        if (price > cash)
            return;

        Vector3 position = Vector3.zero; 

        // The first shaft takes the barrier's spot, and each later one goes one offset below the
        // last shaft.
        if (mineShafts.Count == 0) 
        { 
            position = barrier.position;
        }
        else
        {
            position = mineShafts[mineShafts.Count - 1].transform.position + (Vector3.down * configuration.mineShaft.mineShaftOffset);
        }

        GameObject targetMineShaft = Instantiate(mineShaftPrefab, position, Quaternion.identity);

        // The debris effect spawns at x 0 and z 0, at the new shaft's height.
        Instantiate(debrisParticle, Vector3.up * position.y, Quaternion.identity);

        mineShafts.Add(targetMineShaft.GetComponent<_EventMineShaft>());

        float distance = mineShafts[mineShafts.Count - 1].ExploitedPoint.x - mineShafts[mineShafts.Count - 1].GatheringPoint.x;

        // Level-1 properties are built for this floor index, using the spacing between the new
        // shaft's own points.
        _EventMineShaft.Properties properties = _EventSystem.instance.GetMineShaftProperties(distance, mineShafts.Count - 1, 1, 1f);

        mineShafts[mineShafts.Count - 1].Property = properties;
        mineShafts[mineShafts.Count - 1].Initialize();

        // The saved list grows together with the scene list, so index i stays aligned for
        // SaveData.
        data.mineShaft.Add(properties);

        /*
         * ELEVATOR
         */

        float height = configuration.mineShaft.mineShaftOffset * mineShafts.Count;

        // Elevator throughput is recomputed for the new total depth, which is shaft count times
        // offset.
        double totalTransportation = _EventSystem.instance.GetTotalPerformance(1, height, elevator.Property.movementSpeed, elevator.Property.loadingSpeed, elevator.Property.load);

        elevator.UpdateCable(totalTransportation);

        Sound.instance.Play("Explosion");

        // This runs before SetCash so that a fence at a newly reached boundary has properties
        // before CheckUnlockFence reads them.
        UpdateFence();

        SetCash(-price);

        // The barrier moves after the shaft is added, so it lands below the new last shaft or
        // hides at a fence.
        UpdateBarrierPosition();
    }

    private void CheckUnlockMineShaft()
    {
        double price = _EventSystem.instance.GetMineShaftUnlockPrice(mineShafts.Count);

        unlockButton.Interactable(cash >= price);

        unlockPriceText.text = Utilities.ConvertCash(price);
    }

    /// <summary>
    /// Skips at the last floor, before the first boundary, and while a fence timer is running.
    /// Example with floorStep 5 and 7 shafts: this checks fence 0.
    /// </summary>
    private void CheckUnlockFence()
    {
        if (mineShafts.Count == unlockCondition)
            return;

        if (mineShafts.Count < configuration.mineShaft.floorStep)
            return;

        int targetFloorGroup = mineShafts.Count / configuration.mineShaft.floorStep - 1;

        if (fenceGroup[targetFloorGroup].Property.process)
            return;

        double price = fenceGroup[targetFloorGroup].Property.cashPrice;

        fenceGroup[targetFloorGroup].CanUnlock(price <= cash);
    }

    public void CheckUpdateMineShaft()
    {
        for (int i = 0; i < mineShafts.Count; i++)
        {
            // Largest step the balance can pay for, passed on to the shaft's button.
            int allowUpgradeStep = _EventSystem.instance.GetMaxUpgradeLevel(cash, mineShafts[i].Property.level, mineShafts[i].Boosts.upgradeCost, Position.MineShaft, mineShafts[i].Property.floor);

            double price = _EventSystem.instance.GetUpgradePrice(mineShafts[i].Property.level, 1, Position.MineShaft, mineShafts[i].Property.floor);
            // upgradeCost is a percent discount: a price of 1000 with a value of 20 becomes 800.
            price = price - ((price / 100) * mineShafts[i].Boosts.upgradeCost);

            mineShafts[i].CanUpgrade(price <= cash, allowUpgradeStep);
        }

        // Redraws the open shaft popup so its price and button follow the new balance.
        if(mineShaftPropertyDisplay && targetMineShaft != null)
        {
            MineShaftPropertiesDisplay(targetMineShaft);
        }
    }

    #endregion

    #region ELEVATOR

    public void CheckUpdateElevator()
    {
        int allowUpgradeStep = _EventSystem.instance.GetMaxUpgradeLevel(cash, elevator.Property.level, elevator.Boosts.upgradeCost, Position.Elevator, 0);

        double price = _EventSystem.instance.GetUpgradePrice(elevator.Property.level, 1, Position.Elevator, 0);
        price = price - ((price / 100) * elevator.Boosts.upgradeCost);

        elevator.CanUpgrade(price <= cash, allowUpgradeStep);

        // Redraws the elevator popup only while it is open.
        if (elevatorPropertyDisplay)
        {
            ElevatorPropertiesDisplay();
        }
    }

    #endregion

    #region WAREHOUSE

    public void CheckUpdateWarehouse()
    {
        int allowUpgradeStep = _EventSystem.instance.GetMaxUpgradeLevel(cash, warehouse.Property.level, warehouse.Boosts.upgradeCost, Position.Warehouse, 0);

        double price = _EventSystem.instance.GetUpgradePrice(warehouse.Property.level, 1, Position.Warehouse, 0);
        price = price - ((price / 100) * warehouse.Boosts.upgradeCost);

        warehouse.CanUpgrade(price <= cash, allowUpgradeStep);

        if (warehousePropertyDisplay)
        {
            WarehousePropertiesDisplay();
        }
    }

    #endregion

    #region MANAGER

    /// <summary>
    /// Only one hiring panel is priced. If several display flags are true, warehouse wins over mine
    /// shaft, which wins over elevator. With no panel shown, the price passed on is 0.
    /// </summary>
    public void CheckHireManager()
    {
        double price = 0;

        if (manager.ElevatorManagerDisplay)
            price = system.GetManagerPrice(data.elevatorRecruitment, Position.Elevator);

        if (manager.MineShaftManagerDisplay)
            price = system.GetManagerPrice(data.mineShaftRecruitment, Position.MineShaft);

        if (manager.WarehouseManagerDisplay)
            price = system.GetManagerPrice(data.warehouseRecruitment, Position.Warehouse);

        manager.UpdateHireManager(price, price <= cash);
    }

    #endregion

    #region UPGRADE_PROPERTIES

    public void SetUpgradeElevatorStep(int step)
    {
        upgradeElevatorStep = step;
        graphic.UpgradeStepDisplay(step, Position.Elevator);

        ElevatorPropertiesDisplay();
    }

    /// <summary>
    /// Needs an open shaft popup, because MineShaftPropertiesDisplay dereferences targetMineShaft.
    /// </summary>
    public void SetUpgradeMineShaftStep(int step)
    {
        upgradeMineShaftStep = step;
        graphic.UpgradeStepDisplay(step, Position.MineShaft);

        MineShaftPropertiesDisplay(targetMineShaft);
    }

    public void SetUpgradeWarehouseStep(int step)
    {
        upgradeWarehouseStep = step;
        graphic.UpgradeStepDisplay(step, Position.Warehouse);

        WarehousePropertiesDisplay();
    }

    #endregion

    #region UPGRADE

    /// <summary>
    /// Uses targetUpgradeStep from the last ElevatorPropertiesDisplay. The price is not rounded
    /// here, so it can differ slightly from the rounded price the popup shows.
    /// </summary>
    public void UpgradeElevator()
    {
        double price = _EventSystem.instance.GetUpgradePrice(elevator.Property.level, targetUpgradeStep, Position.Elevator, 0);
        price = price - ((price / 100) * elevator.Boosts.upgradeCost);

        if (cash < price)
            return;

        // New properties are built for the full depth of every shaft at the target level.
        elevator.Upgrade(_EventSystem.instance.GetElevatorProperties(configuration.mineShaft.mineShaftOffset * mineShafts.Count, elevator.Property.level + targetUpgradeStep));

        SetCash(-price);

        ElevatorPropertiesDisplay();
        // A change in throughput can move the cap on idle income.
        UpdateIdleCash();

        Sound.instance.Play("Upgrade");
    }

    /// <summary>
    /// Requires targetMineShaft, which MineShaftPropertiesDisplay sets.
    /// </summary>
    public void UpgradeMineShaft()
    {
        double price = _EventSystem.instance.GetUpgradePrice(targetMineShaft.Property.level, targetUpgradeStep, Position.MineShaft, targetMineShaft.Property.floor);
        price = price - ((price / 100) * targetMineShaft.Boosts.upgradeCost);

        if (cash < price)
            return;

        float distance = targetMineShaft.Distance;

        targetMineShaft.Upgrade(_EventSystem.instance.GetMineShaftProperties(distance, targetMineShaft.Property.floor, targetMineShaft.Property.level + targetUpgradeStep, 1f));

        SetCash(-price);

        MineShaftPropertiesDisplay(targetMineShaft);
        UpdateIdleCash();

        Sound.instance.Play("Upgrade");

        // A shaft that lands exactly on maxLevel adds one to currentUnlocked, and reaching
        // unlockCondition ends the mission.
        if (targetMineShaft.Property.level == configuration.mineShaft.maxLevel)
        {
            data.currentUnlocked += 1;
            graphic.ConditionDisplay(data.currentUnlocked, unlockCondition);

            if(data.currentUnlocked == unlockCondition)
            {
                MissionComplete();
            }
        }
    }

    public void UpgradeWarehouse()
    {
        double price = _EventSystem.instance.GetUpgradePrice(warehouse.Property.level, targetUpgradeStep, Position.Warehouse, 0);
        price = price - ((price / 100) * warehouse.Boosts.upgradeCost);

        if (cash < price)
            return;

        float distance = warehouse.Distance;

        warehouse.Upgrade(_EventSystem.instance.GetWarehouseProperties(distance, warehouse.Property.level + targetUpgradeStep));

        SetCash(-price);

        WarehousePropertiesDisplay();
        UpdateIdleCash();

        Sound.instance.Play("Upgrade");
    }

    #endregion

    #region MISSION_COMPLETE

    /// <summary>
    /// Freezes cash, unlocks at most up to missionUnlocked 2, and awards random points. Example:
    /// 100 points with an offset of 20 call Range(80, 120), whose integer form never returns 120.
    /// </summary>
    private void MissionComplete()
    {
        missionComplete = true;

        if (data.missionUnlocked < 2)
            data.missionUnlocked += 1;

        _EventConfiguration.Mission targetMission = Array.Find(configuration.mission, target => target.missionTYPE == data.missionTYPE);

        int randomReward = UnityEngine.Random.Range(targetMission.missionRewardPoints - targetMission.offset, targetMission.missionRewardPoints + targetMission.offset);

        data.eventPoints += randomReward;
        data.completed = true;
        data.onGoing = false;

        // Closing the popup also clears targetMineShaft and the shaft display flag.
        CloseMineShaftPopup();

        graphic.CompleteDisplay(randomReward, data.eventPoints);
        graphic.ShowPopup(true, _EventGraphic.Dialog.Complete);
    }

    #endregion

    /// <summary>
    /// Each call raises the recruitment counter for the position, which raises the next price. A
    /// paid hire charges the price for the count before the increase. A noJunior hire is free and
    /// generates profiles until one is not Junior.
    /// </summary>
    public Profile GetManagerProfile(Position position, bool noJunior = false)
    {
        int recruitment = 0;

        switch (position)
        {
            case Position.MineShaft:

                recruitment = data.mineShaftRecruitment;
                data.mineShaftRecruitment += 1;

                break;
            case Position.Elevator:

                recruitment = data.elevatorRecruitment;
                data.elevatorRecruitment += 1;

                break;
            case Position.Warehouse:

                recruitment = data.warehouseRecruitment;
                data.warehouseRecruitment += 1;

                break;
            default:

                break;
        }

        if (!noJunior)
        {
            // The price is also passed to the profile generator, so the paid profile is built from
            // what was charged.
            double price = system.GetManagerPrice(recruitment, position);
            SetCash(-price);

            return system.GetManagerProfile(position, price);
        }
        else
        {
            Profile temporaryProfile;

            //GENERATE ONLY NON JUNIOR MANAGERS
            do
            {
                temporaryProfile = system.GetManagerProfile(position, 0);
            }
            while (temporaryProfile.experience == Experience.Junior);

            // No SetCash runs on this path, so the hire panel is refreshed directly with the new
            // price.
            CheckHireManager();

            return temporaryProfile;
        }
    }

    #region PROPERTIES

    public void ExitPopupDisplay(bool value)
    {
        graphic.ShowPopup(value, _EventGraphic.Dialog.Exit);
    }

    /// <summary>
    /// Sets the display flag so that cash changes redraw this popup.
    /// </summary>
    public void WarehousePropertiesDisplay()
    {
        warehousePropertyDisplay = true;

        // Steps 1, 10 and 50 are used as chosen, and any other value becomes the largest
        // affordable step.
        if (upgradeWarehouseStep != 1 && upgradeWarehouseStep != 10 && upgradeWarehouseStep != 50)
        {
            targetUpgradeStep = _EventSystem.instance.GetMaxUpgradeLevel(cash, warehouse.Property.level, warehouse.Boosts.upgradeCost, Position.Warehouse, 0);
        }
        else
        {
            targetUpgradeStep = upgradeWarehouseStep;
        }

        // Keeps the step within 1 to maxLevel - 1; with maxLevel 200 it is at most 199.
        targetUpgradeStep = Mathf.Clamp(targetUpgradeStep, 1, configuration.warehouse.maxLevel - 1);

        double price = _EventSystem.instance.GetUpgradePrice(warehouse.Property.level, targetUpgradeStep, Position.Warehouse, 0);
        price = price - ((price / 100) * warehouse.Boosts.upgradeCost);
        // Rounding affects only what is shown and the button state; UpgradeWarehouse recomputes
        // the price without rounding.
        price = Math.Round(price);

        float distance = warehouse.Distance;
        _EventWarehouse.Properties targetProperties = _EventSystem.instance.GetWarehouseProperties(distance, warehouse.Property.level + targetUpgradeStep);

        graphic.LevelDisplay(warehouse.Property.level, Position.Warehouse);
        graphic.NextBoostAtLevelDisplay(_EventSystem.instance.GetNextBoostAtLevel(warehouse.Property.level, Position.Warehouse), warehouse.Property.level, configuration.warehouse.maxLevel, Position.Warehouse);
        graphic.LevelSlideDisplay(warehouse.Property.level, _EventSystem.instance.GetNextBoostAtLevel(warehouse.Property.level, Position.Warehouse), _EventSystem.instance.GetLastBoostAtLevel(warehouse.Property.level, Position.Warehouse), targetUpgradeStep, Position.Warehouse);

        // At max level the current properties are shown in place of a preview.
        graphic.WarehousePropertiesDisplay(warehouse.Property, warehouse.Property.level != configuration.warehouse.maxLevel ? targetProperties : warehouse.Property);

        graphic.UpgradePriceDisplay(Utilities.ConvertCash(price), Position.Warehouse);
        graphic.UpgradeLevelDisplay(targetUpgradeStep, Position.Warehouse);

        // The button needs enough cash and a target that does not pass maxLevel. Example: level
        // 195, step 10 and max 200 give 205, so it is disabled.
        graphic.UpgradeButtonDisplay(price <= cash && !(warehouse.Property.level + targetUpgradeStep > configuration.warehouse.maxLevel), Position.Warehouse);

        if(warehouse.Property.level == configuration.warehouse.maxLevel)
        {
            graphic.MaxLevel(Position.Warehouse);
        }

        graphic.ShowPopup(true, _EventGraphic.Dialog.Warehouse);
    }

    public void ElevatorPropertiesDisplay()
    {
        elevatorPropertyDisplay = true;

        if (upgradeElevatorStep != 1 && upgradeElevatorStep != 10 && upgradeElevatorStep != 50)
        {
            targetUpgradeStep = _EventSystem.instance.GetMaxUpgradeLevel(cash, elevator.Property.level, elevator.Boosts.upgradeCost, Position.Elevator, 0);

        }
        else
        {
            targetUpgradeStep = upgradeElevatorStep;
        }

        targetUpgradeStep = Mathf.Clamp(targetUpgradeStep, 1, configuration.elevator.maxLevel - 1);

        double price = _EventSystem.instance.GetUpgradePrice(elevator.Property.level, targetUpgradeStep, Position.Elevator, 0);
        price = price - ((price / 100) * elevator.Boosts.upgradeCost);
        price = Math.Round(price);

        // The preview is built for the full depth of all shafts, matching UpgradeElevator.
        _EventElevator.Properties targetProperties = _EventSystem.instance.GetElevatorProperties(configuration.mineShaft.mineShaftOffset * mineShafts.Count, elevator.Property.level + targetUpgradeStep);

        graphic.LevelDisplay(elevator.Property.level, Position.Elevator);
        graphic.NextBoostAtLevelDisplay(_EventSystem.instance.GetNextBoostAtLevel(elevator.Property.level, Position.Elevator), elevator.Property.level, configuration.elevator.maxLevel, Position.Elevator);
        graphic.LevelSlideDisplay(elevator.Property.level, _EventSystem.instance.GetNextBoostAtLevel(elevator.Property.level, Position.Elevator), _EventSystem.instance.GetLastBoostAtLevel(elevator.Property.level, Position.Elevator), targetUpgradeStep, Position.Elevator);

        graphic.ElevatorPropertiesDisplay(elevator.Property, elevator.Property.level != configuration.elevator.maxLevel ? targetProperties : elevator.Property);

        graphic.UpgradePriceDisplay(Utilities.ConvertCash(price), Position.Elevator);
        graphic.UpgradeLevelDisplay(targetUpgradeStep, Position.Elevator);

        graphic.UpgradeButtonDisplay(price <= cash && !(elevator.Property.level + targetUpgradeStep > configuration.elevator.maxLevel), Position.Elevator);

        if(elevator.Property.level == configuration.elevator.maxLevel)
        {
            graphic.MaxLevel(Position.Elevator);
        }

        graphic.ShowPopup(true, _EventGraphic.Dialog.Elevator);
    }

    /// <summary>
    /// Stores the shaft first, so that later cash refreshes and UpgradeMineShaft act on this shaft.
    /// </summary>
    public void MineShaftPropertiesDisplay(_EventMineShaft mineShaft)
    {
        mineShaftPropertyDisplay = true;
        targetMineShaft = mineShaft;

        if(upgradeMineShaftStep != 1 && upgradeMineShaftStep != 10 && upgradeMineShaftStep != 50)
        {
            targetUpgradeStep = _EventSystem.instance.GetMaxUpgradeLevel(cash, mineShaft.Property.level, targetMineShaft.Boosts.upgradeCost, Position.MineShaft, mineShaft.Property.floor);

        }
        else
        {
            targetUpgradeStep = upgradeMineShaftStep;
        }

        targetUpgradeStep = Mathf.Clamp(targetUpgradeStep, 1, configuration.mineShaft.maxLevel - 1);

        double price = _EventSystem.instance.GetUpgradePrice(mineShaft.Property.level, targetUpgradeStep, Position.MineShaft, mineShaft.Property.floor);
        price = price - ((price / 100) * mineShaft.Boosts.upgradeCost);
        price = Math.Round(price);

        float distance = mineShaft.Distance;
        // Preview of the target level at the shaft's current distance, the same call
        // UpgradeMineShaft makes.
        _EventMineShaft.Properties targetProperties = _EventSystem.instance.GetMineShaftProperties(distance, mineShaft.Property.floor, mineShaft.Property.level + targetUpgradeStep, 1f);

        graphic.LevelDisplay(mineShaft.Property.level, Position.MineShaft);
        graphic.NextBoostAtLevelDisplay(_EventSystem.instance.GetNextBoostAtLevel(mineShaft.Property.level, Position.MineShaft), mineShaft.Property.level, configuration.mineShaft.maxLevel, Position.MineShaft);
        graphic.LevelSlideDisplay(mineShaft.Property.level, _EventSystem.instance.GetNextBoostAtLevel(mineShaft.Property.level, Position.MineShaft), _EventSystem.instance.GetLastBoostAtLevel(mineShaft.Property.level, Position.MineShaft), targetUpgradeStep, Position.MineShaft);

        graphic.MineShaftPropertiesDisplay(mineShaft.Property, mineShaft.Property.level != configuration.mineShaft.maxLevel ? targetProperties : mineShaft.Property);

        graphic.UpgradePriceDisplay(Utilities.ConvertCash(price), Position.MineShaft);
        graphic.UpgradeLevelDisplay(targetUpgradeStep, Position.MineShaft);

        graphic.UpgradeButtonDisplay(price <= cash && !(mineShaft.Property.level + targetUpgradeStep > configuration.mineShaft.maxLevel), Position.MineShaft);

        if(mineShaft.Property.level == configuration.mineShaft.maxLevel)
        {
            graphic.MaxLevel(Position.MineShaft);
        }

        graphic.ShowPopup(true, _EventGraphic.Dialog.MineShaft);
    }

    public void SettingDisplay()
    {
        graphic.ShowPopup(true, _EventGraphic.Dialog.Setting);
    }

    #endregion

    #region POP_UP

    public void CloseSettingPopup()
    {
        graphic.ShowPopup(false, _EventGraphic.Dialog.Setting);
    }

    public void CloseElevatorPopup()
    {
        elevatorPropertyDisplay = false;
        graphic.ShowPopup(false, _EventGraphic.Dialog.Elevator);
    }

    public void CloseMineShaftPopup()
    {
        targetMineShaft = null;
        mineShaftPropertyDisplay = false;
        graphic.ShowPopup(false, _EventGraphic.Dialog.MineShaft);
    }

    public void CloseWarehousePopup()
    {
        warehousePropertyDisplay = false;
        graphic.ShowPopup(false, _EventGraphic.Dialog.Warehouse);
    }

    /// <summary>
    /// Through the close methods this also clears targetMineShaft and all three display flags.
    /// </summary>
    public void CloseAllPopup()
    {
        manager.CloseConfirm();
        manager.CloseOverview();
        manager.CloseManagerPopup();
        graphic.QuitCancel();

        CloseSettingPopup();
        CloseElevatorPopup();
        CloseMineShaftPopup();
        CloseWarehousePopup();
        ExitPopupDisplay(false);

        graphic.ShowPopup(false, _EventGraphic.Dialog.Boost);
        graphic.ShowPopup(false, _EventGraphic.Dialog.Recollect);
    }

    #endregion

    #region DATA

    /// <summary>
    /// Copies live state into data. offline is stamped with the current local time as text, and
    /// that value is later passed to GetOfflineTime.
    /// </summary>
    public void SaveData()
    {
        data.cash = cash;

        data.idleCash = idleCash;

        data.profile = manager.Profiles;
        data.elevator = elevator.Property;
        data.warehouse = warehouse.Property;

        data.offline = System.DateTime.Now.ToString();

        data.adsBoostRemaining = boost.AdsBoostRemaining;

        // Fence state is saved only while a fence is pending at the current count, between the
        // first shaft and the last floor.
        if (mineShafts.Count == data.fenceIndex)
        {
            if (mineShafts.Count < unlockCondition && mineShafts.Count > 0)
            {
                // Example with floorStep 5 and 10 shafts: this saves fence 1.
                int targetFloorGroup = mineShafts.Count / configuration.mineShaft.floorStep - 1;

                data.fence = fenceGroup[targetFloorGroup].Property;
            }
        }

        // Iterates over the saved list; the scene list has the same length because both grow
        // together.
        for (int i = 0; i < data.mineShaft.Count; i++)
        {
            data.mineShaft[i] = mineShafts[i].Property;
        }
    }

    public void ExitEventMine()
    {
        // The save must come before the scene load, which removes this object.
        SaveData();
        _Database.instance.SetData(data);

        SceneManager.LoadScene("Splash");
    }

    public void Claim()
    {
        // The event data is reset before the usual save-and-exit path runs.
        data.Initialize();

        ExitEventMine();
    }

    #endregion

    #region SAVE

    /// <summary>
    /// On pause, saves as quit does. On resume after Start, the current fence gets the offline
    /// time, and the offline cash popup may be shown again.
    /// </summary>
    private void OnApplicationPause(bool paused)
    {
        if (paused)
        {
            SaveData();
            _Database.instance.SetData(data);
        }
        else
        {
            if (firstStartGame)
            {
                int targetFloorGroup = data.fenceIndex / configuration.mineShaft.floorStep - 1;

                // Guards the index, because fenceIndex can move past the last fence group.
                if(targetFloorGroup <= fenceGroup.Length -1)
                {
                    fenceGroup[targetFloorGroup].Return(Utilities.GetOfflineTime(data.offline));
                }

                UpdateOfflineCash();
            }
        }
    }

    private void OnApplicationQuit()
    {
        SaveData();
        _Database.instance.SetData(data);
    }

    #endregion

    private void handleReward(int type)
    {
        // Only code 14, which DoubleIdleCashReward requests, doubles the offline cash.
        if (type == 14)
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

    /// <summary>
    /// Removes the handlers added in Start, so that a disabled controller is not called back.
    /// </summary>
    private void OnDisable()
    {
        GalriTraUtils.THIS.handleReward -= handleReward;
        GalriTraUtils.THIS.handleFalse -= handleFalse;
    }
}

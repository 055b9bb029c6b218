/*
 * Runs a mission scene: it owns the mission's cash, spawns mine shafts as they are bought, prices
 * and applies upgrades for the elevator, the warehouse and each shaft, and ends the mission once
 * enough shafts reach max level. SetCash is the hub: every change of cash re-checks the unlock
 * button, upgrade availability and manager hiring, and redraws whichever property popup is open.
 * Upgrade prices come from _System and are cut by the part's upgradeCost boost taken as a
 * percentage. targetUpgradeStep is shared by the three popups, so each Upgrade method uses the
 * step computed by the popup drawn last. Rewarded-video events are subscribed in Start and removed
 * in OnDisable.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;

public class _Controller : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake; the most recent instance to wake is the one others reach.
    /// </summary>
    public static _Controller instance;

    [SerializeField]
    private _System system;

    [SerializeField]
    private _Graphic graphic;

    [SerializeField]
    private _Manager manager;

    [SerializeField]
    private _Elevator elevator;

    [SerializeField]
    private _Warehouse warehouse;

    [SerializeField]
    private _Configuration configuration;

    [SerializeField]
    private Transform barrier;

    [SerializeField]
    private GUIButton unlockButton;

    [SerializeField]
    private GameObject debrisParticle;

    [SerializeField]
    private GameObject mineShaftPrefab;

    [SerializeField]
    private TextMeshPro unlockPriceText;

    [SerializeField]
    private GameObject[] barrierGroup;

    /// <summary>
    /// Mission-local balance, kept apart from the saved data.cash; only quest bonuses reach the
    /// saved data.
    /// </summary>
    private double cash = 0;
    private double idleCash = 0;

    /// <summary>
    /// Count of max-level shafts needed to finish; UpdateBarrierPosition also uses it as the period
    /// for hiding the barrier.
    /// </summary>
    private int unlockCondition = 0;
    /// <summary>
    /// Counts shafts brought to exactly max level through UpgradeMineShaft.
    /// </summary>
    private int currentUnlocked = 0;
    /// <summary>
    /// Written by the popup display methods and read by the Upgrade methods.
    /// </summary>
    private int targetUpgradeStep = 0;
    /// <summary>
    /// Step values 1, 10 and 50 are taken literally; any other value means "as many levels as cash
    /// allows".
    /// </summary>
    private int upgradeElevatorStep = 1;
    private int upgradeMineShaftStep = 1;
    private int upgradeWarehouseStep = 1;

    /// <summary>
    /// Once set, SetCash ignores every change, which freezes all button refreshes.
    /// </summary>
    private bool missionComplete = false;
    /// <summary>
    /// These flags record which popup is open so SetCash can redraw it with fresh prices.
    /// </summary>
    private bool elevatorPropertyDisplay = false;
    private bool warehousePropertyDisplay = false;
    private bool mineShaftPropertyDisplay = false;

    private Database.Data data;
    private _MineShaft targetMineShaft;
    private List<_MineShaft> mineShafts;

    public List<_MineShaft> MineShafts => mineShafts;

    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        data = Database.instance.GetData;

        GalriTraUtils.THIS.handleFalse += handleFalse;
        GalriTraUtils.THIS.handleReward += handleReward;

        currentUnlocked = 0;
        // Picks the first mission entry matching the saved quest type.
        unlockCondition = Array.Find(configuration.mission, target => target.missionTYPE == data.quest.missionTYPE).unlockMineCondition;
        graphic.ConditionDisplay(currentUnlocked, unlockCondition);

        // 10 hides the first barrier group, 15 the first two; any other condition leaves all
        // groups shown.
        switch (unlockCondition)
        {
            case 10:
                barrierGroup[0].SetActive(false);
                break;

            case 15:
                barrierGroup[0].SetActive(false);
                barrierGroup[1].SetActive(false);
                break;
        }

        // Created before UpdateBarrierPosition and CheckUnlockMineShaft, which both read its
        // Count.
        mineShafts = new List<_MineShaft>();

        UpdateBarrierPosition();
        CheckUnlockMineShaft();

        // The initial elevator properties use one shaft offset as distance; upgrades later pass
        // offset times the shaft count.
        elevator.Property = _System.instance.GetElevatorProperties(configuration.mineShaft.mineShaftOffset);
        elevator.MineShafts = mineShafts;
        elevator.Initialize(configuration.mineShaft.mineShaftOffset);

        warehouse.Property = _System.instance.GetWarehouseProperties(warehouse.Distance);
        warehouse.Initialize();

        // Starting cash goes through SetCash so every button gets its first affordability state.
        SetCash(configuration.general.startCash);
        UpdateIdleCash();
    }

    public void SetCash(double value)
    {
        if (missionComplete)
        {
            return;
        }

        // Value may be negative; callers that spend check affordability before calling.
        cash += value;

        graphic.CashDisplay(cash);

        CheckUnlockMineShaft();
        CheckUpdateMineShaft();
        CheckUpdateElevator();
        CheckUpdateWarehouse();
        CheckHireManager();
    }

    public void UpdateIdleCash()
    {
        // Idle income exists only when both the elevator and the warehouse have a profile;
        // otherwise it is 0.
        if(elevator.Profiles != null && warehouse.Profiles != null) {

            double mineProductionRate = 0;
            for (int i = 0; i < mineShafts.Count; i++) {
                if(mineShafts[i].Profiles != null) {
                    // Only shafts with a profile count toward production.
                    mineProductionRate += mineShafts[i].Property.totalExtraction;
                }
            }

            // Idle income follows the bottleneck of production, elevator and warehouse. E.g. 300,
            // 200 and 250 give 200, and with idleCashRate 5 that is round(200 / 100 * 5) = 10.
            var minimumTransportationRate = mineProductionRate; 

            if (minimumTransportationRate > elevator.Property.totalTransportation)
            {
                minimumTransportationRate = elevator.Property.totalTransportation;
            }

            if (minimumTransportationRate > warehouse.Property.totalTransportation)
            {
                minimumTransportationRate = warehouse.Property.totalTransportation;
            }

            // System.Math.Round(double) rounds midpoints to the even neighbour.
            idleCash = System.Math.Round(minimumTransportationRate / 100 * configuration.general.idleCashRate);
        } else
        {
            idleCash = 0;
        }

        graphic.IdleCashDisplay(idleCash);
    }

    private void UpdateBarrierPosition()
    {
        // Barrier hides once the shaft count equals unlockCondition or is a positive multiple of
        // it, e.g. condition 5 hides it at 5 and 10 shafts.
        if (mineShafts.Count == unlockCondition)
        {
            barrier.gameObject.SetActive(false);
            return;
        }

        if (mineShafts.Count % unlockCondition == 0 && mineShafts.Count > 0)
        {
            barrier.gameObject.SetActive(false);
            return;
        }

        // With no shafts the barrier keeps its scene position, which the first unlock uses as the
        // shaft position; otherwise it moves one offset below the lowest shaft.
        if (mineShafts.Count > 0)
        {
            barrier.position = mineShafts[mineShafts.Count - 1].transform.position + (Vector3.down * configuration.mineShaft.mineShaftOffset);
        }
    }

    public void UnlockMineShaft()
    {
        // Price depends only on how many shafts already exist.
        double unlockPrice = _System.instance.GetMineShaftUnlockPrice(mineShafts.Count);

        if (unlockPrice > cash)
        {
            return;
        }

        Vector3 targetPosition;

        if (mineShafts.Count == 0)
        {
            targetPosition = barrier.position;
        }
        else
        {
            targetPosition = mineShafts[mineShafts.Count - 1].transform.position + (Vector3.down * configuration.mineShaft.mineShaftOffset);
        }

        var mineShaftInstance = Instantiate(mineShaftPrefab, targetPosition, Quaternion.identity);
        // Vector3.up * y places the debris at x 0, z 0 on the new shaft's height.
        Instantiate(debrisParticle, Vector3.up * targetPosition.y, Quaternion.identity);

        mineShafts.Add(mineShaftInstance.GetComponent<_MineShaft>());

        // Horizontal conveyor length of the new shaft, passed with its floor index count - 1 to
        // compute its properties.
        float conveyorBeltDistance = mineShafts[mineShafts.Count - 1].ExploitedPoint.x - mineShafts[mineShafts.Count - 1].GatheringPoint.x;

        mineShafts[mineShafts.Count - 1].Property = _System.instance.GetMineShaftProperties(conveyorBeltDistance, mineShafts.Count - 1);
        mineShafts[mineShafts.Count - 1].Initialize();

        // Elevator travel now spans all shafts, so the cable is resized from the new performance.
        var distance = configuration.mineShaft.mineShaftOffset * mineShafts.Count;
        var totalPerformance = _System.instance.GetTotalPerformance(1, distance, elevator.Property.movementSpeed, elevator.Property.loadingSpeed, elevator.Property.load);

        elevator.UpdateCable(totalPerformance);

        Sound.instance.Play("Explosion");

        // Cash is spent after the shaft is added, so the refresh in SetCash prices the next
        // unlock; the barrier then moves below the new shaft.
        SetCash(-unlockPrice);
        UpdateBarrierPosition();
    }

    private void CheckUnlockMineShaft()
    {
        double unlockPrice = _System.instance.GetMineShaftUnlockPrice(mineShafts.Count);

        // Button is enabled only when affordable, but the price is always shown.
        unlockButton.Interactable(cash >= unlockPrice);
        unlockPriceText.text = Utilities.ConvertCash(unlockPrice);
    }

    public void CheckUpdateMineShaft()
    {
        for (int i = 0; i < mineShafts.Count; i++)
        {
            // For each shaft: the number of levels cash allows, and the one-level cost reduced by
            // the boost percentage (cost 1000, boost 20 gives 800).
            var maxLevelUpgrade = _System.instance.GetMaxUpgradeLevel(cash, mineShafts[i].Property.level, mineShafts[i].Boosts.upgradeCost, Position.MineShaft, mineShafts[i].Property.floor);
            var upgradeCost = _System.instance.GetUpgradePrice(mineShafts[i].Property.level, 1, Position.MineShaft, mineShafts[i].Property.floor);
            upgradeCost -= (upgradeCost / 100) * mineShafts[i].Boosts.upgradeCost;
            mineShafts[i].CanUpgrade(upgradeCost <= cash, maxLevelUpgrade);
        }

        // The open shaft popup is redrawn so its price and button follow the new cash.
        if (mineShaftPropertyDisplay == true && targetMineShaft != null)
        {
            MineShaftPropertiesDisplay(targetMineShaft);
        }
    }

    public void CheckUpdateElevator()
    {
        var maxLevelUpgrade = _System.instance.GetMaxUpgradeLevel(cash, elevator.Property.level, elevator.Boosts.upgradeCost, Position.Elevator);
        var upgradeCost = _System.instance.GetUpgradePrice(elevator.Property.level, 1, Position.Elevator);
        upgradeCost -= (upgradeCost / 100) * elevator.Boosts.upgradeCost;
        elevator.CanUpgrade(upgradeCost <= cash, maxLevelUpgrade);

        if (elevatorPropertyDisplay == true)
        {
            ElevatorPropertiesDisplay();
        }
    }

    public void CheckUpdateWarehouse()
    {
        var maxLevelUpgrade = _System.instance.GetMaxUpgradeLevel(cash, warehouse.Property.level, warehouse.Boosts.upgradeCost, Position.Warehouse);
        var upgradeCost = _System.instance.GetUpgradePrice(warehouse.Property.level, 1, Position.Warehouse);
        upgradeCost -= (upgradeCost / 100) * warehouse.Boosts.upgradeCost;
        warehouse.CanUpgrade(upgradeCost <= cash, maxLevelUpgrade);

        if (warehousePropertyDisplay == true)
        {
            WarehousePropertiesDisplay();
        }
    }

    public void CheckHireManager()
    {
        manager.UpdateHireManager(cash);
    }

    /// <summary>
    /// Redrawing the popup recomputes targetUpgradeStep for the new step choice.
    /// </summary>
    public void SetUpgradeElevatorStep(int step)
    {
        upgradeElevatorStep = step;
        graphic.UpgradeStepDisplay(step, Position.Elevator);
        ElevatorPropertiesDisplay();
    }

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

    public void UpgradeElevator()
    {
        // Uses the targetUpgradeStep left by the popup drawn last, so the elevator popup must have
        // been drawn just before.
        double expense = _System.instance.GetUpgradePrice(elevator.Property.level, targetUpgradeStep, Position.Elevator);
        expense -= (expense / 100) * elevator.Boosts.upgradeCost;

        if (cash < expense)
        {
            return;
        }

        // New properties are computed for level + step at the current depth of all shafts.
        elevator.Upgrade(_System.instance.GetElevatorProperties(configuration.mineShaft.mineShaftOffset * mineShafts.Count, elevator.Property.level + targetUpgradeStep));

        SetCash(-expense);
        ElevatorPropertiesDisplay();
        UpdateIdleCash();
        Sound.instance.Play("Upgrade");
    }

    public void UpgradeMineShaft()
    {
        double expense = _System.instance.GetUpgradePrice(targetMineShaft.Property.level, targetUpgradeStep, Position.MineShaft, targetMineShaft.Property.floor);
        expense -= (expense / 100) * targetMineShaft.Boosts.upgradeCost;

        if (cash < expense)
        {
            return;
        }

        targetMineShaft.Upgrade(_System.instance.GetMineShaftProperties(targetMineShaft.Distance, targetMineShaft.Property.floor, targetMineShaft.Property.level + targetUpgradeStep));

        SetCash(-expense);
        MineShaftPropertiesDisplay(targetMineShaft);
        UpdateIdleCash();
        Sound.instance.Play("Upgrade");

        // A shaft counts toward the mission only when this upgrade lands it exactly on max level.
        if (targetMineShaft.Property.level == configuration.mineShaft.maxLevel)
        {
            currentUnlocked++;

            graphic.ConditionDisplay(currentUnlocked, unlockCondition);

            if (currentUnlocked == unlockCondition)
            {
                MissionComplete();
            }
        }
    }

    private void MissionComplete()
    {
        missionComplete = true;

        // Quest bonuses are added to the saved data, the quest is marked complete, and the data is
        // saved.
        data.cash += data.quest.cashBonus;
        data.superCash += data.quest.superCashBonus;

        data.quest.lastMissionTime = data.quest.currentMissionTime;
        data.quest.currentMissionTime = string.Empty;
        data.quest.missionState = MissionState.Complete;

        Database.instance.SetData(data);

        // The shaft popup is closed because SetCash stops refreshing once the mission is complete.
        CloseMineShaftPopup();

        graphic.CompleteDisplay(data.quest.cashBonus, data.quest.superCashBonus, true);
        graphic.ShowPopup(true, _Graphic.Dialog.Complete);
    }

    /// <summary>
    /// Reward type 11 is the one handleReward pays out as the doubled mission bonus.
    /// </summary>
    public void DoubleReward()
    {
        if (GalriTraUtils.THIS.isVideoLoaded)
        {
            GalriTraUtils.THIS.CallShowVideoReward(11);
        }
        else
        {
            Notify.instance.ShowNotification("No video rewarded.");
            Sound.instance.Play("Notification");
        }
    }

    /// <summary>
    /// Leaves the mission by loading the Splash scene; the mission-local cash is not written to
    /// saved data.
    /// </summary>
    public void Claim()
    {
        SceneManager.LoadScene("Splash");
    }

    public void ExitPopupDisplay(bool value)
    {
        graphic.ShowPopup(value, _Graphic.Dialog.Exit);
    }

    public void UpgradeWarehouse()
    {
        double expense = _System.instance.GetUpgradePrice(warehouse.Property.level, targetUpgradeStep, Position.Warehouse);
        expense -= (expense / 100) * warehouse.Boosts.upgradeCost;

        if (cash < expense)
        {
            return;
        }

        warehouse.Upgrade(_System.instance.GetWarehouseProperties(warehouse.Distance, warehouse.Property.level + targetUpgradeStep));

        SetCash(-expense);
        WarehousePropertiesDisplay();
        UpdateIdleCash();
        Sound.instance.Play("Upgrade");
    }

    public void WarehousePropertiesDisplay()
    {
        warehousePropertyDisplay = true;

        // Steps other than 1, 10 or 50 mean "max affordable".
        if (upgradeWarehouseStep != 1 && upgradeWarehouseStep != 10 && upgradeWarehouseStep != 50)
        {
            targetUpgradeStep = _System.instance.GetMaxUpgradeLevel(cash, warehouse.Property.level, warehouse.Boosts.upgradeCost, Position.Warehouse);
        }
        else
        {
            targetUpgradeStep = upgradeWarehouseStep;
        }

        // Clamped to 1..maxLevel - 1; e.g. maxLevel 400 with nothing affordable still shows a step
        // of 1.
        targetUpgradeStep = Mathf.Clamp(targetUpgradeStep, 1, configuration.warehouse.maxLevel - 1);

        double expense = _System.instance.GetUpgradePrice(warehouse.Property.level, targetUpgradeStep, Position.Warehouse);
        // The boost discount is applied and then rounded; the rounded price drives the price text
        // and the button state.
        expense -= (expense / 100) * warehouse.Boosts.upgradeCost;
        expense = System.Math.Round(expense);

        _Warehouse.Properties target = _System.instance.GetWarehouseProperties(warehouse.Distance, warehouse.Property.level + targetUpgradeStep);

        graphic.LevelDisplay(warehouse.Property.level, Position.Warehouse);
        graphic.NextBoostAtLevelDisplay(
            _System.instance.GetNextBoostAtLevel(warehouse.Property.level, Position.Warehouse),
            warehouse.Property.level,
            configuration.warehouse.maxLevel,
            Position.Warehouse
        );
        graphic.LevelSlideDisplay(
            warehouse.Property.level,
            _System.instance.GetNextBoostAtLevel(warehouse.Property.level, Position.Warehouse),
            _System.instance.GetLastBoostAtLevel(warehouse.Property.level, Position.Warehouse),
            targetUpgradeStep, Position.Warehouse
        );
        // At max level the current properties are also shown as the "next" ones.
        graphic.WarehousePropertiesDisplay(warehouse.Property, warehouse.Property.level != configuration.warehouse.maxLevel ? target : warehouse.Property);
        graphic.UpgradePriceDisplay(Utilities.ConvertCash(expense), Position.Warehouse);
        graphic.UpgradeLevelDisplay(targetUpgradeStep, Position.Warehouse);
        // Enabled only if affordable and the step stays within max level.
        graphic.UpgradeButtonDisplay(expense <= cash && !(warehouse.Property.level + targetUpgradeStep > configuration.warehouse.maxLevel), Position.Warehouse);

        if (warehouse.Property.level == configuration.warehouse.maxLevel)
        {
            graphic.MaxLevel(Position.Warehouse);
        }

        graphic.ShowPopup(true, _Graphic.Dialog.Warehouse);
    }

    public void ElevatorPropertiesDisplay()
    {
        elevatorPropertyDisplay = true;

        if (upgradeElevatorStep != 1 && upgradeElevatorStep != 10 && upgradeElevatorStep != 50)
        {
            targetUpgradeStep = _System.instance.GetMaxUpgradeLevel(cash, elevator.Property.level, elevator.Boosts.upgradeCost, Position.Elevator);
        }
        else
        {
            targetUpgradeStep = upgradeElevatorStep;
        }

        targetUpgradeStep = Mathf.Clamp(targetUpgradeStep, 1, configuration.elevator.maxLevel - 1);

        double expense = _System.instance.GetUpgradePrice(elevator.Property.level, targetUpgradeStep, Position.Elevator);
        expense -= (expense / 100) * elevator.Boosts.upgradeCost;
        expense = System.Math.Round(expense);

        _Elevator.Properties target = _System.instance.GetElevatorProperties(configuration.mineShaft.mineShaftOffset * mineShafts.Count, elevator.Property.level + targetUpgradeStep);

        graphic.LevelDisplay(elevator.Property.level, Position.Elevator);

        graphic.NextBoostAtLevelDisplay(
            _System.instance.GetNextBoostAtLevel(elevator.Property.level, Position.Elevator),
            elevator.Property.level,
            configuration.elevator.maxLevel,
            Position.Elevator
        );

        graphic.LevelSlideDisplay(
            elevator.Property.level,
            _System.instance.GetNextBoostAtLevel(elevator.Property.level, Position.Elevator),
            _System.instance.GetLastBoostAtLevel(elevator.Property.level, Position.Elevator),
            targetUpgradeStep, Position.Elevator
        );

        graphic.ElevatorPropertiesDisplay(elevator.Property, elevator.Property.level != configuration.elevator.maxLevel ? target : elevator.Property);
        graphic.UpgradePriceDisplay(Utilities.ConvertCash(expense), Position.Elevator);
        graphic.UpgradeLevelDisplay(targetUpgradeStep, Position.Elevator);
        graphic.UpgradeButtonDisplay(expense <= cash && !(elevator.Property.level + targetUpgradeStep > configuration.elevator.maxLevel), Position.Elevator);

        if (elevator.Property.level == configuration.elevator.maxLevel)
        {
            graphic.MaxLevel(Position.Elevator);
        }

        graphic.ShowPopup(true, _Graphic.Dialog.Elevator);
    }

    public void MineShaftPropertiesDisplay(_MineShaft mineShaft)
    {
        mineShaftPropertyDisplay = true;
        targetMineShaft = mineShaft;

        // Same step rule as the other popups, using this shaft's level, floor and boost.
        if (upgradeMineShaftStep != 1 && upgradeMineShaftStep != 10 && upgradeMineShaftStep != 50)
        {
            targetUpgradeStep = _System.instance.GetMaxUpgradeLevel(cash, mineShaft.Property.level, targetMineShaft.Boosts.upgradeCost, Position.MineShaft, mineShaft.Property.floor);
        }
        else
        {
            targetUpgradeStep = upgradeMineShaftStep;
        }

        targetUpgradeStep = Mathf.Clamp(targetUpgradeStep, 1, configuration.mineShaft.maxLevel - 1);

        double expense = _System.instance.GetUpgradePrice(mineShaft.Property.level, targetUpgradeStep, Position.MineShaft, mineShaft.Property.floor);
        expense -= (expense / 100) * mineShaft.Boosts.upgradeCost;
        expense = System.Math.Round(expense);

        _MineShaft.Properties target = _System.instance.GetMineShaftProperties(mineShaft.Distance, mineShaft.Property.floor, mineShaft.Property.level + targetUpgradeStep);

        graphic.LevelDisplay(mineShaft.Property.level, Position.MineShaft);
        graphic.NextBoostAtLevelDisplay(
            _System.instance.GetNextBoostAtLevel(mineShaft.Property.level, Position.MineShaft),
            mineShaft.Property.level,
            configuration.mineShaft.maxLevel,
            Position.MineShaft
        );
        graphic.LevelSlideDisplay(
            mineShaft.Property.level,
            _System.instance.GetNextBoostAtLevel(mineShaft.Property.level, Position.MineShaft),
            _System.instance.GetLastBoostAtLevel(mineShaft.Property.level, Position.MineShaft),
            targetUpgradeStep, Position.MineShaft
        );
        graphic.MineShaftPropertiesDisplay(mineShaft.Property, mineShaft.Property.level != configuration.mineShaft.maxLevel ? target : mineShaft.Property);
        graphic.UpgradePriceDisplay(Utilities.ConvertCash(expense), Position.MineShaft);
        graphic.UpgradeLevelDisplay(targetUpgradeStep, Position.MineShaft);
        graphic.UpgradeButtonDisplay(expense <= cash && !(mineShaft.Property.level + targetUpgradeStep > configuration.mineShaft.maxLevel), Position.MineShaft);

        if (mineShaft.Property.level == configuration.mineShaft.maxLevel)
        {
            graphic.MaxLevel(Position.MineShaft);
        }

        graphic.ShowPopup(true, _Graphic.Dialog.MineShaft);
    }

    public void SettingDisplay()
    {
        graphic.ShowPopup(true, _Graphic.Dialog.Setting);
    }

    public void CloseSettingPopup()
    {
        graphic.ShowPopup(false, _Graphic.Dialog.Setting);
    }

    public void CloseElevatorPopup()
    {
        elevatorPropertyDisplay = false;
        graphic.ShowPopup(false, _Graphic.Dialog.Elevator);
    }

    public void CloseMineShaftPopup()
    {
        targetMineShaft = null;
        mineShaftPropertyDisplay = false;
        graphic.ShowPopup(false, _Graphic.Dialog.MineShaft);
    }

    public void CloseWarehousePopup()
    {
        warehousePropertyDisplay = false;
        graphic.ShowPopup(false, _Graphic.Dialog.Warehouse);
    }

    /// <summary>
    /// Closes every popup and clears the three display flags, so SetCash stops redrawing any popup.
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
        graphic.ShowPopup(false, _Graphic.Dialog.Boost);
    }

    /// <summary>
    /// Type 11 adds the bonuses a second time, doubling the payout; the dialog is redrawn with
    /// twice the bonuses.
    /// </summary>
    private void handleReward(int type)
    {
        if (type == 11)
        {
            data.cash += data.quest.cashBonus;
            data.superCash += data.quest.superCashBonus;

            graphic.CompleteDisplay(data.quest.cashBonus * 2, data.quest.superCashBonus * 2, false);

            Database.instance.SetData(data);
            Tracking.instance.AdsRevenue("DoubleMissionReward");
        }
    }

    private void handleFalse()
    {
        Notify.instance.ShowNotification("No video rewarded.");

        Sound.instance.Play("Notification");
    }

    /// <summary>
    /// Handlers are removed so the ad helper no longer calls into a disabled controller.
    /// </summary>
    private void OnDisable()
    {
        GalriTraUtils.THIS.handleReward -= handleReward;
        GalriTraUtils.THIS.handleFalse -= handleFalse;
    }
}

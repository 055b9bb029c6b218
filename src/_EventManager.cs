/*
 * Runs the event's manager screens as a singleton. It lists assigned and unassigned manager
 * profiles for whichever mine shaft, elevator or warehouse popup is open, and it hires new
 * managers, swaps assignments and sells managers through a confirm popup. It also fills an
 * overview of all stations and can trigger every ready manager skill at once. Three display flags
 * choose which station HireManager, Assign and Unassign act on; a ManagerPropertiesDisplay
 * overload sets one flag and CloseManagerPopup clears them, and for a shaft targetMineShaft holds
 * the chosen shaft. Profile rows come from a shared pool of reused objects, and rewarded-video
 * results arrive through handlers registered in Awake.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class _EventManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; other scripts reach the manager through this field, so the last instance to
    /// wake is the one they see.
    /// </summary>
    public static _EventManager instance;

    /// <summary>
    /// Pairs a skill with its enabled and disabled icons, looked up by GetSkillSprite.
    /// </summary>
    [System.Serializable]
    public struct SkillSprite
    {
        public Skill skill;
        public Sprite enabled;
        public Sprite disable;
    }

    /// <summary>
    /// Maps an experience tier to the avatar that SellConfirm shows.
    /// </summary>
    [System.Serializable]
    public struct ManagerAvatar
    {
        public Sprite avatar;
        public Experience experience;
    }

    /// <summary>
    /// Groups the confirm popup widgets, plus the border sprite and label color for each tier, all
    /// filled in by SellConfirm.
    /// </summary>
    [System.Serializable]
    public struct Confirm
    {
        public Text price, duration, effective, experience;
        public Image skillIcon;
        public Image managerImage, managerAvatar;
        public Sprite juniorManagerBorder, seniorManagerBorder, executiveManagerBorder;
        public Color juniorExperienceLabel, seniorExperienceLabel, executiveExperienceLabel;
    }

    /// <summary>
    /// Running count changed only through ActiveManager; it never drops below zero and decides
    /// whether iconNotify is visible.
    /// </summary>
    private int activeManager;

    /// <summary>
    /// The pending sale: SellConfirm sets these, Sell reads them and CloseConfirm clears them, so
    /// Sell depends on an earlier SellConfirm.
    /// </summary>
    private Profile targetSell;
    private GameObject targetItem;
    /// <summary>
    /// Scratch list of unassigned profiles for the open station, replaced on each display call.
    /// </summary>
    private List<Profile> cache;
    private List<Profile> profiles;
    /// <summary>
    /// Every profile row ever instantiated; CreateProfile reuses inactive entries before making new
    /// ones.
    /// </summary>
    private List<GameObject> pools;
    /// <summary>
    /// Overview rows added by OverviewDisplay and emptied by CloseOverview; ActiveAllManager walks
    /// this list.
    /// </summary>
    private List<_EventOverviewItem> overviews;
    /// <summary>
    /// Refreshed from _Events.instance.MineShafts by OverviewDisplay and CheckActiveAll;
    /// ActiveAllManager reads whatever was last stored.
    /// </summary>
    private List<_EventMineShaft> mineShafts;

    private _EventMineShaft targetMineShaft;

    /// <summary>
    /// Each is set by its own ManagerPropertiesDisplay overload and cleared by CloseManagerPopup;
    /// HireManager acts on every flag that is true.
    /// </summary>
    private bool elevatorManagerDisplay;
    private bool mineShaftManagerDisplay;
    private bool warehouseManagerDisplay;

    [SerializeField] private Text hirePriceLabel, totalExtractionLabel;
    [SerializeField] private _EventGraphic graphic;
    [SerializeField] private _EventElevator elevator;
    [SerializeField] private _EventWarehouse warehouse;
    [SerializeField] private Confirm confirm;
    [SerializeField] private Button hireButton, activeButton;
    [SerializeField] private GameObject overlay, iconNotify, profileItem, confirmPopup, overviewItem;
    [SerializeField] private RectTransform assignContent, unassignContent, profileItemPool, overviewContent;
    [SerializeField] private SkillSprite[] skillSprite;
    [SerializeField] private ManagerAvatar[] managerAvatar;

    public bool ElevatorManagerDisplay { get { return elevatorManagerDisplay; } }
    public bool MineShaftManagerDisplay { get { return mineShaftManagerDisplay; } }
    public bool WarehouseManagerDisplay { get { return warehouseManagerDisplay; } }
    /// <summary>
    /// All hired profiles, assigned or not; HireManager adds to it, Sell removes from it and the
    /// display overloads filter it.
    /// </summary>
    public List<Profile> Profiles
    {
        get { return profiles; }
        set { profiles = value; }
    }

    private void Awake()
    {
        // The two handler subscriptions below are undone in OnDisable.
        instance = this;
        GalriTraUtils.THIS.handleFalse += handleFalse;
        GalriTraUtils.THIS.handleReward += handleReward;
        // The lists are created here, so the display, hire and overview methods rely on Awake
        // having run first.
        cache = new List<Profile>();
        profiles = new List<Profile>();
        pools = new List<GameObject>();
        mineShafts = new List<_EventMineShaft>();
        overviews = new List<_EventOverviewItem>();
    }

    public Sprite GetSkillSprite(Skill skill, bool enabled)
    {
        // For a struct, Array.Find returns default when nothing matches, so a skill with no entry
        // gives a null sprite instead of throwing.
        SkillSprite target = Array.Find(skillSprite, delegate (SkillSprite item)
        {
            return item.skill == skill;
        });

        if (enabled) return target.enabled;
        return target.disable;
    }

    public Sprite GetManagerAvatar(Experience experience)
    {
        // As with skills, an experience tier with no entry returns the default struct and so a
        // null avatar.
        ManagerAvatar target = Array.Find(managerAvatar, delegate (ManagerAvatar item)
        {
            return item.experience == experience;
        });

        return target.avatar;
    }

    public void ManagerPropertiesDisplay(_EventMineShaft mineShaft)
    {
        // Stored so that later Assign, Unassign and HireManager calls reach this shaft.
        targetMineShaft = mineShaft;
        mineShaftManagerDisplay = true;

        // Profiles holds one profile or null; when present it is the shaft's current manager and
        // goes into the assigned list.
        if (mineShaft.Profiles != null)
            CreateProfile(assignContent.transform, mineShaft.Profiles);

        // FindAll builds a new list, so the Clear only empties the previous one; the filter keeps
        // hired MineShaft profiles whose assign flag is off.
        cache.Clear();
        cache = profiles.FindAll(delegate (Profile target) {
            return target.position == Position.MineShaft && !target.assign;
        });

        if (cache.Count > 0)
        {
            for (int i = 0; i < cache.Count; i++)
                CreateProfile(unassignContent.transform, cache[i]);
        }
        
        // Asks _Events to refresh hire availability before the popup is shown.
        _Events.instance.CheckHireManager();
        graphic.ShowPopup(true, _EventGraphic.Dialog.Manager);
    }

    /// <summary>
    /// Same flow as the shaft overload, but this parameter hides the serialized elevator field;
    /// HireManager, Assign and Unassign later use the field, not the argument.
    /// </summary>
    public void ManagerPropertiesDisplay(_EventElevator elevator)
    {
        elevatorManagerDisplay = true;

        if (elevator.Profiles != null)
            CreateProfile(assignContent.transform, elevator.Profiles);

        cache.Clear();
        cache = profiles.FindAll(delegate (Profile target) {
            return target.position == Position.Elevator && !target.assign;
        });

        if (cache.Count > 0)
        {
            for (int i = 0; i < cache.Count; i++)
                CreateProfile(unassignContent.transform, cache[i]);
        }

        _Events.instance.CheckHireManager();
        graphic.ShowPopup(true, _EventGraphic.Dialog.Manager);
    }

    /// <summary>
    /// Same flow for the warehouse; as with the elevator, later calls use the serialized warehouse
    /// field rather than this parameter.
    /// </summary>
    public void ManagerPropertiesDisplay(_EventWarehouse warehouse)
    {
        warehouseManagerDisplay = true;

        if (warehouse.Profiles != null)
            CreateProfile(assignContent.transform, warehouse.Profiles);

        cache.Clear();
        cache = profiles.FindAll(delegate (Profile target) {
            return target.position == Position.Warehouse && !target.assign;
        });

        if (cache.Count > 0)
        {
            for (int i = 0; i < cache.Count; i++)
                CreateProfile(unassignContent.transform, cache[i]);
        }

        _Events.instance.CheckHireManager();
        graphic.ShowPopup(true, _EventGraphic.Dialog.Manager);
    }

    /// <summary>
    /// For each open station, gets a new profile from _Events. If the station has no manager, the
    /// profile is assigned at once and shown in the assigned list; otherwise it goes to the
    /// unassigned list. In both cases it joins profiles, and idle cash is then recomputed.
    /// </summary>
    public void HireManager(bool noJunior)
    {
        if (mineShaftManagerDisplay)
        {
            Profile target = _Events.instance.GetManagerProfile(Position.MineShaft, noJunior);

            if (targetMineShaft.Profiles == null)
            {
                target.assign = true;
                // The floor ties the manager to this particular shaft.
                target.floor = targetMineShaft.Property.floor;
                CreateProfile(assignContent.transform, target);
                targetMineShaft.Profiles = target;
                targetMineShaft.ManagerAssign();
            }
            else CreateProfile(unassignContent.transform, target);

            profiles.Add(target);
        }

        if (elevatorManagerDisplay)
        {
            Profile target = _Events.instance.GetManagerProfile(Position.Elevator, noJunior);

            if (elevator.Profiles == null)
            {
                target.assign = true;
                CreateProfile(assignContent.transform, target);
                elevator.Profiles = target;
                elevator.ManagerAssign();
            }
            else CreateProfile(unassignContent.transform, target);

            profiles.Add(target);
        }

        if (warehouseManagerDisplay)
        {
            Profile target = _Events.instance.GetManagerProfile(Position.Warehouse, noJunior);

            if (warehouse.Profiles == null)
            {
                target.assign = true;
                CreateProfile(assignContent.transform, target);
                warehouse.Profiles = target;
                warehouse.ManagerAssign();
            }
            else CreateProfile(unassignContent.transform, target);

            profiles.Add(target);
        }

        _Events.instance.UpdateIdleCash();
        Sound.instance.Play("Paper");
    }

    /// <summary>
    /// Only asks for rewarded video 17; the hire itself happens in handleReward, which calls
    /// HireManager(true) when the reward arrives.
    /// </summary>
    public void HireManagerNoJunior()
    {
        if (GalriTraUtils.THIS.isVideoLoaded)
            GalriTraUtils.THIS.CallShowVideoReward(17);
        else
        {
            Notify.instance.ShowNotification("No video rewarded.");
            Sound.instance.Play("Notification");
        }
    }

    public void UpdateHireManager(double price, bool canHire)
    {
        // canHire and price come from the caller; the price label goes through
        // Utilities.ConvertCash.
        hireButton.interactable = canHire;
        hirePriceLabel.text = Utilities.ConvertCash(price);
    }

    /// <summary>
    /// Puts an unassigned profile on the open station of the given kind. An empty station gets the
    /// profile directly and idle cash is recomputed. An occupied station first has its current
    /// row's Unassign called, and then the new profile replaces the old one and ManagerAssign runs.
    /// </summary>
    public void Assign(Profile profile, Position position)
    {
        switch (position)
        {
            case Position.MineShaft:
                if (targetMineShaft.Profiles == null)
                {
                    profile.floor = targetMineShaft.Property.floor;
                    CreateProfile(assignContent.transform, profile);
                    // The closure captures this object rather than the current shaft, so it reads
                    // the targetMineShaft field at the moment the skill is invoked.
                    profile.skillAction = delegate { targetMineShaft.ManagerSkill(); };
                    targetMineShaft.Profiles = profile;
                    targetMineShaft.ManagerAssign();
                    _Events.instance.UpdateIdleCash();
                }
                else
                {
                    profile.floor = targetMineShaft.Property.floor;
                    // GetChild(0) is the current manager's row, because CreateProfile always moves
                    // a new row to first sibling.
                    assignContent.GetChild(0).GetComponent<_EventProfileItem>().Unassign();
                    CreateProfile(assignContent.transform, profile);
                    targetMineShaft.Profiles = profile;
                    targetMineShaft.ManagerAssign();
                }
                break;

            case Position.Elevator:
                if (elevator.Profiles == null)
                {
                    CreateProfile(assignContent.transform, profile);
                    profile.skillAction = delegate { elevator.ManagerSkill(); };
                    elevator.Profiles = profile;
                    elevator.ManagerAssign();
                    _Events.instance.UpdateIdleCash();
                }
                else
                {
                    assignContent.GetChild(0).GetComponent<_EventProfileItem>().Unassign();
                    CreateProfile(assignContent.transform, profile);
                    elevator.Profiles = profile;
                    elevator.ManagerAssign();
                }
                break;

            case Position.Warehouse:
                if (warehouse.Profiles == null)
                {
                    CreateProfile(assignContent.transform, profile);
                    warehouse.Profiles = profile;
                    warehouse.ManagerAssign();
                    _Events.instance.UpdateIdleCash();
                }
                else
                {
                    assignContent.GetChild(0).GetComponent<_EventProfileItem>().Unassign();
                    CreateProfile(assignContent.transform, profile);
                    warehouse.Profiles = profile;
                    warehouse.ManagerAssign();
                }
                break;
        }

        _Events.instance.UpdateIdleCash();
    }

    /// <summary>
    /// Detaches the manager from the station for the given position; for a shaft that is the
    /// targeted one. The profile is then shown in the unassigned list, and idle cash is recomputed.
    /// </summary>
    public void Unassign(Profile profile, Position position)
    {
        switch (position)
        {
            case Position.Elevator:
                elevator.ManagerUnassign();
                break;

            case Position.Warehouse:
                warehouse.ManagerUnassign();
                break;

            case Position.MineShaft:
                targetMineShaft.ManagerUnassign();
                break;
        }

        CreateProfile(unassignContent.transform, profile);
        _Events.instance.UpdateIdleCash();
    }

    public void SellConfirm(Profile profile, GameObject profileItem)
    {
        targetSell = profile;
        targetItem = profileItem;
        // Stores the profile and its row for Sell, then fills every popup field from the profile.
        confirm.duration.text = "Duration: " + Utilities.ConvertTime(targetSell.maintain);

        // Upgrade cost is shown as a percentage cut and every other skill as a multiplier; for
        // example, effective 2 on MiningSpeed reads "x2 Mining Speed".
        switch (targetSell.skill)
        {
            case Skill.UpgradeCost:
                confirm.effective.text = "-" + profile.effective + "% Upgrade Cost";
                break;
            case Skill.MiningSpeed:
                confirm.effective.text = "x" + profile.effective + " Mining Speed";
                break;
            case Skill.WalkingSpeed:
                confirm.effective.text = "x" + profile.effective + " Walking Speed";
                break;
            case Skill.LoadingSpeed:
                confirm.effective.text = "x" + profile.effective + " Loading Speed";
                break;
            case Skill.MovementSpeed:
                confirm.effective.text = "x" + profile.effective + " Movement Speed";
                break;
            case Skill.LoadExpansion:
                confirm.effective.text = "x" + profile.effective + " Load Expansion";
                break;
        }

        // The border sprite and the label color follow the tier; an experience value outside the
        // three cases keeps the previous values.
        switch (profile.experience)
        {
            case Experience.Junior:
                confirm.managerImage.sprite = confirm.juniorManagerBorder;
                confirm.experience.color = confirm.juniorExperienceLabel;
                break;
            case Experience.Senior:
                confirm.managerImage.sprite = confirm.seniorManagerBorder;
                confirm.experience.color = confirm.seniorExperienceLabel;
                break;
            case Experience.Executive:
                confirm.managerImage.sprite = confirm.executiveManagerBorder;
                confirm.experience.color = confirm.executiveExperienceLabel;
                break;
        }

        confirm.managerAvatar.sprite = GetManagerAvatar(profile.experience);
        // Enum.GetName turns the tier into its name for the label.
        confirm.experience.text = Enum.GetName(typeof(Experience), targetSell.experience);
        confirm.price.text = Utilities.ConvertCash(targetSell.price);
        confirm.skillIcon.sprite = GetSkillSprite(targetSell.skill, true);
        // Resizes the image to the sprite's own pixel size.
        confirm.skillIcon.SetNativeSize();
        overlay.SetActive(true);
        confirmPopup.SetActive(true);
    }

    /// <summary>
    /// Only requests rewarded video 18; handleReward then calls Sell(1) to pay the full price.
    /// </summary>
    public void WatchAdsToSellFullPrice()
    {
        if (GalriTraUtils.THIS.isVideoLoaded)
            GalriTraUtils.THIS.CallShowVideoReward(18);
        else
        {
            Notify.instance.ShowNotification("No video rewarded.");
            Sound.instance.Play("Notification");
        }
    }

    /// <summary>
    /// Pays the price divided by factor and then rounded; for example, price 1000 gives 1000 with
    /// factor 1, as on the ad reward path, and 500 with factor 2. Deactivating the row puts it back
    /// in the pool for CreateProfile to reuse.
    /// </summary>
    public void Sell(int factor)
    {
        double cash = Math.Round(targetSell.price / factor);
        _Events.instance.SetCash(cash);
        profiles.Remove(targetSell);
        targetItem.SetActive(false);
        CloseConfirm();
        Notify.instance.ShowNotification("Manager sold for " + Utilities.ConvertCash(cash) + " cash");
        Sound.instance.Play("Rewarded");
    }

    /// <summary>
    /// Clears the pending sale and hides the popup along with its overlay.
    /// </summary>
    public void CloseConfirm()
    {
        targetSell = null;
        targetItem = null;
        overlay.SetActive(false);
        confirmPopup.SetActive(false);
    }

    /// <summary>
    /// Reuses the first inactive row in pools, re-parenting it under the target list, or
    /// instantiates a new one and records it. In both cases the row moves to the top of its list
    /// and is initialized with the profile.
    /// </summary>
    private void CreateProfile(Transform parent, Profile profile)
    {
        GameObject target = pools.Find(delegate (GameObject item) { return !item.activeSelf; });

        if (target != null)
        {
            target.SetActive(true);
            target.GetComponent<RectTransform>().SetParent(parent);
        }
        else
        {
            target = Instantiate(profileItem, parent);
            pools.Add(target);
        }

        // Assign relies on this ordering to find the assigned manager at GetChild(0).
        target.transform.SetAsFirstSibling();
        target.GetComponent<_EventProfileItem>().Initialize(profile);
    }

    public void CloseManagerPopup()
    {
        // Every pooled row goes back under the hidden pool parent and is deactivated, so the next
        // popup starts empty and all rows are free for reuse.
        for (int i = 0; i < pools.Count; i++)
        {
            pools[i].GetComponent<RectTransform>().SetParent(profileItemPool);
            pools[i].SetActive(false);
        }

        if (mineShaftManagerDisplay)
        {
            targetMineShaft = null;
            mineShaftManagerDisplay = false;
        }

        if (elevatorManagerDisplay)
            elevatorManagerDisplay = false;

        if (warehouseManagerDisplay)
            warehouseManagerDisplay = false;

        graphic.ShowPopup(false, _EventGraphic.Dialog.Manager);
    }

    /// <summary>
    /// Adds a row for the elevator, then the warehouse, then each shaft, in that order, creating
    /// new rows on every call. The total counts shafts only; for example, shafts at 10 and 15 show
    /// "25/s".
    /// </summary>
    public void OverviewDisplay()
    {
        double totalExtraction = 0.0f;
        GameObject item = Instantiate(overviewItem, overviewContent);
        overviews.Add(item.GetComponent<_EventOverviewItem>());
        overviews[overviews.Count - 1].Initialize(elevator.Profiles, Position.Elevator, elevator.Property.totalTransportation, elevator.Property.level);

        item = Instantiate(overviewItem, overviewContent);
        overviews.Add(item.GetComponent<_EventOverviewItem>());
        overviews[overviews.Count - 1].Initialize(warehouse.Profiles, Position.Warehouse, warehouse.Property.totalTransportation, warehouse.Property.level);

        // This refreshed list is also the one ActiveAllManager iterates later.
        mineShafts = _Events.instance.MineShafts;
        for (int i = 0; i < mineShafts.Count; i++)
        {
            item = Instantiate(overviewItem, overviewContent);
            overviews.Add(item.GetComponent<_EventOverviewItem>());
            overviews[overviews.Count - 1].Initialize(mineShafts[i].Profiles, Position.MineShaft, mineShafts[i].Property.totalExtraction, mineShafts[i].Property.level);
            totalExtraction += mineShafts[i].Property.totalExtraction;
        }

        totalExtractionLabel.text = Utilities.ConvertCash(totalExtraction) + "/s";
        CheckActiveAll();
        graphic.ShowPopup(true, _EventGraphic.Dialog.Overview);
    }

    /// <summary>
    /// A station counts as ready when it has a manager whose cooldownRemaining and
    /// maintainRemaining are both zero. The button is enabled when at least one station is ready.
    /// </summary>
    public void CheckActiveAll()
    {
        int totalActive = 0;

        if (elevator.Profiles != null && elevator.Profiles.cooldownRemaining == 0 && elevator.Profiles.maintainRemaining == 0)
            totalActive++;

        if (warehouse.Profiles != null && warehouse.Profiles.cooldownRemaining == 0 && warehouse.Profiles.maintainRemaining == 0)
            totalActive++;

        mineShafts = _Events.instance.MineShafts;
        for (int i = 0; i < mineShafts.Count; i++)
            if (mineShafts[i].Profiles != null && mineShafts[i].Profiles.cooldownRemaining == 0 && mineShafts[i].Profiles.maintainRemaining == 0)
                totalActive++;

        activeButton.interactable = totalActive > 0;
    }

    public void ActiveAllManager()
    {
        // The button is disabled first, then each overview row is told to Active. After that,
        // every ready station fires its skill, using the same test as CheckActiveAll.
        activeButton.interactable = false;

        for (int i = 0; i < overviews.Count; i++)
            overviews[i].Active();

        if (elevator.Profiles != null && elevator.Profiles.cooldownRemaining == 0 && elevator.Profiles.maintainRemaining == 0) 
            elevator.ManagerSkill();

        if (warehouse.Profiles != null && warehouse.Profiles.cooldownRemaining == 0 && warehouse.Profiles.maintainRemaining == 0)
            warehouse.ManagerSkill();

        for (int i = 0; i < mineShafts.Count; i++)
            if (mineShafts[i].Profiles != null && mineShafts[i].Profiles.cooldownRemaining == 0 && mineShafts[i].Profiles.maintainRemaining == 0) 
                mineShafts[i].ManagerSkill();
    }

    public void CloseOverview()
    {
        overviews.Clear();
        graphic.ShowPopup(false, _EventGraphic.Dialog.Overview);
    }

    /// <summary>
    /// Callers pass positive or negative deltas; for example, 1, then -1, then -1 clamps to 0 and
    /// hides the icon.
    /// </summary>
    public void ActiveManager(int value)
    {
        activeManager += value;

        if (activeManager < 0) activeManager = 0;
        // The activeInHierarchy checks mean SetActive is called only when the icon actually has to
        // change state.
        if (!iconNotify.activeInHierarchy && activeManager > 0) iconNotify.SetActive(true);
        if (iconNotify.activeInHierarchy && activeManager == 0) iconNotify.SetActive(false);
    }

    private void handleReward(int type)
    {
        // Each type is checked on its own; type 17 hires with noJunior set, type 18 sells at
        // factor 1, and any other type is ignored.
        if (type == 17)
        {
            HireManager(true);
            Tracking.instance.AdsRevenue("HireManagerEvent");
        }

        if (type == 18)
        {
            Sell(1);
            Tracking.instance.AdsRevenue("SellManagerEvent");
        }
    }

    private void handleFalse()
    {
        // Runs when the ad utility reports that a rewarded video failed.
        Notify.instance.ShowNotification("No video rewarded.");
        Sound.instance.Play("Notification");
    }

    private void OnDisable()
    {
        // Removes the handlers added in Awake, so the ad utility no longer calls this object.
        GalriTraUtils.THIS.handleReward -= handleReward;
        GalriTraUtils.THIS.handleFalse -= handleFalse;
    }
}

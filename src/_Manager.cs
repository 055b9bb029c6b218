/*
 * Handles manager hiring, assignment, selling and activation for the mine shafts, elevator and
 * warehouse, and drives the manager, sell-confirm and overview popups. Opening a building's
 * manager popup sets one display flag, and HireManager, UpdateHireManager and CloseManagerPopup
 * branch on those flags, so a popup must be opened before hiring. Profile rows come from a pool:
 * CreateProfile reuses inactive rows, and CloseManagerPopup sends every row back. SellConfirm must
 * run before Sell, which reads the profile and row it stored. Rewarded-video callbacks route type
 * 8 to a junior-free hire and type 10 to a full-price sale.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class _Manager : MonoBehaviour {
    
    /// <summary>
    /// Set in Awake, so the most recent _Manager to wake is the one other classes reach.
    /// </summary>
    public static _Manager instance;
    
    /// <summary>
    /// Widgets of the sell-confirm popup, plus border sprites and label colours for each experience
    /// tier; SellConfirm picks one set by the profile's experience.
    /// </summary>
    [Serializable]
    public struct Confirm {
        
        public Text price;
        public Text duration;
        public Text effective;
        public Text experience;
        
        public Image skillIcon;
        public Image managerImage;
        public Image managerAvatar;
        
        public Sprite juniorManagerBorder;
        public Sprite seniorManagerBorder;
        public Sprite executiveManagerBorder;

        public Color juniorExperienceLabel;
        public Color seniorExperienceLabel;
        public Color executiveExperienceLabel;
    }

    /// <summary>
    /// Looked up by experience in GetManagerAvatar; only the first entry for a tier is ever used.
    /// </summary>
    [Serializable]
    public struct ManagerAvatar {
        public Sprite avatar;
        public Experience experience;
    }
    
    /// <summary>
    /// Looked up by skill in GetSkillSprite, which chooses between the enabled and disabled sprite.
    /// </summary>
    [Serializable]
    public struct SkillSprite {
        public Skill skill;
        public Sprite enabled;
        public Sprite disable;
    }
    
    /// <summary>
    /// Running count changed by ActiveManager; it never goes below zero, and it decides whether
    /// iconNotify is shown.
    /// </summary>
    private int activeManager;
    
    /// <summary>
    /// Hire counters for each position. Each hire adds one, and GetManagerPrice receives the count
    /// before that increment.
    /// </summary>
    private int elevatorRecruiment;
    private int warehouseRecruiment;
    private int mineShaftRecruiment;
    
    /// <summary>
    /// Set by SellConfirm and cleared by CloseConfirm; Sell reads both, so Sell only works while
    /// the confirm popup is filled.
    /// </summary>
    private Profile targetSell;
    private GameObject targetItem;
    
    /// <summary>
    /// Replaced by a fresh FindAll result each time a popup opens; the Clear before that only
    /// empties the previous list.
    /// </summary>
    private List<Profile> cache;
    /// <summary>
    /// Every hired profile, assigned or not; Sell removes the sold one.
    /// </summary>
    private List<Profile> profiles;
    
    /// <summary>
    /// All profile rows ever created; an inactive row counts as free for reuse.
    /// </summary>
    private List<GameObject> pools;
    /// <summary>
    /// Rows built by OverviewDisplay. ActiveAllManager calls Active on each, and CloseOverview
    /// empties the list.
    /// </summary>
    private List<_OverviewItem> overviews;
    
    /// <summary>
    /// Refreshed from _Controller in OverviewDisplay and CheckActiveAll; ActiveAllManager uses
    /// whichever list was loaded last.
    /// </summary>
    private List<_MineShaft> mineShafts;
    /// <summary>
    /// Only set by the mine-shaft popup and set back to null when the manager popup closes.
    /// </summary>
    private _MineShaft targetMineShaft;
    
    /// <summary>
    /// Mark which building's manager popup is open; CloseManagerPopup clears them.
    /// </summary>
    private bool elevatorManagerDisplay;
    private bool mineShaftManagerDisplay;
    private bool warehouseManagerDisplay;

    public bool ElevatorManagerDisplay {
        get { return elevatorManagerDisplay; }
    }
    
    public bool MineShaftManagerDisplay {
        get { return mineShaftManagerDisplay; }
    }
    
    public bool WarehouseManagerDisplay {
        get { return warehouseManagerDisplay; }
    }

    [SerializeField] private _Graphic graphic;
    [SerializeField] private _Elevator elevator;
    [SerializeField] private _Warehouse warehouse;
    
    [SerializeField] private Text hirePriceLabel;
    [SerializeField] private Text totalExtractionLabel;

    [SerializeField] private Button hireButton;
    [SerializeField] private Button activeButton;

    [SerializeField] private GameObject overlay;
    [SerializeField] private GameObject iconNotify;

    [SerializeField] private GameObject profileItem;
    [SerializeField] private GameObject confirmPopup;
    [SerializeField] private GameObject overviewItem;

    [SerializeField] private RectTransform assignContent;
    [SerializeField] private RectTransform unassignContent;
    [SerializeField] private RectTransform profileItemPool;
    [SerializeField] private RectTransform overviewContent;
    
    [SerializeField] private Confirm confirm;
    [SerializeField] private SkillSprite[] skillSprite;
    [SerializeField] private ManagerAvatar[] managerAvatar;
    
    private void Awake() {
        instance = this;
        
        // Subscriptions are removed in OnDisable.
        GalriTraUtils.THIS.handleFalse += handleFalse;
        GalriTraUtils.THIS.handleReward += handleReward;
        
        cache = new List<Profile>();
        profiles = new List<Profile>();
        pools = new List<GameObject>();
        overviews = new List<_OverviewItem>();
        mineShafts = new List<_MineShaft>();
    }

    /// <summary>
    /// If no entry matches the skill, Array.Find returns a default struct, so the result is null.
    /// </summary>
    public Sprite GetSkillSprite(Skill skill, bool enabled) {
        SkillSprite target = Array.Find(skillSprite, item => item.skill == skill);
        return enabled ? target.enabled : target.disable;
    }
    
    /// <summary>
    /// As with skills, an unmatched tier yields a default struct and a null sprite.
    /// </summary>
    public Sprite GetManagerAvatar(Experience experience) {
        return Array.Find(managerAvatar, target => target.experience == experience).avatar;
    }

    /// <summary>
    /// Shows the shaft's assigned manager in the assigned list and every unassigned mine-shaft
    /// profile in the other list. CreateProfile puts each row first, so cache [A, B, C] appears as
    /// C, B, A.
    /// </summary>
    public void ManagerPropertiesDisplay(_MineShaft mineShaft) {
        targetMineShaft = mineShaft;
        mineShaftManagerDisplay = true;

        if (mineShaft.Profiles != null) CreateProfile(assignContent.transform, mineShaft.Profiles);
        
        cache.Clear();
        cache = profiles.FindAll(target => target.position == Position.MineShaft && target.assign == false);
        
        if (cache.Count > 0) for (int i = 0; i < cache.Count; i++) CreateProfile(unassignContent.transform, cache[i]);
        _Controller.instance.CheckHireManager();
        
        graphic.ShowPopup(true, _Graphic.Dialog.Manager);
    }
    
    /// <summary>
    /// The parameter hides the serialized elevator field. This list is filled from the argument,
    /// while HireManager and Assign use the field.
    /// </summary>
    public void ManagerPropertiesDisplay(_Elevator elevator) {
        elevatorManagerDisplay = true;
        
        if (elevator.Profiles != null) CreateProfile(assignContent.transform, elevator.Profiles);
        
        cache.Clear();
        cache = profiles.FindAll(target => target.position == Position.Elevator && target.assign == false);

        if (cache.Count > 0) for (int i = 0; i < cache.Count; i++) CreateProfile(unassignContent.transform, cache[i]);
        _Controller.instance.CheckHireManager();
        
        graphic.ShowPopup(true, _Graphic.Dialog.Manager);
    }

    /// <summary>
    /// The parameter hides the serialized warehouse field, the same way as the elevator overload.
    /// </summary>
    public void ManagerPropertiesDisplay(_Warehouse warehouse) {
        warehouseManagerDisplay = true;
        
        if (warehouse.Profiles != null) CreateProfile(assignContent.transform, warehouse.Profiles);

        cache.Clear();
        cache = profiles.FindAll(target => target.position == Position.Warehouse && target.assign == false);

        if (cache.Count > 0) for (int i = 0; i < cache.Count; i++) CreateProfile(unassignContent.transform, cache[i]);
        _Controller.instance.CheckHireManager();
        
        graphic.ShowPopup(true, _Graphic.Dialog.Manager);
    }
    
    /// <summary>
    /// With noJunior the price stays 0, so the hire is free (the rewarded-video path), and profiles
    /// are drawn again until one is not Junior. If the target has no manager, the new profile is
    /// assigned at once; otherwise it goes to the unassigned list. Example: with
    /// mineShaftRecruiment at 3, the price is GetManagerPrice(3, MineShaft), and afterwards the
    /// counter is 4.
    /// </summary>
    public void HireManager(bool noJunior) {
        double price = 0.0; Profile profile;
        
        if (mineShaftManagerDisplay) {
            if (!noJunior) price = _System.instance.GetManagerPrice(mineShaftRecruiment, Position.MineShaft);
            
            do {
                profile = _System.instance.GetManagerProfile(Position.MineShaft, price);
            } while (noJunior && profile.experience == Experience.Junior);
            
            // A shaft without a manager takes the new hire directly, and the profile gets the
            // shaft's floor.
            if (targetMineShaft.Profiles == null) {
                profile.assign = true;
                profile.floor = targetMineShaft.Property.floor;
                CreateProfile(assignContent.transform, profile);
                targetMineShaft.Profiles = profile;
                targetMineShaft.ManagerAssign();
            } else CreateProfile(unassignContent.transform, profile);
            
            mineShaftRecruiment++;
            profiles.Add(profile);
        }

        if (elevatorManagerDisplay) {
            if (!noJunior) price = _System.instance.GetManagerPrice(elevatorRecruiment, Position.Elevator);
            
            do {
                profile = _System.instance.GetManagerProfile(Position.Elevator, price);
            } while (noJunior && profile.experience == Experience.Junior);
            
            if (elevator.Profiles == null) {
                profile.assign = true;
                CreateProfile(assignContent.transform, profile);
                elevator.Profiles = profile;
                elevator.ManagerAssign();
            } else CreateProfile(unassignContent.transform, profile);
            
            elevatorRecruiment++;
            profiles.Add(profile);
        }

        if (warehouseManagerDisplay) {
            if (!noJunior) price = _System.instance.GetManagerPrice(warehouseRecruiment, Position.Warehouse);
            
            do {
                profile = _System.instance.GetManagerProfile(Position.Warehouse, price);
            } while (noJunior && profile.experience == Experience.Junior);
            
            if (warehouse.Profiles == null) {
                profile.assign = true;
                CreateProfile(assignContent.transform, profile);
                warehouse.Profiles = profile;
                warehouse.ManagerAssign();
            } else CreateProfile(unassignContent.transform, profile);

            warehouseRecruiment++;
            profiles.Add(profile);
        }
        
        // Only one price is deducted, the one from the last open display; a free hire deducts 0.
        _Controller.instance.SetCash(-price);
        _Controller.instance.UpdateIdleCash();
        
        Sound.instance.Play("Paper");
    }

    /// <summary>
    /// Asks for rewarded video 8; the hire itself happens in handleReward.
    /// </summary>
    public void HireManagerNoJunior() {
        if (GalriTraUtils.THIS.isVideoLoaded) GalriTraUtils.THIS.CallShowVideoReward(8);
        else {
            Notify.instance.ShowNotification("No video rewarded.");
            Sound.instance.Play("Notification");
        }
    }
    
    /// <summary>
    /// Checks run in the order elevator, mine shaft, warehouse, and the last open display wins.
    /// With no display open the price is 0 and the button stays enabled. Example: cash 500 and
    /// price 1000 leave the button disabled.
    /// </summary>
    public void UpdateHireManager(double cash) {
        double price = 0;
        
        if (elevatorManagerDisplay) price = _System.instance.GetManagerPrice(elevatorRecruiment, Position.Elevator);
        if (mineShaftManagerDisplay) price = _System.instance.GetManagerPrice(mineShaftRecruiment, Position.MineShaft);
        if (warehouseManagerDisplay) price = _System.instance.GetManagerPrice(warehouseRecruiment, Position.Warehouse);

        hireButton.interactable = cash >= price;
        hirePriceLabel.text = Utilities.ConvertCash(price);
    }
    
    /// <summary>
    /// Fills an empty slot directly, or first unassigns the current manager through its row. That
    /// row is found as child 0 of assignContent, which holds only because CreateProfile always
    /// places the newest row first. skillAction is attached only for the mine shaft and elevator,
    /// and only when the slot was empty.
    /// </summary>
    public void Assign(Profile profile, Position position) {
        switch (position) {
            case Position.MineShaft:
                if (targetMineShaft.Profiles == null) {
                    profile.floor = targetMineShaft.Property.floor;
                    CreateProfile(assignContent.transform, profile);
                    profile.skillAction = () => targetMineShaft.ManagerSkill();
                    targetMineShaft.Profiles = profile;
                    targetMineShaft.ManagerAssign();
                    _Controller.instance.UpdateIdleCash();
                } else {
                    profile.floor = targetMineShaft.Property.floor;
                    assignContent.GetChild(0).GetComponent<_ProfileItem>().Unassign();
                    CreateProfile(assignContent.transform, profile);
                    targetMineShaft.Profiles = profile;
                    targetMineShaft.ManagerAssign();
                }
                break;
            
            case Position.Elevator:
                if (elevator.Profiles == null) {
                    CreateProfile(assignContent.transform, profile);
                    profile.skillAction = () => elevator.ManagerSkill();
                    elevator.Profiles = profile;
                    elevator.ManagerAssign();
                    _Controller.instance.UpdateIdleCash();
                } else {
                    assignContent.GetChild(0).GetComponent<_ProfileItem>().Unassign();
                    CreateProfile(assignContent.transform, profile);
                    elevator.Profiles = profile;
                    elevator.ManagerAssign();
                }
                break;
            
            case Position.Warehouse:
                if (warehouse.Profiles == null) {
                    CreateProfile(assignContent.transform, profile);
                    warehouse.Profiles = profile;
                    warehouse.ManagerAssign();
                    _Controller.instance.UpdateIdleCash();
                } else {
                    assignContent.GetChild(0).GetComponent<_ProfileItem>().Unassign();
                    CreateProfile(assignContent.transform, profile);
                    warehouse.Profiles = profile;
                    warehouse.ManagerAssign();
                }
                break;
        }
        
        // Also runs after the replace paths, which do not refresh idle cash inside the switch.
        _Controller.instance.UpdateIdleCash();
    }
    
    /// <summary>
    /// The building drops its manager and the profile gets a new row in the unassigned list; this
    /// method does not touch the profile's own assign flag.
    /// </summary>
    public void Unassign(Profile profile, Position position) {
        switch (position) {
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
        _Controller.instance.UpdateIdleCash();
    }

    /// <summary>
    /// Fills the confirm popup from the profile. A skill or tier outside the switches leaves the
    /// previous text, sprite and colour in place. Example: UpgradeCost with effective 20 shows
    /// "-20% Upgrade Cost", and MiningSpeed with 2 shows "x2 Mining Speed".
    /// </summary>
    public void SellConfirm(Profile profile, GameObject profileItem) {
        targetSell = profile;
        targetItem = profileItem;

        confirm.duration.text = "Duration: " + Utilities.ConvertTime(targetSell.maintain);
        
        switch (targetSell.skill) {
            case Skill.UpgradeCost: confirm.effective.text = "-" + profile.effective.ToString() + "% Upgrade Cost"; break;
            case Skill.MiningSpeed: confirm.effective.text = "x" + profile.effective.ToString() + " Mining Speed"; break;
            case Skill.WalkingSpeed: confirm.effective.text = "x" + profile.effective.ToString() + " Walking Speed"; break;
            case Skill.LoadingSpeed: confirm.effective.text = "x" + profile.effective.ToString() + " Loading Speed"; break;
            case Skill.MovementSpeed: confirm.effective.text = "x" + profile.effective.ToString() + " Movement Speed"; break;
            case Skill.LoadExpansion: confirm.effective.text = "x" + profile.effective.ToString() + " Load Expansion"; break;
        }
        
        switch (profile.experience) {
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
        // The skill sprites can differ in size, so the image is resized to the new sprite.
        confirm.skillIcon.sprite = GetSkillSprite(targetSell.skill, true); confirm.skillIcon.SetNativeSize();
        // Shows the enum member's name, for example "Senior".
        confirm.experience.text = Enum.GetName(typeof(Experience), targetSell.experience);
        confirm.price.text = Utilities.ConvertCash(targetSell.price);

        overlay.SetActive(true);
        confirmPopup.SetActive(true);
    }

    /// <summary>
    /// Asks for rewarded video 10; handleReward then sells with factor 1, which pays the full
    /// price.
    /// </summary>
    public void WatchAdsToSellFullPrice() {
        if (GalriTraUtils.THIS.isVideoLoaded) GalriTraUtils.THIS.CallShowVideoReward(10);
        else {
            Notify.instance.ShowNotification("No video rewarded.");
            Sound.instance.Play("Notification");
        }
    }
    
    /// <summary>
    /// factor divides the stored price, and Math.Round rounds halves to even. Example: 1500 with
    /// factor 2 gives 750, and 5 with factor 2 gives 2.5, which rounds to 2. Hiding the row puts it
    /// back in the pool. targetSell must have been set by SellConfirm.
    /// </summary>
    public void Sell(int factor) {
        double price = Math.Round(targetSell.price / factor);
        
        _Controller.instance.SetCash(price);
        profiles.Remove(targetSell);
        
        targetItem.SetActive(false);
        CloseConfirm();
        
        Notify.instance.ShowNotification("Manager sold for " + Utilities.ConvertCash(price) + " cash");
        Sound.instance.Play("Rewarded");
    }
    
    public void CloseConfirm() {
        targetSell = null;
        targetItem = null;
        
        overlay.SetActive(false);
        confirmPopup.SetActive(false);
    }

    /// <summary>
    /// Reuses the first inactive pooled row, or instantiates a new one when all are in use. The row
    /// then moves to the top of its parent, which Assign depends on.
    /// </summary>
    private void CreateProfile(Transform parent, Profile profile) {
        GameObject item = pools.Find(target => target.activeSelf == false);
        
        if (item != null) {
            item.SetActive(true);
            item.GetComponent<RectTransform>().SetParent(parent);
        } else {
            item = Instantiate(profileItem, parent);
            pools.Add(item);
        }
        
        item.transform.SetAsFirstSibling();
        item.GetComponent<_ProfileItem>().Initialize(profile);
    }
    
    /// <summary>
    /// Moves every pooled row under profileItemPool and deactivates it, so the next popup starts
    /// with empty lists and reuses these rows.
    /// </summary>
    public void CloseManagerPopup() {
        for (int i = 0; i < pools.Count; i++) {
            pools[i].GetComponent<RectTransform>().SetParent(profileItemPool);
            pools[i].SetActive(false);
        }
        
        if (mineShaftManagerDisplay) {
            targetMineShaft = null;
            mineShaftManagerDisplay = false;
        }
        
        if (elevatorManagerDisplay) elevatorManagerDisplay = false;
        if (warehouseManagerDisplay) warehouseManagerDisplay = false;

        graphic.ShowPopup(false, _Graphic.Dialog.Manager);
    }

    /// <summary>
    /// Instantiates fresh rows each time: elevator first, then warehouse, then one row per mine
    /// shaft. The total counts extraction from mine shafts only. Example: shafts with 10 and 25
    /// show ConvertCash(35) followed by "/s".
    /// </summary>
    public void OverviewDisplay() {
        GameObject item;
        double totalExtraction = 0.0;

        item = Instantiate(overviewItem, overviewContent);
        overviews.Add(item.GetComponent<_OverviewItem>());
        overviews[overviews.Count - 1].Initialize(elevator.Profiles, Position.Elevator, elevator.Property.totalTransportation, elevator.Property.level);

        item = Instantiate(overviewItem, overviewContent);
        overviews.Add(item.GetComponent<_OverviewItem>());
        overviews[overviews.Count - 1].Initialize(warehouse.Profiles, Position.Warehouse, warehouse.Property.totalTransportation, warehouse.Property.level);
        
        mineShafts = _Controller.instance.MineShafts;
        
        for (int i = 0; i < mineShafts.Count; i++) {
            item = Instantiate(overviewItem, overviewContent);
            overviews.Add(item.GetComponent<_OverviewItem>());
            overviews[overviews.Count - 1].Initialize(mineShafts[i].Profiles, Position.MineShaft, mineShafts[i].Property.totalExtraction, mineShafts[i].Property.level);
            totalExtraction += mineShafts[i].Property.totalExtraction;
        }
        
        totalExtractionLabel.text = Utilities.ConvertCash(totalExtraction) + "/s";
        
        CheckActiveAll();
        graphic.ShowPopup(true, _Graphic.Dialog.Overview);
    }

    /// <summary>
    /// A manager counts as ready when it exists and both its cooldown and its maintain time are
    /// exactly 0. The button is enabled if at least one manager is ready.
    /// </summary>
    public void CheckActiveAll() {
        int totalActive = 0;
        
        if (elevator.Profiles != null && elevator.Profiles.cooldownRemaining == 0 && elevator.Profiles.maintainRemaining == 0) totalActive++;
        if (warehouse.Profiles != null && warehouse.Profiles.cooldownRemaining == 0 && warehouse.Profiles.maintainRemaining == 0) totalActive++;

        mineShafts = _Controller.instance.MineShafts;
        
        for (int i = 0; i < mineShafts.Count; i++) {
            if (mineShafts[i].Profiles != null && mineShafts[i].Profiles.cooldownRemaining == 0 && mineShafts[i].Profiles.maintainRemaining == 0) totalActive++;
        }
        
        activeButton.interactable = totalActive > 0;
    }
    
    /// <summary>
    /// The button is disabled first. Every overview row is activated, then every ready manager's
    /// skill is fired, using the readiness rule from CheckActiveAll. Mine shafts come from the list
    /// loaded when the overview was built.
    /// </summary>
    public void ActiveAllManager() {
        activeButton.interactable = false;

        for (int i = 0; i < overviews.Count; i++) overviews[i].Active();
        
        if (elevator.Profiles != null && elevator.Profiles.cooldownRemaining == 0 && elevator.Profiles.maintainRemaining == 0) elevator.ManagerSkill();
        if (warehouse.Profiles != null && warehouse.Profiles.cooldownRemaining == 0 && warehouse.Profiles.maintainRemaining == 0) warehouse.ManagerSkill();
        
        for (int i = 0; i < mineShafts.Count; i++) {
            if (mineShafts[i].Profiles != null && mineShafts[i].Profiles.cooldownRemaining == 0 && mineShafts[i].Profiles.maintainRemaining == 0) mineShafts[i].ManagerSkill();
        }
    }
    
    /// <summary>
    /// Empties the row list so that a later ActiveAllManager does not reach rows from an earlier
    /// overview.
    /// </summary>
    public void CloseOverview() {
        overviews.Clear();
        graphic.ShowPopup(false, _Graphic.Dialog.Overview);
    }
    
    /// <summary>
    /// value is a delta. Example: a count of 1 with value -2 gives -1, which is clamped to 0, and
    /// the icon is hidden. The activeInHierarchy checks change the icon only when its state needs
    /// to flip.
    /// </summary>
    public void ActiveManager(int value) {
        activeManager += value;
        if (activeManager < 0) activeManager = 0;

        if (!iconNotify.activeInHierarchy && activeManager > 0) iconNotify.SetActive(true);
        if (iconNotify.activeInHierarchy && activeManager == 0) iconNotify.SetActive(false);
    }
    
    /// <summary>
    /// The type numbers match the requests in HireManagerNoJunior (8) and WatchAdsToSellFullPrice
    /// (10); any other type is ignored.
    /// </summary>
    void handleReward(int type) {
        if (type == 8) {
            HireManager(true);
            Tracking.instance.AdsRevenue("HireManagerMission");
        }

        if (type == 10) {
            Sell(1);
            Tracking.instance.AdsRevenue("SellManagerMission");
        }
    }

    /// <summary>
    /// Runs when a video produces no reward; it shows the same notice as a video that is not
    /// loaded.
    /// </summary>
    void handleFalse() {
        Notify.instance.ShowNotification("No video rewarded.");
        Sound.instance.Play("Notification");
    }
    
    /// <summary>
    /// Undoes the subscriptions made in Awake.
    /// </summary>
    private void OnDisable() {
        GalriTraUtils.THIS.handleReward -= handleReward;
        GalriTraUtils.THIS.handleFalse -= handleFalse;
    }

}

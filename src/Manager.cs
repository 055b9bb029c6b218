/*
 * Runs the manager screens of an idle mining game. It opens a hire and assign popup for a mine
 * shaft, the elevator or the warehouse, and lists assigned and unassigned profiles as pooled
 * ProfileItem objects. As managers are hired, assigned, unassigned or sold, it moves their
 * profiles between those two lists. Each ManagerPropertyDisplay call sets a display flag that
 * HireManager and CloseManagerPopup later read, so a display call must come first. Super manager
 * levels come from the cards list, which CardValidate raises using surplus cards, and
 * rewarded-video results arrive through handleReward.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Facebook.Unity;
using System;


public class Manager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake to this Manager so other components can reach it; if several exist, the last
    /// one to wake wins.
    /// </summary>
    public static Manager instance;

    [SerializeField]
    private Graphic graphic;

    [SerializeField]
    private Setting setting;

    [SerializeField]
    private Elevator elevator;

    [SerializeField]
    private Warehouse warehouse;

    [SerializeField]
    private Text hirePriceLabel;

    [SerializeField]
    private Text totalExtractionLabel;

    [SerializeField]
    private Button hireButton;

    [SerializeField]
    private Button activeButton;

    [SerializeField]
    private GameObject overlay;

    [SerializeField]
    private GameObject iconNotify;

    [SerializeField]
    private GameObject profileItem;

    [SerializeField]
    private GameObject confirmPopup;

    [SerializeField]
    private GameObject overviewItem;

    [SerializeField]
    private RectTransform assignContent;

    [SerializeField]
    private RectTransform unassignContent;

    [SerializeField]
    private RectTransform profileItemPool;

    [SerializeField]
    private RectTransform overviewContent;

    [SerializeField]
    private Confirm confirm;

    [SerializeField]
    private SkillSprite[] skillSprite;

    [SerializeField]
    private ManagerAvatar[] managerAvatar;

    [SerializeField]
    private SuperManagerAvatar[] superManagerAvatar;

    /// <summary>
    /// Running count changed by ActiveManager, kept at zero or above; it decides whether iconNotify
    /// is shown.
    /// </summary>
    private int activeManager;

    /// <summary>
    /// Profile chosen in SellConfirm; Sell reads it and CloseConfirm clears it, so Sell must follow
    /// SellConfirm while the confirmation is still open.
    /// </summary>
    private Profile targetSell;

    /// <summary>
    /// List item of targetSell, hidden by Sell once the manager is sold.
    /// </summary>
    private GameObject targetItem;

    /// <summary>
    /// Scratch list of unassigned profiles for the station being shown, replaced on every
    /// ManagerPropertyDisplay call.
    /// </summary>
    private List<Profile> cache;

    /// <summary>
    /// Every hired profile: HireManager adds to it and Sell removes from it. Awake does not create
    /// it, so it must be set through Profiles before any display or hire call.
    /// </summary>
    private List<Profile> profiles;

    /// <summary>
    /// Every ProfileItem object ever instantiated; CreateProfile reuses inactive entries before
    /// creating new ones.
    /// </summary>
    private List<GameObject> pools;

    /// <summary>
    /// Super manager cards, one per skill because AddManagerCard merges duplicates; only set from
    /// outside through Cards.
    /// </summary>
    private List<ManagerCard> cards;

    /// <summary>
    /// Rows built by OverviewDisplay, read by ActiveAllManager and emptied by CloseOverview.
    /// </summary>
    private List<OverviewItem> overviews;

    private List<MineShaft> mineShafts;

    /// <summary>
    /// Shaft whose popup is open; set by the MineShaft overload of ManagerPropertyDisplay and
    /// cleared by CloseManagerPopup. The shaft branches of HireManager, Assign and Unassign need it
    /// to be non-null.
    /// </summary>
    private MineShaft targetMineShaft;

    /// <summary>
    /// Marks which station the manager popup was opened for; HireManager hires once for every flag
    /// that is true.
    /// </summary>
    private bool elevatorManagerDisplay;

    private bool mineShaftManagerDisplay;

    private bool warehouseManagerDisplay;

    public bool ElevatorManagerDisplay { get { return elevatorManagerDisplay; } }
    public bool MineShaftManagerDisplay { get { return mineShaftManagerDisplay; } }
    public bool WarehouseManagerDisplay { get { return warehouseManagerDisplay; } }
    public List<ManagerCard> Cards { get { return this.cards; } set { this.cards = value; } }
    public List<Profile> Profiles { get { return profiles; } set { profiles = value; } }

    [Serializable]
    public struct Confirm
    {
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
        public Sprite superManagerBorder;
        public Color juniorExperienceLabel;
        public Color seniorExperienceLabel;
        public Color executiveExperienceLabel;
        public Color superExperienceLabel;
    }

    [Serializable]
    public struct SkillSprite
    {
        public bool super;
        public Skill skill;
        public Sprite enabled;
        public Sprite disable;
    }

    [Serializable]
    public struct ManagerAvatar
    {
        public Sprite avatar;
        public Experience experience;
    }

    [Serializable]
    public struct SuperManagerAvatar
    {
        public Skill skill;
        public Sprite avatar;
    }

    private void Awake()
    {
        // When no GalriTraUtils exists, a host object carrying one is created, because the
        // subscriptions below go through GalriTraUtils.THIS.
        if (FindObjectOfType<GalriTraUtils>() == null)
        {
            GameObject handler = new GameObject("Singletons");
            handler.AddComponent<GalriTraUtils>();
            Instantiate(handler);
        }

        instance = this;
        // Reward results and failures go to handleReward and handleFalse; OnDisable removes these
        // same handlers.
        GalriTraUtils.THIS.handleFalse += handleFalse;
        GalriTraUtils.THIS.handleReward += handleReward;

        // Only these lists are created here; cards and profiles come from their properties.
        cache = new List<Profile>();
        pools = new List<GameObject>();
        overviews = new List<OverviewItem>();
        mineShafts = new List<MineShaft>();
    }

    //  Return super manager skill's effective
    public int GetSuperManagerEffective(Skill skill)
    {
        // Reads the current level of the skill's card, then finds the superManagerProfile row with
        // that level and skill. For example, a MiningSpeed card at level 3 returns the effective
        // value of the level 3 MiningSpeed row. The skill must have a card in cards.
        int level = cards.Find(target => target.skill == skill).level;
        return System.Array.Find(setting.superManagerConfig.superManagerProfile, target => target.level == level && target.skill == skill).effective;
    }

    //  Return super manager skill's cooldown
    public int GetSuperManagerCooldown(Skill skill)
    {
        // Same card-level lookup as GetSuperManagerEffective, but returns the row's cooldown.
        int level = cards.Find(target => target.skill == skill).level;
        return System.Array.Find(setting.superManagerConfig.superManagerProfile, target => target.level == level && target.skill == skill).cooldown;
    }

    //  Return super manager skill's duration
    public int GetSuperManagerDuration(Skill skill)
    {
        // Same lookup again, but returns the row's duration, which SellConfirm stores as the
        // profile's maintain.
        int level = cards.Find(target => target.skill == skill).level;
        return System.Array.Find(setting.superManagerConfig.superManagerProfile, target => target.level == level && target.skill == skill).duration;
    }

    public void AddManagerCard(ManagerCard managerCard)
    {
        // When a card for the skill already exists, the incoming leftCard count is added to it and
        // addCard is overwritten; a new skill is added unchanged. Either way, CardValidate then
        // spends the surplus.
        ManagerCard card = cards.Find(target => target.skill == managerCard.skill);
        if (card != null)
        {
            card.leftCard += managerCard.leftCard;
            card.addCard = managerCard.addCard;
        }
        else cards.Add(managerCard);
        CardValidate();
    }

    /// <summary>
    /// Turns spare cards into levels. Below maxLevel, if leftCard covers the next level's card
    /// cost, the level rises and the cost is subtracted. Example: level 1 with 12 cards and costs
    /// of 5 then 10 goes to level 2 with 7 left, and 7 &lt; 10 stops there. A card at maxLevel with
    /// spare cards instead triggers SetCash(idle cash × 3600), whatever the spare count, and
    /// leftCard is set to 0.
    /// </summary>
    private void CardValidate()
    {
        // Read once before the loop, so every max-level card in this pass uses the same idle cash
        // value.
        double idleCash = Controller.instance.GetIdleCash();
        for (int i = 0; i < cards.Count; i++)
        {
            if (cards[i].leftCard > 0 && cards[i].level == setting.superManagerConfig.maxLevel)
            {
                Controller.instance.SetCash(idleCash * 3600);
                cards[i].leftCard = 0;
            }
            if (cards[i].leftCard > 0 && cards[i].level < setting.superManagerConfig.maxLevel)
            {
                // The cost is the cards value of the superManagerCard row for the next level,
                // cards[i].level + 1.
                int needed = System.Array.Find(setting.superManagerConfig.superManagerCard, target => target.level == cards[i].level + 1).cards;
                if (cards[i].leftCard >= needed)
                {
                    // When spare cards remain after this step, revisiting the same card lets it
                    // climb several levels in one call. If it has just reached maxLevel, the first
                    // branch then converts the rest into cash.
                    cards[i].level++;
                    cards[i].leftCard -= needed;
                    if(cards[i].leftCard > 0)
                    {
                        //  Check the same card again
                        i--;
                    }
                }
            }
        }
    }

    /// <summary>
    /// SellConfirm passes super as true only for Expert profiles, so they get the super variant of
    /// the icon.
    /// </summary>
    public Sprite GetSkillSprite(Skill skill, bool enabled, bool super = false)
    {
        SkillSprite skillSprite = System.Array.Find(this.skillSprite, target => target.skill == skill && target.super == super);
        if (enabled) return skillSprite.enabled;
        return skillSprite.disable;
    }

    /// <summary>
    /// Used for non-Expert profiles; Expert profiles use the skill overload below.
    /// </summary>
    public Sprite GetManagerAvatar(Experience experience)
    {
        return System.Array.Find(managerAvatar, target => target.experience == experience).avatar;
    }

    public Sprite GetManagerAvatar(Skill skill)
    {
        return System.Array.Find(superManagerAvatar, target => target.skill == skill).avatar;
    }

    //  Mine shaft layer manager's property display
    public void ManagerPropertyDisplay(MineShaft mineShaft)
    {
        // Puts the shaft's current manager, if any, in the assign column. The unassign column gets
        // every unassigned MineShaft profile. CheckHireManager is called before the popup is
        // shown.
        targetMineShaft = mineShaft;
        mineShaftManagerDisplay = true;
        if (mineShaft.Profiles != null)
        {
            CreateProfile(assignContent.transform, mineShaft.Profiles);
        }
        cache.Clear();
        // The unassigned pool is shared by all shafts: a profile qualifies by position and assign
        // alone, whatever its floor.
        cache = profiles.FindAll(target => target.position == Position.MineShaft && target.assign == false);
        if (cache.Count > 0)
        {
            for (int i = 0; i < cache.Count; i++)
            {
                CreateProfile(unassignContent.transform, cache[i]);
            }
        }
        Controller.instance.CheckHireManager();
        graphic.ShowPopup(true, Graphic.Dialog.Manager);
    }

    //  Elevator's property display
    public void ManagerPropertyDisplay(Elevator elevator)
    {
        // Same flow as the shaft overload. The parameter hides the elevator field, and only its
        // Profiles is read here, while HireManager, Assign and Unassign act on the field.
        elevatorManagerDisplay = true;
        if (elevator.Profiles != null)
        {
            CreateProfile(assignContent.transform, elevator.Profiles);
        }
        cache.Clear();
        cache = profiles.FindAll(target => target.position == Position.Elevator && target.assign == false);
        if (cache.Count > 0)
        {
            for (int i = 0; i < cache.Count; i++)
            {
                CreateProfile(unassignContent.transform, cache[i]);
            }
        }
        Controller.instance.CheckHireManager();
        graphic.ShowPopup(true, Graphic.Dialog.Manager);
    }

    //  Warehouse's property display
    public void ManagerPropertyDisplay(Warehouse warehouse)
    {
        // Same flow for the warehouse; the parameter likewise hides the warehouse field.
        warehouseManagerDisplay = true;
        if (warehouse.Profiles != null)
        {
            CreateProfile(assignContent.transform, warehouse.Profiles);
        }
        cache.Clear();
        cache = profiles.FindAll(target => target.position == Position.Warehouse && target.assign == false);
        if (cache.Count > 0)
        {
            for (int i = 0; i < cache.Count; i++)
            {
                CreateProfile(unassignContent.transform, cache[i]);
            }
        }
        Controller.instance.CheckHireManager();
        graphic.ShowPopup(true, Graphic.Dialog.Manager);
    }

    /// <summary>
    /// Asks Controller for a new profile for each station whose display flag is set, passing
    /// noJunior along. If that station has no manager, the profile is marked assigned and bound to
    /// it right away; otherwise it goes to the unassign column. Either way it is added to profiles,
    /// and idle cash is then recalculated.
    /// </summary>
    public void HireManager(bool noJunior)
    {
        if (mineShaftManagerDisplay == true)
        {
            Profile profile = Controller.instance.GetManagerProfile(Position.MineShaft, noJunior);
            if (targetMineShaft.Profiles == null)
            {
                profile.assign = true;
                // The floor is stored so that later lookups by floor, such as InstantBigBonusCash
                // in SellConfirm indexing Controller.MineShafts, reach this shaft.
                profile.floor = targetMineShaft.Property.floor;
                CreateProfile(assignContent.transform, profile);
                targetMineShaft.Profiles = profile;
                targetMineShaft.ManagerAssign();
            }
            else
            {
                CreateProfile(unassignContent.transform, profile);
            }
            profiles.Add(profile);
        }
        if (elevatorManagerDisplay == true)
        {
            Profile profile = Controller.instance.GetManagerProfile(Position.Elevator, noJunior);
            if (elevator.Profiles == null)
            {
                profile.assign = true;
                CreateProfile(assignContent.transform, profile);
                elevator.Profiles = profile;
                elevator.ManagerAssign();
            }
            else
            {
                CreateProfile(unassignContent.transform, profile);
            }
            profiles.Add(profile);
        }
        if (warehouseManagerDisplay == true)
        {
            Profile profile = Controller.instance.GetManagerProfile(Position.Warehouse, noJunior);
            if (warehouse.Profiles == null)
            {
                profile.assign = true;
                CreateProfile(assignContent.transform, profile);
                warehouse.Profiles = profile;
                warehouse.ManagerAssign();
            }
            else
            {
                CreateProfile(unassignContent.transform, profile);
            }
            profiles.Add(profile);
        }
        Controller.instance.UpdateIdleCash();
        Sound.instance.Play("Paper");
    }

    /// <summary>
    /// Hire path paid for by a rewarded video; a successful view comes back to handleReward as type
    /// 7, which calls HireManager(true).
    /// </summary>
    public void HireManagerNoJunior()
    {
        if (GalriTraUtils.THIS.isVideoLoaded)
        {
            GalriTraUtils.THIS.CallShowVideoReward(7);
        }
        else
        {
            Notify.instance.ShowNotification("No video rewarded.");
            Sound.instance.Play("Notification");
        }
    }

    public void UpdateHireManager(double price, bool canHire)
    {
        // Both values come from the caller: the button is enabled only when canHire is true, and
        // the price is formatted by Utilities.ConvertCash.
        hireButton.interactable = canHire;
        hirePriceLabel.text = Utilities.ConvertCash(price);
    }

    /// <summary>
    /// Binds a profile to the station of the open popup. When the station already has a manager,
    /// that manager's item is unassigned before the new item is added. Only the empty-station
    /// branches for the shaft and the elevator set skillAction; in the replace branches the profile
    /// keeps whatever skillAction it already had.
    /// </summary>
    public void Assign(Profile profile, Position position)
    {
        if (position == Position.MineShaft)
        {
            if (targetMineShaft.Profiles == null)
            {
                profile.floor = targetMineShaft.Property.floor;
                CreateProfile(assignContent.transform, profile);
                targetMineShaft.Profiles = profile;
                profile.skillAction = () => { targetMineShaft.ManagerSkill(); };
                targetMineShaft.ManagerAssign();
                Controller.instance.UpdateIdleCash();
            }
            else
            {
                profile.floor = targetMineShaft.Property.floor;
                // CreateProfile always moves an item to first sibling, so child 0 of the assign
                // column is the manager shown there.
                assignContent.transform.GetChild(0).GetComponent<ProfileItem>().Unassign();
                CreateProfile(assignContent.transform, profile);
                targetMineShaft.Profiles = profile;
                targetMineShaft.ManagerAssign();
            }
        }
        if (position == Position.Elevator)
        {
            if (elevator.Profiles == null)
            {
                CreateProfile(assignContent.transform, profile);
                elevator.Profiles = profile;
                profile.skillAction = () => { elevator.ManagerSkill(); };
                elevator.ManagerAssign();
                Controller.instance.UpdateIdleCash();
            }
            else
            {
                assignContent.transform.GetChild(0).GetComponent<ProfileItem>().Unassign();
                CreateProfile(assignContent.transform, profile);
                elevator.Profiles = profile;
                elevator.ManagerAssign();
            }
        }
        if (position == Position.Warehouse)
        {
            if (warehouse.Profiles == null)
            {
                CreateProfile(assignContent.transform, profile);
                warehouse.Profiles = profile;
                warehouse.ManagerAssign();
                Controller.instance.UpdateIdleCash();
            }
            else
            {
                assignContent.transform.GetChild(0).GetComponent<ProfileItem>().Unassign();
                CreateProfile(assignContent.transform, profile);
                warehouse.Profiles = profile;
                warehouse.ManagerAssign();
            }
        }
        Controller.instance.UpdateIdleCash();
    }

    /// <summary>
    /// Lets the station drop its manager and puts the profile back in the unassign column. The
    /// MineShaft branch uses targetMineShaft, so it only works while a shaft popup is open.
    /// </summary>
    public void Unassign(Profile profile, Position position)
    {
        if (position == Position.Elevator)
        {
            elevator.ManagerUnassign();
        }
        if (position == Position.Warehouse)
        {
            warehouse.ManagerUnassign();
        }
        if (position == Position.MineShaft)
        {
            targetMineShaft.ManagerUnassign();
        }
        CreateProfile(unassignContent.transform, profile);
        Controller.instance.UpdateIdleCash();
    }

    /// <summary>
    /// Remembers the profile and its item for Sell, then fills in the confirmation popup. For
    /// Expert profiles, maintain and effective are first refreshed from the card level, so the
    /// shown values follow any upgrades.
    /// </summary>
    public void SellConfirm(Profile profile, GameObject profileItem)
    {
        targetSell = profile;
        targetItem = profileItem;
        switch (profile.experience)
        {
            case Experience.Expert:
                profile.maintain = GetSuperManagerDuration(profile.skill);
                profile.effective = GetSuperManagerEffective(profile.skill);
                confirm.managerImage.sprite = confirm.superManagerBorder;
                confirm.experience.color = confirm.superExperienceLabel;
                break;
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
        // maintain is passed to Utilities.ConvertTime to make the duration text.
        confirm.duration.text = "Duration: " + Utilities.ConvertTime(targetSell.maintain);
        // UpgradeCost shows a percentage off, most skills show a multiplier, and the two cash
        // skills compute a live cash amount.
        switch (targetSell.skill)
        {
            case Skill.UpgradeCost:
                confirm.effective.text = "-" + profile.effective.ToString() + "% Upgrade Cost";
                break;
            case Skill.MiningSpeed:
                confirm.effective.text = "x" + profile.effective.ToString() + " Mining Speed";
                break;
            case Skill.WalkingSpeed:
                confirm.effective.text = "x" + profile.effective.ToString() + " Walking Speed";
                break;
            case Skill.LoadingSpeed:
                confirm.effective.text = "x" + profile.effective.ToString() + " Loading Speed";
                break;
            case Skill.MovementSpeed:
                confirm.effective.text = "x" + profile.effective.ToString() + " Movement Speed";
                break;
            case Skill.LoadExpansion:
                confirm.effective.text = "x" + profile.effective.ToString() + " Load Expansion";
                break;
            case Skill.WalkingSpeedAndMiningSpeed:
                confirm.effective.text = "x" + profile.effective.ToString() + " Walking Speed & Mining Speed";
                break;
            case Skill.WalkingSpeedAndLoadingSpeed:
                confirm.effective.text = "x" + profile.effective.ToString() + " Walking Speed & Loading Speed";
                break;
            case Skill.MovementSpeedAndLoadingSpeed:
                confirm.effective.text = "x" + profile.effective.ToString() + " Movement Speed & Loading Speed";
                break;
            case Skill.InstantCashToWarehousePerSeconds:
                confirm.effective.text = "Instant x" + profile.effective.ToString() + " Cash To Warehouse";
                break;
            case Skill.InstantCashToElevatorPerSeconds:
                confirm.effective.text = "Instant x" + profile.effective.ToString() + " Cash To Elevator";
                break;
            case Skill.InstantBigBonusCash:
                // The amount is the extraction of the profile's floor times effective; for
                // example, totalExtraction 200 and effective 60 shows 12000 cash.
                double shaftIncomes = Controller.instance.MineShafts[profile.floor].Property.totalExtraction;
                double amount = shaftIncomes * profile.effective;
                confirm.effective.text = "Instant " + Utilities.ConvertCash(amount) + " Cash";
                break;
            case Skill.SpawnBonusCashEveryFiveSeconds:
                // The amount is idle cash times effective; for example, idle cash 50 and effective
                // 10 shows 500 cash.
                double idleCash = Controller.instance.GetIdleCash();
                confirm.effective.text = "Spawn " + Utilities.ConvertCash(idleCash * profile.effective) + " Cash Every 5 Seconds";
                break;
            case Skill.MultiplyIncomesCurrentAboveBelowShafts:
                confirm.effective.text = "x" + profile.effective + " Incomes Current, Above, Below Shafts";
                break;
        }
        // Expert profiles take the super avatar chosen by skill; the others take the avatar chosen
        // by experience.
        if (profile.experience != Experience.Expert) confirm.managerAvatar.sprite = GetManagerAvatar(profile.experience);
        else confirm.managerAvatar.sprite = GetManagerAvatar(profile.skill);
        confirm.managerAvatar.SetNativeSize();
        // The label is the Experience member's name itself, such as Junior or Expert.
        confirm.experience.text = Enum.GetName(typeof(Experience), targetSell.experience);
        confirm.price.text = Utilities.ConvertCash(targetSell.price);
        confirm.skillIcon.sprite = GetSkillSprite(targetSell.skill, true, targetSell.experience == Experience.Expert);
        confirm.skillIcon.SetNativeSize();
        overlay.SetActive(true);
        confirmPopup.SetActive(true);
    }

    /// <summary>
    /// A successful view returns to handleReward as type 9, which calls Sell(1). targetSell must
    /// therefore stay set until then, so the confirmation should stay open.
    /// </summary>
    public void WatchAdsToSellFullPrice()
    {
        if (GalriTraUtils.THIS.isVideoLoaded)
        {
            GalriTraUtils.THIS.CallShowVideoReward(9);
        }
        else
        {
            Notify.instance.ShowNotification("No video rewarded.");
            Sound.instance.Play("Notification");
        }
    }

    public void Sell(int factor)
    {
        // Pays the price divided by factor, rounded. For example, a price of 1500 pays 750 with
        // factor 2 and 1500 with factor 1.
        double price = System.Math.Round(targetSell.price / factor);
        Controller.instance.SetCash(price);
        profiles.Remove(targetSell);
        targetItem.SetActive(false);
        // Runs last because it clears targetSell and targetItem, which the lines above still use.
        CloseConfirm();
        Notify.instance.ShowNotification("Manager sold for " + Utilities.ConvertCash(price) + " cash");
        Sound.instance.Play("Rewarded");
    }

    public void CloseConfirm()
    {
        targetSell = null;
        targetItem = null;
        overlay.SetActive(false);
        confirmPopup.SetActive(false);
    }

    private void CreateProfile(Transform parent, Profile profile)
    {
        // Reuses the first inactive pooled item, moving it under the new parent; when none is
        // free, a new item is instantiated and added to pools.
        GameObject item = pools.Find(target => target.activeSelf == false);
        if (item != null)
        {
            item.SetActive(true);
            item.GetComponent<RectTransform>().SetParent(parent);
        }
        else
        {
            item = Instantiate(profileItem, parent);
            pools.Add(item);
        }
        // Putting the item first shows it at the top of the list, and Assign relies on it being
        // child 0.
        item.transform.SetAsFirstSibling();
        item.GetComponent<ProfileItem>().Initialize(profile);
        // Resets the unassign column's anchored position to (0, 0).
        unassignContent.anchoredPosition = new Vector2(0, 0);
    }

    public void CloseManagerPopup()
    {
        // Parks every pooled item under profileItemPool and hides it, so all of them are free on
        // the next display.
        for (int i = 0; i < pools.Count; i++)
        {
            pools[i].GetComponent<RectTransform>().SetParent(profileItemPool);
            pools[i].SetActive(false);
        }
        // Clears every display flag so the next HireManager only acts for the station opened next.
        if (mineShaftManagerDisplay == true)
        {
            targetMineShaft = null;
            mineShaftManagerDisplay = false;
        }
        if (elevatorManagerDisplay == true)
        {
            elevatorManagerDisplay = false;
        }
        if (warehouseManagerDisplay == true)
        {
            warehouseManagerDisplay = false;
        }
        graphic.ShowPopup(false, Graphic.Dialog.Manager);
    }

    public void OverviewDisplay()
    {
        // Builds rows for the elevator, then the warehouse, then each shaft in Controller's list.
        // Each row gets the station's profile (possibly null), its position, its throughput and
        // its level. The total counts shaft extraction only and is shown per second.
        double totalExtraction = 0;
        GameObject item = Instantiate(overviewItem, overviewContent);
        overviews.Add(item.GetComponent<OverviewItem>());
        overviews[overviews.Count - 1].Initialize(elevator.Profiles, Position.Elevator, elevator.Property.totalTransportation, elevator.Property.level);
        item = Instantiate(overviewItem, overviewContent);
        overviews.Add(item.GetComponent<OverviewItem>());
        overviews[overviews.Count - 1].Initialize(warehouse.Profiles, Position.Warehouse, warehouse.Property.totalTransportation, warehouse.Property.level);
        // This refreshes mineShafts, which ActiveAllManager later iterates.
        mineShafts = Controller.instance.MineShafts;
        for (int i = 0; i < mineShafts.Count; i++)
        {
            item = Instantiate(overviewItem, overviewContent);
            overviews.Add(item.GetComponent<OverviewItem>());
            overviews[overviews.Count - 1].Initialize(mineShafts[i].Profiles, Position.MineShaft, mineShafts[i].Property.totalExtraction, mineShafts[i].Property.level);
            totalExtraction += mineShafts[i].Property.totalExtraction;
        }
        totalExtractionLabel.text = Utilities.ConvertCash(totalExtraction) + "/s";
        CheckActiveAll();
        graphic.ShowPopup(true, Graphic.Dialog.Overview);
    }

    public void CheckActiveAll()
    {
        // A manager counts as ready when it exists and both its cooldownRemaining and
        // maintainRemaining are zero; the button is enabled when at least one station has a ready
        // manager.
        int count = 0;
        if (elevator.Profiles != null && elevator.Profiles.cooldownRemaining == 0 && elevator.Profiles.maintainRemaining == 0)
        {
            count += 1;
        }
        if (warehouse.Profiles != null && warehouse.Profiles.cooldownRemaining == 0 && warehouse.Profiles.maintainRemaining == 0)
        {
            count += 1;
        }
        mineShafts = Controller.instance.MineShafts;
        for (int i = 0; i < mineShafts.Count; i++)
        {
            if (mineShafts[i].Profiles != null && mineShafts[i].Profiles.cooldownRemaining == 0 && mineShafts[i].Profiles.maintainRemaining == 0)
            {
                count += 1;
            }
        }
        activeButton.interactable = count > 0;
    }

    /// <summary>
    /// Disables the button, calls Active on every overview row, then fires ManagerSkill on each
    /// station that passes the same readiness test as CheckActiveAll. The shafts come from
    /// mineShafts as last refreshed by OverviewDisplay or CheckActiveAll.
    /// </summary>
    public void ActiveAllManager()
    {
        activeButton.interactable = false;
        for (int i = 0; i < overviews.Count; i++)
        {
            overviews[i].Active();
        }
        if (elevator.Profiles != null && elevator.Profiles.cooldownRemaining == 0 && elevator.Profiles.maintainRemaining == 0)
        {
            elevator.ManagerSkill();
        }
        if (warehouse.Profiles != null && warehouse.Profiles.cooldownRemaining == 0 && warehouse.Profiles.maintainRemaining == 0)
        {
            warehouse.ManagerSkill();
        }
        for (int i = 0; i < mineShafts.Count; i++)
        {
            if (mineShafts[i].Profiles != null && mineShafts[i].Profiles.cooldownRemaining == 0 && mineShafts[i].Profiles.maintainRemaining == 0)
            {
                mineShafts[i].ManagerSkill();
            }
        }
    }

    public void CloseOverview()
    {
        // Emptying the list means the next OverviewDisplay and ActiveAllManager only see rows
        // built after this point.
        overviews.Clear();
        graphic.ShowPopup(false, Graphic.Dialog.Overview);
    }

    public void ActiveManager(int value)
    {
        // value can be positive or negative, and the total stays at zero or above. For example,
        // +1, +1 and then -3 gives 0, which hides the icon.
        activeManager += value;
        if (activeManager < 0) activeManager = 0;
        if (iconNotify.activeInHierarchy == false && activeManager > 0) iconNotify.SetActive(true);
        if (iconNotify.activeInHierarchy == true && activeManager == 0) iconNotify.SetActive(false);
    }
    /// <summary>
    /// Handles rewarded-video results by the code given to CallShowVideoReward. Code 7 hires with
    /// noJunior and increases hiredManagerByAds, and code 9 sells the pending manager at full
    /// price; other codes do nothing.
    /// </summary>
    void handleReward(int type)
    {
        if (type == 7) {
            HireManager(true);
            PopupData.instance.hiredManagerByAds++;
            Tracking.instance.AdsRevenue("HireManager");
        }
        if (type == 9) {
            Sell(1);
            Tracking.instance.AdsRevenue("SellManager");
        }
            
    }
    /// <summary>
    /// Uses the same message and sound as when no video is loaded.
    /// </summary>
    void handleFalse() {
        Notify.instance.ShowNotification("No video rewarded.");
        Sound.instance.Play("Notification");
    }
    /// <summary>
    /// Removes the handlers added in Awake so this Manager no longer reacts to reward events while
    /// disabled.
    /// </summary>
    void OnDisable() {
        GalriTraUtils.THIS.handleReward -= handleReward;
        GalriTraUtils.THIS.handleFalse -= handleFalse;
    }
}

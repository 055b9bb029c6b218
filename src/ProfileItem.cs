/*
 * Fills one manager card from a Profile and handles its buttons. Initialize shows sell and assign
 * for an unassigned profile and unassign for an assigned one, and picks border, label color and
 * avatar by experience. It builds the skill text from skill and effective, and shows the ready
 * skill icon only when both timers are zero. Assign, Unassign and Sell hand the profile to
 * Manager, and the first two hide the card. ManagerSkill starts the skill at the workplace only
 * for an assigned profile with no timer running.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ProfileItem : MonoBehaviour
{
    /// <summary>
    /// Kept from Initialize, so the button handlers act on the same object that was passed in.
    /// </summary>
    private Profile profile;

    [SerializeField] private Image skillIcon;
    [SerializeField] private Image managerIcon;
    [SerializeField] private Image managerAvatar;
    [SerializeField] private Text skillTimeLabel;
    [SerializeField] private Text skillNameLabel;
    [SerializeField] private Text experienceLabel;
    [SerializeField] private GameObject sellButton;
    [SerializeField] private GameObject assignButton;
    [SerializeField] private GameObject unassignButton;
    [SerializeField] private Color juniorColorLabel = Color.white;
    [SerializeField] private Color seniorColorLabel = Color.white;
    [SerializeField] private Color executiveColorLabel = Color.white;
    [SerializeField] private Color superColorLabel = Color.white;
    [SerializeField] private Sprite juniorBorderImage;
    [SerializeField] private Sprite seniorBorderImage;
    [SerializeField] private Sprite executiveBorderImage;
    [SerializeField] private Sprite superBorderImage;

    public void Initialize(Profile profile)
    {
        this.profile = profile;

        sellButton.SetActive(!profile.assign);
        assignButton.SetActive(!profile.assign);
        unassignButton.SetActive(profile.assign);

        switch (profile.experience)
        {
            case Experience.Junior: managerIcon.sprite = juniorBorderImage; experienceLabel.color = juniorColorLabel; break;
            case Experience.Senior: managerIcon.sprite = seniorBorderImage; experienceLabel.color = seniorColorLabel; break;
            case Experience.Executive: managerIcon.sprite = executiveBorderImage; experienceLabel.color = executiveColorLabel; break;
            // Expert rank writes Manager's maintain and effective values for the skill into the
            // passed Profile itself, so both the label and later timers use them.
            case Experience.Expert:
                managerIcon.sprite = superBorderImage;
                experienceLabel.color = superColorLabel;
                profile.maintain = Manager.instance.GetSuperManagerDuration(profile.skill);
                profile.effective = Manager.instance.GetSuperManagerEffective(profile.skill);
                break;
        }

        // Percent skills read "-N%" and speed skills "xN", e.g. effective 3 gives "x3 Mining
        // Speed"; a skill with no case keeps whatever text the label already had.
        switch (profile.skill)
        {
            case Skill.UpgradeCost: skillNameLabel.text = "-" + profile.effective + "% Upgrade Cost"; break;
            case Skill.MiningSpeed: skillNameLabel.text = "x" + profile.effective + " Mining Speed"; break;
            case Skill.LoadingSpeed: skillNameLabel.text = "x" + profile.effective + " Loading Speed"; break;
            case Skill.WalkingSpeed: skillNameLabel.text = "x" + profile.effective + " Walking Speed"; break;
            case Skill.MovementSpeed: skillNameLabel.text = "x" + profile.effective + " Movement Speed"; break;
            case Skill.LoadExpansion: skillNameLabel.text = "x" + profile.effective + " Load Expansion"; break;
            case Skill.WalkingSpeedAndMiningSpeed: skillNameLabel.text = "x" + profile.effective + " Walking Speed & Mining Speed"; break;
            case Skill.WalkingSpeedAndLoadingSpeed: skillNameLabel.text = "x" + profile.effective + " Walking Speed & Loading Speed"; break;
            case Skill.MovementSpeedAndLoadingSpeed: skillNameLabel.text = "x" + profile.effective + " Movement Speed & Loading Speed"; break;
            case Skill.InstantCashToWarehousePerSeconds: skillNameLabel.text = "Instant x" + profile.effective + " Cash To Warehouse"; break;
            case Skill.InstantCashToElevatorPerSeconds: skillNameLabel.text = "Instant x" + profile.effective + " Cash To Elevator"; break;
            case Skill.InstantBigBonusCash:
                // profile.floor indexes MineShafts; e.g. a total extraction of 500 at effective 10
                // gives 5000, shown by ConvertCash as "5K".
                double amount = Controller.instance.MineShafts[profile.floor].Property.totalExtraction * profile.effective;
                skillNameLabel.text = "Instant " + Utilities.ConvertCash(amount) + " Cash";
                break;
            case Skill.SpawnBonusCashEveryFiveSeconds:
                // Idle cash times effective, formatted by ConvertCash.
                skillNameLabel.text = "Spawn " + Utilities.ConvertCash(Controller.instance.GetIdleCash() * profile.effective) + " Cash Every 5 Seconds";
                break;
            case Skill.MultiplyIncomesCurrentAboveBelowShafts: skillNameLabel.text = "x" + profile.effective + " Incomes Current, Above, Below Shafts"; break;
            case Skill.MultiplyTotalTransportation: skillNameLabel.text = "x" + profile.effective + " Total Transportation"; break;
            case Skill.GiftPigAppearRate: skillNameLabel.text = "Gift Pig Appear Rate +" + profile.effective + "%"; break;
        }

        // Regular ranks share one avatar per experience, while Expert avatars are chosen by skill.
        if (profile.experience != Experience.Expert) managerAvatar.sprite = Manager.instance.GetManagerAvatar(profile.experience);
        else managerAvatar.sprite = Manager.instance.GetManagerAvatar(profile.skill);
        managerAvatar.SetNativeSize();
        experienceLabel.text = Enum.GetName(typeof(Experience), profile.experience);
        // maintain is in seconds, e.g. 90 reads "Duration: 1m 30s".
        skillTimeLabel.text = "Duration: " + Utilities.ConvertTime(profile.maintain);

        // Ready only when neither cooldown nor maintain is counting.
        bool ready = profile.cooldownRemaining == 0 && profile.maintainRemaining == 0;
        skillIcon.sprite = Manager.instance.GetSkillSprite(profile.skill, ready, profile.experience == Experience.Expert);
        skillIcon.SetNativeSize();
    }

    public void Assign()
    {
        profile.assign = true;
        Manager.instance.Assign(profile, profile.position);
        gameObject.SetActive(false);
    }

    public void Unassign()
    {
        profile.assign = false;
        Manager.instance.Unassign(profile, profile.position);
        gameObject.SetActive(false);
    }

    public void Sell()
    {
        Manager.instance.SellConfirm(profile, gameObject);
    }

    public void ManagerSkill()
    {
        // Does nothing while cooling down, while maintaining or when unassigned, so a running
        // skill cannot be started again.
        if (profile.cooldownRemaining > 0 || !profile.assign || profile.maintainRemaining > 0) return;

        // The icon switches to the not-ready sprite before the workplace starts its timers.
        skillIcon.sprite = Manager.instance.GetSkillSprite(profile.skill, false, profile.experience == Experience.Expert);
        switch (profile.position)
        {
            case Position.Elevator: Elevator.instance.ManagerSkill(); break;
            case Position.Warehouse: Warehouse.instance.ManagerSkill(); break;
            // Mine shaft managers reach their shaft through profile.floor used as an index into
            // MineShafts.
            case Position.MineShaft: Controller.instance.MineShafts[profile.floor].ManagerSkill(); break;
        }
    }
}

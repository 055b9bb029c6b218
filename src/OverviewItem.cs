/*
 * Fills one row of a manager overview panel for an elevator, mine shaft or warehouse level, and
 * lets the player fire that manager's skill from it. Initialize writes the title, per-second
 * extraction, rank border, avatar, rank text, skill icon, duration and effect text from the given
 * profile. For Expert managers it first overwrites the profile's duration and effect with values
 * from Manager, and for every assigned profile it moves the cooldown on by offline time. Active
 * and ManagerSkill later switch the skill icon to its other sprite, and ManagerSkill also runs the
 * skill on the matching Elevator, Warehouse or mine shaft before calling Manager.CheckActiveAll.
 * The row destroys itself when disabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class OverviewItem : MonoBehaviour {
    #region Member Variable

    /// <summary>
    /// Kept so Active and ManagerSkill can read cooldown and assignment state later; null when the
    /// level has no manager.
    /// </summary>
    private Profile profile;
    [SerializeField] private Image iconSkill, managerIcon, managerBorder;
    [SerializeField] private Text title, experience, duration, effective, totalExtraction;
    [SerializeField] private Sprite juniorBorder, seniorBorder, executiveBorder, superBorder, managerNull;
    [SerializeField] private Color juniorColor, seniorColor, executiveColor, superColor;

    #endregion

    public void Initialize(Profile profile, Position position, double totalExtraction, int level) {
        this.profile = profile;
        switch (position) {
            case Position.Elevator:
                title.text = "Elevator " + "Level " + level;
                break;
            case Position.MineShaft:
                title.text = "Mine Shaft " + "Level " + level;
                break;
            case Position.Warehouse:
                title.text = "Warehouse " + "Level " + level;
                break;
        }

        this.totalExtraction.text = Utilities.ConvertCash(totalExtraction) + "/s";

        // manager assign
        if (profile == null) {
            // With no manager the skill icon object is destroyed, and Active returns on a null
            // profile before touching it.
            managerBorder.sprite = juniorBorder;
            managerIcon.sprite = managerNull;
            Destroy(iconSkill.gameObject);
            experience.text = "No manager assign.";
        } else {
            switch (profile.experience) {
                case Experience.Junior:
                    managerBorder.sprite = juniorBorder;
                    experience.color = juniorColor;
                    break;
                case Experience.Senior:
                    managerBorder.sprite = seniorBorder;
                    experience.color = seniorColor;
                    break;
                case Experience.Executive:
                    managerBorder.sprite = executiveBorder;
                    experience.color = executiveColor;
                    break;
                case Experience.Expert:
                    managerBorder.sprite = superBorder;
                    experience.color = superColor;
                    // These writes go into the profile object itself, so the duration and effect
                    // lines below and any other holder of this profile see the Expert values.
                    profile.maintain = Manager.instance.GetSuperManagerDuration(profile.skill);
                    profile.effective = Manager.instance.GetSuperManagerEffective(profile.skill);
                    break;
            }

            if (profile.experience != Experience.Expert) {
                // Ordinary managers share an avatar per rank; Expert managers get one per skill.
                managerIcon.sprite = Manager.instance.GetManagerAvatar(profile.experience);
            } else {
                managerIcon.sprite = Manager.instance.GetManagerAvatar(profile.skill);
            }

            // Resizes the image to the chosen sprite's own pixel size, since avatars can differ in
            // size.
            managerIcon.SetNativeSize();
            // Shows the enum member name, for example "Senior".
            experience.text = System.Enum.GetName(typeof(Experience), profile.experience);

            if (profile.cooldownRemaining > 0) {
                // Offline time minus the part of the cooldown already elapsed is taken off what
                // remains. With cooldown 60 and 20 remaining (40 elapsed), offline 50 gives 20 -
                // 10 = 10, while offline 100 gives 20 - 60 = -40, which is clamped to 0.
                profile.cooldownRemaining -= Utilities.GetOfflineTime(profile.skillTime) - (profile.cooldown - profile.cooldownRemaining);
                if (profile.cooldownRemaining < 0) {
                    profile.cooldownRemaining = 0;
                }
            }

            // The second argument is true only when both cooldown and maintain time are fully used
            // up; the third selects the Expert sprite set.
            iconSkill.sprite = profile.cooldownRemaining == 0 && profile.maintainRemaining == 0 ?
                Manager.instance.GetSkillSprite(profile.skill, true, profile.experience == Experience.Expert) :
                Manager.instance.GetSkillSprite(profile.skill, false, profile.experience == Experience.Expert);

            duration.text = "Duration: " + Utilities.ConvertTime(profile.maintain);

            switch (profile.skill) {
                case Skill.UpgradeCost:
                    // Upgrade cost reads as a percent reduction; the other skills show effective
                    // as a multiplier, e.g. 2 gives "x2 Mining Speed".
                    effective.text = "-" + profile.effective + "% Upgrade Cost";
                    break;
                case Skill.MiningSpeed:
                    effective.text = "x" + profile.effective + " Mining Speed";
                    break;
                case Skill.LoadingSpeed:
                    effective.text = "x" + profile.effective + " Loading Speed";
                    break;
                case Skill.WalkingSpeed:
                    effective.text = "x" + profile.effective + " Walking Speed";
                    break;
                case Skill.MovementSpeed:
                    effective.text = "x" + profile.effective + " Movement Speed";
                    break;
                case Skill.LoadExpansion:
                    effective.text = "x" + profile.effective + " Load Expansion";
                    break;
                case Skill.WalkingSpeedAndMiningSpeed:
                    effective.text = "x" + profile.effective + " Walking Speed & Mining Speed";
                    break;
                case Skill.WalkingSpeedAndLoadingSpeed:
                    effective.text = "x" + profile.effective + " Walking Speed & Loading Speed";
                    break;
                case Skill.MovementSpeedAndLoadingSpeed:
                    effective.text = "x" + profile.effective + " Movement Speed & Loading Speed";
                    break;
                case Skill.InstantCashToWarehousePerSeconds:
                    effective.text = "Instant x" + profile.effective + " Cash To Warehouse";
                    break;
                case Skill.InstantCashToElevatorPerSeconds:
                    effective.text = "Instant x" + profile.effective + " Cash To Elevator";
                    break;
                case Skill.InstantBigBonusCash:
                    // This case shows real cash: the mine shaft at profile.floor extracting 500
                    // with effective 3 shows 1500, formatted by ConvertCash. profile.floor must
                    // index MineShafts.
                    var mineShaft = Controller.instance.MineShafts[profile.floor];
                    double cash = mineShaft.Property.totalExtraction * profile.effective;
                    effective.text = "Instant " + Utilities.ConvertCash(cash) + " Cash";
                    break;
                case Skill.SpawnBonusCashEveryFiveSeconds:
                    // Shows the idle cash scaled by effective rather than the bare multiplier.
                    double idleCash = Controller.instance.GetIdleCash();
                    effective.text = "Spawn " + Utilities.ConvertCash(idleCash * profile.effective) + " Cash Every 5 Seconds";
                    break;
                case Skill.MultiplyIncomesCurrentAboveBelowShafts:
                    effective.text = "x" + profile.effective + " Incomes Current, Above, Below Shafts";
                    break;
                case Skill.MultiplyTotalTransportation:
                    effective.text = "x" + profile.effective + " Total Transportation";
                    break;
                case Skill.GiftPigAppearRate:
                    effective.text = "Gift Pig Appear Rate " + "+" + profile.effective + "%";
                    break;
            }
        }
    }

    /// <summary>
    /// Switches the icon only when a profile exists and its cooldown is not positive.
    /// </summary>
    public void Active() {
        if (profile == null) return;
        if (profile.cooldownRemaining > 0) return;
        iconSkill.sprite = Manager.instance.GetSkillSprite(profile.skill, false, profile.experience == Experience.Expert);
    }

    /// <summary>
    /// Disabling the row destroys it, so a hidden row is never shown again.
    /// </summary>
    private void OnDisable() => Destroy(gameObject);

    public void ManagerSkill() {
        // The skill fires only for an assigned manager whose cooldown and maintain time are both
        // not positive.
        if (profile.cooldownRemaining > 0 || !profile.assign || profile.maintainRemaining > 0) return;
        iconSkill.sprite = Manager.instance.GetSkillSprite(profile.skill, false, profile.experience == Experience.Expert);
        // Dispatches on the profile's own position and floor, not the position passed to
        // Initialize.
        switch (profile.position) {
            case Position.Elevator:
                Elevator.instance.ManagerSkill();
                break;
            case Position.Warehouse:
                Warehouse.instance.ManagerSkill();
                break;
            case Position.MineShaft:
                Controller.instance.MineShafts[profile.floor].ManagerSkill();
                break;
        }
        // Runs after the skill call on the target object.
        Manager.instance.CheckActiveAll();
    }
}

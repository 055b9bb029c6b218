/*
 * Fills one row of the manager overview for a warehouse, elevator or mine shaft. The row shows a
 * title with the level and the extraction per second. It then shows either a placeholder or the
 * manager's experience, skill effect and duration. The skill icon uses the ready sprite only when
 * both timers are zero, and ManagerSkill starts the skill on the matching building. Disabling the
 * row destroys it, so every display needs a fresh row.
 */
using UnityEngine;
using UnityEngine.UI;

public class _EventOverviewItem : MonoBehaviour
{
    /// <summary>
    /// A reference to the manager's Profile; changes made here, such as the cooldown catch-up, are
    /// written into that shared object.
    /// </summary>
    private Profile profile;

    [SerializeField] Image iconSkill = null;
    [SerializeField] Image managerIcon = null;
    [SerializeField] Image managerBorder = null;
    [SerializeField] Text title = null;
    [SerializeField] Text experience = null;
    [SerializeField] Text duration = null;
    [SerializeField] Text effective = null;
    [SerializeField] Text totalExtraction = null;
    [SerializeField] Sprite juniorBorder = null;
    [SerializeField] Sprite seniorBorder = null;
    [SerializeField] Sprite executiveBorder = null;
    [SerializeField] Sprite managerNull = null;
    [SerializeField] Color juniorColor = Color.white;
    [SerializeField] Color seniorColor = Color.white;
    [SerializeField] Color executiveColor = Color.white;

    public void Initialize(Profile profile, Position position, double totalExtraction, int level)
    {
        this.profile = profile;

        switch (position)
        {
            case Position.Warehouse: title.text = "Warehouse " + "Level " + level; break;
            case Position.MineShaft: title.text = "Mine Shaft " + "Level " + level; break;
            case Position.Elevator: title.text = "Elevator " + "Level " + level; break;
        }

        this.totalExtraction.text = Utilities.ConvertCash(totalExtraction) + "/s";
        // Null means no manager: the junior border and placeholder icon are shown, and the skill
        // icon is hidden.
        if (profile == null)
        {
            managerBorder.sprite = juniorBorder;
            managerIcon.sprite = managerNull;
            iconSkill.gameObject.SetActive(false);
            experience.text = "No manager assign.";
        }
        else
        {
            switch (profile.experience)
            {
                case Experience.Junior: managerBorder.sprite = juniorBorder; experience.color = juniorColor; break;
                case Experience.Senior: managerBorder.sprite = seniorBorder; experience.color = seniorColor; break;
                case Experience.Executive: managerBorder.sprite = executiveBorder; experience.color = executiveColor; break;
            }
            managerIcon.sprite = _EventManager.instance.GetManagerAvatar(profile.experience);
            experience.text = System.Enum.GetName(typeof(Experience), profile.experience);

            if (profile.cooldownRemaining > 0)
            {
                // Catches up the cooldown by the time not yet counted, since cooldown -
                // cooldownRemaining seconds have already passed since skillTime. Example: cooldown
                // 60, remaining 40 and 30 seconds elapsed give 40 - (30 - 20) = 30.
                profile.cooldownRemaining -= (Utilities.GetOfflineTime(profile.skillTime) - (profile.cooldown - profile.cooldownRemaining));

                if (profile.cooldownRemaining < 0) profile.cooldownRemaining = 0; 
            }

            iconSkill.sprite = profile.cooldownRemaining == 0 && profile.maintainRemaining == 0 ? _EventManager.instance.GetSkillSprite(profile.skill, true) : _EventManager.instance.GetSkillSprite(profile.skill, false);
            // Shows the full boost length, not the time remaining.
            duration.text     = "Duration: " + Utilities.ConvertTime(profile.maintain);

            switch (profile.skill)
            {
                case Skill.UpgradeCost: effective.text = "-" + profile.effective.ToString() + "% Upgrade Cost"; break;
                case Skill.MiningSpeed: effective.text = "x" + profile.effective.ToString() + " Mining Speed"; break;
                case Skill.LoadingSpeed: effective.text = "x" + profile.effective.ToString() + " Loading Speed"; break;
                case Skill.WalkingSpeed: effective.text = "x" + profile.effective.ToString() + " Walking Speed"; break;
                case Skill.MovementSpeed: effective.text = "x" + profile.effective.ToString() + " Movement Speed"; break;
                case Skill.LoadExpansion: effective.text = "x" + profile.effective.ToString() + " Load Expansion"; break;
            }
        }

    }

    /// <summary>
    /// Switches the icon to its not-ready sprite, except when there is no manager or it is on
    /// cooldown.
    /// </summary>
    public void Active()
    {
        if (profile == null) return;

        if (profile.cooldownRemaining > 0) return;
        
        iconSkill.sprite = _EventManager.instance.GetSkillSprite(profile.skill, false);
    }

    /// <summary>
    /// Rows are single-use, so disabling the panel destroys them.
    /// </summary>
    private void OnDisable()
    {
        Destroy(gameObject);
    }

    public void ManagerSkill()
    {
        // Only an assigned manager with both timers at zero may fire. The icon switches to
        // not-ready before the building starts the skill.
        if (profile.cooldownRemaining > 0 || profile.assign == false || profile.maintainRemaining > 0) return;

        iconSkill.sprite = _EventManager.instance.GetSkillSprite(profile.skill, false);

        switch (profile.position)
        {
            case Position.Elevator: _EventElevator.instance.ManagerSkill(); break;
            case Position.Warehouse: _EventWarehouse.instance.ManagerSkill(); break;
            // Mine shafts are looked up by the profile's floor index.
            case Position.MineShaft: _Events.instance.MineShafts[profile.floor].ManagerSkill(); break;
        }

        // Unlike the profile card, this row also calls CheckActiveAll after starting the skill.
        _EventManager.instance.CheckActiveAll();
    }
}

/*
 * Shows one manager card: skill effect, experience border and colour, avatar and boost duration. A
 * free manager gets sell and assign buttons, and an assigned one gets an unassign button. Assign
 * and Unassign flip profile.assign, hand the profile to _EventManager and hide the card, while
 * Sell leaves confirmation to _EventManager. ManagerSkill fires the skill on the building named by
 * profile.position, but only when the manager is ready.
 */
using UnityEngine;
using UnityEngine.UI;

public class _EventProfileItem : MonoBehaviour
{
    /// <summary>
    /// A shared Profile reference, so the assign flag and cooldown catch-up written here change the
    /// manager's own data.
    /// </summary>
    private Profile            profile;
    private WaitForSeconds     waitForSeconds;

    [SerializeField] Image         skillIcon = null;            // Manager skill sprite
    [SerializeField] Image         managerIcon = null;          // Manager experience sprite
    [SerializeField] Image         managerAvatar = null;
    [SerializeField] Text          skillTimeLabel = null;
    [SerializeField] Text          skillNameLabel = null;
    [SerializeField] Text          experienceLabel = null;
    [SerializeField] GameObject    sellButton = null;           // Sell button
    [SerializeField] GameObject    progressBar = null;          // Skill progress bar
    [SerializeField] GameObject    assignButton = null;         // Assign button
    [SerializeField] GameObject    unassignButton = null;       // Unassign manager button
    [SerializeField] RectTransform cooldownBar = null;          // Cooldown bar
    [SerializeField] Color         juniorColorLabel = Color.white;
    [SerializeField] Color         seniorColorLabel = Color.white;
    [SerializeField] Color         executiveColorLabel = Color.white;                 
    [SerializeField] Sprite        juniorBorderImage = null;    // junior sprite image
    [SerializeField] Sprite        seniorBorderImage = null;    // senior sprite image
    [SerializeField] Sprite        executiveBorderImage = null; // executive sprite image

    public void Initialize(Profile profile)
    {
        this.profile = profile;

        // An assigned manager can only be unassigned; sell and assign appear only for a free one.
        sellButton.SetActive(!profile.assign);
        assignButton.SetActive(!profile.assign);
        unassignButton.SetActive(profile.assign);

        // UpgradeCost reads as a percent reduction and the other skills as multipliers; for
        // example, effective 2 with MiningSpeed shows "x2 Mining Speed".
        switch (profile.skill)
        {
            case Skill.UpgradeCost: skillNameLabel.text = "-" + profile.effective.ToString() + "% Upgrade Cost"; break;
            case Skill.MiningSpeed: skillNameLabel.text = "x" + profile.effective.ToString() + " Mining Speed"; break;
            case Skill.LoadingSpeed: skillNameLabel.text = "x" + profile.effective.ToString() + " Loading Speed"; break;
            case Skill.WalkingSpeed: skillNameLabel.text = "x" + profile.effective.ToString() + " Walking Speed"; break;
            case Skill.MovementSpeed: skillNameLabel.text = "x" + profile.effective.ToString() + " Movement Speed"; break;
            case Skill.LoadExpansion: skillNameLabel.text = "x" + profile.effective.ToString() + " Load Expansion"; break;
        }

        switch (profile.experience)
        {
            case Experience.Junior: managerIcon.sprite = juniorBorderImage; experienceLabel.color = juniorColorLabel; break;
            case Experience.Senior: managerIcon.sprite = seniorBorderImage; experienceLabel.color = seniorColorLabel; break;
            case Experience.Executive: managerIcon.sprite = executiveBorderImage; experienceLabel.color = executiveColorLabel; break;
        }
        managerAvatar.sprite = _EventManager.instance.GetManagerAvatar(profile.experience);
        experienceLabel.text = System.Enum.GetName(typeof(Experience), profile.experience);
        skillTimeLabel.text     = "Duration: " + Utilities.ConvertTime(profile.maintain);

        if (profile.cooldownRemaining > 0)
        {
            // Same catch-up as the overview row: only the time beyond cooldown - cooldownRemaining
            // is new. Example: cooldown 100, remaining 100 and 30 seconds elapsed give 100 - (30 -
            // 0) = 70.
            profile.cooldownRemaining -= (Utilities.GetOfflineTime(profile.skillTime) - (profile.cooldown - profile.cooldownRemaining));

            if (profile.cooldownRemaining < 0) profile.cooldownRemaining = 0;
        }
        skillIcon.sprite = profile.cooldownRemaining == 0 && profile.maintainRemaining == 0 ? _EventManager.instance.GetSkillSprite(profile.skill, true) : _EventManager.instance.GetSkillSprite(profile.skill, false); 
        // Sizes the image to the pixel size of whichever sprite was chosen.
        skillIcon.SetNativeSize();
    }

    /// <summary>
    /// The flag is set before the call, so _EventManager receives the profile already marked
    /// assigned; the card then hides.
    /// </summary>
    public void Assign()
    {
        profile.assign = true;
        _EventManager.instance.Assign(profile, profile.position);
        gameObject.SetActive(false);
    }

    /// <summary>
    /// The flag is cleared before _EventManager is told, and the card hides afterwards.
    /// </summary>
    public void Unassign()
    {
        profile.assign = false;
        _EventManager.instance.Unassign(profile, profile.position);
        gameObject.SetActive(false);
    }

    public void Sell()
    {
        // Passes the card's GameObject along with the profile to the confirmation step.
        _EventManager.instance.SellConfirm(profile, this.gameObject);
    }

    public void ManagerSkill()
    {
        // Same readiness guard as the overview row, but this card does not call CheckActiveAll
        // afterwards.
        if (profile.cooldownRemaining > 0 || profile.assign == false || profile.maintainRemaining > 0) return;

        skillIcon.sprite = _EventManager.instance.GetSkillSprite(profile.skill, false);

        switch (profile.position)
        {
            case Position.Elevator: _EventElevator.instance.ManagerSkill(); break;
            case Position.Warehouse: _EventWarehouse.instance.ManagerSkill(); break;
            case Position.MineShaft: _Events.instance.MineShafts[profile.floor].ManagerSkill(); break;
        }
    }
}

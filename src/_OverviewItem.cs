/*
 * Fills one row of the overview list for a position (elevator, mine shaft or warehouse): a title
 * with its level, extraction per second and, when a manager profile is present, its experience,
 * skill effect and ready state. Initialize brings the profile's pending cooldown up to date,
 * writes it back, then picks the ready or busy skill icon. ManagerSkill routes a skill activation
 * to the matching position object, and the row destroys itself once disabled.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class _OverviewItem : MonoBehaviour
{
    /* Profile */
    Profile profile;

    /* Image */
    [SerializeField]private Image iconSkill;
    [SerializeField] private Image managerIcon;
    [SerializeField]private Image managerBorder;

    /* Text */
    [SerializeField]private Text title;
    [SerializeField]private Text experience;
    [SerializeField]private Text duration;
    [SerializeField]private Text effective;
    [SerializeField]private Text totalExtraction;

    /* Sprite */
    [SerializeField]private Sprite juniorBorder;
    [SerializeField]private Sprite seniorBorder;
    [SerializeField]private Sprite executiveBorder;
    [SerializeField]private Sprite managerNull;

    /* Color */
    [SerializeField]private Color juniorColor;
    [SerializeField]private Color seniorColor;
    [SerializeField]private Color executiveColor;

    // Initialize variables
    public void Initialize(Profile profile, Position position, double totalExtraction, int level)
    {
        this.profile = profile;

        switch (position)
        {
            case Position.Elevator:
                title.text = "Elevator " + "Level " + level.ToString();
                break;

            case Position.MineShaft:
                title.text = "Mine Shaft " + "Level " + level.ToString();
                break;

            case Position.Warehouse:
                title.text = "Warehouse " + "Level " + level.ToString();
                break;
        }

        // Extraction is shown as a rate per second.
        this.totalExtraction.text = Utilities.ConvertCash(totalExtraction) + "/s";

        // Without a manager the row shows a placeholder and returns early, leaving the skill
        // fields untouched; Active also checks for this case.
        if (profile == null)
        {
            managerBorder.sprite = juniorBorder;
            managerIcon.sprite = managerNull;
            iconSkill.gameObject.SetActive(false);
            experience.text = "No manager assign.";
            return;
        }

        switch (profile.experience)
        {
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
        }
       
        managerIcon.sprite = _Manager.instance.GetManagerAvatar(profile.experience);
        experience.text = Enum.GetName(typeof(Experience), profile.experience);

        // cooldown - cooldownRemaining is the part already counted down, so only the rest of the
        // offline time is subtracted: cooldown 60, remaining 40 and 50 seconds offline give 40 -
        // (50 - 20) = 10. The result is written back to the shared profile and clamped at zero.
        if(profile.cooldownRemaining > 0)
        {
            profile.cooldownRemaining = profile.cooldownRemaining - (Utilities.GetOfflineTime(profile.skillTime) - (profile.cooldown - profile.cooldownRemaining));
            if(profile.cooldownRemaining < 0)
            {
                profile.cooldownRemaining = 0;
            }
        }


        // The ready sprite (true) shows only when neither boost nor cooldown is running.
        iconSkill.sprite = profile.cooldownRemaining == 0 && profile.maintainRemaining == 0 ? _Manager.instance.GetSkillSprite(profile.skill, true) : _Manager.instance.GetSkillSprite(profile.skill, false) ;

        duration.text = "Duration: " + Utilities.ConvertTime(profile.maintain);

        // UpgradeCost reads as a percent reduction; the other skills read as multipliers.
        switch (profile.skill)
        {
            case Skill.UpgradeCost:
                effective.text = "-" + profile.effective.ToString() + "% Upgrade Cost";
                break;

            case Skill.MiningSpeed:
                effective.text = "x" + profile.effective.ToString() + " Mining Speed";
                break;

            case Skill.LoadingSpeed:
                effective.text = "x" + profile.effective.ToString() + " Loading Speed";
                break;

            case Skill.WalkingSpeed:
                effective.text = "x" + profile.effective.ToString() + " Walking Speed";
                break;

            case Skill.MovementSpeed:
                effective.text = "x" + profile.effective.ToString() + " Movement Speed";
                break;

            case Skill.LoadExpansion:
                effective.text = "x" + profile.effective.ToString() + " Load Expansion";
                break;
        }



    }

    /// <summary>
    /// Switches to the busy icon, except when there is no manager or a cooldown is pending.
    /// </summary>
    public void Active()
    {
        if (profile == null)
            return;

        if (profile.cooldownRemaining > 0)
            return;

        iconSkill.sprite = _Manager.instance.GetSkillSprite(profile.skill, false);
    }


    /// <summary>
    /// A disabled row destroys itself, so a row is never reused after being hidden.
    /// </summary>
    private void OnDisable()
    {
        Destroy(gameObject);
    }

    /// <summary>
    /// Fires only for an assigned manager whose skill is ready; a mine shaft is found by the
    /// profile's floor index, and the manager singleton's ready state is rechecked afterwards.
    /// </summary>
    public void ManagerSkill()
    {
        if (profile.cooldownRemaining > 0 || !profile.assign || profile.maintainRemaining > 0)
            return;

        iconSkill.sprite = _Manager.instance.GetSkillSprite(profile.skill, false);

        switch (profile.position)
        {
            case Position.Elevator:
                _Elevator.instance.ManagerSkill(); 
                break;

            case Position.Warehouse:
                _Warehouse.instance.ManagerSkill();
                break;

            case Position.MineShaft:
                _Controller.instance.MineShafts[profile.floor].ManagerSkill();
                break;
        }

        _Manager.instance.CheckActiveAll();
    }
}

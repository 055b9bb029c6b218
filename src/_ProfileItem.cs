/*
 * Shows one manager card in the manager list and carries its buttons. Initialize fills the skill
 * text, experience colours, avatar and duration, catches up the pending cooldown the same way the
 * overview row does, and picks the ready or busy icon. Assign, Unassign and Sell hand the profile
 * to the manager singleton; the first two also flip the assign flag and hide the card.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class _ProfileItem : MonoBehaviour
{
    /* Profile */
    Profile profile;

    /* WaitForSeconds */
    WaitForSeconds waitForSeconds;

    /* Image */
    [SerializeField]private Image skillIcon;
    [SerializeField]private Image managerIcon;
    [SerializeField]private Image managerAvatar;

    /* Text */
    [SerializeField]private Text skillTimeLabel;
    [SerializeField]private Text skillNameLabel;
    [SerializeField]private Text experienceLabel;

    /* GameObject */
    [SerializeField]private GameObject sellButton;
    [SerializeField] private GameObject progressBar;
    [SerializeField]private GameObject assignButton;
    [SerializeField]private GameObject unassignButton;

    /* RectTransform */
    [SerializeField]private RectTransform cooldownBar; // object da referencia a barra de cooldown dos skills

    /* Color */
    [SerializeField]private Color juniorColorLabel; // cor da descrição junior
    [SerializeField]private Color seniorColorLabel; // cor da descrição senior
    [SerializeField]private Color executiveColorLabel; // cor da descrição executive

    /* Sprite */
    [SerializeField]private Sprite juniorBorderImage; // imagem da borda junior
    [SerializeField]private Sprite seniorBorderImage; // imagem da borda senior
    [SerializeField]private Sprite executiveBorderImage; // imagem da borda executive


    // Initial Variables
    public void Initialize(Profile profile)
    {
        this.profile = profile;

        // An assigned manager cannot be sold or assigned again, so only Unassign is offered.
        sellButton.SetActive(!profile.assign);

        assignButton.SetActive(!profile.assign);
        unassignButton.SetActive(profile.assign);

        // UpgradeCost reads as a percent reduction, every other skill as a multiplier.
        switch (profile.skill)
        {
            case Skill.UpgradeCost:
                skillNameLabel.text = "-" + profile.effective.ToString() + "% Upgrade Cost";
                break;

            case Skill.MiningSpeed:
                skillNameLabel.text = "x" + profile.effective.ToString() + " Mining Speed";
                break;

            case Skill.LoadingSpeed:
                skillNameLabel.text = "x" + profile.effective.ToString() + " Loading Speed";
                break;

            case Skill.WalkingSpeed:
                skillNameLabel.text = "x" + profile.effective.ToString() + " Walking Speed";
                break;

            case Skill.MovementSpeed:
                skillNameLabel.text = "x" + profile.effective.ToString() + " Movement Speed";
                break;

            case Skill.LoadExpansion:

                skillNameLabel.text = "x" + profile.effective.ToString() + " Load Expansion";
                break;
        }

        // Experience picks both the border sprite and the label colour.
        switch (profile.experience)
        {
            case Experience.Junior:

                managerIcon.sprite = juniorBorderImage;
                experienceLabel.color = juniorColorLabel;
                break;

            case Experience.Senior:

                managerIcon.sprite = seniorBorderImage;
                experienceLabel.color = seniorColorLabel;
                break;

            case Experience.Executive:

                managerIcon.sprite = executiveBorderImage;
                experienceLabel.color = executiveColorLabel;
                break;
        }


        managerAvatar.sprite = _Manager.instance.GetManagerAvatar(profile.experience);
        experienceLabel.text = Enum.GetName(typeof(Experience), profile.experience);

        skillTimeLabel.text = "Duration: " + Utilities.ConvertTime(profile.maintain);

        // Catches up the pending cooldown: only offline time beyond the part already counted,
        // cooldown - cooldownRemaining, is subtracted; cooldown 60, remaining 60 and 15 seconds
        // away leave 45. The result is written to the profile and clamped at zero.
        if (profile.cooldownRemaining > 0)
        {
            profile.cooldownRemaining = profile.cooldownRemaining - (Utilities.GetOfflineTime(profile.skillTime) - (profile.cooldown - profile.cooldownRemaining));
            if (profile.cooldownRemaining < 0)
            {
                profile.cooldownRemaining = 0;
            }
        }

        // Shows the ready sprite only when neither boost nor cooldown is running.
        skillIcon.sprite = profile.cooldownRemaining == 0 && profile.maintainRemaining == 0 ? _Manager.instance.GetSkillSprite(profile.skill, true) : _Manager.instance.GetSkillSprite(profile.skill, false);

        // The icon is resized to the current sprite's native size.
        skillIcon.SetNativeSize();


    }

    /* Assign a manager on this mine shaft*/
    public void Assign()
    {
        // The flag is set before the manager singleton is called, so the profile it receives is
        // already marked assigned; the card then hides.
        profile.assign = true;

        _Manager.instance.Assign(profile, profile.position);

        gameObject.SetActive(false);
    }

    /* Unassign a manager on this mine shaft*/
    public void Unassign()
    {
        // Cleared before the singleton is called, mirroring Assign.
        profile.assign = false;

        _Manager.instance.Unassign(profile, profile.position);

        gameObject.SetActive(false);
    }

    /* Sell manager on ball*/
    public void Sell()
    {
        // Confirmation and removal are left to the manager singleton, which receives this card's
        // object with the profile.
        _Manager.instance.SellConfirm(profile, gameObject);
    }

    public void ManagerSkill()
    {
        // Same guard and routing as the overview row's ManagerSkill, without the ready-state
        // recheck afterwards.
        if (profile.cooldownRemaining > 0 || !profile.assign || profile.maintainRemaining > 0)
            return;

        skillIcon.sprite = _Manager.instance.GetSkillSprite(profile.skill, false);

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


    }
}

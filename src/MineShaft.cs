/*
 * Runs one mine shaft floor: it spawns miners at the gathering point, keeps the shaft's cash and
 * its label, and drives the timed skill of an assigned manager through coroutines. Initialize must
 * run first, because it creates the miner list and the one-second wait object that the coroutines
 * reuse. A manager skill moves through phases: ActiveSkill writes multipliers or timings, then a
 * boosting or bonus-cash coroutine counts the maintain time down each second, then ManagerCooldown
 * counts down the cooldown before the boost button returns. ManagerAssign rebuilds these phases
 * from the saved start time, and ManagerUnassign stops the coroutines and resets the boost struct.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Spine.Unity;
using Spine;

public class MineShaft : MonoBehaviour
{
    /// <summary>
    /// Per-shaft state, read and replaced whole through Property. Upgrade copies only level, mining
    /// speed, capacity, extraction and miner count into it, so cash, floor and walking speed are
    /// kept across an upgrade.
    /// </summary>
    [System.Serializable]
    public struct Properties
    {
        /// <summary>
        /// Index of this shaft in Controller.instance.MineShafts; the neighbour skill reaches floor
        /// plus one and floor minus one in that list.
        /// </summary>
        public int floor;
        public int level;
        public int  miners;
        public double cash;
        public double miningSpeed;
        public double workerCapacity;
        public double totalExtraction;
        public float walkingSpeed;
    }

    /// <summary>
    /// Multipliers that a manager skill applies to this shaft. Refresh sets them back to the
    /// neutral values (1, and 0 for upgradeCost); that reset runs in Initialize, at the end of a
    /// boost and on unassign.
    /// </summary>
    [System.Serializable]
    public struct MineShaftBoost
    {
        public int upgradeCost;
        public int miningSpeed;
        public int walkingSpeed;
        public int bonusTotalExtraction;

        public void Refresh()
        {
            upgradeCost = 0;
            miningSpeed = 1;
            walkingSpeed = 1;
            bonusTotalExtraction = 1;
        }
    }

    /// <summary>
    /// Counts the miners that went idle since the last StartMining call; StartMining sets it back
    /// to zero, and it is compared with minerList.Count to enable the appoint button.
    /// </summary>
    private int idleMiner;
    private Profile profile;
    private MineShaft.Properties properties;
    private List<Miner> minerList;
    /// <summary>
    /// Handles kept so that ManagerUnassign can stop whichever phase coroutine is running.
    /// </summary>
    private Coroutine managerCooldown, managerBoosting, spawnBonusCashEvery5Seconds;
    private MineShaft.MineShaftBoost mineShaftBoost;
    /// <summary>
    /// A single cached one-second wait, shared by all three timer coroutines and created in
    /// Initialize.
    /// </summary>
    private WaitForSeconds waitForSeconds;

    /// <summary>
    /// Horizontal spacing between miners: miner i spawns i times this distance to the right of the
    /// gathering point.
    /// </summary>
    [SerializeField]
    private float minerOffset;

    [SerializeField]
    private GUIButton levelButton, managerButton, appointButton;

    [SerializeField]
    private GameObject boostAura, managerNull, minerPrefab, boostButton, targetManager;

    [SerializeField]
    private Transform mineShaftGroup, gatheringPoint, exploitedPoint;

    [SerializeField]
    private Animation crateAnimation;

    [SerializeField]
    private SpriteRenderer skillSprite;

    [SerializeField]
    private TextMeshPro cashLabel, levelLabel, timerLabel;

    [SerializeField]
    private GameObject[] levelUpArrows;

    /// <summary>
    /// Returns a copy of the struct, so callers can read the multipliers but cannot change this
    /// shaft's values through it.
    /// </summary>
    public MineShaft.MineShaftBoost Boosts
    {
        get
        {
            return mineShaftBoost;
        }
    }

    public Vector3 GatheringPoint
    {
        get
        {
            return gatheringPoint.position;
        }
    }

    public Vector3 ExploitedPoint
    {
        get
        {
            return exploitedPoint.position;
        }
    }

    public Profile Profiles
    {
        get
        {
            return profile;
        }

        set
        {
            profile = value;
        }
    }

    public MineShaft.Properties Property
    {
        get
        {
            return properties;
        }

        set
        {
            properties = value;
        }
    }

    /// <summary>
    /// Builds miners for the saved count, fills the labels and wires the level and manager buttons.
    /// The boost button shows here only if Profiles was assigned before this call.
    /// </summary>
    public void Initialize(Controller controller)
    {
        minerList = new List<Miner>();

        SetMiners(properties.miners);

        cashLabel.text = Utilities.ConvertCash(properties.cash);
        levelLabel.text = "Level\n" + properties.level;

        levelButton.onClicked.AddListener(() =>
        {
            controller.MineShaftPropertyDisplay(this);
            Sound.instance.Play("Popup");
        });

        managerButton.onClicked.AddListener(() =>
        {
            Manager.instance.ManagerPropertyDisplay(this);
            Sound.instance.Play("Popup");
        });

        // Start from neutral multipliers before any skill is applied.
        mineShaftBoost.Refresh();
        boostButton.SetActive(profile != null);
        waitForSeconds = new WaitForSeconds(1);
    }

    /// <summary>
    /// Writes the current profile's skill into the boost multipliers or into its timing fields, and
    /// needs a non-null profile. Expert managers, and every manager with the combined or neighbour
    /// skill, take their effective value from Manager instead of keeping the profile's own.
    /// </summary>
    private void ActiveSkill()
    {
        switch (profile.skill)
        {
            case Skill.MiningSpeed:
                {
                    if (profile.experience == Experience.Expert)
                        profile.effective = Manager.instance.GetSuperManagerEffective(profile.skill);

                    mineShaftBoost.miningSpeed = profile.effective;
                    break;
                }
            case Skill.WalkingSpeed:
                {
                    if (profile.experience == Experience.Expert)
                        profile.effective = Manager.instance.GetSuperManagerEffective(profile.skill);

                    mineShaftBoost.walkingSpeed = profile.effective;
                    break;
                }
            case Skill.WalkingSpeedAndMiningSpeed:
                {
                    profile.effective = Manager.instance.GetSuperManagerEffective(profile.skill);
                    mineShaftBoost.miningSpeed = profile.effective;
                    mineShaftBoost.walkingSpeed = profile.effective;
                    break;
                }
            // Here this skill only refreshes the cooldown; ManagerSkill pays the cash itself.
            case Skill.InstantBigBonusCash:
                {
                    profile.cooldown = Manager.instance.GetSuperManagerCooldown(profile.skill);
                    break;
                }
            case Skill.UpgradeCost:
                {
                    // Controller is asked to recheck the shafts right after upgradeCost changes.
                    mineShaftBoost.upgradeCost = profile.effective;
                    Controller.instance.CheckUpdateMineShaft();
                    break;
                }
            // Only the duration is set here; the payouts come from the coroutine every five
            // seconds.
            case Skill.SpawnBonusCashEveryFiveSeconds:
                {
                    profile.maintain = Manager.instance.GetSuperManagerDuration(profile.skill);
                    break;
                }
            case Skill.MultiplyIncomesCurrentAboveBelowShafts:
                {
                    profile.effective = Manager.instance.GetSuperManagerEffective(profile.skill);
                    BonusTotalExtraction(profile.effective);

                    // The bonus goes to this shaft and to the floors directly above and below,
                    // with bounds checks at both ends of the list. For example, floor 0 of three
                    // shafts also reaches floor 1 only.
                    if (properties.floor + 1 <= Controller.instance.MineShafts.Count - 1)
                        Controller.instance.MineShafts[properties.floor + 1].BonusTotalExtraction(profile.effective);

                    if (properties.floor - 1 >= 0)
                        Controller.instance.MineShafts[properties.floor - 1].BonusTotalExtraction(profile.effective);
                    break;
                }
        }
    }

    /// <summary>
    /// Stacks extraction bonuses: the first one replaces the neutral 1, later ones add, and a
    /// negative value removes one. For example, starting from 1, adding 3 gives 3 and adding 3
    /// again gives 6; removing 3 twice then gives 3 and then 0, which is set back to 1.
    /// </summary>
    public void BonusTotalExtraction(int value)
    {
        if (mineShaftBoost.bonusTotalExtraction == 1)
            mineShaftBoost.bonusTotalExtraction = value;
        else
            mineShaftBoost.bonusTotalExtraction += value;

        if (mineShaftBoost.bonusTotalExtraction <= 0)
            mineShaftBoost.bonusTotalExtraction = 1;
    }

    /// <summary>
    /// Fires the manager's skill from the boost button: it hides the button, calls
    /// ActiveManager(-1) as the counterpart of the +1 made when a cooldown ends, applies the skill,
    /// and starts the phase coroutine that matches it.
    /// </summary>
    public void ManagerSkill()
    {
        boostButton.SetActive(false);
        Manager.instance.ActiveManager(-1);
        ActiveSkill();

        // The boost length is stretched by the SkillBuilder percentage, and the cast truncates.
        // For example, maintain 30 with 25 gives 30 + 7 = 37 seconds. The start time is stored as
        // text so that ManagerAssign can later measure how much time has passed.
        profile.maintainRemaining = profile.maintain + (int)(profile.maintain * SkillBuilder.instance.Property.managerBoostTime / 100);
        profile.skillTime = System.DateTime.Now.ToString();

        if (profile.skill == Skill.MiningSpeed || profile.skill == Skill.WalkingSpeed ||
            profile.skill == Skill.WalkingSpeedAndMiningSpeed || profile.skill == Skill.UpgradeCost ||
            profile.skill == Skill.MultiplyIncomesCurrentAboveBelowShafts)
        {
            // Only the speed skills recheck here, because UpgradeCost already does this inside
            // ActiveSkill.
            if (profile.skill == Skill.MiningSpeed || profile.skill == Skill.WalkingSpeed || profile.skill == Skill.WalkingSpeedAndMiningSpeed)
                Controller.instance.CheckUpdateMineShaft();
      
            managerBoosting = StartCoroutine(ManagerBoosting());
        }
        else if (profile.skill == Skill.InstantBigBonusCash)
        {
            // The instant bonus pays totalExtraction times effective into this shaft, skips the
            // boost phase by zeroing maintainRemaining, and goes straight to cooldown.
            SetCash(properties.totalExtraction * profile.effective);
            profile.maintainRemaining = 0;
            profile.cooldownRemaining = profile.cooldown;
            managerCooldown = StartCoroutine(ManagerCooldown());
        }
        else if (profile.skill == Skill.SpawnBonusCashEveryFiveSeconds)
            spawnBonusCashEvery5Seconds = StartCoroutine(SpawnBonusCashEvery5Seconds());

        Sound.instance.Play("Boost");
    }

    /// <summary>
    /// Pays bonus cash while the maintain time lasts, then hands off to the cooldown. After each
    /// one-second wait the remaining time drops by one, and each time it reaches a multiple of five
    /// the controller's idle cash times effective is added. For example, starting at 12 seconds,
    /// payouts happen at 10, 5 and 0.
    /// </summary>
    private IEnumerator SpawnBonusCashEvery5Seconds()
    {
        boostAura.SetActive(true);

        while (profile.maintainRemaining > 0)
        {
            timerLabel.text = Utilities.ConvertTime(profile.maintainRemaining);
            yield return waitForSeconds;
            profile.maintainRemaining--;

            if (profile.maintainRemaining % 5 == 0)
            {
                double cash = Controller.instance.GetIdleCash();
                Controller.instance.SetCash(cash * profile.effective);
            }
        }

        // The cooldown starts now, and skillTime is rewritten so that offline recovery measures
        // from the end of the boost.
        profile.cooldownRemaining = profile.cooldown;
        profile.skillTime = System.DateTime.Now.ToString();
        managerCooldown = StartCoroutine(ManagerCooldown());
    }

    /// <summary>
    /// Counts cooldownRemaining down once per second with the aura off. At zero it shows the boost
    /// button again, clears the timer and calls ActiveManager(1) to mark the manager ready. If it
    /// starts at zero, it finishes at once.
    /// </summary>
    private IEnumerator ManagerCooldown()
    {
        boostAura.SetActive(false);

        while (profile.cooldownRemaining > 0)
        {
            timerLabel.text = Utilities.ConvertTime(profile.cooldownRemaining);
            yield return waitForSeconds;

            if (profile.cooldownRemaining > 0)
                profile.cooldownRemaining--;
        }

        boostButton.SetActive(true);

        timerLabel.text = string.Empty;
        Manager.instance.ActiveManager(1);
    }

    /// <summary>
    /// Keeps the aura on while maintainRemaining counts down, then restores neutral multipliers and
    /// undoes the skill's side effects before it starts the cooldown.
    /// </summary>
    private IEnumerator ManagerBoosting()
    {
        boostAura.SetActive(true);

        while (profile.maintainRemaining > 0)
        {
            timerLabel.text = Utilities.ConvertTime(profile.maintainRemaining);
            yield return waitForSeconds;

            if (profile.maintainRemaining > 0)
                profile.maintainRemaining--;
        }

        mineShaftBoost.Refresh();

        if (profile.skill == Skill.MiningSpeed || profile.skill == Skill.WalkingSpeed || profile.skill == Skill.WalkingSpeedAndMiningSpeed || profile.skill == Skill.UpgradeCost)
            Controller.instance.CheckUpdateMineShaft();

        else if (profile.skill == Skill.MultiplyIncomesCurrentAboveBelowShafts)
        {
            // The neighbours got the bonus in ActiveSkill, so the same amount is taken back from
            // them; this shaft's own bonus was already reset by Refresh.
            if (properties.floor + 1 <= Controller.instance.MineShafts.Count - 1)
                Controller.instance.MineShafts[properties.floor + 1].BonusTotalExtraction(-profile.effective);

            if (properties.floor - 1 >= 0)
                Controller.instance.MineShafts[properties.floor - 1].BonusTotalExtraction(-profile.effective);
        }

        profile.cooldownRemaining = profile.cooldown;
        profile.skillTime = System.DateTime.Now.ToString();
        managerCooldown = StartCoroutine(ManagerCooldown());
    }

    /// <summary>
    /// Shows the manager with a skin chosen by skill for experts and by experience for everyone
    /// else. It then rebuilds the skill timers from skillTime, resumes the right phase and starts
    /// the miners.
    /// </summary>
    public void ManagerAssign()
    {
        targetManager.SetActive(true);
        managerNull.SetActive(false);

        if (profile.experience == Experience.Expert)
        {
            switch (profile.skill)
            {
                default:
                    {
                        break;
                    }
                case Skill.MiningSpeed:
                    {
                        targetManager.GetComponentInChildren<SkeletonAnimator>().skeleton.SetSkin("BLee");
                        break;
                    }
                case Skill.WalkingSpeed:
                    {
                        targetManager.GetComponentInChildren<SkeletonAnimator>().skeleton.SetSkin("Elvis");
                        break;
                    }
                case Skill.WalkingSpeedAndMiningSpeed:
                    {
                        targetManager.GetComponentInChildren<SkeletonAnimator>().skeleton.SetSkin("Gaga");
                        break;
                    }
                case Skill.InstantBigBonusCash:
                    {
                        targetManager.GetComponentInChildren<SkeletonAnimator>().skeleton.SetSkin("JackieC");
                        break;
                    }
                case Skill.SpawnBonusCashEveryFiveSeconds:
                    {
                        targetManager.GetComponentInChildren<SkeletonAnimator>().skeleton.SetSkin("JWick");
                        break;
                    }
                case Skill.MultiplyIncomesCurrentAboveBelowShafts:
                    {
                        targetManager.GetComponentInChildren<SkeletonAnimator>().skeleton.SetSkin("KurtC");
                        break;
                    }
            }
        }
        else
        {
            switch (profile.experience)
            {
                case Experience.Executive:
                    {
                        targetManager.GetComponentInChildren<SkeletonAnimator>().skeleton.SetSkin("manager1");
                        break;
                    }
                case Experience.Senior:
                    {
                        targetManager.GetComponentInChildren<SkeletonAnimator>().skeleton.SetSkin("manager2");
                        break;
                    }
                case Experience.Junior:
                    {
                        targetManager.GetComponentInChildren<SkeletonAnimator>().skeleton.SetSkin("manager3");
                        break;
                    }
            }
        }

        // The reset to the setup pose makes the new skin's attachments appear straight away.
        targetManager.GetComponentInChildren<SkeletonAnimator>().skeleton.SetToSetupPose();

        skillSprite.sprite = Manager.instance.GetSkillSprite(profile.skill, true, profile.experience == Experience.Expert);

        // Without a saved start time, the stored timers are used unchanged.
        if (profile.skillTime != string.Empty)
        {
            int offlineTime = Utilities.GetOfflineTime(profile.skillTime);

            if (profile.cooldownRemaining > 0)
            {
                // The cooldown is recomputed from its full length minus the elapsed time, because
                // skillTime marks when it started. For example, cooldown 60 with 25 elapsed gives
                // 35.
                profile.cooldownRemaining = profile.cooldown - offlineTime;

                if (profile.cooldownRemaining < 0)
                    profile.cooldownRemaining = 0;
            }
            if (profile.maintainRemaining > 0)
            {
                // The boost is also recomputed from its full stretched length. If it ran out while
                // away, the leftover time is charged to the cooldown and skillTime moves forward
                // by the boost length. For example, maintain 45, cooldown 60 and 70 elapsed give
                // maintain 0 and cooldown 60 - 25 = 35.
                int maintain = profile.maintain + (int)(profile.maintain * SkillBuilder.instance.Property.managerBoostTime / 100);
                profile.maintainRemaining = maintain - offlineTime;

                if (profile.maintainRemaining < 0)
                    profile.maintainRemaining = 0;

                if (profile.maintainRemaining == 0)
                {
                    profile.cooldownRemaining = Mathf.Max(profile.cooldown - (offlineTime - maintain), 0);
                    profile.skillTime = System.Convert.ToDateTime(profile.skillTime).AddSeconds(maintain).ToString();
                }
            }
        }

        // The cooldown takes priority; a boost that is still running reapplies its multipliers
        // through ActiveSkill before its coroutine resumes.
        if (profile.cooldownRemaining > 0)
            managerCooldown = StartCoroutine(ManagerCooldown());

        else if (profile.maintainRemaining > 0)
        {
            ActiveSkill();

            if (profile.skill != Skill.SpawnBonusCashEveryFiveSeconds)
                managerBoosting = StartCoroutine(ManagerBoosting());
            else
                spawnBonusCashEvery5Seconds = StartCoroutine(SpawnBonusCashEvery5Seconds());
        }

        // Only a manager with both timers at zero counts as ready and gets the boost button.
        if (profile.cooldownRemaining == 0 && profile.maintainRemaining == 0)
            Manager.instance.ActiveManager(1);

        boostButton.SetActive(profile.cooldownRemaining == 0 && profile.maintainRemaining == 0);

        StartMining();
    }

    /// <summary>
    /// Stops every phase coroutine, undoes active boosts and clears the profile. A boost cut short
    /// turns into a full cooldown that starts now.
    /// </summary>
    public void ManagerUnassign()
    {
        // Read before any timer changes, because the neighbour bonus is removed only if a boost
        // was running.
        bool boosting = profile.maintainRemaining > 0;
        boostAura.SetActive(false);

        if (managerCooldown != null)
            StopCoroutine(managerCooldown);

        if (managerBoosting != null)
            StopCoroutine(managerBoosting);

        if (spawnBonusCashEvery5Seconds != null)
            StopCoroutine(spawnBonusCashEvery5Seconds);

        // A ready manager was counted through ActiveManager(1), so that count is taken back here.
        if (profile.cooldownRemaining == 0 && profile.maintainRemaining == 0)
            Manager.instance.ActiveManager(-1);

        if (profile.maintainRemaining > 0 && profile.cooldownRemaining == 0)
        {
            profile.cooldownRemaining = profile.cooldown;
            profile.skillTime = System.DateTime.Now.ToString();
            profile.maintainRemaining = 0;
        }

        mineShaftBoost.Refresh();

        if (profile.skill == Skill.MiningSpeed || profile.skill == Skill.WalkingSpeed || profile.skill == Skill.WalkingSpeedAndMiningSpeed || profile.skill == Skill.UpgradeCost)
            Controller.instance.CheckUpdateMineShaft();

        else if (boosting && profile.skill == Skill.MultiplyIncomesCurrentAboveBelowShafts)
        {
            if (properties.floor + 1 <= Controller.instance.MineShafts.Count - 1)
                Controller.instance.MineShafts[properties.floor + 1].BonusTotalExtraction(-profile.effective);

            if (properties.floor - 1 >= 0)
                Controller.instance.MineShafts[properties.floor - 1].BonusTotalExtraction(-profile.effective);
        }

        // With the profile gone, ActiveSkill and the timer coroutines must not run until a new
        // profile is assigned.
        profile = null;

        timerLabel.text = string.Empty;
        managerNull.SetActive(true);
        boostButton.SetActive(false);
        targetManager.SetActive(false);
    }

    /// <summary>
    /// Copies the upgraded stats from the given values. Miners are only ever added, and only when
    /// the new count is higher.
    /// </summary>
    public void Upgrade(MineShaft.Properties properties)
    {
        this.properties.level = properties.level;
        this.properties.miningSpeed = properties.miningSpeed;
        this.properties.workerCapacity = properties.workerCapacity;
        this.properties.totalExtraction = properties.totalExtraction;

        if (properties.miners > this.properties.miners)
            SetMiners(properties.miners);

        this.properties.miners = properties.miners;

        levelLabel.text = "Level\n" + properties.level;
    }

    /// <summary>
    /// Spawns miners from the current list size up to the target, so a later call with a larger
    /// number adds only the missing ones. Each new miner is counted as idle through IdleMiner.
    /// </summary>
    private void SetMiners(int miners)
    {
        for (int i = minerList.Count; i < miners; i++)
        {
            Vector3 position = gatheringPoint.position + Vector3.right * (i * minerOffset);

            GameObject miner = Instantiate(minerPrefab, position, Quaternion.identity);
            minerList.Add(miner.GetComponent<Miner>());
            miner.transform.parent = mineShaftGroup;
            minerList[i].Initialize(this);
            IdleMiner();
        }
    }

    /// <summary>
    /// Shows up to three arrows by level threshold: above 0, above 9, and 50 or more. For example,
    /// level 10 lights the first two.
    /// </summary>
    public void CanUpgrade(bool value, int level)
    {
        levelUpArrows[0].SetActive(level > 0);
        levelUpArrows[1].SetActive(level > 9);
        levelUpArrows[2].SetActive(level >= 50);
    }

    /// <summary>
    /// Adds the amount, which may be negative, to the shaft's cash and refreshes the label; a
    /// positive deposit while a manager is present wakes the idle miners.
    /// </summary>
    public void SetCash(double cash)
    {
        properties.cash += cash;
        cashLabel.text = Utilities.ConvertCash(properties.cash);

        if (cash > 0 && profile != null && idleMiner > 0)
            StartMining();
    }

    /// <summary>
    /// Called once per miner as it goes idle; when all are idle, the appoint button becomes usable.
    /// </summary>
    public void IdleMiner()
    {
        idleMiner++;

        if (idleMiner == minerList.Count)
            appointButton.Interactable(true);
    }

    /// <summary>
    /// Resets the idle count, disables the appoint button and restarts only the miners that report
    /// themselves idle.
    /// </summary>
    public void StartMining()
    {
        idleMiner = 0;
        appointButton.Interactable(false);

        for (int i = 0; i < minerList.Count; i++)
        {
            if (minerList[i].IsIdle)
                minerList[i].StartMining();
        }
    }

    /// <summary>
    /// Queues the pour or empty crate clip behind whatever is already playing.
    /// </summary>
    public void CrateAnimation(bool value)
    {
        crateAnimation.PlayQueued(value ? "Crate Pour" : "Crate Null");
    }
}

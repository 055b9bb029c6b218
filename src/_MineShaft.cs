/*
 * Runs one floor of the mine: it spawns and tracks miner objects, holds the floor's cash and
 * stats, and drives a manager's timed skill. Initialize must run first, since it creates the miner
 * list, the one-second wait and the button listeners that later calls rely on. A manager's skill
 * cycles through states kept in the shared profile: ready, then boosting for maintain seconds,
 * then cooling down for cooldown seconds, then ready again. A coroutine counts each phase down one
 * second at a time. An idle counter unlocks the appoint button, and StartMining, reached from
 * SetCash or ManagerAssign, sends idle miners back to work.
 */
using UnityEngine;
using TMPro;
using System.Collections;
using System;
using System.Collections.Generic;
using Spine.Unity;

public class _MineShaft : MonoBehaviour
{
    /// <summary>
    /// Active skill modifiers for this floor; Refresh puts them back to neutral (no cost reduction,
    /// multipliers of 1) and ActiveSkill overwrites one field with the profile's effective value.
    /// </summary>
    [Serializable]
    public struct MineShaftBoost
    {
        public int upgradeCost;

        public int miningSpeed;

        public int walkingSpeed;

        public void Refresh()
        {
            upgradeCost = 0;
            miningSpeed = 1;
            walkingSpeed = 1;
        }
    }

    /// <summary>
    /// Floor stats; floor is zero-based, so its label shows floor + 1.
    /// </summary>
    [Serializable]
    public struct Properties
    {
        public int floor;
        public int level;
        public int miners;
        public double cash;
        public double miningSpeed;
        public double workerCapacity;
        public double totalExtraction;
        public float walkingSpeed;
    }

    #region Public Attributes

    /* Struct */
    public MineShaftBoost Boosts { get { return mineShaftBoost; } }// Variável que traz os atributos da mina

    /* Vector3 */
    public Vector3 GatheringPoint { get { return gatheringPoint.position; } } 
    public Vector3 ExploitedPoint { get { return exploitedPoint.position; } }
    #endregion

    #region Private Attributes

    /* Int */
    int idleMiner;

    /* Profile */
    Profile profile;

    /* Properties */
    Properties properties;

    /* List */
    List<_Miner> minerList;

    /* Coroutine */
    Coroutine managerCooldown;
    /// <summary>
    /// Handles kept so ManagerUnassign can stop whichever countdown is running.
    /// </summary>
    Coroutine managerBoosting;

    /* Struct */
    MineShaftBoost mineShaftBoost;

    #endregion

    #region Serialized Attributes

    /* WaitForSeconds */
    WaitForSeconds waitForSeconds;

    /* Float */
    [SerializeField]private float minerOffset;

    /* GUIButton */
    [SerializeField]private GUIButton levelButton; // Botão para abrir o menu de upgrade
    [SerializeField]private GUIButton managerButton; // Botão para abrir o menu do manager (trocar manager)
    [SerializeField]private GUIButton appointButton; // Botão para fazer as mineradoras extrair ouro da mina

    /* GameObject */
    [SerializeField]private GameObject boostAura; // GameObject das propriedades bônus
    [SerializeField]private GameObject managerNull;
    [SerializeField]private GameObject minerPrefab;
    [SerializeField]private GameObject boostButton;
    [SerializeField]private GameObject targetManager;

    /* Transform */
    [SerializeField]private Transform mineShaftGroup;
    [SerializeField]private Transform gatheringPoint;
    [SerializeField]private Transform exploitedPoint;

    /* Animation */
    [SerializeField]private Animation crateAnimation;

    /* SpriteRenderer */
    [SerializeField]private SpriteRenderer skillSprite;

    /* TextMeshPro */
    [SerializeField]private TextMeshPro cashLabel; // Label que informa a quantidade de ouro na mina
    [SerializeField]private TextMeshPro levelLabel; // Label que informa o nível da mina
    [SerializeField]private TextMeshPro timerLabel;
    [SerializeField]private TextMeshPro floorLabel;

    /* GameObject */
    [SerializeField]private GameObject[] levelUpArrows;
    #endregion

    #region Properties

    /* Profile */
    public Profile Profiles { get { return profile; } set { profile = value; } }

    /* Properties */
    public Properties Property { get { return properties; } set { properties = value; } }

    /* Float */
    public float Distance { get { return exploitedPoint.position.x - gatheringPoint.position.x; } }
    #endregion

    /* Inicia as variáveis da mina */
    public void Initialize()
    {
        minerList = new List<_Miner>(); // Inicia a Lista de mineradoras

        // SetMiners fills from the current list count, so with the new empty list it spawns every
        // saved miner; each spawn also counts as idle, which leaves the appoint button enabled.
        SetMiners(properties.miners); // Inicia a posição das mineradoras

        cashLabel.text = Utilities.ConvertCash(properties.cash); // Converter a quantidade de ouro na mina e apresentar no cashLabel
        floorLabel.text = (properties.floor + 1).ToString(); // Informar qual floor da mina
        levelLabel.text = "Level\n" + properties.level.ToString(); // Converter o level da mina e apresentar no levelLabel

        levelButton.onClicked.AddListener(() => { _Controller.instance.MineShaftPropertiesDisplay(this); Sound.instance.Play("Popup");}); // Função para abrir o menu de properties
        managerButton.onClicked.AddListener(() => { _Manager.instance.ManagerPropertiesDisplay(this); Sound.instance.Play("Popup"); }); // Função para abrir o menu para trocar o manager

        // Starts with neutral boosts; ManagerAssign reapplies any boost that is still running.
        mineShaftBoost.Refresh(); // Reseta os bônus

        boostButton.SetActive(profile != null);

        // One cached one-second wait is shared by both countdown coroutines, so neither may start
        // before this runs.
        waitForSeconds = new WaitForSeconds(1);
    }

    // Active the Skill
    void ActiveSkill()  
    {
        // Only three skills act on a mine shaft; any other skill leaves the boosts unchanged.
        // UpgradeCost also asks the controller to recheck upgrades so the new value is seen.
        switch(profile.skill)
        {
            case Skill.MiningSpeed:

                mineShaftBoost.miningSpeed = profile.effective;

                break;

            case Skill.WalkingSpeed:

                mineShaftBoost.walkingSpeed = profile.effective;

                break;

            case Skill.UpgradeCost:
               
                mineShaftBoost.upgradeCost = profile.effective;
                _Controller.instance.CheckUpdateMineShaft();

                break;
        }
    }

    // Active the manager skill assigned on this remain
    public void ManagerSkill()
    {
        // Hidden until boost and cooldown both finish; ActiveManager(-1) here is balanced by
        // ActiveManager(1) when ManagerCooldown ends.
        boostButton.SetActive(false);

        _Manager.instance.ActiveManager(-1);

        // skillTime marks when the boost began so ManagerAssign can later subtract time spent
        // away.
        profile.maintainRemaining = profile.maintain;
        profile.skillTime = DateTime.Now.ToString();

        ActiveSkill();

        if (profile.skill == Skill.UpgradeCost)
            _Controller.instance.CheckUpdateMineShaft();

        // Boosting chains into the cooldown by itself, so nothing else has to finish the cycle.
        managerBoosting = StartCoroutine(ManagerBoosting());

        Sound.instance.Play("Boost");
    }

    // Count down the skill cooldown, then make the boost available again
    IEnumerator ManagerCooldown()  
    {
        boostAura.SetActive(false);

        // The label shows the time before each one-second wait, then the counter drops; the guard
        // keeps it from going negative if another holder of the profile zeroed it during the wait.
        while (profile.cooldownRemaining > 0)
        {
            timerLabel.text = Utilities.ConvertTime(profile.cooldownRemaining);

            yield return waitForSeconds;

            if (profile.cooldownRemaining > 0)
                profile.cooldownRemaining--;
        }

        // Skill is ready again: offer the boost button and add this manager back to the ready
        // count.
        boostButton.SetActive(true);
        timerLabel.text = string.Empty;

        _Manager.instance.ActiveManager(1);
    }

    // Keep the skill boosting while it lasts, then start the cooldown
    IEnumerator ManagerBoosting()
    {
        // Counts maintainRemaining down once per second; maintain 30 gives 30 ticks before the
        // cooldown begins.
        while (profile.maintainRemaining > 0)
        {
            boostAura.SetActive(true);

            timerLabel.text = Utilities.ConvertTime(profile.maintainRemaining);

            yield return waitForSeconds;

            profile.maintainRemaining--;
        }

        // Boost over: modifiers drop to neutral and, for UpgradeCost, upgrades are rechecked
        // without the reduction.
        mineShaftBoost.Refresh();

        if (profile.skill == Skill.UpgradeCost)
            _Controller.instance.CheckUpdateMineShaft();

        // skillTime now marks the cooldown start, which ManagerAssign relies on while the cooldown
        // is pending.
        profile.cooldownRemaining = profile.cooldown;
        profile.skillTime = DateTime.Now.ToString();

        managerCooldown = StartCoroutine(ManagerCooldown());
    }

    // Assing a manager on Mine Shaft profile
    public void ManagerAssign()
    {  
        targetManager.SetActive(true);
        managerNull.SetActive(false);

        // Each experience level picks a Spine skin by name; the skeleton is then reset to its
        // setup pose after the skin change.
        switch (profile.experience)
        {
            case Experience.Junior:

                targetManager.GetComponentInChildren<SkeletonAnimator>().skeleton.SetSkin("manager3");
                break;

            case Experience.Senior:

                targetManager.GetComponentInChildren<SkeletonAnimator>().skeleton.SetSkin("manager2");
                break;

            case Experience.Executive:

                targetManager.GetComponentInChildren<SkeletonAnimator>().skeleton.SetSkin("manager1");
                break;
        }

        targetManager.GetComponentInChildren<SkeletonAnimator>().skeleton.SetToSetupPose();

        skillSprite.sprite = _Manager.instance.GetSkillSprite(profile.skill, true);

        // skillTime holds the start of whichever phase was running, so the offline time is
        // measured within that phase. Example: maintain 30, cooldown 60 and 50 seconds away during
        // a boost give maintainRemaining 0, cooldownRemaining 60 - (50 - 30) = 40, and skillTime
        // moved 30 seconds forward to when the cooldown began.
        if (profile.skillTime != string.Empty)
        {
            int offlineTime = Utilities.GetOfflineTime(profile.skillTime);

            if (profile.cooldownRemaining > 0)
            {
                // Counts from the full cooldown because skillTime is the cooldown start; clamped
                // at zero.
                profile.cooldownRemaining = profile.cooldown - offlineTime;

                if (profile.cooldownRemaining < 0)
                {
                    profile.cooldownRemaining = 0;
                }
            }

            if (profile.maintainRemaining > 0)
            {
                profile.maintainRemaining = profile.maintain - offlineTime;

                if (profile.maintainRemaining < 0)
                {
                    profile.maintainRemaining = 0;
                }

                if (profile.maintainRemaining == 0)
                {
                    profile.cooldownRemaining = Mathf.Max(profile.cooldown - (offlineTime - profile.maintain), 0);
                    profile.skillTime = Convert.ToDateTime(profile.skillTime).AddSeconds(profile.maintain).ToString();
                }
            }
        }
        
        // Resume whichever phase still runs; a resumed boost reapplies its modifiers first because
        // Initialize reset them.
        if (profile.cooldownRemaining > 0) // if the skill has cooldown remaining
        {
            managerCooldown = StartCoroutine(ManagerCooldown());
        }

        else if (profile.maintainRemaining > 0)
        {
            ActiveSkill();
            managerBoosting = StartCoroutine(ManagerBoosting());
        }

        // With neither phase running the skill is ready, so this manager joins the ready count and
        // the boost button shows.
        if (profile.cooldownRemaining == 0 && profile.maintainRemaining == 0)
        {
            _Manager.instance.ActiveManager(1);
        }
        boostButton.SetActive(profile.cooldownRemaining == 0 && profile.maintainRemaining == 0);

        // Assigning a manager starts every idle miner at once.
        StartMining();
    }

    // Unassing a manager on Mine Shaft profile
    public void ManagerUnassign()
    {
        boostAura.SetActive(false);

        // Both coroutines stop so neither keeps counting on a profile about to be detached.
        if (managerCooldown != null)
            StopCoroutine(managerCooldown);

        if (managerBoosting != null)
            StopCoroutine(managerBoosting);

        // Only a ready skill was added to the ready count, so only that case is removed.
        if (profile.cooldownRemaining == 0 && profile.maintainRemaining == 0)
        {
            _Manager.instance.ActiveManager(-1);
        }

        // Cutting a boost short still costs the full cooldown, starting now, so reassigning cannot
        // resume the unused boost time.
        if (profile.maintainRemaining > 0 && profile.cooldownRemaining == 0)
        {
            profile.cooldownRemaining = profile.cooldown;
            profile.skillTime = DateTime.Now.ToString();
            profile.maintainRemaining = 0;
        }

        mineShaftBoost.Refresh();

        if (profile.skill == Skill.UpgradeCost)
            _Controller.instance.CheckUpdateMineShaft();

        // With profile null, SetCash no longer restarts miners.
        profile = null;
        timerLabel.text = string.Empty;

        managerNull.SetActive(true);

        boostButton.SetActive(false);

        targetManager.SetActive(false);
    }

    // Upgrade
    public void Upgrade(Properties properties)
    {
        // Floor, cash and walkingSpeed keep their current values.
        this.properties.level = properties.level;
        this.properties.miningSpeed = properties.miningSpeed;
        this.properties.workerCapacity = properties.workerCapacity;
        this.properties.totalExtraction = properties.totalExtraction;

        // Compared with the old count before it is overwritten; miners are only added, never
        // removed.
        if (properties.miners > this.properties.miners)
            SetMiners(properties.miners);

        this.properties.miners = properties.miners;

        levelLabel.text = "Level\n" + properties.level.ToString(); // Converter o level da mina e apresentar no levelLabel
    }

    // Set some miners that robots that mine gold
    void SetMiners(int miners)
    {
        // Starts at the current count so existing miners stay; each new one sits minerOffset
        // further right, e.g. offset 1.5 puts index 2 at gatheringPoint + 3 on x. Add must precede
        // minerList[i], which indexes the miner just added.
        for (int i = minerList.Count; i < miners; i++)
        {
            Vector3 position = gatheringPoint.position + Vector3.right * i * minerOffset;

            GameObject miner = Instantiate(minerPrefab, position, Quaternion.identity);

            minerList.Add(miner.GetComponent<_Miner>());

            miner.transform.parent = mineShaftGroup;

            minerList[i].Initialize(this);

            IdleMiner();
        }
    }

    // can Upgrade mine shaft
    public void CanUpgrade(bool value, int level)
    {
        // Arrows light by level thresholds: above 0, above 9, and 50 or more; a level of 10 lights
        // the first two.
        levelUpArrows[0].SetActive(level > 0);
        levelUpArrows[1].SetActive(level > 9);
        levelUpArrows[2].SetActive(level >= 50);
    }

    // Set mine shaft cash and your label cash
    public void SetCash(double cash)
    {
        // cash is a delta added to the total, so a negative value withdraws; only a positive
        // deposit with a manager and an idle miner restarts mining.
        properties.cash += cash;
        cashLabel.text = Utilities.ConvertCash(properties.cash);

        if(cash > 0)
        {
            if (profile != null && idleMiner > 0)
            {
                StartMining();
            }

        }
    }

    // miners on idle mode
    public void IdleMiner()
    {
        // The appoint button unlocks once every miner has reported idle, so it stays locked while
        // any miner is still working.
        idleMiner++;

        if (idleMiner == minerList.Count)
        {
            appointButton.Interactable(true);
        }
    }

    // Start the mining
    public void StartMining()
    {
        // Resets the idle count and locks the button before miners report idle again; miners
        // already working are skipped.
        idleMiner = 0;
        appointButton.Interactable(false);

        for (int i = 0; i < minerList.Count; i++)
        {
            if(minerList[i].IsIdle)
                minerList[i].StartMining();
        }
    }

    /// <summary>
    /// Queues the pour or empty clip behind whatever is playing instead of cutting it off.
    /// </summary>
    public void CrateAnimation(bool value)
    {
        if(value)
            crateAnimation.PlayQueued("Crate Pour");

        else
            crateAnimation.PlayQueued("Crate Null");
    }
}

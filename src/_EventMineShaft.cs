/*
 * Runs one mine shaft floor in the event. Initialize spawns miners along the gathering point,
 * fills the cash, floor and level labels, and wires the level and manager buttons. An assigned
 * manager's skill moves through a boost phase and then a cooldown phase. Each phase is driven by a
 * one-second coroutine that counts down a field on the Profile, and each stamps skillTime when it
 * starts. ManagerAssign rebuilds both counters from the elapsed time before resuming. IdleMiner
 * enables the appoint button once its count reaches the number of miners, and StartMining or a
 * cash increase sends idle miners out again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Spine.Unity;
using System;

public class _EventMineShaft : MonoBehaviour
{
    /// <summary>
    /// Per-floor stats passed in through Property and Upgrade. Because this is a struct, reading
    /// Property returns a copy, so changes must be written back through the setter or Upgrade.
    /// </summary>
    [System.Serializable]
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

    /// <summary>
    /// Bonus from the active manager skill, read elsewhere through Boosts. Refresh gives the
    /// neutral state (upgradeCost 0, both speeds 1), and ActiveSkill overwrites one field with
    /// profile.effective.
    /// </summary>
    [System.Serializable]
    public struct MineShaftBoost
    {
        public int upgradeCost;      // Upgrade Cost
        public int miningSpeed;      // Mining Speed
        public int walkingSpeed;     // Walking Speed 

        //Clear all boost
        public void Refresh()
        {
            upgradeCost = 0;
            miningSpeed = 1;
            walkingSpeed = 1;
        }
    }

    /// <summary>
    /// Number of idle reports since the last StartMining, which resets it to zero.
    /// </summary>
    private int                      idleMiner;
    private Profile                  profile;
    private Properties               properties;
    /// <summary>
    /// Handles for the running cooldown or boost coroutine, kept so ManagerUnassign can stop
    /// whichever phase is active.
    /// </summary>
    private Coroutine                managerCooldown;
    private Coroutine                managerBoosting;

    private List<_EventMiner>        minerList;

    private MineShaftBoost           mineShaftBoost;
    /// <summary>
    /// One-second wait shared by both timer coroutines and created once in Initialize, so each loop
    /// pass counts down one second.
    /// </summary>
    private WaitForSeconds           waitForSeconds;

    /// <summary>
    /// Horizontal spacing of spawned miners: miner i starts at the gathering point plus i times
    /// this value along x.
    /// </summary>
    [SerializeField] float           minerOffset = 0f;

    [SerializeField] GUIButton       levelButton = null;
    [SerializeField] GUIButton       managerButton = null;
    [SerializeField] GUIButton       appointButton = null;
    [SerializeField] GameObject      boostAura = null;
    [SerializeField] GameObject      managerNull = null;
    [SerializeField] GameObject      minerPrefab = null;
    [SerializeField] GameObject      boostButton = null;
    [SerializeField] GameObject      targetManager = null;
    [SerializeField] Transform       mineShaftGroup = null;
    [SerializeField] Transform       gatheringPoint = null;      // The start position to collect iron ore
    [SerializeField] Transform       exploitedPoint = null;      // Exploited iron ore positions
    [SerializeField] Animation       crateAnimation = null;
    [SerializeField] SpriteRenderer  skillSprite = null;
    [SerializeField] TextMeshPro     cashLabel = null;
    [SerializeField] TextMeshPro     levelLabel = null;
    [SerializeField] TextMeshPro     timerLabel = null;
    [SerializeField] TextMeshPro     floorLabel = null;
    [SerializeField] GameObject[]    levelUpArrows = null;

    /// <summary>
    /// Returns a copy of the struct, so callers can read the current boost values but cannot change
    /// them through it.
    /// </summary>
    public MineShaftBoost Boosts { get { return mineShaftBoost; } } 
    public Vector3 GatheringPoint { get { return gatheringPoint.position; } }
    public Vector3 ExploitedPoint { get { return exploitedPoint.position; } }
    public Profile Profiles { get { return profile; }  set { profile = value; } }
    public Properties Property { get { return properties; } set { properties = value; } }
    /// <summary>
    /// Signed x gap between the two points; it is positive when the exploited point lies to the
    /// right of the gathering point.
    /// </summary>
    public float Distance { get { return exploitedPoint.position.x - gatheringPoint.position.x; } }

    /// <summary>
    /// Property, and Profiles if a manager is present, must be set before this runs. It spawns
    /// properties.miners miners and shows the boost button only when profile is not null.
    /// </summary>
    public void Initialize()
    {
        minerList = new List<_EventMiner>();

        SetMiners(properties.miners);

        cashLabel.text = Utilities.ConvertCash(properties.cash);
        // Floor is zero-based in the data, so floor 0 is shown as 1.
        floorLabel.text = (properties.floor + 1).ToString();
        levelLabel.text = "Level\n" + properties.level.ToString();

        levelButton.onClicked.AddListener(() => { _Events.instance.MineShaftPropertiesDisplay(this); Sound.instance.Play("Popup"); });
        managerButton.onClicked.AddListener(() => { _EventManager.instance.ManagerPropertiesDisplay(this); Sound.instance.Play("Popup"); });

        // Starts with no boost; a skill still running is applied again later by ManagerAssign.
        mineShaftBoost.Refresh();

        boostButton.SetActive(profile != null);
        waitForSeconds = new WaitForSeconds(1f);
    }

    // When mine-skill is activated 
    private void ActiveSkill()
    {
        // Copies profile.effective into the boost field that matches the skill; skills not listed
        // here, such as LoadingSpeed, leave the boost unchanged. UpgradeCost also asks _Events to
        // recheck mine shaft upgrades.
        switch (profile.skill)
        {
            case Skill.UpgradeCost: mineShaftBoost.upgradeCost = profile.effective; _Events.instance.CheckUpdateMineShaft(); break;
            case Skill.MiningSpeed: mineShaftBoost.miningSpeed = profile.effective; break;
            case Skill.WalkingSpeed: mineShaftBoost.walkingSpeed = profile.effective; break;
        }
    }

    // When manager-skill is activated
    public void ManagerSkill()
    {
        // The button stays hidden through boost and cooldown; ManagerCooldown shows it again at
        // the end.
        boostButton.SetActive(false);

        // Balances the ActiveManager(1) call made when the skill became ready; ManagerCooldown
        // makes the matching +1 call once the cooldown ends.
        _EventManager.instance.ActiveManager(-1);

        profile.maintainRemaining = profile.maintain;
        // skillTime marks the start of the current phase, and ManagerAssign measures elapsed time
        // from it.
        profile.skillTime = System.DateTime.Now.ToString();

        ActiveSkill();

        managerBoosting = StartCoroutine(ManagerBoosting());

        Sound.instance.Play("Boost");
    }

    // Manager-skill cooldown
    private IEnumerator ManagerCooldown()
    {
        boostAura.SetActive(false);

        // Shows the time left, waits one second, then decrements. The guard keeps the value from
        // going below zero if it changed while waiting.
        while (profile.cooldownRemaining > 0)
        {
            timerLabel.text = Utilities.ConvertTime(profile.cooldownRemaining);
            yield return waitForSeconds;

            if (profile.cooldownRemaining > 0) profile.cooldownRemaining--;
        }

        // Cooldown is over and the skill is ready again, so the button returns and
        // ActiveManager(1) is called.
        boostButton.SetActive(true);
        timerLabel.text = string.Empty;
        _EventManager.instance.ActiveManager(1);
    }

    // Manager-skill boosting
    private IEnumerator ManagerBoosting()
    {
        boostAura.SetActive(true);

        // Counts the boost down one second per pass, showing the time left before each wait.
        while (profile.maintainRemaining > 0)
        {
            timerLabel.text = Utilities.ConvertTime(profile.maintainRemaining);
            yield return waitForSeconds;

            profile.maintainRemaining--;
        }

        // The boost has ended: values return to neutral, the upgrade cost is rechecked for
        // UpgradeCost skills, and a full cooldown starts with skillTime stamped now.
        mineShaftBoost.Refresh();

        if (profile.skill == Skill.UpgradeCost) _Events.instance.CheckUpdateMineShaft();

        profile.cooldownRemaining = profile.cooldown;
        profile.skillTime = System.DateTime.Now.ToString();
        managerCooldown = StartCoroutine(ManagerCooldown());
    }

    /// <summary>
    /// Shows the assigned manager's skin and skill sprite, then resumes its skill timers. The time
    /// elapsed since skillTime is subtracted from whichever phase was still running, and then the
    /// matching coroutine is started or the manager is marked ready. Assigning a manager also sends
    /// idle miners out to work.
    /// </summary>
    public void ManagerAssign()
    {
        targetManager.SetActive(true);
        managerNull.SetActive(false);
        // Experience picks the skin: Junior uses manager3, Senior manager2 and Executive manager1.
        // SetToSetupPose then applies it.
        switch (profile.experience)
        { 
            case Experience.Junior: targetManager.GetComponentInChildren<SkeletonAnimator>().skeleton.SetSkin("manager3"); break;
            case Experience.Senior: targetManager.GetComponentInChildren<SkeletonAnimator>().skeleton.SetSkin("manager2"); break;
            case Experience.Executive: targetManager.GetComponentInChildren<SkeletonAnimator>().skeleton.SetSkin("manager1"); break;
        }
        targetManager.GetComponentInChildren<SkeletonAnimator>().skeleton.SetToSetupPose();

        skillSprite.sprite = _EventManager.instance.GetSkillSprite(profile.skill, true);

        if (profile.skillTime != string.Empty)
        {
            // time is used as the seconds elapsed since skillTime, the start of the current phase.
            int time = Utilities.GetOfflineTime(profile.skillTime);

            if (profile.cooldownRemaining > 0)
            {
                // The cooldown is recomputed from its full length and clamped at zero.
                profile.cooldownRemaining = profile.cooldown - time;

                if (profile.cooldownRemaining < 0) profile.cooldownRemaining = 0;    
            }

            if (profile.maintainRemaining > 0)
            {
                profile.maintainRemaining = profile.maintain - time;

                if (profile.maintainRemaining < 0) profile.maintainRemaining = 0;

                // The boost ran out during the gap. The leftover time is charged to the cooldown,
                // and skillTime moves forward by maintain so it marks the start of the cooldown.
                // Example: maintain 30, cooldown 60 and time 50 give 60 - (50 - 30) = 40 seconds
                // of cooldown.
                if (profile.maintainRemaining == 0)
                {
                    profile.cooldownRemaining = Mathf.Max(profile.cooldown - (time - profile.maintain), 0);
                    profile.skillTime = Convert.ToDateTime(profile.skillTime).AddSeconds(profile.maintain).ToString();
                }
            }
        }

        // Cooldown takes priority. Otherwise a boost that is still running is applied again before
        // its coroutine resumes.
        if (profile.cooldownRemaining > 0)
        {
            managerCooldown = StartCoroutine(ManagerCooldown());
        }
        else if (profile.maintainRemaining > 0)
        {
            ActiveSkill();

            managerBoosting = StartCoroutine(ManagerBoosting());
        }

        // A ready manager is counted with +1 and gets the boost button; ManagerUnassign makes the
        // matching -1 call.
        if (profile.cooldownRemaining == 0 && profile.maintainRemaining == 0)
        {
            _EventManager.instance.ActiveManager(1);
        }
        boostButton.SetActive(profile.cooldownRemaining == 0 && profile.maintainRemaining == 0);

        StartMining();
    }

    /// <summary>
    /// Stops both timers and detaches the manager. A ready manager is uncounted. A manager removed
    /// mid-boost loses the rest of it and starts a full cooldown from now, so assigning it again
    /// begins in cooldown. Boosts return to neutral before profile is cleared.
    /// </summary>
    public void ManagerUnassign()
    {
        boostAura.SetActive(false);

        if (managerCooldown != null) StopCoroutine(managerCooldown);
        if (managerBoosting != null) StopCoroutine(managerBoosting);

        if (profile.cooldownRemaining == 0 && profile.maintainRemaining == 0) _EventManager.instance.ActiveManager(-1);

        if (profile.maintainRemaining > 0 && profile.cooldownRemaining == 0)
        {
            profile.cooldownRemaining = profile.cooldown;
            profile.skillTime = System.DateTime.Now.ToString();
            profile.maintainRemaining = 0;
        }

        mineShaftBoost.Refresh();

        if (profile.skill == Skill.UpgradeCost) _Events.instance.CheckUpdateMineShaft();

        profile = null;

        timerLabel.text = string.Empty;

        managerNull.SetActive(true);
        boostButton.SetActive(false);
        targetManager.SetActive(false);
    }

    /// <summary>
    /// Takes the level and rates from the given stats but keeps this shaft's cash and floor. New
    /// miners are spawned only when the count grows.
    /// </summary>
    public void Upgrade(Properties properties)
    {
        this.properties.level            = properties.level;
        this.properties.miningSpeed      = properties.miningSpeed;
        this.properties.workerCapacity   = properties.workerCapacity;
        this.properties.totalExtraction  = properties.totalExtraction;

        if(properties.miners > this.properties.miners) SetMiners(properties.miners);

        this.properties.miners = properties.miners;      

        levelLabel.text = "Level\n" + properties.level.ToString();
    }

    /// <summary>
    /// Spawns miners from the current list size up to the target, so repeated calls add only the
    /// difference. Example: with 2 existing, a target of 4 and an offset of 0.5, new miners land
    /// 1.0 and 1.5 right of the gathering point. Each new miner counts as idle at once.
    /// </summary>
    private void SetMiners(int miners)
    {
        for (int i = minerList.Count; i < miners; i++)
        {
            Vector3 position = gatheringPoint.position + (Vector3.right * i * minerOffset);
            GameObject miner = Instantiate(minerPrefab, position, Quaternion.identity);
            minerList.Add(miner.GetComponent<_EventMiner>());
            miner.transform.parent = mineShaftGroup;

            minerList[i].Initialize(this);
            IdleMiner();
        }
    }

    /// <summary>
    /// Shows up to three arrows by level: one above 0, two at 10 or more, three at 50 or more. For
    /// example, level 12 lights the first two.
    /// </summary>
    public void CanUpgrade(bool value, int level)
    {
        levelUpArrows[0].SetActive(level > 0);
        levelUpArrows[1].SetActive(level > 9);
        levelUpArrows[2].SetActive(level >= 50);
    }

    /// <summary>
    /// Adds the amount, which may be negative. Only an increase, with a manager present and at
    /// least one idle miner, restarts mining.
    /// </summary>
    public void SetCash(double cash)
    {
        properties.cash += cash;
        cashLabel.text = Utilities.ConvertCash(properties.cash);

        if (cash > 0 && profile != null && idleMiner > 0) StartMining();
    }

    /// <summary>
    /// Also called by SetMiners for each new miner. When the count equals the number of miners, the
    /// appoint button becomes usable.
    /// </summary>
    public void IdleMiner()
    {
        idleMiner++;

        if (idleMiner == minerList.Count) appointButton.Interactable(true);
    }

    /// <summary>
    /// Resets the idle count before starting miners, so each must report idle again before the
    /// appoint button returns. Only miners whose IsIdle is true are started.
    /// </summary>
    public void StartMining()
    {
        idleMiner = 0;
        appointButton.Interactable(false);

        for (int i = 0; i < minerList.Count; i++) if (minerList[i].IsIdle) minerList[i].StartMining();
    }

    public void CrateAnimation(bool value)
    {
        // PlayQueued waits for the current clip to finish, so pour and empty clips play in order
        // instead of cutting each other off.
        crateAnimation.PlayQueued(value ? "Crate Pour" : "Crate Null");
    }
}

/*
 * Runs the warehouse stage of the game. It spawns a row of box carriers and lets the appoint
 * button send them out. Each payment given to Cash goes to the controller, scaled by the global
 * boost. An assigned manager profile makes idle boxes restart on every payment and owns a timed
 * skill: using it sets one boost value, one coroutine counts the boost down each second, then a
 * second coroutine counts the cooldown down before the skill is ready again. Initialize must run
 * before Upgrade, because it creates the box list and the one-second wait that both timers share.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Spine.Unity;
using TMPro;
using UnityEngine;

public class _Warehouse : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; the last warehouse to wake overwrites it.
    /// </summary>
    public static _Warehouse instance;

    /// <summary>
    /// Values a manager skill raises while it is active. Refresh puts them back to neutral: 0 for
    /// the upgrade cost and 1 for the others.
    /// </summary>
    [Serializable]
    public struct WarehouseBoost
    {
        public int upgradeCost;
        public int conveyorSpeed;
        public int loadExpansion;
        public int loadingSpeed;

        public void Refresh()
        {
            upgradeCost = 0;
            conveyorSpeed = 1;
            loadExpansion = 1;
            loadingSpeed = 1;
        }
    }

    [Serializable]
    public struct Properties
    {
        public int level;
        public int box;
        public double loadPerBox;
        public double loadingSpeed;
        public float conveyorSpeed;
        public double totalTransportation;
    }

    /// <summary>
    /// Counts the boxes reported idle since the last StartTransport; each box SetBoxes creates
    /// counts as idle at once. The appoint button becomes interactable only when this equals
    /// boxList.Count.
    /// </summary>
    private int idleBox;

    private Profile profile;
    private Properties properties;
    private WarehouseBoost warehouseBoost;
    private List<_Box> boxList;

    /// <summary>
    /// Handles are kept so ManagerUnassign can stop whichever timer is running.
    /// </summary>
    private Coroutine managerCooldown;
    private Coroutine managerBoosting;
    /// <summary>
    /// Every loop of both timer coroutines yields this one shared wait, so it must exist before a
    /// timer starts.
    /// </summary>
    private WaitForSeconds waitForSeconds;

    [SerializeField] private _Elevator elevator;

    [SerializeField] private float boxOffset;

    [SerializeField] private GUIButton levelButton;
    [SerializeField] private GUIButton managerButton;
    [SerializeField] private GUIButton appointButton;

    [SerializeField] private GameObject boostAura;
    [SerializeField] private GameObject managerNull;
    [SerializeField] private GameObject boxPrefab;
    [SerializeField] private GameObject boostButton;
    [SerializeField] private GameObject targetManager;

    [SerializeField] private Transform boxGroup;
    [SerializeField] private Transform gatheringPoint;
    [SerializeField] private Transform exploitedPoint;

    [SerializeField] private SpriteRenderer skillSprite;

    [SerializeField] private TextMeshPro levelLabel;
    [SerializeField] private TextMeshPro timerLabel;

    [SerializeField] private GameObject[] levelUpArrows;

    /// <summary>
    /// Returns a copy, since WarehouseBoost is a struct, so changes made to it do not reach this
    /// warehouse.
    /// </summary>
    public WarehouseBoost Boosts { get { return warehouseBoost; } }
    public Profile Profiles { get { return profile; } set { profile = value; } }
    public Properties Property { get { return properties; } set { properties = value; } }

    public Vector3 GatheringPoint { get { return gatheringPoint.position; } }
    public Vector3 ExploitedPoint { get { return exploitedPoint.position; } }
    public float Distance { get { return Vector3.Distance(gatheringPoint.position, exploitedPoint.position); } }

    private void Awake()
    {
        instance = this;
    }

    public void Initialize()
    {
        // SetBoxes appends to this list, so the list must exist first.
        boxList = new List<_Box>();

        SetBoxes(properties.box);

        levelLabel.text = "Level\n" + properties.level.ToString();

        levelButton.onClicked.AddListener(() => { _Controller.instance.WarehousePropertiesDisplay(); Sound.instance.Play("Popup"); });
        managerButton.onClicked.AddListener(() => { _Manager.instance.ManagerPropertiesDisplay(this); Sound.instance.Play("Popup"); });
        appointButton.onClicked.AddListener(StartTransport);

        warehouseBoost.Refresh();

        // The boost button shows only when a manager profile is already set.
        boostButton.SetActive(profile != null);

        waitForSeconds = new WaitForSeconds(1);
    }

    private void SetBoxes(int box)
    {
        // Adds boxes from the current count up to the target and never removes any, so a smaller
        // box value leaves the row as it is. Box i sits i*boxOffset to the right of
        // gatheringPoint: with boxOffset 0.5, going from 0 to 3 boxes places them at 0, 0.5 and 1.
        for (int i = boxList.Count; i < box; i++)
        {
            GameObject item = Instantiate(boxPrefab, gatheringPoint.position + Vector3.right * i * boxOffset, Quaternion.identity);

            boxList.Add(item.GetComponent<_Box>());

            item.transform.parent = boxGroup;

            // Index i is the box just added, because the list held exactly i items before the Add.
            boxList[i].Initialize(elevator, this);

            // A new box starts idle; if every older box is idle too, this call re-enables the
            // appoint button.
            IdleBox();
        }
    }

    public void IdleBox()
    {
        idleBox++;

        if (idleBox == boxList.Count)
        {
            appointButton.Interactable(true);
        }
    }

    public void StartTransport()
    {
        // The count restarts at zero. Boxes that are not idle are skipped and are not counted
        // again until IdleBox is called for them.
        idleBox = 0;
        appointButton.Interactable(false);

        for (int i = 0; i < boxList.Count; i++)
        {
            if (boxList[i].IsIdle)
                boxList[i].StartTransport();
        }
    }

    public void Cash(double cash)
    {
        // Scales the payment by the global boost before passing it on: 100 with BoostEffective 2
        // passes 200.
        _Controller.instance.SetCash(cash * _Boost.instance.BoostEffective);

        // With a manager assigned, idle boxes go out again at once, so transport continues without
        // the appoint button.
        if (profile != null && idleBox > 0)
        {
            StartTransport();
        }
    }

    public void Upgrade(Properties properties)
    {
        this.properties = properties;

        SetBoxes(properties.box);

        levelLabel.text = "Level\n" + properties.level.ToString();
    }

    /// <summary>
    /// Only level chooses the arrows: 0 or less shows none, 1 to 9 one, 10 to 49 two, 50 and above
    /// all three.
    /// </summary>
    public void CanUpgrade(bool value, int level)
    {
        levelUpArrows[0].SetActive(level > 0);
        levelUpArrows[1].SetActive(level > 9);
        levelUpArrows[2].SetActive(level >= 50);
    }

    /// <summary>
    /// Writes profile.effective into the one boost field that matches the skill; any other skill
    /// value changes nothing. For UpgradeCost it also runs CheckUpdateWarehouse so the controller
    /// sees the new value.
    /// </summary>
    private void ActiveSkill()
    {
        switch (profile.skill)
        {
            case Skill.WalkingSpeed:
                warehouseBoost.conveyorSpeed = profile.effective;
                break;

            case Skill.LoadingSpeed:
                warehouseBoost.loadingSpeed = profile.effective;
                break;

            case Skill.LoadExpansion:
                warehouseBoost.loadExpansion = profile.effective;
                break;

            case Skill.UpgradeCost:
                warehouseBoost.upgradeCost = profile.effective;
                _Controller.instance.CheckUpdateWarehouse();
                break;
        }
    }

    /// <summary>
    /// Uses the manager's skill and needs profile to be set. The skillTime stamped here is what
    /// ManagerAssign later measures offline time from.
    /// </summary>
    public void ManagerSkill()
    {
        boostButton.SetActive(false);

        // The ActiveManager calls balance: -1 when the skill is used or a ready manager is
        // unassigned, +1 when the skill becomes ready again.
        _Manager.instance.ActiveManager(-1);

        profile.maintainRemaining = profile.maintain;
        profile.skillTime = DateTime.Now.ToString();

        ActiveSkill();

        managerBoosting = StartCoroutine(ManagerBoosting());

        Sound.instance.Play("Boost");
    }

    /// <summary>
    /// The label shows the value before each one-second wait, so a cooldown of 3 shows 3, 2 and 1,
    /// then ends after about three seconds. The check before the decrement keeps the count from
    /// going below zero if it is set to 0 during a wait.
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

        _Manager.instance.ActiveManager(1);
    }

    /// <summary>
    /// If maintainRemaining is already 0, the loop is skipped and the cooldown starts at once.
    /// Ending the boost restores neutral values, starts the full cooldown and stamps skillTime
    /// again, so offline time is then measured from the start of the cooldown.
    /// </summary>
    private IEnumerator ManagerBoosting()
    {
        while (profile.maintainRemaining > 0)
        {
            boostAura.SetActive(true);

            timerLabel.text = Utilities.ConvertTime(profile.maintainRemaining);

            yield return waitForSeconds;

            profile.maintainRemaining--;
        }

        warehouseBoost.Refresh();

        if (profile.skill == Skill.UpgradeCost)
            _Controller.instance.CheckUpdateWarehouse();

        profile.cooldownRemaining = profile.cooldown;
        profile.skillTime = DateTime.Now.ToString();

        managerCooldown = StartCoroutine(ManagerCooldown());
    }

    public void ManagerAssign()
    {
        targetManager.SetActive(true);
        managerNull.SetActive(false);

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

        // Catch-up for time away, treated as seconds since skillTime. Example: maintain 60,
        // cooldown 300, 100 seconds away during a boost. maintainRemaining becomes 0, the 40
        // seconds past the boost come off the cooldown to leave 260, and skillTime moves forward
        // 60 seconds to when the cooldown began.
        int offlineTime = Utilities.GetOfflineTime(profile.skillTime);

        // A running cooldown is recounted from its full length, since skillTime marks its start.
        if (profile.cooldownRemaining > 0)
            profile.cooldownRemaining = Mathf.Max(profile.cooldown - offlineTime, 0);

        if (profile.maintainRemaining > 0)
        {
            profile.maintainRemaining = Mathf.Max(profile.maintain - offlineTime, 0);

            if (profile.maintainRemaining == 0)
            {
                profile.cooldownRemaining = Mathf.Max(profile.cooldown - (offlineTime - profile.maintain), 0);
                profile.skillTime = Convert.ToDateTime(profile.skillTime).AddSeconds(profile.maintain).ToString();
            }
        }

        // Resumes whichever phase is still running. A manager with neither phase running is ready,
        // so it is counted with +1 and its boost button shows.
        if (profile.cooldownRemaining > 0)
        {
            managerCooldown = StartCoroutine(ManagerCooldown());
        }
        else if (profile.maintainRemaining > 0)
        {
            // The countdown alone does not set the boost values, so they are applied again before
            // it resumes.
            ActiveSkill();
            managerBoosting = StartCoroutine(ManagerBoosting());
        }
        else
        {
            _Manager.instance.ActiveManager(1);
        }

        boostButton.SetActive(profile.cooldownRemaining == 0 && profile.maintainRemaining == 0);

        // Sends idle boxes out right away; from then on Cash keeps restarting them.
        StartTransport();
    }

    public void ManagerUnassign()
    {
        boostAura.SetActive(false);

        if (managerCooldown != null)
            StopCoroutine(managerCooldown);

        if (managerBoosting != null)
            StopCoroutine(managerBoosting);

        if (profile.cooldownRemaining == 0 && profile.maintainRemaining == 0)
        {
            _Manager.instance.ActiveManager(-1);
        }

        // A boost cut short by unassigning is ended: its remaining time is dropped and the full
        // cooldown starts now.
        if (profile.maintainRemaining > 0 && profile.cooldownRemaining == 0)
        {
            profile.cooldownRemaining = profile.cooldown;
            profile.skillTime = DateTime.Now.ToString();
            profile.maintainRemaining = 0;
        }

        // Boosts return to neutral, and an UpgradeCost skill triggers the controller recheck, as
        // when a boost ends normally.
        warehouseBoost.Refresh();

        if (profile.skill == Skill.UpgradeCost)
            _Controller.instance.CheckUpdateWarehouse();

        profile = null;
        timerLabel.text = string.Empty;

        managerNull.SetActive(true);
        boostButton.SetActive(false);
        targetManager.SetActive(false);
    }
}

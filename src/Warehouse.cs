/*
 * Runs the warehouse: spawns transporters, counts the idle ones to enable the appoint button, and
 * applies its manager's skill. Upgrade copies in new properties, spawns extra transporters when
 * the count grows, and restarts transport if a manager is assigned. A skill runs as two coroutines
 * in turn: ManagerBoosting counts maintainRemaining down once per second while the boost applies,
 * then ManagerCooldown counts cooldownRemaining. ManagerAssign resumes both from the saved
 * skillTime after time spent offline, and ManagerUnassign stops them and clears the boosts.
 * Transporters read Property, Boosts and Profiles on every trip.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Spine.Unity;

public class Warehouse : MonoBehaviour
{
    [Serializable]
    public struct Properties
    {
        public int level;
        public int transporter;
        public double loadPerTransporter;
        public double loadingSpeed;
        public double totalTransportation;
        public float walkingSpeed;
    }

    [Serializable]
    public struct WarehouseBoost
    {
        public int upgradeCost;
        public int loadingSpeed;
        public int walkingSpeed;
        public int loadExpansion;

        /// <summary>
        /// Neutral values, 0 for the cost cut and 1 for each multiplier, so transporter formulas
        /// are unchanged while no skill runs.
        /// </summary>
        public void Refresh()
        {
            upgradeCost = 0;
            loadingSpeed = 1;
            walkingSpeed = 1;
            loadExpansion = 1;
        }
    }

    public static Warehouse instance;

    /// <summary>
    /// Transporters that have reported idle; the appoint button turns on when this reaches the list
    /// count.
    /// </summary>
    private int idleTransporter;
    private Profile profile;
    private Properties properties;
    private WarehouseBoost warehouseBoost;
    private List<Transporter> transporterList;
    private Coroutine managerCooldown, managerBoosting;
    private WaitForSeconds waitForSeconds;

    [SerializeField]
    private float transporterOffset;

    [SerializeField]
    private Elevator elevator;

    [SerializeField]
    private GUIButton levelButton, managerButton, appointButton;

    [SerializeField]
    private GameObject boostAura, managerNull, boostButton, targetManager, transporterPrefab;

    [SerializeField]
    private Transform gatheringPoint, exploitedPoint;

    [SerializeField]
    private SpriteRenderer skillSprite;

    [SerializeField]
    private TextMeshPro levelLabel, timerLabel;

    [SerializeField]
    private GameObject[] levelUpArrows;

    public WarehouseBoost Boosts
    {
        get { return warehouseBoost; }
    }

    public Vector3 GatheringPoint
    {
        get { return gatheringPoint.position; }
    }

    public Vector3 ExploitedPoint
    {
        get { return exploitedPoint.position; }
    }

    public Profile Profiles
    {
        get { return profile; }
        set { profile = value; }
    }

    public Properties Property
    {
        get { return properties; }
        set { properties = value; }
    }

    private void Awake()
    {
        instance = this;
    }

    public void Initialize()
    {
        transporterList = new List<Transporter>();
        warehouseBoost.Refresh();
        // One cached one-second wait shared by both timer coroutines.
        waitForSeconds = new WaitForSeconds(1);

        // transporterList must exist first; each new transporter also reports idle, so the button
        // turns on once all are spawned.
        SetTransporters(properties.transporter);
        levelLabel.text = "Level\n" + properties.level;

        levelButton.onClicked.AddListener(() =>
        {
            Controller.instance.WarehousePropertyDisplay();
            Sound.instance.Play("Popup");
        });

        managerButton.onClicked.AddListener(() =>
        {
            Manager.instance.ManagerPropertyDisplay(this);
            Sound.instance.Play("Popup");
        });

        appointButton.onClicked.AddListener(StartTransport);
        // The boost button only shows when a manager is assigned.
        boostButton.SetActive(profile != null);
    }

    private void SetTransporters(int transporters)
    {
        // Starts at the current count, so only missing transporters are made; going from 3 to 5
        // spawns indices 3 and 4, each placed i * transporterOffset right of the gathering point.
        for (var i = transporterList.Count; i < transporters; i++)
        {
            var position = gatheringPoint.position + Vector3.right * (i * transporterOffset);
            var transporter = Instantiate(transporterPrefab, position, Quaternion.identity);
            transporter.transform.parent = transform;
            transporterList.Add(transporter.GetComponent<Transporter>());
            // The transporter's spawn spot becomes its resting position.
            transporterList[i].Initialize(this, elevator);
            IdleTransporter();
        }
    }

    public void Upgrade(Properties properties)
    {
        this.properties.level = properties.level;
        this.properties.loadPerTransporter = properties.loadPerTransporter;
        this.properties.loadingSpeed = properties.loadingSpeed;
        this.properties.walkingSpeed = properties.walkingSpeed;
        this.properties.totalTransportation = properties.totalTransportation;

        // Compared before the old count is overwritten; a lower count never removes transporters.
        if (properties.transporter > this.properties.transporter)
            SetTransporters(properties.transporter);

        this.properties.transporter = properties.transporter;
        levelLabel.text = "Level\n" + properties.level;

        // StartTransport only starts idle transporters, so busy ones finish their current loop.
        if (profile != null)
            StartTransport();
    }

    public void CanUpgrade(bool value, int level)
    {
        // The arrows stack by level: above 0 shows the first, above 9 the second, 50 or more the
        // third.
        levelUpArrows[0].SetActive(level > 0);
        levelUpArrows[1].SetActive(level > 9);
        levelUpArrows[2].SetActive(level >= 50);
    }

    public void IdleTransporter()
    {
        idleTransporter++;

        // Uses == rather than >=, so the button turns on once, on the report that completes the
        // set.
        if (idleTransporter == transporterList.Count)
            appointButton.Interactable(true);
    }

    public void StartTransport()
    {
        // Transporters still busy keep running and call IdleTransporter when their loop ends,
        // raising the count again.
        idleTransporter = 0;
        appointButton.Interactable(false);

        for (var i = 0; i < transporterList.Count; i++)
        {
            if (transporterList[i].IsIdle)
                transporterList[i].StartTransport();
        }
    }

    private void ActiveSkill()
    {
        // Expert managers take effective from Manager before it is applied.
        if (profile.experience == Experience.Expert)
            profile.effective = Manager.instance.GetSuperManagerEffective(profile.skill);

        // Skills without a case here set no boost; InstantCashToWarehousePerSeconds is paid in
        // ManagerBoosting instead.
        switch (profile.skill)
        {
            case Skill.UpgradeCost:
                warehouseBoost.upgradeCost = profile.effective;
                // Controller is asked to recheck the warehouse after the upgrade cost cut changes.
                Controller.instance.CheckUpdateWarehouse();
                break;
            case Skill.LoadingSpeed:
                warehouseBoost.loadingSpeed = profile.effective;
                break;
            case Skill.WalkingSpeed:
                warehouseBoost.walkingSpeed = profile.effective;
                break;
            case Skill.LoadExpansion:
                warehouseBoost.loadExpansion = profile.effective;
                break;
            case Skill.WalkingSpeedAndLoadingSpeed:
                warehouseBoost.walkingSpeed = profile.effective;
                warehouseBoost.loadingSpeed = profile.effective;
                break;
        }
    }

    public void ManagerSkill()
    {
        boostButton.SetActive(false);
        // Passes -1 to ActiveManager; the matching +1 comes when ManagerCooldown ends.
        Manager.instance.ActiveManager(-1);
        ActiveSkill();

        // Run time grows by managerBoostTime percent, truncated: maintain 60 with 25 gives 60 + 15
        // = 75 seconds.
        profile.maintainRemaining = profile.maintain + (int)(profile.maintain * SkillBuilder.instance.Property.managerBoostTime / 100);
        // The start time is saved as text so that ManagerAssign can work out the time spent
        // offline.
        profile.skillTime = DateTime.Now.ToString();
        managerBoosting = StartCoroutine(ManagerBoosting());

        Sound.instance.Play("Boost");
    }

    private IEnumerator ManagerBoosting()
    {
        boostAura.SetActive(true);

        while (profile.maintainRemaining > 0)
        {
            timerLabel.text = Utilities.ConvertTime(profile.maintainRemaining);
            // Each pass is one second, so both timers count in whole seconds.
            yield return waitForSeconds;
            profile.maintainRemaining--;

            // Pays total transportation times effective each tick, e.g. 200 at effective 3 adds
            // 600 per second.
            if (profile.skill == Skill.InstantCashToWarehousePerSeconds)
                Controller.instance.SetCash(properties.totalTransportation * profile.effective);
        }

        // The boost ends before the cooldown starts, and skillTime is reset so that offline
        // catch-up measures the cooldown from here.
        warehouseBoost.Refresh();
        if (profile.skill == Skill.UpgradeCost)
            Controller.instance.CheckUpdateWarehouse();

        profile.cooldownRemaining = profile.cooldown;
        profile.skillTime = DateTime.Now.ToString();
        managerCooldown = StartCoroutine(ManagerCooldown());
    }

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

    public void ManagerAssign()
    {
        targetManager.SetActive(true);
        managerNull.SetActive(false);

        var skeleton = targetManager.GetComponentInChildren<SkeletonAnimator>().skeleton;
        // Non-expert skins are named by rank number; Expert keeps the skeleton's current skin.
        if (profile.experience != Experience.Expert)
            skeleton.SetSkin("manager" + (int)profile.experience);
        skeleton.SetToSetupPose();

        skillSprite.sprite = Manager.instance.GetSkillSprite(profile.skill, true, profile.experience == Experience.Expert);

        if (profile.skillTime != string.Empty)
        {
            // Seconds since skillTime, which marks the start of the boost or of the cooldown.
            var offlineTime = Utilities.GetOfflineTime(profile.skillTime);

            // Cooldown resumes at cooldown minus time offline, not below 0; e.g. 300 after 120
            // seconds offline leaves 180.
            if (profile.cooldownRemaining > 0)
                profile.cooldownRemaining = Mathf.Max(profile.cooldown - offlineTime, 0);

            if (profile.maintainRemaining > 0)
            {
                // The same boosted run time formula as ManagerSkill.
                var maintain = profile.maintain + (int)(profile.maintain * SkillBuilder.instance.Property.managerBoostTime / 100);
                profile.maintainRemaining = Mathf.Max(maintain - offlineTime, 0);

                if (profile.maintainRemaining == 0)
                {
                    // If the boost ran out offline, the rest of the offline time counts against
                    // the cooldown: maintain 75, cooldown 300 and 100 seconds offline leave 275.
                    // skillTime then moves to the boost's end.
                    profile.cooldownRemaining = Mathf.Max(profile.cooldown - (offlineTime - maintain), 0);
                    profile.skillTime = Convert.ToDateTime(profile.skillTime).AddSeconds(maintain).ToString();
                }
            }
        }

        // Cooldown comes first; a boost still running reapplies its skill before its coroutine
        // resumes.
        if (profile.cooldownRemaining > 0)
            managerCooldown = StartCoroutine(ManagerCooldown());
        else if (profile.maintainRemaining > 0)
        {
            ActiveSkill();
            managerBoosting = StartCoroutine(ManagerBoosting());
        }

        // Only a ready manager is counted active, the same case in which ManagerUnassign passes
        // -1.
        if (profile.cooldownRemaining == 0 && profile.maintainRemaining == 0)
            Manager.instance.ActiveManager(1);

        boostButton.SetActive(profile.cooldownRemaining == 0 && profile.maintainRemaining == 0);

        // With the profile set, the transporter loops keep repeating until ManagerUnassign clears
        // it.
        StartTransport();
    }

    public void ManagerUnassign()
    {
        boostAura.SetActive(false);

        if (managerCooldown != null)
            StopCoroutine(managerCooldown);

        if (managerBoosting != null)
            StopCoroutine(managerBoosting);

        // Undoes the active count only when the manager was counted as ready.
        if (profile.cooldownRemaining == 0 && profile.maintainRemaining == 0)
            Manager.instance.ActiveManager(-1);

        // A boost cut short by unassigning starts the full cooldown now, so reassigning cannot
        // skip it.
        if (profile.maintainRemaining > 0 && profile.cooldownRemaining == 0)
        {
            profile.cooldownRemaining = profile.cooldown;
            profile.skillTime = DateTime.Now.ToString();
            profile.maintainRemaining = 0;
        }

        warehouseBoost.Refresh();
        if (profile.skill == Skill.UpgradeCost)
            Controller.instance.CheckUpdateWarehouse();

        // A null profile also ends each transporter loop after its current trip, since Transporter
        // checks Profiles.
        profile = null;

        timerLabel.text = string.Empty;
        managerNull.SetActive(true);
        boostButton.SetActive(false);
        targetManager.SetActive(false);
    }
}

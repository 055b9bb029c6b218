/*
 * Runs the event warehouse. It spawns transporter objects, and each one runs a coroutine that
 * walks to the elevator's pickup point, takes cash from the elevator, walks back and credits that
 * cash to the event total, scaled by the global boost. A hired manager keeps these trips looping
 * and can fire a timed skill. The skill changes the shared warehouseBoost multipliers, and the
 * boost and cooldown countdowns are stored in the profile so they can resume after the game was
 * closed. Property must be set before Initialize, which builds the transporter list that every
 * other member uses.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class _EventWarehouse : MonoBehaviour
{
    public static _EventWarehouse instance;

    [System.Serializable]
    public struct Properties
    {
        public int level;
        public int transporter;

        public double loadingSpeed;
        public double loadPerTransporter;
        public double totalTransportation;
        public float walkingSpeed;
    }

    [System.Serializable]
    public struct WarehouseBoost
    {
        public int upgradeCost;
        public int loadingSpeed;
        public int walkingSpeed;
        public int loadExpansion;

        /// <summary>
        /// Returns every boost to neutral: 0 for the upgrade-cost discount and 1 for each
        /// multiplier.
        /// </summary>
        public void Refresh()
        {
            upgradeCost = 0;
            loadingSpeed = 1;
            walkingSpeed = 1;
            loadExpansion = 1;
        }
    }

    private Profile                  profile;
    private Properties               properties;
    private Coroutine                managerCooldown;
    private Coroutine                managerBoosting;
    private WarehouseBoost           warehouseBoost;
    private WaitForSeconds           waitForSeconds;
    private List<Transform>          transporters;
    /// <summary>
    /// Transporters whose Transport coroutine is running. It guards against starting a second
    /// coroutine for the same transporter and decides when the appoint button comes back.
    /// </summary>
    private List<Transform>          working = new List<Transform>();

    [SerializeField] float           transporterOffset = 0f;

    [SerializeField] GUIButton       levelButton = null;
    [SerializeField] GUIButton       managerButton = null;
    [SerializeField] GUIButton       appointButton = null;
    [SerializeField] GameObject      boostAura = null;
    [SerializeField] GameObject      managerNull = null;
    [SerializeField] GameObject      boostButton = null;
    [SerializeField] GameObject      targetManager = null;
    [SerializeField] GameObject      transporterPrefab = null;
    [SerializeField] Transform       warehouseGroup = null;
    [SerializeField] Transform       gatheringPoint = null;      // Where the transporters unload, at the warehouse
    [SerializeField] Transform       exploitedPoint = null;      // Where they load the elevator's cash
    [SerializeField] SpriteRenderer  skillSprite = null;
    [SerializeField] TextMeshPro     levelLabel = null;
    [SerializeField] TextMeshPro     timerLabel = null;
    [SerializeField] GameObject[]    levelUpArrows = null;

    public WarehouseBoost Boosts { get { return warehouseBoost; } }
    public Vector3 GatheringPoint { get { return gatheringPoint.position; } }
    public Vector3 ExploitedPoint { get { return exploitedPoint.position; } }
    public Profile Profiles { get { return profile; } set { profile = value; } }
    public Properties Property { get { return properties; } set { properties = value; } }
    /// <summary>
    /// Horizontal gap between the unload and pickup points; it is positive when the gathering point
    /// lies to the right.
    /// </summary>
    public float Distance { get { return gatheringPoint.position.x - exploitedPoint.position.x; } }

    private void Awake()
    {
        instance = this;
    }

    public void Initialize()
    {
        // Created here rather than at declaration, so SetTransporters below and every later call
        // rely on Initialize having run.
        transporters = new List<Transform>();

        SetTransporters(properties.transporter);

        levelLabel.text = "Level\n" + properties.level.ToString();

        // Each call adds these listeners again.
        levelButton.onClicked.AddListener(() => { _Events.instance.WarehousePropertiesDisplay(); Sound.instance.Play("Popup"); });
        managerButton.onClicked.AddListener(() => { _EventManager.instance.ManagerPropertiesDisplay(this); Sound.instance.Play("Popup"); });
        appointButton.onClicked.AddListener(StartTransport);

        warehouseBoost.Refresh();

        // The boost button is only shown if a manager profile was set before this call.
        boostButton.SetActive(profile != null);
        waitForSeconds = new WaitForSeconds(1f);
    }

    public void Upgrade(Properties properties)
    {
        this.properties.level               = properties.level;
        this.properties.loadingSpeed        = properties.loadingSpeed;
        this.properties.walkingSpeed        = properties.walkingSpeed;
        this.properties.loadPerTransporter  = properties.loadPerTransporter;
        this.properties.totalTransportation = properties.totalTransportation;

        // Transporters are only ever added: a lower count keeps the existing objects.
        if (properties.transporter > this.properties.transporter) SetTransporters(properties.transporter);

        this.properties.transporter = properties.transporter;

        levelLabel.text = "Level\n" + properties.level.ToString();
    }

    private void SetTransporters(int count)
    {
        // Spawns only the missing indexes. Going from 2 to 4 creates indexes 2 and 3, each offset
        // i * transporterOffset to the right of the gathering point.
        for (int i = transporters.Count; i < count; i++)
        {
            GameObject transporter = Instantiate(transporterPrefab, gatheringPoint.position + (Vector3.right * i * transporterOffset), Quaternion.identity);
            transporter.transform.parent = warehouseGroup;
            transporters.Add(transporter.transform);

            // If any transporter is already working, a new one joins the trips at once instead of
            // waiting for StartTransport.
            if (working.Count > 0) StartCoroutine(Transport(transporter.transform));
        }
    }

    public void CanUpgrade(bool value, int level)
    {
        // The arrows light at 1, 10 and 50 for the level value passed in, so 12 shows the first
        // two.
        levelUpArrows[0].SetActive(level > 0);
        levelUpArrows[1].SetActive(level > 9);
        levelUpArrows[2].SetActive(level >= 50);
    }

    public void StartTransport()
    {
        appointButton.Interactable(false);

        // Only idle transporters get a coroutine, so repeated calls never double a transporter's
        // trips.
        for (int i = 0; i < transporters.Count; i++)
            if (!working.Contains(transporters[i])) StartCoroutine(Transport(transporters[i]));
    }

    private IEnumerator Walking(Transform transporter, float x)
    {
        // Only x changes; the transporter keeps its row's y and z.
        Vector3 target = new Vector3(x, transporter.position.y, transporter.position.z);

        do
        {
            // Speed is read every frame, so a boost that starts or ends mid-walk takes effect
            // immediately. MoveTowards lands exactly on the target, which ends the loop.
            transporter.position = Vector3.MoveTowards(transporter.position, target, Time.deltaTime * properties.walkingSpeed * warehouseBoost.walkingSpeed);
            yield return null;
        } while (transporter.position != target);
    }

    // To the elevator, load its cash, back to the warehouse, unload and pay it
    private IEnumerator Transport(Transform transporter)
    {
        working.Add(transporter);
        // The x where the trip starts becomes its return point, so each transporter keeps its own
        // spaced slot.
        float restingPosition = transporter.position.x;

        do
        {
            yield return Walking(transporter, exploitedPoint.position.x);

            // Takes at most loadPerTransporter * loadExpansion, or less if the elevator holds
            // less. With 100 per load, expansion 2 and 150 in the elevator, it takes 150.
            double taken = Math.Min(_EventElevator.instance.Property.cash, properties.loadPerTransporter * warehouseBoost.loadExpansion);

            if (taken > 0)
            {
                // The elevator's cash is reduced before the wait, so transporters arriving
                // meanwhile only see what is left.
                _EventElevator.instance.SetCash(-taken);
                // Loading takes taken / (loadingSpeed * boost): 150 at speed 50 with boost 1 waits
                // 3 seconds. An empty trip waits nothing.
                yield return new WaitForSeconds((float)(taken / (properties.loadingSpeed * warehouseBoost.loadingSpeed)));
            }

            yield return Walking(transporter, restingPosition);

            if (taken > 0)
            {
                yield return new WaitForSeconds((float)(taken / (properties.loadingSpeed * warehouseBoost.loadingSpeed)));
                // Cash reaches the event total only after the unloading wait, multiplied by the
                // global boost.
                _Events.instance.SetCash(taken * _EventBoost.instance.BoostEffective);
            }
        } while (profile != null);

        working.Remove(transporter);

        // The appoint button is enabled again only when the last working transporter stops.
        if (working.Count == 0) appointButton.Interactable(true);
    }

    private void ActiveSkill()
    {
        switch (profile.skill)
        {
            // Setting the upgrade discount changes prices, so the warehouse upgrade check is rerun
            // at once; the other skills only change multipliers.
            case Skill.UpgradeCost: warehouseBoost.upgradeCost = profile.effective; _Events.instance.CheckUpdateWarehouse(); break;
            case Skill.LoadingSpeed: warehouseBoost.loadingSpeed = profile.effective; break;
            case Skill.WalkingSpeed: warehouseBoost.walkingSpeed = profile.effective; break;
            case Skill.LoadExpansion: warehouseBoost.loadExpansion = profile.effective; break;
        }
    }

    public void ManagerSkill()
    {
        boostButton.SetActive(false);

        // The manager leaves the ready count while its skill runs and returns to it when the
        // cooldown ends.
        _EventManager.instance.ActiveManager(-1);

        profile.maintainRemaining = profile.maintain;
        // The timestamp marks the start of the boost phase, and ManagerAssign measures offline
        // time from it.
        profile.skillTime = System.DateTime.Now.ToString();

        ActiveSkill();

        managerBoosting = StartCoroutine(ManagerBoosting());

        Sound.instance.Play("Boost");
    }

    private IEnumerator ManagerCooldown()
    {
        boostAura.SetActive(false);

        while (profile.cooldownRemaining > 0)
        {
            timerLabel.text = Utilities.ConvertTime(profile.cooldownRemaining);
            yield return waitForSeconds;

            // The guard keeps the countdown from going below zero if the value was changed during
            // the wait.
            if (profile.cooldownRemaining > 0) profile.cooldownRemaining--;
        }

        boostButton.SetActive(true);
        timerLabel.text = string.Empty;
        _EventManager.instance.ActiveManager(1);
    }

    private IEnumerator ManagerBoosting()
    {
        boostAura.SetActive(true);

        while (profile.maintainRemaining > 0)
        {
            timerLabel.text = Utilities.ConvertTime(profile.maintainRemaining);
            yield return waitForSeconds;

            profile.maintainRemaining--;
        }

        // Ending the boost resets every multiplier, and prices are rechecked only when the
        // discount was the active skill.
        warehouseBoost.Refresh();

        if (profile.skill == Skill.UpgradeCost) _Events.instance.CheckUpdateWarehouse();

        profile.cooldownRemaining = profile.cooldown;
        // The timestamp now marks the start of the cooldown.
        profile.skillTime = System.DateTime.Now.ToString();
        managerCooldown = StartCoroutine(ManagerCooldown());
    }

    public void ManagerAssign()
    {
        targetManager.SetActive(true);
        managerNull.SetActive(false);

        skillSprite.sprite = _EventManager.instance.GetSkillSprite(profile.skill, true);

        // Catches up on time spent offline since the phase recorded in skillTime began. Both
        // remaining values are recomputed from their full lengths, because skillTime always marks
        // the start of the current phase.
        if (profile.skillTime != string.Empty)
        {
            int time = Utilities.GetOfflineTime(profile.skillTime);

            if (profile.cooldownRemaining > 0) profile.cooldownRemaining = Mathf.Max(profile.cooldown - time, 0);
            if (profile.maintainRemaining > 0)
            {
                profile.maintainRemaining = Mathf.Max(profile.maintain - time, 0);

                if (profile.maintainRemaining == 0)
                {
                    // If the boost ran out offline, the cooldown has already been running for time
                    // - maintain seconds: maintain 60, cooldown 300 and time 100 leave 260.
                    // skillTime moves to the moment the cooldown began.
                    profile.cooldownRemaining = Mathf.Max(profile.cooldown - (time - profile.maintain), 0);
                    profile.skillTime = Convert.ToDateTime(profile.skillTime).AddSeconds(profile.maintain).ToString();
                }
            }
        }

        // A cooldown takes priority over a boost; a boost that is still left is reapplied before
        // its countdown resumes.
        if (profile.cooldownRemaining > 0)
        {
            managerCooldown = StartCoroutine(ManagerCooldown());
        }
        else if (profile.maintainRemaining > 0)
        {
            ActiveSkill();

            managerBoosting = StartCoroutine(ManagerBoosting());
        }

        // A manager with neither timer running is ready, so it joins the ready count and its boost
        // button is shown.
        if (profile.cooldownRemaining == 0 && profile.maintainRemaining == 0) _EventManager.instance.ActiveManager(1);

        boostButton.SetActive(profile.cooldownRemaining == 0 && profile.maintainRemaining == 0);

        StartTransport();
    }

    public void ManagerUnassign()
    {
        boostAura.SetActive(false);

        if (managerCooldown != null) StopCoroutine(managerCooldown);
        if (managerBoosting != null) StopCoroutine(managerBoosting);

        // Only a ready manager was counted, so only then is it removed from the count.
        if (profile.cooldownRemaining == 0 && profile.maintainRemaining == 0) _EventManager.instance.ActiveManager(-1);

        // A boost that was running turns into a full cooldown starting now, so unassigning cannot
        // reset the timers.
        if (profile.maintainRemaining > 0 && profile.cooldownRemaining == 0)
        {
            profile.cooldownRemaining = profile.cooldown;
            profile.skillTime = System.DateTime.Now.ToString();
            profile.maintainRemaining = 0;
        }

        warehouseBoost.Refresh();

        if (profile.skill == Skill.UpgradeCost) _Events.instance.CheckUpdateWarehouse();

        // Setting profile to null is what makes the Transport loops stop after their current trip.
        profile = null;

        timerLabel.text = string.Empty;

        managerNull.SetActive(true);
        boostButton.SetActive(false);
        targetManager.SetActive(false);
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using Spine.Unity;
using TMPro;
using UnityEngine;

/// <summary>
/// Elevator for the main mine. It carries cash from the mine shafts up to its own storage and
/// applies a manager's timed skill boost.
/// </summary>
public class _Elevator : MonoBehaviour
{
    public static _Elevator instance;

    /// <summary>
    /// Boost multipliers that apply only while a manager skill runs. Refresh sets the speeds and
    /// expansion to 1, which leaves the properties they multiply unchanged, and sets upgradeCost to
    /// 0.
    /// </summary>
    [Serializable]
    public struct ElevatorBoost
    {
        public int upgradeCost;
        public int loadingSpeed;
        public int movementSpeed;
        public int loadExpansion;

        public void Refresh()
        {
            upgradeCost = 0;
            loadingSpeed = 1;
            movementSpeed = 1;
            loadExpansion = 1;
        }
    }

    [Serializable]
    public struct Properties
    {
        public int level;
        public double load;
        public double loadingSpeed;
        public float movementSpeed;
        public double totalTransportation;
        public double cash;
    }

    private bool isIdle = true;
    private float mineShaftOffset;
    private double loaded;

    private Profile profile;
    private Properties properties;
    private ElevatorBoost elevatorBoost;
    private List<_MineShaft> mineShafts;

    private Vector3 restingPosition;
    private Coroutine managerCooldown;
    private Coroutine managerBoosting;
    private WaitForSeconds waitForSeconds;

    [SerializeField] private GUIButton levelButton;
    [SerializeField] private GUIButton managerButton;
    [SerializeField] private GUIButton appointButton;

    [SerializeField] private GameObject boostAura;
    [SerializeField] private GameObject managerNull;
    [SerializeField] private GameObject boostButton;
    [SerializeField] private GameObject targetManager;

    [SerializeField] private Transform cabin;
    [SerializeField] private Transform cable;

    [SerializeField] private Animation storageAnimation;
    [SerializeField] private SpriteRenderer skillSprite;

    [SerializeField] private TextMeshPro cashLabel;
    [SerializeField] private TextMeshPro loadLabel;
    [SerializeField] private TextMeshPro levelLabel;
    [SerializeField] private TextMeshPro timerLabel;

    [SerializeField] private GameObject[] levelUpArrows;

    public ElevatorBoost Boosts { get { return elevatorBoost; } }
    public Profile Profiles { get { return profile; } set { profile = value; } }
    public Properties Property { get { return properties; } set { properties = value; } }
    public List<_MineShaft> MineShafts { get { return mineShafts; } set { mineShafts = value; } }

    private void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Must run after MineShafts is set, because the cable length is the offset times the shaft
    /// count. For example, an offset of 2.5 with 4 shafts gives a y scale of 10.
    /// </summary>
    public void Initialize(float mineShaftOffset)
    {
        this.mineShaftOffset = mineShaftOffset;
        restingPosition = cabin.position;
        cable.localScale = new Vector3(cable.localScale.x, mineShaftOffset * mineShafts.Count, cable.localScale.z);

        cashLabel.text = Utilities.ConvertCash(properties.cash);
        loadLabel.text = string.Empty;
        levelLabel.text = "Level\n" + properties.level.ToString();

        levelButton.onClicked.AddListener(() => { _Controller.instance.ElevatorPropertiesDisplay(); Sound.instance.Play("Popup"); });
        managerButton.onClicked.AddListener(() => { _Manager.instance.ManagerPropertiesDisplay(this); Sound.instance.Play("Popup"); });
        appointButton.onClicked.AddListener(StartTransport);

        // Without this the struct's multipliers stay 0, so the cabin would never move and the
        // loading waits would divide by zero.
        elevatorBoost.Refresh();

        boostButton.SetActive(profile != null);

        // Cached once and reused by both manager timers, which tick once per second.
        waitForSeconds = new WaitForSeconds(1);
    }

    public void UpdateCable(double totalTransportation)
    {
        properties.totalTransportation = totalTransportation;

        cable.localScale = new Vector3(cable.localScale.x, mineShaftOffset * mineShafts.Count, cable.localScale.z);
    }

    public void StartTransport()
    {
        // Keeps a second Transport coroutine from starting while one is already running.
        if (!isIdle)
            return;

        isIdle = false;
        appointButton.Interactable(false);

        StartCoroutine(Transport());
    }

    /// <summary>
    /// Each cycle visits shafts in list order from index 0 until the cabin is full, returns to the
    /// resting position and unloads. The cycle repeats for as long as a manager is assigned.
    /// </summary>
    private IEnumerator Transport()
    {
        do
        {
            // Capacity is load times loadExpansion. For example, load 100 with a x2 boost holds
            // 200.
            for (int i = 0; i < mineShafts.Count && loaded < properties.load * elevatorBoost.loadExpansion; i++)
            {
                Vector3 floor = new Vector3(restingPosition.x, mineShafts[i].GatheringPoint.y, restingPosition.z);

                // MoveTowards lands exactly on the target, so this loop ends as long as the
                // combined movement speed is above zero.
                while (cabin.position != floor)
                {
                    cabin.position = Vector3.MoveTowards(cabin.position, floor, Time.deltaTime * properties.movementSpeed * elevatorBoost.movementSpeed);
                    yield return null;
                }

                if (mineShafts[i].Property.cash > 0)
                {
                    mineShafts[i].CrateAnimation(true);

                    double space = properties.load * elevatorBoost.loadExpansion - loaded;

                    // The wait is the amount to take divided by the boosted loading speed. For
                    // example, 50 free space, 80 in the shaft and speed 10 gives a 5 second wait.
                    yield return new WaitForSeconds((float)(Math.Min(mineShafts[i].Property.cash, space) / (properties.loadingSpeed * elevatorBoost.loadingSpeed)));

                    // Recomputed after the wait, so cash the shaft gained in the meantime is taken
                    // too, still capped by the free space.
                    double taken = Math.Min(mineShafts[i].Property.cash, space);

                    mineShafts[i].SetCash(-taken);
                    mineShafts[i].CrateAnimation(false);

                    loaded += taken;
                    loadLabel.text = Utilities.ConvertCash(loaded);
                }
            }

            while (cabin.position != restingPosition)
            {
                cabin.position = Vector3.MoveTowards(cabin.position, restingPosition, Time.deltaTime * properties.movementSpeed * elevatorBoost.movementSpeed);
                yield return null;
            }

            // Unloading takes the same time per unit as loading.
            if (loaded > 0)
            {
                yield return new WaitForSeconds((float)(loaded / (properties.loadingSpeed * elevatorBoost.loadingSpeed)));

                SetCash(loaded);

                // loaded is a field, so it must be cleared here or the next cycle would start
                // partly full.
                loaded = 0;
                loadLabel.text = string.Empty;
            }

            // Guarantees at least one frame per cycle, so a managed loop with no shafts cannot
            // spin forever inside one frame.
            yield return null;
        } while (profile != null);

        isIdle = true;
        appointButton.Interactable(true);
    }

    /// <summary>
    /// cash is a delta; a negative value withdraws from storage.
    /// </summary>
    public void SetCash(double cash)
    {
        properties.cash += cash;
        cashLabel.text = Utilities.ConvertCash(properties.cash);
    }

    public void Collect(bool value)
    {
        storageAnimation.PlayQueued(value ? "Storage Pour" : "Storage Null");
    }

    /// <summary>
    /// Copies every property except cash, so stored cash survives an upgrade.
    /// </summary>
    public void Upgrade(Properties properties)
    {
        this.properties.level = properties.level;
        this.properties.load = properties.load;
        this.properties.loadingSpeed = properties.loadingSpeed;
        this.properties.movementSpeed = properties.movementSpeed;
        this.properties.totalTransportation = properties.totalTransportation;

        levelLabel.text = "Level\n" + properties.level.ToString();
    }

    /// <summary>
    /// Shows one arrow from level 1, two from level 10 and three from level 50.
    /// </summary>
    public void CanUpgrade(bool value, int level)
    {
        levelUpArrows[0].SetActive(level > 0);
        levelUpArrows[1].SetActive(level > 9);
        levelUpArrows[2].SetActive(level >= 50);
    }

    /// <summary>
    /// Applies only the boost for the manager's skill. An upgrade-cost boost changes prices, so the
    /// controller rechecks upgrades.
    /// </summary>
    private void ActiveSkill()
    {
        switch (profile.skill)
        {
            case Skill.LoadingSpeed:
                elevatorBoost.loadingSpeed = profile.effective;
                break;

            case Skill.MovementSpeed:
                elevatorBoost.movementSpeed = profile.effective;
                break;

            case Skill.LoadExpansion:
                elevatorBoost.loadExpansion = profile.effective;
                break;

            case Skill.UpgradeCost:
                elevatorBoost.upgradeCost = profile.effective;
                _Controller.instance.CheckUpdateElevator();
                break;
        }
    }

    public void ManagerSkill()
    {
        boostButton.SetActive(false);

        // Lowered here and raised again only when ManagerCooldown ends.
        _Manager.instance.ActiveManager(-1);

        profile.maintainRemaining = profile.maintain;
        // Stamped so the time spent offline can be measured when the manager is assigned again.
        profile.skillTime = DateTime.Now.ToString();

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

            if (profile.cooldownRemaining > 0)
                profile.cooldownRemaining--;
        }

        boostButton.SetActive(true);
        timerLabel.text = string.Empty;

        _Manager.instance.ActiveManager(1);
    }

    private IEnumerator ManagerBoosting()
    {
        while (profile.maintainRemaining > 0)
        {
            boostAura.SetActive(true);

            timerLabel.text = Utilities.ConvertTime(profile.maintainRemaining);

            yield return waitForSeconds;

            profile.maintainRemaining--;
        }

        // When the boost is over, the multipliers return to neutral and the cooldown starts with a
        // fresh timestamp.
        elevatorBoost.Refresh();

        if (profile.skill == Skill.UpgradeCost)
            _Controller.instance.CheckUpdateElevator();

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

        // Seconds since skillTime, used to age the saved timers.
        int offlineTime = Utilities.GetOfflineTime(profile.skillTime);

        // Must run before the maintain block, which may set cooldownRemaining itself and would
        // otherwise be overwritten here.
        if (profile.cooldownRemaining > 0)
            profile.cooldownRemaining = Mathf.Max(profile.cooldown - offlineTime, 0);

        if (profile.maintainRemaining > 0)
        {
            profile.maintainRemaining = Mathf.Max(profile.maintain - offlineTime, 0);

            if (profile.maintainRemaining == 0)
            {
                // If the boost ran out while the player was away, the leftover time counts against
                // the cooldown. For example, maintain 30, cooldown 60 and 50 s away leaves 40 s of
                // cooldown. skillTime then moves to the moment the boost ended.
                profile.cooldownRemaining = Mathf.Max(profile.cooldown - (offlineTime - profile.maintain), 0);
                profile.skillTime = Convert.ToDateTime(profile.skillTime).AddSeconds(profile.maintain).ToString();
            }
        }

        // At most one timer resumes; with neither left, the manager counts as ready.
        if (profile.cooldownRemaining > 0)
        {
            managerCooldown = StartCoroutine(ManagerCooldown());
        }
        else if (profile.maintainRemaining > 0)
        {
            ActiveSkill();
            managerBoosting = StartCoroutine(ManagerBoosting());
        }
        else
        {
            _Manager.instance.ActiveManager(1);
        }

        boostButton.SetActive(profile.cooldownRemaining == 0 && profile.maintainRemaining == 0);

        // An assigned manager keeps the elevator cycling without clicks.
        StartTransport();
    }

    public void ManagerUnassign()
    {
        boostAura.SetActive(false);

        if (managerCooldown != null)
            StopCoroutine(managerCooldown);

        if (managerBoosting != null)
            StopCoroutine(managerBoosting);

        // Undoes the +1 only when the manager was ready.
        if (profile.cooldownRemaining == 0 && profile.maintainRemaining == 0)
        {
            _Manager.instance.ActiveManager(-1);
        }

        // A boost still running becomes a full cooldown starting now, so reassigning cannot resume
        // it.
        if (profile.maintainRemaining > 0 && profile.cooldownRemaining == 0)
        {
            profile.cooldownRemaining = profile.cooldown;
            profile.skillTime = DateTime.Now.ToString();
            profile.maintainRemaining = 0;
        }

        elevatorBoost.Refresh();

        if (profile.skill == Skill.UpgradeCost)
            _Controller.instance.CheckUpdateElevator();

        // With profile null, the Transport loop ends after its current cycle.
        profile = null;
        timerLabel.text = string.Empty;

        managerNull.SetActive(true);
        boostButton.SetActive(false);
        targetManager.SetActive(false);
    }
}

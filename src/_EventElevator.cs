using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

/// <summary>
/// Event-mode elevator. It runs the same collect-and-unload cycle as _Elevator, but the cabin moves
/// through Moving and the load is counted per cycle.
/// </summary>
public class _EventElevator : MonoBehaviour
{
    public static _EventElevator instance;

    [System.Serializable]
    public struct Properties
    {
        public int level;

        public double cash;
        public double load;
        public double loadingSpeed;
        public double totalTransportation;
        public float movementSpeed;
    }

    [System.Serializable]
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

    private bool                     isIdle = true;
    private float                    offset;
    private float                    topPosition;
    private Profile                  profile;
    private Properties               properties;
    private Coroutine                managerCooldown;
    private Coroutine                managerBoosting;
    private ElevatorBoost            elevatorBoost;
    private WaitForSeconds           waitForSeconds;
    private List<_EventMineShaft>    mineShafts;

    [SerializeField] GUIButton       levelButton = null;
    [SerializeField] GUIButton       managerButton = null;
    [SerializeField] GUIButton       appointButton = null;
    [SerializeField] GameObject      boostAura = null;
    [SerializeField] GameObject      managerNull = null;
    [SerializeField] GameObject      boostButton = null;
    [SerializeField] GameObject      targetManager = null;
    [SerializeField] Transform       cabin = null;
    [SerializeField] Transform       cable = null;
    [SerializeField] SpriteRenderer  skillSprite = null;
    [SerializeField] TextMeshPro     cashLabel = null;
    [SerializeField] TextMeshPro     loadLabel = null;
    [SerializeField] TextMeshPro     levelLabel = null;
    [SerializeField] TextMeshPro     timerLabel = null;
    [SerializeField] GameObject[]    levelUpArrows = null;

    public ElevatorBoost Boosts { get { return elevatorBoost; } }
    public Profile Profiles { get { return profile; } set { profile = value; } }
    public Properties Property { get { return properties; } set { properties = value; } }
    public List<_EventMineShaft> MineShafts { get { return mineShafts; } set { mineShafts = value; } }

    private void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Must run after MineShafts is set. It ends with UpdateCable, which starts riding if a manager
    /// is already assigned.
    /// </summary>
    public void Initialize(float offset)
    {
        this.offset = offset;
        topPosition = cabin.position.y;

        // The multipliers must be 1 before any ride, or movement stops and the loading waits
        // divide by zero.
        elevatorBoost.Refresh();
        waitForSeconds = new WaitForSeconds(1f);

        levelButton.onClicked.AddListener(() => { _Events.instance.ElevatorPropertiesDisplay(); Sound.instance.Play("Popup"); });
        managerButton.onClicked.AddListener(() => { _EventManager.instance.ManagerPropertiesDisplay(this); Sound.instance.Play("Popup"); });
        appointButton.onClicked.AddListener(StartRiding);

        cashLabel.text = Utilities.ConvertCash(properties.cash);
        levelLabel.text = "Level\n" + properties.level.ToString();
        boostButton.SetActive(profile != null);

        UpdateCable(properties.totalTransportation);
    }

    public void UpdateCable(double totalTransportation)
    {
        properties.totalTransportation = totalTransportation;
        cable.localScale = new Vector3(cable.localScale.x, offset * mineShafts.Count, cable.localScale.z);

        // Every cable update restarts automatic riding for a managed elevator; StartRiding ignores
        // the call while a ride is running.
        if (profile != null) StartRiding();
    }

    public void Upgrade(Properties properties)
    {
        this.properties.level               = properties.level;
        this.properties.load                = properties.load;
        this.properties.loadingSpeed        = properties.loadingSpeed;
        this.properties.movementSpeed       = properties.movementSpeed;
        this.properties.totalTransportation = properties.totalTransportation;

        levelLabel.text = "Level\n" + properties.level.ToString();
    }

    public void CanUpgrade(bool value, int level)
    {
        levelUpArrows[0].SetActive(level > 0);
        levelUpArrows[1].SetActive(level > 9);
        levelUpArrows[2].SetActive(level >= 50);
    }

    public void SetCash(double cash)
    {
        properties.cash += cash;
        cashLabel.text = Utilities.ConvertCash(properties.cash);
    }

    public void StartRiding()
    {
        // With no shafts there is nothing to collect.
        if (!isIdle || mineShafts.Count == 0) return;

        isIdle = false;
        appointButton.Interactable(false);
        StartCoroutine(Riding());
    }

    /// <summary>
    /// Do-while, so the coroutine always yields at least one frame even when the cabin is already
    /// at y. The x and z stay where the cabin is.
    /// </summary>
    private IEnumerator Moving(float y)
    {
        Vector3 target = new Vector3(cabin.position.x, y, cabin.position.z);

        do
        {
            cabin.position = Vector3.MoveTowards(cabin.position, target, Time.deltaTime * properties.movementSpeed * elevatorBoost.movementSpeed);
            yield return null;
        } while (cabin.position != target);
    }

    // Down the shafts taking each crate's cash up to the load, then up to unload it
    private IEnumerator Riding()
    {
        do
        {
            // Local, so each cycle starts empty.
            double carried = 0;

            for (int i = 0; i < mineShafts.Count && carried < properties.load * elevatorBoost.loadExpansion; i++)
            {
                yield return Moving(mineShafts[i].transform.position.y);

                // For example, load 50 with x2 expansion holds 100. With 70 carried and 40 in the
                // shaft, 30 is taken.
                double taken = Math.Min(mineShafts[i].Property.cash, properties.load * elevatorBoost.loadExpansion - carried);

                // Empty shafts are passed without the crate animation or a wait.
                if (taken <= 0) continue;

                mineShafts[i].CrateAnimation(true);
                // The amount is fixed before the wait, so the wait matches what is taken: 30 at
                // speed 10 takes 3 seconds.
                yield return new WaitForSeconds((float)(taken / (properties.loadingSpeed * elevatorBoost.loadingSpeed)));

                mineShafts[i].SetCash(-taken);
                mineShafts[i].CrateAnimation(false);
                carried += taken;
                loadLabel.text = Utilities.ConvertCash(carried);
            }

            yield return Moving(topPosition);

            if (carried > 0)
            {
                yield return new WaitForSeconds((float)(carried / (properties.loadingSpeed * elevatorBoost.loadingSpeed)));
                SetCash(carried);
            }

            loadLabel.text = string.Empty;
        } while (profile != null);

        isIdle = true;
        appointButton.Interactable(true);
    }

    private void ActiveSkill()
    {
        switch (profile.skill)
        {
            case Skill.UpgradeCost: elevatorBoost.upgradeCost = profile.effective; _Events.instance.CheckUpdateElevator(); break;
            case Skill.LoadingSpeed: elevatorBoost.loadingSpeed = profile.effective; break;
            case Skill.MovementSpeed: elevatorBoost.movementSpeed = profile.effective; break;
            case Skill.LoadExpansion: elevatorBoost.loadExpansion = profile.effective; break;
        }
    }

    public void ManagerSkill()
    {
        boostButton.SetActive(false);

        // Lowered here and raised again at the end of ManagerCooldown.
        _EventManager.instance.ActiveManager(-1);

        profile.maintainRemaining = profile.maintain;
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

            if (profile.cooldownRemaining > 0) profile.cooldownRemaining--;
        }

        boostButton.SetActive(true);
        timerLabel.text = string.Empty;
        _EventManager.instance.ActiveManager(1);
    }

    private IEnumerator ManagerBoosting()
    {
        // Set once, before the countdown.
        boostAura.SetActive(true);

        while (profile.maintainRemaining > 0)
        {
            timerLabel.text = Utilities.ConvertTime(profile.maintainRemaining);
            yield return waitForSeconds;

            profile.maintainRemaining--;
        }

        elevatorBoost.Refresh();

        if (profile.skill == Skill.UpgradeCost) _Events.instance.CheckUpdateElevator();

        profile.cooldownRemaining = profile.cooldown;
        profile.skillTime = System.DateTime.Now.ToString();
        managerCooldown = StartCoroutine(ManagerCooldown());
    }

    public void ManagerAssign()
    {
        targetManager.SetActive(true);
        managerNull.SetActive(false);

        skillSprite.sprite = _EventManager.instance.GetSkillSprite(profile.skill, true);

        // With no stored skill time, the saved remaining values are used unchanged.
        if (profile.skillTime != string.Empty)
        {
            int time = Utilities.GetOfflineTime(profile.skillTime);

            // Must come before the maintain block, which may set cooldownRemaining and would
            // otherwise be overwritten here.
            if (profile.cooldownRemaining > 0) profile.cooldownRemaining = Mathf.Max(profile.cooldown - time, 0);
            if (profile.maintainRemaining > 0)
            {
                profile.maintainRemaining = Mathf.Max(profile.maintain - time, 0);

                if (profile.maintainRemaining == 0)
                {
                    // For example, maintain 30, cooldown 60 and 50 s offline leaves 40 s of
                    // cooldown. skillTime moves to the moment the boost ended.
                    profile.cooldownRemaining = Mathf.Max(profile.cooldown - (time - profile.maintain), 0);
                    profile.skillTime = Convert.ToDateTime(profile.skillTime).AddSeconds(profile.maintain).ToString();
                }
            }
        }

        if (profile.cooldownRemaining > 0)
        {
            managerCooldown = StartCoroutine(ManagerCooldown());
        }
        else if (profile.maintainRemaining > 0)
        {
            ActiveSkill();

            managerBoosting = StartCoroutine(ManagerBoosting());
        }

        // Counts as ready only when neither timer is left.
        if (profile.cooldownRemaining == 0 && profile.maintainRemaining == 0) _EventManager.instance.ActiveManager(1);

        boostButton.SetActive(profile.cooldownRemaining == 0 && profile.maintainRemaining == 0);

        StartRiding();
    }

    public void ManagerUnassign()
    {
        boostAura.SetActive(false);

        if (managerCooldown != null) StopCoroutine(managerCooldown);
        if (managerBoosting != null) StopCoroutine(managerBoosting);

        // Undoes the +1 only when the manager was ready.
        if (profile.cooldownRemaining == 0 && profile.maintainRemaining == 0) _EventManager.instance.ActiveManager(-1);

        // A boost still running becomes a full cooldown starting now, so reassigning cannot resume
        // it.
        if (profile.maintainRemaining > 0 && profile.cooldownRemaining == 0)
        {
            profile.cooldownRemaining = profile.cooldown;
            profile.skillTime = System.DateTime.Now.ToString();
            profile.maintainRemaining = 0;
        }

        elevatorBoost.Refresh();

        if (profile.skill == Skill.UpgradeCost) _Events.instance.CheckUpdateElevator();

        // With profile null, Riding ends after its current cycle.
        profile = null;

        timerLabel.text = string.Empty;

        managerNull.SetActive(true);
        boostButton.SetActive(false);
        targetManager.SetActive(false);
    }
}

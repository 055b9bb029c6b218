/*
 * Moves an elevator cabin down past each mine shaft in turn, taking shaft cash until a load limit
 * is met, then back to the top, where the load is added to the elevator's own cash. One trip runs
 * per StartRiding, and while a manager profile is assigned, Riding repeats until the manager is
 * removed. Once triggered, the manager's skill sets the ElevatorBoost multipliers for a maintain
 * period, and a cooldown follows. The skillTime stamps let ManagerAssign rebuild both timers after
 * time away.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Spine.Unity;

public class Elevator : MonoBehaviour
{
    [Serializable]
    public struct Properties
    {
        public int level;
        public double cash;
        public double load;
        public double loadingSpeed;
        public double totalTransportation;
        public float movementSpeed;
    }

    [Serializable]
    public struct ElevatorBoost
    {
        public int upgradeCost;
        public int loadingSpeed;
        public int movementSpeed;
        public int loadExpansion;

        /// <summary>
        /// These are the neutral values: multipliers of 1 and an upgrade cost boost of 0.
        /// </summary>
        public void Refresh()
        {
            upgradeCost = 0;
            loadingSpeed = 1;
            movementSpeed = 1;
            loadExpansion = 1;
        }
    }

    public static Elevator instance;

    /// <summary>
    /// This is false while a Riding coroutine runs, and StartRiding checks it so that only one runs
    /// at a time.
    /// </summary>
    private bool isIdle = true;
    private float offset;
    private float topPosition;
    private Profile profile;
    private Properties properties;
    private ElevatorBoost elevatorBoost;
    private List<MineShaft> mineShafts;
    private Coroutine managerCooldown, managerBoosting;
    private WaitForSeconds waitForSeconds;

    [SerializeField]
    private GUIButton levelButton, managerButton, appointButton;

    [SerializeField]
    private GameObject boostAura, managerNull, boostButton, targetManager;

    [SerializeField]
    private Transform cabin, cable;

    [SerializeField]
    private SpriteRenderer skillSprite;

    [SerializeField]
    private TextMeshPro cashLabel, loadLabel, levelLabel, timerLabel;

    [SerializeField]
    private GameObject[] levelUpArrows;

    public ElevatorBoost Boosts
    {
        get { return elevatorBoost; }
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

    public List<MineShaft> MineShafts
    {
        get { return mineShafts; }
        set { mineShafts = value; }
    }

    private void Awake()
    {
        instance = this;
    }

    public void Initialize(float offset)
    {
        this.offset = offset;
        // The cabin's current height becomes the top stop, so this must run while the cabin sits
        // at the top.
        topPosition = cabin.position.y;
        elevatorBoost.Refresh();
        waitForSeconds = new WaitForSeconds(1);

        levelButton.onClicked.AddListener(() =>
        {
            Controller.instance.ElevatorPropertyDisplay();
            Sound.instance.Play("Popup");
        });

        managerButton.onClicked.AddListener(() =>
        {
            Manager.instance.ManagerPropertyDisplay(this);
            Sound.instance.Play("Popup");
        });

        appointButton.onClicked.AddListener(StartRiding);

        cashLabel.text = Utilities.ConvertCash(properties.cash);
        levelLabel.text = "Level\n" + properties.level;
        // The cable length is one floor offset per shaft.
        cable.localScale = new Vector3(cable.localScale.x, offset * mineShafts.Count, cable.localScale.z);
        boostButton.SetActive(profile != null);
    }

    public void UpdateCable(int floor, float offset, double totalTransportation)
    {
        properties.totalTransportation = totalTransportation;
        // Floor is zero-based, so floor 2 stretches the cable over three offsets. With a manager,
        // riding restarts, which does nothing if a trip is already under way.
        cable.localScale = new Vector3(cable.localScale.x, offset * (floor + 1), cable.localScale.z);

        if (profile != null)
            StartRiding();
    }

    public void Upgrade(Properties properties)
    {
        // Cash is not copied, so the stored cash survives an upgrade.
        this.properties.level = properties.level;
        this.properties.load = properties.load;
        this.properties.loadingSpeed = properties.loadingSpeed;
        this.properties.movementSpeed = properties.movementSpeed;
        this.properties.totalTransportation = properties.totalTransportation;

        levelLabel.text = "Level\n" + properties.level;
    }

    public void CanUpgrade(bool value, int level)
    {
        // The arrows light by threshold: above 0 the first, above 9 the second and 50 or more the
        // third, so level 12 lights the first two.
        levelUpArrows[0].SetActive(level > 0);
        levelUpArrows[1].SetActive(level > 9);
        levelUpArrows[2].SetActive(level >= 50);
    }

    public void SetCash(double cash)
    {
        // This adds a delta, so a negative value takes cash away.
        properties.cash += cash;
        cashLabel.text = Utilities.ConvertCash(properties.cash);
    }

    public void StartRiding()
    {
        if (!isIdle || mineShafts.Count == 0)
            return;

        isIdle = false;
        appointButton.Interactable(false);
        StartCoroutine(Riding());
    }

    private IEnumerator Moving(float y)
    {
        var target = new Vector3(cabin.position.x, y, cabin.position.z);

        while (cabin.position != target)
        {
            // MoveTowards never overshoots, so the cabin ends exactly on the target and the loop
            // stops. The speed is per second through Time.deltaTime, times the manager boost.
            cabin.position = Vector3.MoveTowards(cabin.position, target,
                Time.deltaTime * properties.movementSpeed * elevatorBoost.movementSpeed);
            yield return null;
        }
    }

    private IEnumerator Riding()
    {
        // Without a manager only one trip is made; with one, trips repeat until ManagerUnassign
        // clears profile, which ends the loop after the current trip.
        do
        {
            // Load and speed are recomputed on each trip, so a changed assistant skin or boost
            // applies from the next trip.
            var skin = Collectible.instance.GetSkinEffective(Collectible.SkinTYPE.Assistant);
            var load = properties.load * elevatorBoost.loadExpansion * skin;
            var loadingSpeed = properties.loadingSpeed * elevatorBoost.loadingSpeed * skin;
            var carried = 0d;

            // Shafts are visited in list order, and the loop stops once the load is full. Example:
            // with load 100 and shafts holding 60 and 80, it takes 60 and then 40, and a third
            // shaft is not visited.
            for (var i = 0; i < mineShafts.Count && carried < load; i++)
            {
                yield return Moving(mineShafts[i].transform.position.y);

                var taken = Math.Min(mineShafts[i].Property.cash, load - carried);
                if (taken <= 0)
                    continue;

                mineShafts[i].CrateAnimation(true);
                // Loading takes taken / loadingSpeed seconds, so 60 at speed 20 waits 3 seconds.
                yield return new WaitForSeconds((float)(taken / loadingSpeed));

                // The amount is taken again after the wait because the shaft's cash may have
                // changed meanwhile.
                taken = Math.Min(mineShafts[i].Property.cash, load - carried);
                mineShafts[i].SetCash(-taken);
                mineShafts[i].CrateAnimation(false);
                carried += taken;
                loadLabel.text = Utilities.ConvertCash(carried);
            }

            yield return Moving(topPosition);
            // Unloading at the top takes as long as loading the full amount would.
            yield return new WaitForSeconds((float)(carried / loadingSpeed));

            SetCash(carried);
            loadLabel.text = string.Empty;
        } while (profile != null);

        isIdle = true;
        appointButton.Interactable(true);
    }

    private void ActiveSkill()
    {
        // Expert managers take their multiplier from Manager rather than from their own profile.
        if (profile.experience == Experience.Expert)
            profile.effective = Manager.instance.GetSuperManagerEffective(profile.skill);

        switch (profile.skill)
        {
            case Skill.UpgradeCost:
                elevatorBoost.upgradeCost = profile.effective;
                Controller.instance.CheckUpdateElevator();
                break;
            case Skill.LoadingSpeed:
                elevatorBoost.loadingSpeed = profile.effective;
                break;
            case Skill.MovementSpeed:
                elevatorBoost.movementSpeed = profile.effective;
                break;
            case Skill.LoadExpansion:
                elevatorBoost.loadExpansion = profile.effective;
                break;
            // Both of these skills raise movement and loading speed together.
            // InstantCashToElevatorPerSeconds sets no boost and is paid out in ManagerBoosting
            // instead.
            case Skill.MovementSpeedAndLoadingSpeed:
            case Skill.MultiplyTotalTransportation:
                elevatorBoost.movementSpeed = profile.effective;
                elevatorBoost.loadingSpeed = profile.effective;
                break;
        }
    }

    public void ManagerSkill()
    {
        boostButton.SetActive(false);
        // ActiveManager gets -1 here and +1 when the cooldown ends, and ManagerAssign and
        // ManagerUnassign give +1 and -1 for a ready manager, so the calls stay balanced.
        Manager.instance.ActiveManager(-1);
        ActiveSkill();

        // Boost time grows by the skill percentage, truncated, so maintain 300 with
        // managerBoostTime 20 gives 360. skillTime marks the start for the offline restore.
        profile.maintainRemaining = profile.maintain + (int)(profile.maintain * SkillBuilder.instance.Property.managerBoostTime / 100);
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
            yield return waitForSeconds;
            profile.maintainRemaining--;

            // This pays the transportation total times the multiplier for every second of the
            // boost.
            if (profile.skill == Skill.InstantCashToElevatorPerSeconds)
                SetCash(properties.totalTransportation * profile.effective);
        }

        // Boosts return to neutral before the cooldown starts, and the cooldown gets its own start
        // stamp.
        elevatorBoost.Refresh();
        if (profile.skill == Skill.UpgradeCost)
            Controller.instance.CheckUpdateElevator();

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
        if (profile.experience != Experience.Expert)
            skeleton.SetSkin("manager" + (int)profile.experience);
        skeleton.SetToSetupPose();

        skillSprite.sprite = Manager.instance.GetSkillSprite(profile.skill, true, profile.experience == Experience.Expert);

        if (profile.skillTime != string.Empty)
        {
            // Timers are restored from the last stamp, so a cooldown becomes the full cooldown
            // less the time away.
            var offlineTime = Utilities.GetOfflineTime(profile.skillTime);

            if (profile.cooldownRemaining > 0)
                profile.cooldownRemaining = Mathf.Max(profile.cooldown - offlineTime, 0);

            if (profile.maintainRemaining > 0)
            {
                var maintain = profile.maintain + (int)(profile.maintain * SkillBuilder.instance.Property.managerBoostTime / 100);
                profile.maintainRemaining = Mathf.Max(maintain - offlineTime, 0);

                // When the boost ran out while away, the rest of the absence counts against the
                // cooldown, and the stamp moves to the moment that cooldown began. Example:
                // maintain 360, cooldown 600 and 500 seconds away give a cooldown of 460 and a
                // stamp 360 seconds later.
                if (profile.maintainRemaining == 0)
                {
                    profile.cooldownRemaining = Mathf.Max(profile.cooldown - (offlineTime - maintain), 0);
                    profile.skillTime = Convert.ToDateTime(profile.skillTime).AddSeconds(maintain).ToString();
                }
            }
        }

        // A cooldown wins over a boost, and a resumed boost has its multipliers applied again.
        if (profile.cooldownRemaining > 0)
            managerCooldown = StartCoroutine(ManagerCooldown());
        else if (profile.maintainRemaining > 0)
        {
            ActiveSkill();
            managerBoosting = StartCoroutine(ManagerBoosting());
        }

        if (profile.cooldownRemaining == 0 && profile.maintainRemaining == 0)
            Manager.instance.ActiveManager(1);

        boostButton.SetActive(profile.cooldownRemaining == 0 && profile.maintainRemaining == 0);

        StartRiding();
    }

    public void ManagerUnassign()
    {
        boostAura.SetActive(false);

        if (managerCooldown != null)
            StopCoroutine(managerCooldown);

        if (managerBoosting != null)
            StopCoroutine(managerBoosting);

        if (profile.cooldownRemaining == 0 && profile.maintainRemaining == 0)
            Manager.instance.ActiveManager(-1);

        // Leaving mid-boost turns the rest into a full cooldown that starts now.
        if (profile.maintainRemaining > 0 && profile.cooldownRemaining == 0)
        {
            profile.cooldownRemaining = profile.cooldown;
            profile.skillTime = DateTime.Now.ToString();
            profile.maintainRemaining = 0;
        }

        elevatorBoost.Refresh();
        if (profile.skill == Skill.UpgradeCost)
            Controller.instance.CheckUpdateElevator();

        profile = null;

        timerLabel.text = string.Empty;
        managerNull.SetActive(true);
        boostButton.SetActive(false);
        targetManager.SetActive(false);
    }
}

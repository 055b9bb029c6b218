/*
 * Holds the game's tuning values as serializable structs grouped by area, so they can all be set
 * on one component: starting cash and storage times, instant cash, boosts, mine shaft, elevator
 * and warehouse growth factors, recruitment rates, super manager levels, mines, floor block
 * unlocks and mission rewards. Nothing here computes with these values; their units and how they
 * combine are decided by the code that reads them.
 */
using System;
using UnityEngine;

public class Setting : MonoBehaviour
{
    [Serializable]
    public struct Configuration
    {
        public double startedCash;
        public float idleCashRate;
        public int minStorageTime;
        public int maxStorageTime;
    }

    [Serializable]
    public struct Cash
    {
        public float instantCashDuration;
        public double instantCashDefault;
    }

    /// <summary>
    /// Inside Setting the names Boost, MineShaft, Elevator and Warehouse refer to these nested
    /// structs, not to the game classes of the same names; from outside, write Setting.Elevator and
    /// so on.
    /// </summary>
    [Serializable]
    public struct Boost
    {
        public int duration;
        public int maxDuration;
        public int effective;
    }

    /// <summary>
    /// Pairs a level with a super cash amount; MineShaft, Elevator and Warehouse each hold an array
    /// of these.
    /// </summary>
    [Serializable]
    public struct NextBoostAtLevel
    {
        public int level;
        public int superCash;
    }

    [Serializable]
    public struct MineShaft
    {
        public float mineShaftOffset;
        public int maxFloor;
        public int barrierUnlockStep;
        public float unlockBarrierFactor;
        public double baseUnlockPrice;
        public float unlockPriceFactor;
        public int minSuperCashUnlock;
        public int maxSuperCashUnlock;
        public float upgradePriceFactor;
        public float upgradeBonusFactor;
        public float workerCapacityFactor;
        public int defaultMiners;
        public float defaultMiningTime;
        public float defaultWalkingSpeed;
        public double baseManagerPrice;
        public float hireManagerFactor;
        public int[] minerBoostAtLevel;
        public NextBoostAtLevel[] nextBoostAtLevel;
    }

    [Serializable]
    public struct Elevator
    {
        public int baseUpgradePrice;
        public float upgradePriceFactor;
        public float loadFactor;
        public float upgradeLoadBonusFactor;
        public float defaultLoadingTime;
        public float defaultMovementSpeed;
        public float movementSpeedFactor;
        public double baseManagerPrice;
        public float hireManagerFactor;
        public NextBoostAtLevel[] nextBoostAtLevel;
    }

    [Serializable]
    public struct Warehouse
    {
        public int baseUpgradePrice;
        public float upgradePriceFactor;
        public float loadFactor;
        public int defaultTransporter;
        public float defaultLoadingTime;
        public float defaultWalkingSpeed;
        public double baseManagerPrice;
        public float hireManagerFactor;
        public int[] transporterBoostAtLevel;
        public NextBoostAtLevel[] nextBoostAtLevel;
    }

    /// <summary>
    /// Pairs a rate with an experience rank; Recruiment holds one array of these and a matching
    /// array of SkillRate.
    /// </summary>
    [Serializable]
    public struct ExperienceRate
    {
        public int rate;
        public Experience experience;
    }

    [Serializable]
    public struct SkillRate
    {
        public int rate;
        public Skill skill;
    }

    /// <summary>
    /// One row per skill and rank with the same cooldown, maintain and effective fields that a
    /// Profile carries.
    /// </summary>
    [Serializable]
    public struct SkillEffective
    {
        public Skill skill;
        public Experience experience;
        public int cooldown;
        public int maintain;
        public int effective;
    }

    [Serializable]
    public struct Recruiment
    {
        public ExperienceRate[] experienceRate;
        public SkillRate[] skillRate;
        public SkillEffective[] skillEffective;
    }

    /// <summary>
    /// Per skill and level; here the run time is called duration, where SkillEffective and Profile
    /// call it maintain.
    /// </summary>
    [Serializable]
    public struct SuperManagerProfile
    {
        public Skill skill;
        public int level;
        public int cooldown;
        public int duration;
        public int effective;
    }

    /// <summary>
    /// Pairs a super manager level with a card count.
    /// </summary>
    [Serializable]
    public struct SuperManagerCard
    {
        public int level;
        public int cards;
    }

    [Serializable]
    public struct SuperManagerConfig
    {
        public int maxLevel;
        public int recruimentRate;
        public SuperManagerCard[] superManagerCard;
        public SuperManagerProfile[] superManagerProfile;
    }

    /// <summary>
    /// Per mine values; the mine array holds one entry each.
    /// </summary>
    [Serializable]
    public struct Mine
    {
        public Mineral mineral;
        public double baseUnlockPrice;
        public float resetPriceFactor;
        public int superCashBonus;
        public float baseMultiplier;
        public float multiplierFactor;
    }

    [Serializable]
    public struct BlockUnlockAtFloor
    {
        public int blockTime;
        public int superCashToUnlock;
        public int processReduceTime;
    }

    [Serializable]
    public struct MissionReward
    {
        public float rewardTime;
        public int superCashBonus;
    }

    /// <summary>
    /// Public fields, so the values come from the serialized component data.
    /// </summary>
    public Configuration configuration;
    public Cash cash;
    public Boost boost;
    public MineShaft mineShaft;
    public Elevator elevator;
    public Warehouse warehouse;
    public Recruiment recruiment;
    public SuperManagerConfig superManagerConfig;
    public Mine[] mine;
    public BlockUnlockAtFloor[] blockUnlockAtFloor;
    public MissionReward[] missionReward;
}

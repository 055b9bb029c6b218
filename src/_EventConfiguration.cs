/*
 * Holds the event's tuning values as inspector-set public fields, grouped into nested serializable
 * structs by subject. Nothing here reads or checks them, so array lengths, ordering and ranges
 * depend entirely on what is entered in the Inspector.
 */
using UnityEngine;

public class _EventConfiguration : MonoBehaviour
{
    [SerializeField] public General general;
    [SerializeField] public Elevator elevator;
    [SerializeField] public MineShaft mineShaft;
    [SerializeField] public Warehouse warehouse;
    [SerializeField] public Recruiment recruiment;
    /// <summary>
    /// Each entry pairs a Skill with an integer rate.
    /// </summary>
    [SerializeField] public SkillRate[] skillRate;
    /// <summary>
    /// Each entry ties a mission type to its reward points, unlock condition and offset.
    /// </summary>
    [SerializeField] public Mission[] mission;
    /// <summary>
    /// Each entry pairs an Experience value with an integer rate.
    /// </summary>
    [SerializeField] public ExperienceRate[] experienceRate;
    /// <summary>
    /// Each entry gives cooldown, maintain and effective values for one Skill and Experience pair.
    /// </summary>
    [SerializeField] public SkillEffective[] skillEffective;
    /// <summary>
    /// Each entry holds a block time and a process reduce time.
    /// </summary>
    [SerializeField] public BlockUnlockAtFloor[] blockUnlockAtFloor;

    [System.Serializable]
    public struct General
    {
        public double startCash;
        public float idleCashRate;
        public int minStorageTime, maxStorageTime;
    }

    [System.Serializable]
    public struct Elevator
    {
        public int maxLevel;
        public int basePrice;
        public float loadingTime, movementSpeed, movementBonus, movementFactor, capacityFactor, upgradeEffective, upgradeCostFactor;
        /// <summary>
        /// The integer arrays inside Elevator, MineShaft and Warehouse can be any length, including
        /// empty.
        /// </summary>
        public int[] speedBoostAtLevel;
    }

    [System.Serializable]
    public struct MineShaft
    {
        public int maxLevel;
        public int basePrice, miners, floorStep, stepFactor;
        public float miningTime, walkingSpeed, capacityFactor, mineShaftOffset, unlockCostFactor, upgradeEffective, upgradeCostFactor;
        public int[] minerBoostAtLevel;
    }

    [System.Serializable]
    public struct Warehouse
    {
        public int maxLevel;
        public int basePrice, box;
        public float loadingTime, conveyorSpeed, capacityFactor, upgradeEffective, upgradeCostFactor;
        public int[] boxBoostAtLevel;
    }

    [System.Serializable]
    public struct Recruiment
    {
        public int elevatorManagerBasePrice, mineShaftManagetBasePrice, warehouseManagerBasePrice;
        public float elevatorManagerPriceFactor, mineShaftManagerPriceFactor, warehouseManagerPriceFactor;
    }

    [System.Serializable]
    public struct SkillRate
    {
        public int rate;
        public Skill skill;
    }

    [System.Serializable]
    public struct Mission
    {
        public MissionTYPE missionTYPE;
        public int missionRewardPoints, missionUnlockCondition, offset;
    }

    [System.Serializable]
    public struct ExperienceRate
    {
        public int rate;
        public Experience experience;
    }

    [System.Serializable]
    public struct SkillEffective
    {
        public int cooldown, maintain, effective;
        public Skill skill;
        public Experience experience;
    }

    [System.Serializable]
    public struct BlockUnlockAtFloor
    {
        public int blockTime;
        public int processReduceTime;
    }
}

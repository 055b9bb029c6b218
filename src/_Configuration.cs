/*
 * Holds the game's tuning values as serializable structs grouped by area, edited on the component
 * in the Unity inspector. Other components read the public fields directly; for example,
 * _Controller takes the starting cash, idle rate, max levels, shaft spacing and mission conditions
 * from here.
 */
using System;
using UnityEngine;

public class _Configuration : MonoBehaviour
{
    [Serializable]
    public struct General
    {
        /// <summary>
        /// Passed to _Controller.SetCash once in Start as the mission's opening balance.
        /// </summary>
        public double startCash;
        /// <summary>
        /// Percentage of the slowest transport rate paid as idle cash: rate 200 with 5 gives
        /// round(200 / 100 * 5) = 10.
        /// </summary>
        public float idleCashRate;
    }

    [Serializable]
    public struct Elevator
    {
        /// <summary>
        /// _Controller clamps an upgrade step to maxLevel - 1 and disables the upgrade button when
        /// level + step would exceed maxLevel.
        /// </summary>
        public int maxLevel;
        public int basePrice;
        public float loadingTime;
        public float movementSpeed;
        public float movementBonus;
        public float movementFactor;
        public float capacityFactor;
        public float upgradeEffective;
        public float upgradeCostFactor;
        public int[] speedBoostAtLevel;
    }

    [Serializable]
    public struct MineShaft
    {
        public int maxLevel;
        public int basePrice;
        public int miners;
        public int floorStep;
        public int stepFactor;
        public float miningTime;
        public float walkingSpeed;
        public float capacityFactor;
        /// <summary>
        /// Vertical spacing of shafts: each new shaft sits this far below the last, and the
        /// elevator's travel distance is this value times the shaft count.
        /// </summary>
        public float mineShaftOffset;
        public float unlockCostFactor;
        public float upgradeEffective;
        public float upgradeCostFactor;
        public int[] minerBoostAtLevel;
    }

    [Serializable]
    public struct Warehouse
    {
        public int maxLevel;
        public int basePrice;
        public int box;
        public float loadingTime;
        public float conveyorSpeed;
        public float capacityFactor;
        public float upgradeEffective;
        public float upgradeCostFactor;
        public int[] boxBoostAtLevel;
    }

    [Serializable]
    public struct Recruiment
    {
        public int elevatorManagerBasePrice;
        public int mineShaftManagetBasePrice;
        public int warehouseManagerBasePrice;

        public float elevatorManagerPriceFactor;
        public float mineShaftManagerPriceFactor;
        public float warehouseManagerPriceFactor;
    }

    [Serializable]
    public struct SkillEffective
    {
        public int cooldown;
        public int maintain;
        public int effective;
        public Skill skill;
        public Experience experience;
    }

    [Serializable]
    public struct SkillRate
    {
        public int rate;
        public Skill skill;
    }

    [Serializable]
    public struct Mission
    {
        public MissionTYPE missionTYPE;
        /// <summary>
        /// Number of shafts that must reach max level to finish the mission; _Controller also hides
        /// barrier groups when it is 10 or 15.
        /// </summary>
        public int unlockMineCondition;
    }

    [Serializable]
    public struct ExperienceRate
    {
        public int rate;
        public Experience experience;
    }

    public General general;
    public Elevator elevator;
    public MineShaft mineShaft;
    public Warehouse warehouse;
    public Recruiment recruiment;
    public SkillRate[] skillRate;
    /// <summary>
    /// _Controller.Start uses the first entry whose missionTYPE matches the saved quest's type.
    /// </summary>
    public Mission[] mission;
    public ExperienceRate[] experienceRate;
    public SkillEffective[] skillEffective;
}

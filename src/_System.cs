/*
 * Turns the serialized main-game configuration into prices and per-level properties for mine
 * shafts, the elevator and the warehouse, plus manager prices and randomly rolled manager
 * profiles. Each property builder computes capacity and speeds and then passes them to
 * GetTotalPerformance for a throughput figure. GetUpgradePrice and GetMaxUpgradeLevel are two
 * views of one geometric cost series. The private helpers choose per-position config arrays and
 * factors, defaulting to the mine shaft. Callers use the static instance, which is only set once
 * Awake has run.
 */
using System;
using UnityEngine;

public class _System : MonoBehaviour
{
    public static _System instance;

    [SerializeField]
    private _Configuration configuration;

    private void Awake()
    {
        instance = this;
    }

    public double GetMineShaftUnlockPrice(int floor)
    {
        // The integer division floor / floorStep makes the stepFactor term rise in steps: with
        // floorStep 10, floors 0 to 9 share one value and floor 10 multiplies the price by
        // stepFactor once more.
        double price = configuration.mineShaft.basePrice * Math.Pow(configuration.mineShaft.unlockCostFactor, floor) * Math.Pow(configuration.mineShaft.stepFactor, floor / configuration.mineShaft.floorStep);

        return Math.Round(price);
    }

    public double GetTotalPerformance(int loop, float distance, float speed, double performance, double capacity)
    {
        // Rate is capacity over cycle time, where a cycle is loop rounds of capacity / performance
        // plus a round trip of 2 * distance / speed. Example: capacity 60, performance 20, loop 2,
        // distance 3, speed 2 gives 60 / (6 + 3) ≈ 6.67, which rounds to 7.
        double totalPerformance = capacity / ((capacity / performance * loop) + (distance * 2) / speed);

        return Math.Round(totalPerformance);
    }

    public _MineShaft.Properties GetMineShaftProperties(float distance, int floor, int level = 1)
    {
        _MineShaft.Properties properties = new _MineShaft.Properties();
        // capacityFactor^(1 - floor): 1 on floor 1, then divided by the factor once per deeper
        // floor. Capacity scales with the unlock price times this value.
        double capacity = configuration.mineShaft.capacityFactor / Math.Pow(configuration.mineShaft.capacityFactor, floor);
        float upgradeBonus = (configuration.mineShaft.upgradeEffective + 100) / 100;

        properties.floor = floor;
        properties.level = level;
        properties.walkingSpeed = configuration.mineShaft.walkingSpeed;
        // Each threshold the level has reached adds one miner.
        properties.miners = configuration.mineShaft.miners + BoostsReached(configuration.mineShaft.minerBoostAtLevel, level);
        // The upgrade term is 1 at level 1 and is multiplied by upgradeBonus for each further
        // level.
        properties.workerCapacity = Math.Round(GetMineShaftUnlockPrice(floor) * capacity * Math.Pow(upgradeBonus, level - 1));
        properties.miningSpeed = Math.Round(properties.workerCapacity / configuration.mineShaft.miningTime);
        properties.totalExtraction = GetTotalPerformance(1, distance, properties.walkingSpeed, properties.miningSpeed, properties.workerCapacity);

        return properties;
    }

    public _Elevator.Properties GetElevatorProperties(float distance, int level = 1)
    {
        _Elevator.Properties properties = new _Elevator.Properties();
        float capacity = (configuration.elevator.capacityFactor + 100) / 100;
        float upgradeBonus = (configuration.elevator.upgradeEffective + 100) / 100;
        float speed = configuration.elevator.movementSpeed;

        properties.level = level;
        properties.load = Math.Round(capacity * configuration.elevator.basePrice * Math.Pow(upgradeBonus, level - 1));
        properties.loadingSpeed = Math.Round(properties.load / configuration.elevator.loadingTime);
        // Level adds movementFactor / 100 of the base speed per level, and each threshold reached
        // in speedBoostAtLevel adds a flat movementBonus. The result is rounded to two decimals.
        properties.movementSpeed = (float)Math.Round(speed + level * (speed * (configuration.elevator.movementFactor / 100)) + BoostsReached(configuration.elevator.speedBoostAtLevel, level) * configuration.elevator.movementBonus, 2);
        properties.totalTransportation = GetTotalPerformance(1, distance, properties.movementSpeed, properties.loadingSpeed, properties.load);

        return properties;
    }

    public _Warehouse.Properties GetWarehouseProperties(float distance, int level = 1)
    {
        _Warehouse.Properties properties = new _Warehouse.Properties();
        float capacity = (configuration.warehouse.capacityFactor + 100) / 100;
        float upgradeBonus = (configuration.warehouse.upgradeEffective + 100) / 100;

        properties.level = level;
        properties.box = configuration.warehouse.box + BoostsReached(configuration.warehouse.boxBoostAtLevel, level);
        properties.loadPerBox = Math.Round(capacity * configuration.warehouse.basePrice * Math.Pow(upgradeBonus, level - 1));
        properties.loadingSpeed = Math.Round(properties.loadPerBox / configuration.warehouse.loadingTime);
        properties.conveyorSpeed = configuration.warehouse.conveyorSpeed;
        // Loop 2 charges loading time at both ends of a box's trip.
        properties.totalTransportation = GetTotalPerformance(2, distance, properties.conveyorSpeed, properties.loadingSpeed, properties.loadPerBox);

        return properties;
    }

    public double GetUpgradePrice(int level, int step, Position position, int floor = 0)
    {
        double basePrice = 0;
        // The factor comes from the position's upgradeCostFactor; any position other than Elevator
        // or Warehouse uses the mine shaft's.
        float factor = (UpgradeCostFactor(position) + 100) / 100;

        switch (position)
        {
            case Position.Elevator:
                basePrice = configuration.elevator.basePrice;
                break;

            case Position.MineShaft:
                basePrice = GetMineShaftUnlockPrice(floor);
                break;

            case Position.Warehouse:
                basePrice = configuration.warehouse.basePrice;
                break;
        }

        // Geometric series from level to level + step - 1: with base 50, factor 2, level 0 and
        // step 3 the cost is 50 * (8 - 1) / 1 = 350, which is 50 + 100 + 200. factor must not
        // equal 1.
        double price = basePrice * ((Math.Pow(factor, level + step) - Math.Pow(factor, level)) / (factor - 1));

        return Math.Round(price);
    }

    public int GetMaxUpgradeLevel(double cash, int level, int reduce, Position position, int floor = 0)
    {
        float factor = (UpgradeCostFactor(position) + 100) / 100;
        double price = GetUpgradePrice(level, 1, position, floor);
        // The percentage discount applies to the one-level price before the inversion below.
        price -= (price / 100) * reduce;

        // Solves p * (factor^step - 1) / (factor - 1) <= cash for step and truncates: factor 2, p
        // 50 and cash 400 give log2(9) ≈ 3.17, so 3 levels costing 350.
        int step = (int)Math.Log(((cash / price) * (factor - 1)) + 1, factor);

        // The cap keeps level + step within maxLevel.
        return Math.Min(step, MaxLevel(position) - level);
    }

    public int GetNextBoostAtLevel(int level, Position position)
    {
        int[] boostAtLevel = BoostAtLevel(position);

        // First threshold greater than level, which is the next boost when the array is ascending;
        // int.MaxValue means none is left.
        for (int i = 0; i < boostAtLevel.Length; i++)
        {
            if (level < boostAtLevel[i])
            {
                return boostAtLevel[i];
            }
        }

        return int.MaxValue;
    }

    public int GetLastBoostAtLevel(int level, Position position)
    {
        int[] boostAtLevel = BoostAtLevel(position);
        int lastLevel = 0;

        // The scan stops at the first unreached threshold, so an ascending array yields the
        // highest one reached, and 0 if none is reached.
        for (int i = 0; i < boostAtLevel.Length && level >= boostAtLevel[i]; i++)
        {
            lastLevel = boostAtLevel[i];
        }

        return lastLevel;
    }

    public double GetManagerPrice(int count, Position position)
    {
        switch (position)
        {
            case Position.Elevator:
                return Math.Round(configuration.recruiment.elevatorManagerBasePrice * Math.Pow(configuration.recruiment.elevatorManagerPriceFactor, count));

            case Position.MineShaft:
                return Math.Round(configuration.recruiment.mineShaftManagetBasePrice * Math.Pow(configuration.recruiment.mineShaftManagerPriceFactor, count));

            case Position.Warehouse:
                return Math.Round(configuration.recruiment.warehouseManagerBasePrice * Math.Pow(configuration.recruiment.warehouseManagerPriceFactor, count));
        }

        // Positions outside the three cases are priced at 0.
        return 0;
    }

    public Profile GetManagerProfile(Position position, double price)
    {
        Profile profile = new Profile();
        int maxWeight = 0;

        profile.position = position;
        profile.price = price;

        for (int i = 0; i < configuration.experienceRate.Length; i++)
        {
            maxWeight += configuration.experienceRate[i].rate;
        }

        // Range(0, maxWeight) never returns maxWeight, so the subtracting scan always lands in an
        // entry whose rate is positive.
        int random = UnityEngine.Random.Range(0, maxWeight);

        for (int i = 0; i < configuration.experienceRate.Length; i++)
        {
            if (random < configuration.experienceRate[i].rate)
            {
                profile.experience = configuration.experienceRate[i].experience;
                break;
            }

            random -= configuration.experienceRate[i].rate;
        }

        maxWeight = 0;

        for (int i = 0; i < configuration.skillRate.Length; i++)
        {
            maxWeight += configuration.skillRate[i].rate;
        }

        // Draws again while the skill does not suit the position, using the same exclusion sets
        // for Elevator, Warehouse and MineShaft as the condition below. The loop only ends if some
        // allowed skill has a positive rate.
        do
        {
            random = UnityEngine.Random.Range(0, maxWeight);

            for (int i = 0; i < configuration.skillRate.Length; i++)
            {
                if (random < configuration.skillRate[i].rate)
                {
                    profile.skill = configuration.skillRate[i].skill;
                    break;
                }

                random -= configuration.skillRate[i].rate;
            }
        } while (position == Position.Elevator && (profile.skill == Skill.MiningSpeed || profile.skill == Skill.WalkingSpeed) ||
                 position == Position.Warehouse && (profile.skill == Skill.MiningSpeed || profile.skill == Skill.MovementSpeed) ||
                 position == Position.MineShaft && (profile.skill == Skill.LoadExpansion || profile.skill == Skill.MovementSpeed || profile.skill == Skill.LoadingSpeed));

        _Configuration.SkillEffective skillEffective = Array.Find(configuration.skillEffective, target => target.skill == profile.skill && target.experience == profile.experience);

        profile.cooldown = skillEffective.cooldown;
        profile.maintain = skillEffective.maintain;
        profile.effective = skillEffective.effective;

        return profile;
    }

    private int BoostsReached(int[] boostAtLevel, int level)
    {
        // Counts the thresholds the level has reached, in any order: [5, 15, 30] at level 20 gives
        // 2.
        return Array.FindAll(boostAtLevel, target => level >= target).Length;
    }

    private int[] BoostAtLevel(Position position)
    {
        switch (position)
        {
            case Position.Elevator:
                return configuration.elevator.speedBoostAtLevel;

            case Position.Warehouse:
                return configuration.warehouse.boxBoostAtLevel;
        }

        return configuration.mineShaft.minerBoostAtLevel;
    }

    private float UpgradeCostFactor(Position position)
    {
        switch (position)
        {
            case Position.Elevator:
                return configuration.elevator.upgradeCostFactor;

            case Position.Warehouse:
                return configuration.warehouse.upgradeCostFactor;
        }

        return configuration.mineShaft.upgradeCostFactor;
    }

    private int MaxLevel(Position position)
    {
        switch (position)
        {
            case Position.Elevator:
                return configuration.elevator.maxLevel;

            case Position.Warehouse:
                return configuration.warehouse.maxLevel;
        }

        return configuration.mineShaft.maxLevel;
    }
}

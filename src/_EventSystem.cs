/*
 * Turns the serialized event configuration into numbers for the event mine: unlock and upgrade
 * prices, per-level properties of mine shafts, the elevator and the warehouse, fence unlock data,
 * manager prices and randomly rolled manager profiles. Every method is a calculation over the
 * configuration, except GetManagerProfile, which also draws from UnityEngine.Random. The three
 * property builders pass their capacity and speeds to GetTotalPerformance to get a throughput
 * figure. GetUpgradePrice and GetMaxUpgradeLevel share one geometric cost series. Other code
 * reaches this object through the static instance, which is only valid once Awake has run.
 */
using System;
using UnityEngine;

public class _EventSystem : MonoBehaviour
{
    public static _EventSystem instance;

    [SerializeField] private _EventConfiguration configuration;

    private void Awake()
    {
        // Whichever object wakes last owns the static reference.
        instance = this;
    }

    public double GetMineShaftUnlockPrice(int floor)
    {
        _EventConfiguration.MineShaft mineShaft = configuration.mineShaft;
        // floor / floorStep is integer division, so the stepFactor term jumps once every floorStep
        // floors. With floorStep 5, floors 0 to 4 use stepFactor^0 and floors 5 to 9 use
        // stepFactor^1, on top of the steady unlockCostFactor^floor growth.
        double price = mineShaft.basePrice * Math.Pow(mineShaft.unlockCostFactor, floor) * Math.Pow(mineShaft.stepFactor, floor / mineShaft.floorStep);

        return Math.Round(price);
    }

    public double GetTotalPerformance(int loop, float distance, float speed, double performance, double capacity)
    {
        // One cycle costs capacity / performance per loop of working time plus a round trip of
        // distance * 2 / speed. Capacity divided by that cycle time is the rate. Example: capacity
        // 100, performance 10, loop 1, distance 5, speed 1 gives 100 / (10 + 10) = 5.
        double totalPerformance = capacity / ((capacity / performance * loop) + (distance * 2) / speed);

        return Math.Round(totalPerformance);
    }

    public _EventMineShaft.Properties GetMineShaftProperties(float distance, int floor, int level, float multiplier)
    {
        _EventConfiguration.MineShaft mineShaft = configuration.mineShaft;
        _EventMineShaft.Properties property = new _EventMineShaft.Properties();
        // capacityFactor / capacityFactor^floor equals capacityFactor^(1 - floor), which is 1 on
        // floor 1 and is divided by the factor once more for each deeper floor.
        double basePrice = mineShaft.capacityFactor / Math.Pow(mineShaft.capacityFactor, floor);
        float upgradeBonus = (mineShaft.upgradeEffective + 100) / 100;

        property.floor = floor;
        property.level = level;
        property.walkingSpeed = mineShaft.walkingSpeed;
        // Adds one miner per threshold in minerBoostAtLevel that level has reached; the count does
        // not depend on the array's order.
        property.miners = mineShaft.miners + Array.FindAll(mineShaft.minerBoostAtLevel, target => level >= target).Length;
        // At level 1 the upgrade term is 1, and each further level multiplies capacity by
        // upgradeBonus once more; multiplier scales the whole result before rounding.
        property.workerCapacity = Math.Round(GetMineShaftUnlockPrice(floor) * basePrice * Math.Pow(upgradeBonus, level - 1) * multiplier);
        property.miningSpeed = Math.Round(property.workerCapacity / mineShaft.miningTime);
        property.totalExtraction = GetTotalPerformance(1, distance, property.walkingSpeed, property.miningSpeed, property.workerCapacity);

        return property;
    }

    public _EventElevator.Properties GetElevatorProperties(float distance, int level)
    {
        _EventConfiguration.Elevator elevator = configuration.elevator;
        _EventElevator.Properties property = new _EventElevator.Properties();
        float loadFactor = (elevator.capacityFactor + 100) / 100;
        float upgradeBonus = (elevator.upgradeEffective + 100) / 100;
        int added = Array.FindAll(elevator.speedBoostAtLevel, target => level >= target).Length;

        property.level = level;
        property.load = Math.Round(loadFactor * elevator.basePrice * Math.Pow(upgradeBonus, level - 1));
        property.loadingSpeed = Math.Round(property.load / elevator.loadingTime);
        // Speed grows linearly: each level adds movementFactor / 100 of the base speed, and each
        // reached threshold in speedBoostAtLevel adds movementBonus. The sum is rounded to two
        // decimals.
        property.movementSpeed = (float)Math.Round(elevator.movementSpeed + (level * (elevator.movementSpeed * (elevator.movementFactor / 100))) + added * elevator.movementBonus, 2);
        property.totalTransportation = GetTotalPerformance(1, distance, property.movementSpeed, property.loadingSpeed, property.load);

        return property;
    }

    public _EventWarehouse.Properties GetWarehouseProperties(float distance, int level)
    {
        _EventConfiguration.Warehouse warehouse = configuration.warehouse;
        _EventWarehouse.Properties property = new _EventWarehouse.Properties();
        float loadFactor = (warehouse.capacityFactor + 100) / 100;
        float upgradeBonus = (warehouse.upgradeEffective + 100) / 100;

        property.level = level;
        property.transporter = warehouse.box + Array.FindAll(warehouse.boxBoostAtLevel, target => level >= target).Length;
        property.loadPerTransporter = Math.Round(loadFactor * warehouse.basePrice * Math.Pow(upgradeBonus, level - 1));
        property.loadingSpeed = Math.Round(property.loadPerTransporter / warehouse.loadingTime);
        property.walkingSpeed = warehouse.conveyorSpeed;
        // Loop 2 counts the loading time twice, because a warehouse trip waits both when it picks
        // up and when it drops off.
        property.totalTransportation = GetTotalPerformance(2, distance, property.walkingSpeed, property.loadingSpeed, property.loadPerTransporter);

        return property;
    }

    public _EventFence.Properties GetFenceProperties(int floor)
    {
        // The entry index is floor / floorStep - 1, so floor must be at least floorStep. With
        // floorStep 5, floors 5 to 9 read entry 0 and floors 10 to 14 read entry 1.
        _EventConfiguration.BlockUnlockAtFloor block = configuration.blockUnlockAtFloor[floor / configuration.mineShaft.floorStep - 1];

        // cashPrice removes one stepFactor from the floor's unlock price. superCashPrice is the
        // number of processReduceTime chunks needed to cover blockTime, rounded up: 3600 with 600
        // gives 6, and 3700 gives 7. The fence starts locked and idle, with its full blockTime
        // remaining.
        return new _EventFence.Properties()
        {
            cashPrice = Math.Round(GetMineShaftUnlockPrice(floor) / configuration.mineShaft.stepFactor),
            remaining = block.blockTime,
            reduced = block.processReduceTime,
            superCashPrice = Mathf.CeilToInt(block.blockTime / (float)block.processReduceTime),
            process = false,
            unlock = false,
            locked = true
        };
    }

    private int[] GetBoostAtLevel(Position position)
    {
        switch (position)
        {
            case Position.Elevator: return configuration.elevator.speedBoostAtLevel;
            case Position.Warehouse: return configuration.warehouse.boxBoostAtLevel;
            // Any position other than Elevator or Warehouse reads the mine shaft thresholds.
            default: return configuration.mineShaft.minerBoostAtLevel;
        }
    }

    public int GetNextBoostAtLevel(int level, Position position)
    {
        int[] boostAtLevel = GetBoostAtLevel(position);

        // Returns the first threshold above level. When the array is ascending this is the next
        // boost: [10, 25, 50] at level 30 gives 50.
        for (int i = 0; i < boostAtLevel.Length; i++)
        {
            if (level < boostAtLevel[i])
                return boostAtLevel[i];
        }

        // int.MaxValue signals that no boost is left to reach.
        return int.MaxValue;
    }

    public int GetLastBoostAtLevel(int level, Position position)
    {
        int[] boostAtLevel = GetBoostAtLevel(position);
        int lastLevel = 0;

        // The loop stops at the first threshold above level, so with an ascending array it yields
        // the highest threshold reached: [10, 25, 50] at level 30 gives 25, and below 10 it gives
        // 0.
        for (int i = 0; i < boostAtLevel.Length && level >= boostAtLevel[i]; i++)
            lastLevel = boostAtLevel[i];

        return lastLevel;
    }

    private float GetUpgradeCostFactor(Position position)
    {
        switch (position)
        {
            case Position.Elevator: return configuration.elevator.upgradeCostFactor;
            case Position.Warehouse: return configuration.warehouse.upgradeCostFactor;
            default: return configuration.mineShaft.upgradeCostFactor;
        }
    }

    public double GetUpgradePrice(int level, int step, Position position, int floor)
    {
        double basePrice = 0;

        switch (position)
        {
            case Position.Elevator: basePrice = configuration.elevator.basePrice; break;
            // Mine shaft upgrades are priced from that floor's unlock price. Any other position
            // leaves basePrice at 0, so the price is 0.
            case Position.MineShaft: basePrice = GetMineShaftUnlockPrice(floor); break;
            case Position.Warehouse: basePrice = configuration.warehouse.basePrice; break;
        }

        float factor = (GetUpgradeCostFactor(position) + 100) / 100;
        // This is the sum of basePrice * factor^k for k from level to level + step - 1, so buying
        // step levels at once costs the same as buying them one by one. factor must differ from 1
        // for the division to hold.
        double price = basePrice * ((Math.Pow(factor, level + step) - Math.Pow(factor, level)) / (factor - 1));

        return Math.Round(price);
    }

    public int GetMaxUpgradeLevel(double cash, int level, int reduce, Position position, int floor)
    {
        float factor = (GetUpgradeCostFactor(position) + 100) / 100;
        double price = GetUpgradePrice(level, 1, position, floor);
        // reduce is a percentage taken off the one-level price: reduce 20 turns 100 into 80.
        price -= (price / 100) * reduce;

        // This inverts the series. With p as the discounted price of one level, step levels cost p
        // * (factor^step - 1) / (factor - 1), so step = log_factor(cash * (factor - 1) / p + 1),
        // truncated toward zero. Example: factor 1.1, p 100 and cash 400 give log_1.1(1.4) ≈ 3.53,
        // which becomes 3 levels.
        int step = (int)Math.Log(((cash / price) * (factor - 1)) + 1, factor);

        // The result is capped so that level + step never passes the position's maxLevel.
        return Math.Min(step, GetMaxLevel(position) - level);
    }

    private int GetMaxLevel(Position position)
    {
        switch (position)
        {
            case Position.Elevator: return configuration.elevator.maxLevel;
            case Position.Warehouse: return configuration.warehouse.maxLevel;
            default: return configuration.mineShaft.maxLevel;
        }
    }

    public double GetManagerPrice(int count, Position position)
    {
        _EventConfiguration.Recruiment recruiment = configuration.recruiment;

        switch (position)
        {
            // Each manager already hired for a position multiplies the next price by that
            // position's factor.
            case Position.Elevator: return Math.Round(recruiment.elevatorManagerBasePrice * Math.Pow(recruiment.elevatorManagerPriceFactor, count));
            case Position.MineShaft: return Math.Round(recruiment.mineShaftManagetBasePrice * Math.Pow(recruiment.mineShaftManagerPriceFactor, count));
            case Position.Warehouse: return Math.Round(recruiment.warehouseManagerBasePrice * Math.Pow(recruiment.warehouseManagerPriceFactor, count));
        }

        return 0;
    }

    public Profile GetManagerProfile(Position position, double price)
    {
        Profile cacheProfile = new Profile();
        cacheProfile.position = position;
        cacheProfile.price = price;

        int maxWeight = 0;

        for (int i = 0; i < configuration.experienceRate.Length; i++)
            maxWeight += configuration.experienceRate[i].rate;

        // Weighted pick: Range is exclusive at the top, and the loop subtracts each rate until the
        // draw falls inside one. With rates 60, 30 and 10, a draw of 75 skips the first (75 - 60 =
        // 15) and lands in the second.
        int random = UnityEngine.Random.Range(0, maxWeight);

        for (int i = 0; i < configuration.experienceRate.Length; i++)
        {
            if (random < configuration.experienceRate[i].rate)
            {
                cacheProfile.experience = configuration.experienceRate[i].experience;
                break;
            }

            random -= configuration.experienceRate[i].rate;
        }

        maxWeight = 0;

        for (int i = 0; i < configuration.skillRate.Length; i++)
            maxWeight += configuration.skillRate[i].rate;

        // Re-rolls until the skill suits the position. Elevators reject MiningSpeed and
        // WalkingSpeed, warehouses reject MiningSpeed and MovementSpeed, and mine shafts reject
        // LoadExpansion, MovementSpeed and LoadingSpeed. The loop only ends if some allowed skill
        // has a positive rate.
        do
        {
            random = UnityEngine.Random.Range(0, maxWeight);

            for (int i = 0; i < configuration.skillRate.Length; i++)
            {
                if (random < configuration.skillRate[i].rate)
                {
                    cacheProfile.skill = configuration.skillRate[i].skill;
                    break;
                }

                random -= configuration.skillRate[i].rate;
            }
        } while (position == Position.Elevator && (cacheProfile.skill == Skill.MiningSpeed || cacheProfile.skill == Skill.WalkingSpeed) ||
                 position == Position.Warehouse && (cacheProfile.skill == Skill.MiningSpeed || cacheProfile.skill == Skill.MovementSpeed) ||
                 position == Position.MineShaft && (cacheProfile.skill == Skill.LoadExpansion || cacheProfile.skill == Skill.MovementSpeed || cacheProfile.skill == Skill.LoadingSpeed));

        // cooldown, maintain and effective come from the entry that matches both the rolled skill
        // and the rolled experience.
        _EventConfiguration.SkillEffective statement = Array.Find(configuration.skillEffective, target => target.skill == cacheProfile.skill && target.experience == cacheProfile.experience);

        cacheProfile.cooldown = statement.cooldown;
        cacheProfile.maintain = statement.maintain;
        cacheProfile.effective = statement.effective;

        return cacheProfile;
    }
}

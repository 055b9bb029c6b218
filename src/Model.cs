/*
 * Turns the serialized Setting tables into game numbers: unlock, prestige, upgrade and manager
 * prices, mine multipliers, boost thresholds and the per-level properties of mine shafts,
 * elevators and warehouses. Most methods look up a row or value in setting, apply exponential
 * growth to it and round the result with Math.Round. GetManagerProfile builds recruitment offers
 * by weighted random draws and sometimes hands off to GetSuperManagerProfile, which reads
 * Manager.instance.Cards and fills the same cached profile. The price helpers feed one another:
 * GetMineShaftPriceWithCash underlies fence, super cash, upgrade and mine shaft values, and
 * GetTotalPerformance turns capacity, speed and distance into a throughput for all three property
 * builders.
 */
using System;
using UnityEngine;

public class Model : MonoBehaviour {
    [SerializeField]
    private Setting setting;
    /// <summary>
    /// Profile for the current GetManagerProfile call; it is replaced by a new instance at the
    /// start of each call and then filled in by GetManagerProfile or GetSuperManagerProfile.
    /// </summary>
    private Profile cacheProfile;
    /// <summary>
    /// Scratch reference to the boost threshold table of the position passed to one of the three
    /// boost methods; each overwrites it before reading, and a position outside the switch leaves
    /// the previous table in place.
    /// </summary>
    private Setting.NextBoostAtLevel[] nextBoostAtLevel;

    public double GetMineUnlockPrice(Mineral mineral) {
        Setting.Mine statement = Array.Find(setting.mine, (Setting.Mine target) => {
            return target.mineral == mineral;
        });

        return statement.baseUnlockPrice;
    }

    public double GetPrestigePrice(Mineral mineral, int reset) {
        Setting.Mine statement = Array.Find(setting.mine, (Setting.Mine target) => {
            return target.mineral == mineral;
        });
        // Prestige price grows geometrically with the reset count: base 1000, factor 2 and reset 3
        // give 1000 * 8 = 8000.
        double price = statement.baseUnlockPrice * Math.Pow(statement.resetPriceFactor, reset);

        return Math.Round(price);
    }

    public int GetSuperCashBonusOnReset (Mineral mineral) {
        Setting.Mine statement = Array.Find(setting.mine, (Setting.Mine target) => {
            return target.mineral == mineral;
        });

        return statement.superCashBonus;
    }

    public float GetMineMultiplier(Mineral mineral, int reset) {
        Setting.Mine statement = Array.Find(setting.mine, (Setting.Mine target) => {
            return target.mineral == mineral;
        });
        // With no resets the product is zero and is raised to 1 below, so the base multiplier
        // applies unchanged; otherwise reset 2, factor 1.5 and base 2 give 2 * 3 = 6.0, rounded to
        // one decimal.
        float multiplier = reset * statement.multiplierFactor;

        if (multiplier == 0) {
            multiplier = 1;
        }

        multiplier = (float) Math.Round(statement.baseMultiplier * multiplier, 1);

        return multiplier;
    }

    /// <summary>
    /// Precondition: some card must have this position and a level above zero, which
    /// GetManagerProfile checks before calling, or the retry loop never ends. The random card's
    /// skill and level select the super manager row that supplies cooldown, duration and effect,
    /// and experience is fixed at Expert.
    /// </summary>
    private Profile GetSuperManagerProfile(Position position, double price) {
        int index;

        do {
            index = UnityEngine.Random.Range(0, Manager.instance.Cards.Count);
        } while(Manager.instance.Cards[index].position != position || Manager.instance.Cards[index].level == 0);

        Skill skill = Manager.instance.Cards[index].skill;
        int level = Manager.instance.Cards[index].level;

        Setting.SuperManagerProfile statement = Array.Find(setting.superManagerConfig.superManagerProfile, (Setting.SuperManagerProfile target) => {
            return target.level == level && target.skill == skill;
        });
        
        // Writes into the profile GetManagerProfile just created, so the caller gets that same
        // instance back.
        cacheProfile.skill = skill;
        cacheProfile.price = price;
        cacheProfile.position = position;
        cacheProfile.experience = Experience.Expert;
        cacheProfile.cooldown = statement.cooldown;
        cacheProfile.maintain = statement.duration;
        cacheProfile.effective = statement.effective;

        return cacheProfile;
    }

    /// <summary>
    /// Builds a manager offer for a position at the given price. Returns early with a super manager
    /// profile when one is rolled; otherwise draws experience and skill from weighted tables and
    /// copies cooldown, duration and effect from the matching skill row.
    /// </summary>
    public Profile GetManagerProfile(Position position, double price) {
        cacheProfile = new Profile();
        bool exists = Manager.instance.Cards.Exists((target) => { return target.position == position && target.level > 0; });

        if (Manager.instance.Cards.Count > 0 && exists == true) {
            // Range with int bounds excludes the maximum, so chance is 0 to 100; a recruitment
            // rate of 10 passes on 11 of the 101 outcomes.
            int chance = UnityEngine.Random.Range(0, 101);

            if (chance <= setting.superManagerConfig.recruimentRate) {
                cacheProfile = GetSuperManagerProfile(position, price);
                return cacheProfile;
            }
        }

        int maxWeight = 0;
        int random = 0;

        cacheProfile.position = position;
        cacheProfile.price = price;

        // Experience rate
        maxWeight = 0;

        // Weighted pick: sum the weights, draw below the sum, then subtract each weight until the
        // draw falls inside one. With rates 60, 30, 10 and a draw of 75, 75 is not below 60, the
        // remainder 15 is below 30, so the second entry wins.
        for (int i = 0; i < setting.recruiment.experienceRate.Length; i++) {
            maxWeight += setting.recruiment.experienceRate[i].rate;
        }

        random = UnityEngine.Random.Range(0, maxWeight);

        for (int i = 0; i < setting.recruiment.experienceRate.Length; i++) {
            if (random < setting.recruiment.experienceRate[i].rate) {
                cacheProfile.experience = setting.recruiment.experienceRate[i].experience;
                break;
            }

            random -= setting.recruiment.experienceRate[i].rate;
        }

        // Skill rate
        maxWeight = 0;

        for (int i = 0; i < setting.recruiment.skillRate.Length; i++) {
            maxWeight += setting.recruiment.skillRate[i].rate;
        }

        // Redraws until the skill suits the position: elevators reject mining and walking speed,
        // warehouses reject mining and movement speed, mine shafts reject load expansion, movement
        // speed and loading speed.
        do {
            random = UnityEngine.Random.Range(0, maxWeight);

            for (int i = 0; i < setting.recruiment.skillRate.Length; i++) {
                if (random < setting.recruiment.skillRate[i].rate) {
                    cacheProfile.skill = setting.recruiment.skillRate[i].skill;
                    break;
                }

                random -= setting.recruiment.skillRate[i].rate;
            }
        } while (position == Position.Elevator && cacheProfile.skill == Skill.MiningSpeed ||
                 position == Position.Elevator && cacheProfile.skill == Skill.WalkingSpeed ||
                 position == Position.Warehouse && cacheProfile.skill == Skill.MiningSpeed ||
                 position == Position.Warehouse && cacheProfile.skill == Skill.MovementSpeed ||
                 position == Position.MineShaft && cacheProfile.skill == Skill.LoadExpansion ||
                 position == Position.MineShaft && cacheProfile.skill == Skill.MovementSpeed ||
                 position == Position.MineShaft && cacheProfile.skill == Skill.LoadingSpeed);

        // The row must match both the drawn skill and the drawn experience.
        Setting.SkillEffective statementSE = Array.Find(setting.recruiment.skillEffective, (Setting.SkillEffective target) => {
            return target.skill == cacheProfile.skill && target.experience == cacheProfile.experience;
        });

        cacheProfile.cooldown = statementSE.cooldown;
        cacheProfile.maintain = statementSE.maintain;
        cacheProfile.effective = statementSE.effective;

        return cacheProfile;
    }

    public double GetInstantCash(double idleCash) {
        // Idle income over the configured duration; a non-positive result, such as with zero idle
        // cash, falls back to the configured default.
        double instantCash = Math.Round(idleCash * setting.cash.instantCashDuration);
        
        return instantCash > 0 ? instantCash : setting.cash.instantCashDefault;
    }

    public int GetMineShaftPriceWithSuperCash(int floor, double idleCash) {
        double cashPrice = GetMineShaftPriceWithCash(floor);
        // Cash price divided by idle cash and 60, truncated: price 36000 with idle cash 10 gives
        // 60, which is then clamped into the configured min and max.
        int superCashPrice = (int) (cashPrice / idleCash / 60);

        if (superCashPrice < setting.mineShaft.minSuperCashUnlock) {
            superCashPrice = setting.mineShaft.minSuperCashUnlock;
        }
        if (superCashPrice > setting.mineShaft.maxSuperCashUnlock) {
            superCashPrice = setting.mineShaft.maxSuperCashUnlock;
        }

        return superCashPrice;
    }

    public Fence.Properties GetFenceProperty(int floor) {
        // Picks the barrier row by integer division: with a step of 5, floor 5 reads entry 0 and
        // floor 10 reads entry 1. The fence starts locked, idle, with its full block time
        // remaining.
        int index = (floor / setting.mineShaft.barrierUnlockStep) - 1; 
        Fence.Properties fence = new Fence.Properties() {
            cashPrice = Math.Round(GetMineShaftPriceWithCash(floor) / setting.mineShaft.unlockBarrierFactor),
            duration = setting.blockUnlockAtFloor[index].blockTime,
            superCashPrice = setting.blockUnlockAtFloor[index].superCashToUnlock,
            reduced = setting.blockUnlockAtFloor[index].processReduceTime,
            remaining = setting.blockUnlockAtFloor[index].blockTime,
            process = false,
            locked = true
        };

        return fence;
    }

    /// <summary>
    /// Returns the first threshold strictly above level, so thresholds must be ascending. With
    /// levels 10, 25, 50: level 10 gives 25, level 49 gives 50, and level 50 or higher gives
    /// int.MaxValue because no threshold lies above it.
    /// </summary>
    public int GetNextBoostAtLevel(int level, Position position) {
        int nextLevel = int.MaxValue;

        switch (position) {
            case Position.Elevator:
                nextBoostAtLevel = setting.elevator.nextBoostAtLevel;
                break;

            case Position.MineShaft:
                nextBoostAtLevel = setting.mineShaft.nextBoostAtLevel;
                break;

            case Position.Warehouse:
                nextBoostAtLevel = setting.warehouse.nextBoostAtLevel;
                break;
        }

        if (level > nextBoostAtLevel[nextBoostAtLevel.Length - 1].level) {
            return nextLevel;
        }

        for (int i = 0; i < nextBoostAtLevel.Length; i++) {
            if (level < nextBoostAtLevel[i].level) {
                nextLevel = nextBoostAtLevel[i].level;
                break;
            }
        }

        return nextLevel;
    }

    /// <summary>
    /// Returns the highest threshold at or below level. With 10, 25, 50: level 5 gives 0, level 25
    /// or 30 gives 25, and level 60 gives 50, the value preset before the loop. The early return
    /// for levels below the first threshold keeps i - 1 from reaching -1.
    /// </summary>
    public int GetLastBoostAtLevel(int level, Position position) {
        int lastLevel = 0;

        switch (position) {
            case Position.Elevator:
                nextBoostAtLevel = setting.elevator.nextBoostAtLevel;
                break;

            case Position.MineShaft:
                nextBoostAtLevel = setting.mineShaft.nextBoostAtLevel;
                break;

            case Position.Warehouse:
                nextBoostAtLevel = setting.warehouse.nextBoostAtLevel;
                break;
        }

        if (level < nextBoostAtLevel[0].level) {
            return lastLevel;
        }

        lastLevel = nextBoostAtLevel[nextBoostAtLevel.Length - 1].level;

        for (int i = 0; i < nextBoostAtLevel.Length; i++) {
            if (level < nextBoostAtLevel[i].level) {
                lastLevel = nextBoostAtLevel[i - 1].level;
                break;
            }
        }

        return lastLevel;
    }

    /// <summary>
    /// Sums the super cash of every threshold above currentLevel and up to nextLevel inclusive:
    /// with thresholds 10, 25, 50, going from 10 to 30 pays only the 25 entry.
    /// </summary>
    public int GetSuperCashBonus(int nextLevel, int currentLevel, Position position) {
        int superCash = 0;

        switch (position) {
            case Position.Elevator:
                nextBoostAtLevel = setting.elevator.nextBoostAtLevel;
                break;

            case Position.MineShaft:
                nextBoostAtLevel = setting.mineShaft.nextBoostAtLevel;
                break;

            case Position.Warehouse:
                nextBoostAtLevel = setting.warehouse.nextBoostAtLevel;
                break;
        }

        if (currentLevel > nextBoostAtLevel[nextBoostAtLevel.Length - 1].level) {
            return superCash;
        }

        for (int i = 0; i < nextBoostAtLevel.Length; i++) {
            if (nextBoostAtLevel[i].level > currentLevel && nextBoostAtLevel[i].level <= nextLevel) {
                superCash += nextBoostAtLevel[i].superCash;
            }
        }

        return superCash;
    }

    public double GetManagerPrice(int count, Position position) {
        if (position == Position.Elevator) {
            // Hiring cost grows with managers already hired: base 100, factor 1.5 and count 2 give
            // 225. Any other position costs 0.
            return Math.Round(setting.elevator.baseManagerPrice * Math.Pow(setting.elevator.hireManagerFactor, count));
        } else if (position == Position.MineShaft) {
            return Math.Round(setting.mineShaft.baseManagerPrice * Math.Pow(setting.mineShaft.hireManagerFactor, count));
        } else if (position == Position.Warehouse) {
            return Math.Round(setting.warehouse.baseManagerPrice * Math.Pow(setting.warehouse.hireManagerFactor, count));
        }

        return 0;
    }

    public double GetMineShaftPriceWithCash(int floor) {
        int step = setting.mineShaft.barrierUnlockStep;
        float factor = setting.mineShaft.unlockBarrierFactor;
        // Each floor multiplies by the unlock factor, and each completed barrier step (integer
        // floor / step) multiplies again by the barrier factor: floor 7 with step 5 applies the
        // unlock factor seven times and the barrier factor once.
        double price = setting.mineShaft.baseUnlockPrice * Math.Pow(setting.mineShaft.unlockPriceFactor, floor) * Math.Pow(factor, floor / step);

        return Math.Round(price);
    }

    public double GetTotalPerformance(int loop, float distance, float speed, double performance, double capacity) {
        // Capacity divided by the time to fill it loop times at the given performance plus the
        // round trip over distance. Capacity 100, performance 10, loop 1, distance 5 and speed 1
        // give 100 / (10 + 10) = 5.
        double totalPerformance = capacity / ((capacity / performance * loop) + (distance * 2) / speed);

        return Math.Round(totalPerformance);
    }

    public double GetUpgradePrice(int floor, int currentLevel, int step, Position position) {
        float priceFactor = 0;
        double basePrice = 0;

        switch (position) {
            case Position.Elevator:
                basePrice = setting.elevator.baseUpgradePrice;
                priceFactor = setting.elevator.upgradePriceFactor;
                break;

            case Position.MineShaft:
                basePrice = GetMineShaftPriceWithCash(floor);
                priceFactor = setting.mineShaft.upgradePriceFactor;
                break;

            case Position.Warehouse:
                basePrice = setting.warehouse.baseUpgradePrice;
                priceFactor = setting.warehouse.upgradePriceFactor;
                break;
        }

        // The price factor is a percentage, so 10 becomes 1.1.
        float factor = (priceFactor + 100) / 100;
        // Geometric series sum of basePrice * factor^k for k from currentLevel to currentLevel +
        // step - 1, the cost of buying step levels at once. Base 100, level 0, step 2, factor 1.1
        // give 100 * 0.21 / 0.1 = 210.
        double price = basePrice * ((Math.Pow(factor, currentLevel + step) - Math.Pow(factor, currentLevel)) / (factor - 1));

        return Math.Round(price);
    }

    public int GetMaxUpgradeLevel(double cash, int floor, int currentLevel, Position position, int reduce) {
        float priceFactor = 0;

        switch (position) {
            case Position.Elevator:
                priceFactor = setting.elevator.upgradePriceFactor;
                break;

            case Position.MineShaft:
                priceFactor = setting.mineShaft.upgradePriceFactor;
                break;

            case Position.Warehouse:
                priceFactor = setting.warehouse.upgradePriceFactor;
                break;
        }

        float factor = (priceFactor + 100) / 100;
        // Cost of the next single level, discounted by reduce percent.
        double price = GetUpgradePrice(floor, currentLevel, 1, position);
        price -= (price / 100) * reduce;

        // Inverts the series: the largest n with price * (factor^n - 1) / (factor - 1) within
        // cash, truncated by the cast. Price 100, factor 1.1 and cash 210 give log base 1.1 of
        // 1.21 = 2.
        int step = (int) (Math.Log(((cash / price) * (factor - 1)) + 1, factor));
        
        return step;
    }

    public MineShaft.Properties GetMineShaftProperty(float distance, int floor, int currentLevel, int step, float multiplier) {
        MineShaft.Properties property = new MineShaft.Properties();
        double upgradePrice = GetMineShaftPriceWithCash(floor);
        // Equals workerCapacityFactor to the power 1 - floor, scaling the floor's unlock price
        // down as floors deepen.
        double basePrice = setting.mineShaft.workerCapacityFactor / Math.Pow(setting.mineShaft.workerCapacityFactor, floor);
        float upgradeBonus = (setting.mineShaft.upgradeBonusFactor + 100) / 100;
        int added = 0;

        // Each miner threshold reached adds one miner to the default count.
        for (int i = 0; i < setting.mineShaft.minerBoostAtLevel.Length; i++) {
            if (currentLevel + step >= setting.mineShaft.minerBoostAtLevel[i]) {
                added++;
            }
        }

        property.floor = floor;
        property.level = currentLevel + step;
        property.walkingSpeed = setting.mineShaft.defaultWalkingSpeed;
        property.miners = setting.mineShaft.defaultMiners + added;
        // Capacity grows by the upgrade bonus for each level above 1 and is scaled by the mine
        // multiplier.
        property.workerCapacity = Math.Round(upgradePrice * basePrice * Math.Pow(upgradeBonus, currentLevel + step - 1) * multiplier);
        property.miningSpeed = Math.Round(property.workerCapacity / setting.mineShaft.defaultMiningTime);
        property.totalExtraction = GetTotalPerformance(1, distance, property.walkingSpeed, property.miningSpeed, property.workerCapacity);

        return property;
    }

    public Elevator.Properties GetElevatorProperty(float distance, int currentLevel, int step) {
        Elevator.Properties property = new Elevator.Properties();
        int basePrice = setting.elevator.baseUpgradePrice;
        float loadFactor = (setting.elevator.loadFactor + 100) / 100;
        float upgradeBonus = (setting.elevator.upgradeLoadBonusFactor + 100) / 100;

        property.level = currentLevel + step;
        // Load grows geometrically from the base price with the load bonus for each level above 1.
        property.load = Math.Round(loadFactor * basePrice * Math.Pow(upgradeBonus, currentLevel + step - 1));
        property.loadingSpeed = Math.Round(property.load / setting.elevator.defaultLoadingTime);
        // Speed rises linearly by movementSpeedFactor percent of the default per level: default 2,
        // factor 5 and level 10 give 2 + 10 * 0.1 = 3.
        property.movementSpeed = (float) Math.Round(setting.elevator.defaultMovementSpeed + ((currentLevel + step) * (setting.elevator.defaultMovementSpeed * (setting.elevator.movementSpeedFactor / 100))), 2);
        property.totalTransportation = GetTotalPerformance(1, distance, property.movementSpeed, property.loadingSpeed, property.load);

        return property;
    }

    public Warehouse.Properties GetWarehouseProperty(float distance, int currentLevel, int step) {
        Warehouse.Properties property = new Warehouse.Properties();
        int basePrice = setting.warehouse.baseUpgradePrice;
        float loadFactor = (setting.warehouse.loadFactor + 100) / 100;
        float upgradeBonus = (setting.elevator.upgradeLoadBonusFactor + 100) / 100;
        int added = 0;

        // Each transporter threshold reached adds one transporter.
        for (int i = 0; i < setting.warehouse.transporterBoostAtLevel.Length; i++) {
            if (currentLevel + step >= setting.warehouse.transporterBoostAtLevel[i]) {
                added++;
            }
        }

        property.level = currentLevel + step;
        property.transporter = setting.warehouse.defaultTransporter + added;
        property.loadPerTransporter = Math.Round(loadFactor * basePrice * Math.Pow(upgradeBonus, currentLevel + step - 1));
        property.loadingSpeed = Math.Round(property.loadPerTransporter / setting.warehouse.defaultLoadingTime);
        property.walkingSpeed = setting.warehouse.defaultWalkingSpeed;
        // Loop 2 counts the loading time twice per trip.
        property.totalTransportation = GetTotalPerformance(2, distance, property.walkingSpeed, property.loadingSpeed, property.loadPerTransporter);

        return property;
    }
}

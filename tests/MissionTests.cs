/*
 * Covers the daily mission: how the main mine unlocks it, the trip to the mission scene, playing
 * the beginner mission to its condition, its reward with and without an ad, and when it opens
 * again. The mission mine's types carry a leading underscore, and the player's lines name them the
 * same way. RestartWith and EnterMission quit, rewrite the saved data and start again, which lets
 * tests reach mission states without playing up to them. The last test checks _System's rule
 * values directly and against the scene's own parts.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MissionTests : GameTest
{
    // Quits (which saves), changes the save as a tester would, and starts again.
    void RestartWith(Func<Database.Data, Database.Data> change)
    {
        // The save is edited after the quit writes it and before the restart reads it.
        Play("quit");
        PlayerPrefs.SetString("Data", JsonUtility.ToJson(change(JsonUtility.FromJson<Database.Data>(PlayerPrefs.GetString("Data")))));
        Host.Reset();
        Scenes.Register();
        player.Start();
    }

    // A first start, then a save whose mission of that type is under way: the start goes to the mission mine.
    void EnterMission(MissionTYPE type)
    {
        Start();
        // Received plus a mission type sends the start to the mission mine, as the intermediate
        // test asserts.
        RestartWith(d => { d.quest.missionState = MissionState.Received; d.quest.missionTYPE = type; return d; });
    }

    // The beginner mission as a player plays it: five shafts with managers, each to the max level by the max step.
    string PlayBeginnerMission()
    {
        // Hires the elevator and warehouse managers first. Then, for each of five shafts, it
        // unlocks the shaft, hires its manager and upgrades it to level 10.
        var seen = Play("tap _Elevator.managerButton", "tap _Manager.hireButton", "_Manager.CloseManagerPopup",
            "tap _Warehouse.managerButton", "tap _Manager.hireButton", "_Manager.CloseManagerPopup");
        for (var k = 1; k <= 5; k++)
        {
            // Up to twenty unlock tries, five seconds apart, wait for cash; the bound stops a
            // stuck run, so the later asserts fail instead of looping.
            for (var i = 0; i < 20 && Host.FindAll<_MineShaft>().Count < k; i++)
                seen += Play("tap _Controller.unlockButton", "wait 5");
            seen += Play($"tap _MineShaft#{k}.managerButton", "tap _Manager.hireButton", "_Manager.CloseManagerPopup",
                $"tap _MineShaft#{k}.levelButton", "_Controller.SetUpgradeMineShaftStep 0");
            // Level 10 is the cap the system rules give: from level 9, even 1e9 buys one level.
            for (var i = 0; i < 30 && Find<_MineShaft>(k).Property.level < 10; i++)
                seen += Play("wait 5", "tap _Graphic.mineShaftPopup.upgradeButton");
            // The fifth shaft's popup is left open.
            if (k < 5)
                seen += Play("_Controller.CloseMineShaftPopup");
        }
        return seen;
    }

    [Fact]
    public void TheFirstFenceShowsTheMissionWhoseRewardComesBackToTheMainMineOnceADay()
    {
        Start();
        // The save gets 1e9 cash, so every purchase below succeeds.
        RestartWith(d => { d.cash = 1e9; return d; });
        Play("Controller.UnlockMineShaftWithCash", "Controller.UnlockMineShaftWithCash", "Controller.UnlockMineShaftWithCash",
            "Controller.UnlockMineShaftWithCash", "Controller.UnlockMineShaftWithCash");
        // The daily mission button stays hidden until the first fence opens.
        Assert.Contains("dailyMissionButton (inactive)", Play("show DailyMission"));
        Play("Fence#1.UnlockWithCash", "wait 31", "Controller.UnlockMineShaftWithCash",
            "tap MineShaft.managerButton", "Manager.HireManager False", "Manager.CloseManagerPopup",
            "tap Elevator.managerButton", "Manager.HireManager False", "Manager.CloseManagerPopup",
            "tap Warehouse.managerButton", "Manager.HireManager False", "Manager.CloseManagerPopup");
        // Idle cash after hiring managers sets the reward: the mission offers 600 seconds of it.
        var idle = Controller.instance.GetIdleCash();
        Assert.True(idle > 0);

        var popup = Play("DailyMission.OpenDailyMissionPopup", "show DailyMission");
        Assert.Contains("dailyMissionButton (active)", popup);
        Assert.Contains("descriptionLabel = Today number of daily mission : 1/1", popup);
        Assert.Contains("missionElement[0].bonusCash = " + Utilities.ConvertCash(idle * 600), popup);
        // Starting passes through Splash into the Mission scene; carriage returns are removed so
        // the check holds with either newline style.
        Assert.Contains("[scene Splash]\n[scene Mission]", Play("tap DailyMission.missionElement[0].startButton", "wait 2").Replace("\r", ""));
        // The data before playing, which both rewards are measured against.
        var before = Database.instance.GetData;
        Assert.Contains("mainScreen.condition = 0/5", Play("show _Graphic"));
        // The reward button does nothing before the condition is met.
        Assert.Contains("(not shown)", Play("tap _Graphic.completePopup.rewardButton"));

        var seen = PlayBeginnerMission() + Play("show _Graphic");
        // No line printed during the run may contain "!".
        Assert.DoesNotContain("!", seen);
        Assert.Contains("mainScreen.condition = 5/5", seen);
        Assert.Contains("popup.completePopup (active)", seen);
        Assert.Contains("completePopup.superCashLabel = 5", seen);
        // With the skill sprites the inspector holds, the elevator's manager, never boosted, shows its skill ready.
        typeof(_Manager).GetField("skillSprite", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(_Manager.instance,
            Enum.GetValues<Skill>().Select(s => new _Manager.SkillSprite { skill = s, enabled = new Sprite(), disable = new Sprite() }).ToArray());
        Play("tap _Elevator.managerButton");
        var item = Host.FindAll<_ProfileItem>().Single(i => i.gameObject.activeSelf);
        // The elevator manager's card shows the enabled sprite for its skill.
        Assert.Same(_Manager.instance.GetSkillSprite(Find<_Elevator>().Profiles.skill, true), Field<Image>(item, "skillIcon").sprite);
        Play("_Manager.CloseManagerPopup");
        // The first cash line printed in the run must appear again after five more seconds.
        var cash = Play("wait 5", "show _Graphic").Split('\n');
        Assert.Contains(Array.Find(seen.Split('\n'), l => l.StartsWith("mainScreen.cash")), cash);

        // With no ad loaded the reward button only notifies, and the data already holds the base
        // reward of idle × 600.
        GalriTraUtils.AdsLoaded = false;
        Assert.Contains("[notify] No video rewarded.", Play("tap _Graphic.completePopup.rewardButton"));
        Assert.Equal(before.cash + idle * 600, Database.instance.GetData.cash);
        GalriTraUtils.AdsLoaded = true;
        // With an ad, the cash reward doubles to 2 × idle × 600, super cash rises to 10, and the
        // button hides.
        var doubled = Play("tap _Graphic.completePopup.rewardButton", "show _Graphic");
        Assert.Contains("completePopup.superCashLabel = 10", doubled);
        Assert.Contains("completePopup.rewardButton (inactive)", doubled);
        Assert.Equal(before.cash + 2 * idle * 600, Database.instance.GetData.cash);
        Assert.Equal(before.superCash + 10, Database.instance.GetData.superCash);
        // Claim returns to the main scene.
        Assert.Contains("[scene Main]", Play("_Controller.Claim", "wait 2"));

        // After a restart the day's one mission is used: 0/1, marked complete, and the start
        // button can't be pressed, so the scene stays Main.
        Restart();
        Assert.Equal("Main", Host.ActiveScene);
        var again = Play("DailyMission.OpenDailyMissionPopup", "show DailyMission");
        Assert.Contains("descriptionLabel = Today number of daily mission : 0/1", again);
        Assert.Contains("missiontComplete (active)", again);
        Assert.Contains("(not interactable)", Play("tap DailyMission.missionElement[0].startButton", "wait 2"));
        Assert.Equal("Main", Host.ActiveScene);
    }

    [Fact]
    public void ACompletedMissionOpensAgainOnAnotherDay()
    {
        Start();
        // A save whose mission was completed a day ago.
        RestartWith(d =>
        {
            d.mission = true;
            d.quest.missionState = MissionState.Complete;
            d.quest.superCashBonus = 5;
            d.quest.lastMissionTime = DateTime.Now.AddDays(-1).ToString();
            return d;
        });
        var popup = Play("DailyMission.OpenDailyMissionPopup", "show DailyMission");
        Assert.Contains("dailyMissionButton (active)", popup);
        Assert.Contains("descriptionLabel = Today number of daily mission : 1/1", popup);
        Assert.Contains("missiontComplete (inactive)", popup);
        // The start button can be pressed again, and the super cash bonus resets to 0.
        Assert.True(Field<DailyMission.MissionElement[]>(Find<DailyMission>(), "missionElement")[0].startButton.interactable);
        Assert.Equal(0, Find<DailyMission>().Property.superCashBonus);
    }

    [Fact]
    public void AMissionUnderWayResumesInTheMissionMineWithItsCondition()
    {
        EnterMission(MissionTYPE.Intermediate);
        Assert.Equal("Mission", Host.ActiveScene);
        // The intermediate mission shows the second barrier but not the first.
        var barriers = Field<GameObject[]>(Find<_Controller>(), "barrierGroup");
        Assert.False(barriers[0].activeSelf);
        Assert.True(barriers[1].activeSelf);
        // After one shaft unlock, the condition reads 0/10 and cash 80.
        var seen = Play("_Controller.UnlockMineShaft", "show _Graphic");
        Assert.Contains("mainScreen.condition = 0/10", seen);
        Assert.Contains("mainScreen.cash = 80", seen);

        // A mission under way survives a restart in state Received.
        Restart();
        Assert.Equal("Mission", Host.ActiveScene);
        Assert.Equal(MissionState.Received, Database.instance.GetData.quest.missionState);
    }

    [Fact]
    public void SystemRulesFollowTheMissionConfiguration()
    {
        EnterMission(MissionTYPE.Beginner);
        var system = _System.instance;

        // Unlock prices for the arguments 0, 1 and 5 are 20, 30 and 304.
        Assert.Equal(new double[] { 20, 30, 304 }, new[] { 0, 1, 5 }.Select(f => system.GetMineShaftUnlockPrice(f)));
        Assert.Equal(24, system.GetUpgradePrice(1, 1, Position.MineShaft));
        Assert.Equal(499, system.GetUpgradePrice(1, 9, Position.MineShaft));
        Assert.Equal(36, system.GetUpgradePrice(1, 1, Position.MineShaft, 1));
        Assert.Equal(600, system.GetUpgradePrice(1, 1, Position.Elevator));
        // Two levels from level 1 cost more than 52 and at most 54; with a last argument of 50, 27
        // buys two.
        Assert.Equal(1, system.GetMaxUpgradeLevel(52, 1, 0, Position.MineShaft));
        Assert.Equal(2, system.GetMaxUpgradeLevel(54, 1, 0, Position.MineShaft));
        Assert.Equal(2, system.GetMaxUpgradeLevel(27, 1, 50, Position.MineShaft));
        // From level 1 even 1e9 buys nine levels, and from level 9 only one.
        Assert.Equal(9, system.GetMaxUpgradeLevel(1e9, 1, 0, Position.MineShaft));
        Assert.Equal(1, system.GetMaxUpgradeLevel(1e9, 9, 0, Position.MineShaft));

        var shaft = system.GetMineShaftProperties(4, 0, 10);
        Assert.Equal((4, 103d, 52d, 17d), (shaft.miners, shaft.workerCapacity, shaft.miningSpeed, shaft.totalExtraction));
        Assert.Equal((2, 30d), (system.GetMineShaftProperties(4, 1).miners, system.GetMineShaftProperties(4, 1).workerCapacity));
        var elevator = system.GetElevatorProperties(2);
        Assert.Equal((500d, 500d, 5.25f, 284d), (elevator.load, elevator.loadingSpeed, elevator.movementSpeed, elevator.totalTransportation));
        Assert.Equal((2580d, 8f), (system.GetElevatorProperties(2, 10).load, system.GetElevatorProperties(2, 10).movementSpeed));
        var warehouse = system.GetWarehouseProperties(4);
        Assert.Equal((2, 500d, 125d), (warehouse.box, warehouse.loadPerBox, warehouse.totalTransportation));
        Assert.Equal(4, system.GetWarehouseProperties(4, 25).box);

        // Boosts come at levels 5 and 10; after 10 none follows, shown as int.MaxValue.
        Assert.Equal((5, 10, int.MaxValue), (system.GetNextBoostAtLevel(3, Position.MineShaft),
            system.GetNextBoostAtLevel(5, Position.MineShaft), system.GetNextBoostAtLevel(10, Position.MineShaft)));
        Assert.Equal((0, 5, 25), (system.GetLastBoostAtLevel(4, Position.MineShaft), system.GetLastBoostAtLevel(7, Position.MineShaft),
            system.GetLastBoostAtLevel(30, Position.Elevator)));
        Assert.Equal((20d, 45d), (system.GetManagerPrice(0, Position.Warehouse), system.GetManagerPrice(2, Position.MineShaft)));
        var profile = system.GetManagerProfile(Position.Elevator, 20);
        // This elevator profile gets neither mining speed nor walking speed, and its cooldown and
        // effect are positive.
        Assert.DoesNotContain(profile.skill, new[] { Skill.MiningSpeed, Skill.WalkingSpeed });
        Assert.True(profile.cooldown > 0 && profile.effective > 0);

        // The scene reads the same rules: the elevator at one shaft's depth, the warehouse over its distance.
        Assert.Equal(284, Find<_Elevator>().Property.totalTransportation);
        Assert.Equal(125, Find<_Warehouse>().Property.totalTransportation);
        // The controller's unlock text shows the same 20 the rules give for argument 0.
        Assert.Contains("unlockPriceText = 20", Play("show _Controller"));
    }
}

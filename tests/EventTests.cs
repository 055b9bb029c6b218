/*
 * Plays the event feature end to end: the event popup in the main scene, the separate Events scene
 * with its shafts, managers, upgrades and fences, leaving that scene, and claiming point rewards
 * back in the main scene. Helpers wrap the steps that repeat. Enter taps the first event and waits
 * out the loading. Hire buys a manager for a named building and closes the popup. MaxLevel keeps
 * upgrading one shaft until it reaches level 5. Kept lets the point and manager-profile checks
 * read the same data in either scene, and Set moves the event's end time by writing _Database's
 * private field.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Job 18: the event, from the main mine's event popup through the "Events" mine and back to the rewards.
public class EventTests : GameTest
{
    /// <summary>
    /// Returns the Button on the child at the given index of an event or reward item.
    /// </summary>
    static Button ButtonAt(GameObject item, int child) => item.transform.GetChild(child).GetComponent<Button>();
    /// <summary>
    /// The button on an event item's fourth child decides whether that event can be entered.
    /// </summary>
    static Button Select(int i) => ButtonAt(Field<GameObject[]>(Find<EventController>(), "eventItems")[i], 3);
    static GameObject Reward(int i) => Field<GameObject[]>(Find<EventController>(), "rewardItems")[i];
    // What the event mine keeps (it hands it to _Database on leaving).
    static _Database.Data Kept => Host.FindAll<_Events>().Count > 0 ? Field<_Database.Data>(Find<_Events>(), "data") : _Database.instance.GetData;
    static int Points => Kept.eventPoints;

    /// <summary>
    /// The six-second wait covers the loading screen before the Events scene becomes active.
    /// </summary>
    void Enter() => Play("EventController.EventPopupDisplay", "tap EventController.eventItems[0]", "wait 6");
    void Hire(string who) => Play("tap " + who + ".managerButton", "tap _EventManager.hireButton", "_EventManager.CloseManagerPopup");

    void MaxLevel(int shaft)
    {
        Play("tap _EventMineShaft#" + shaft + ".levelButton");
        // Stops at level 5, which is the shaft's maximum (GetMaxUpgradeLevel gives 0 from level
        // 5). The limit of 60 rounds keeps a stuck upgrade from looping forever.
        for (var i = 0; i < 60 && Find<_EventMineShaft>(shaft).Property.level < 5; i++)
            Play("tap _EventGraphic.mineShaftPopup.upgradeButton", "wait 1");
        Play("_Events.CloseMineShaftPopup");
    }

    [Fact]
    public void EventMinePlayedToItsConditionGivesPointsThatClaimRewards()
    {
        Start();
        Assert.Contains("remainingTime[0] = Time left: <color=#FFEE00FF>", Play("EventController.EventPopupDisplay", "show EventController"));
        Assert.True(Select(0).interactable);
        // Only the first event can be entered until its rewards are claimed; the second one turns
        // selectable at the end of the test.
        Assert.False(Select(1).interactable);
        Assert.Contains("[scene Events]", Play("tap EventController.eventItems[0]", "wait 6"));

        Play("tap _Events.unlockButton");
        Hire("_EventMineShaft#1");
        Hire("_EventElevator");
        Hire("_EventWarehouse");
        Play("wait 20", "tap _Events.unlockButton");
        Hire("_EventMineShaft#2");
        MaxLevel(1);
        // The condition counts shafts at level 5: one so far, out of three needed.
        Assert.Contains("condition = 1/3", Play("show _EventGraphic"));
        // Each 11-second wait outlasts a 10-second fence or unlock timer (the fence test below
        // reads 7s three seconds after a fence starts).
        Play("wait 11", "tap _EventFence#1.unlockButton", "wait 11", "tap _Events.unlockButton");
        Hire("_EventMineShaft#3");
        MaxLevel(2);
        MaxLevel(3);
        var complete = Play("show _EventGraphic");
        Assert.Contains("condition = 3/3", complete);
        Assert.Contains("popup.completePopup (active)", complete);
        // The points depend on play timing, so only a range is checked; the complete popup must
        // then show the same total.
        Assert.InRange(Points, 90, 109);
        Assert.Contains("completePopup.totalPointLabel = Total Event Points:  <color=#F1FF00FF>" + Points + "</color>", complete);

        Assert.Contains("[scene Main]", Play("_Events.Claim", "wait 2"));
        Assert.Contains("rewardPoints = " + Points, Play("EventController.RewardPopupDisplay", "show EventController"));
        // Claiming rewards 0 and 1 is expected to give a one-hour x2 income boost item and 20
        // super cash.
        Assert.Contains("[notify] Claim reward successfully", Play("tap EventController.rewardItems[0]", "tap EventController.rewardItems[1]"));
        var boost = Inventory.instance.Items.Single(item => item.itemTYPE == ItemTYPE.BoostIncome);
        Assert.Equal((1, 2, 3600), (boost.itemCount, boost.boostEffective, boost.boostDuration));
        Assert.Equal(20, Controller.instance.GetSuperCash);
        Play("EventController.EventPopupDisplay");
        Assert.True(Select(1).interactable);

        var points = Points;
        // The event pack purchase fails here and must leave the event points unchanged.
        Assert.Contains("[notify] Purchase failed.", Play("EventController.BuyEventPackOnBanner", "wait 1"));
        Assert.Equal(points, Points);
    }

    [Fact]
    public void TimeLeftCountsDownToTheEndTimeAndAnEndedEventCannotBeSelected()
    {
        Start();
        // 3750 seconds is 62.5 minutes, which shows as 1h 2m with the minutes cut down. Pausing
        // and resuming makes the game read the new end time.
        Set(DateTime.Now.AddSeconds(3750));
        Assert.Contains("Time left: <color=#FFEE00FF>1h 2m</color>", Play("pause", "resume", "show EventController"));
        // Sixty seconds later 3690 seconds remain, that is 61.5 minutes, shown as 1h 1m.
        Assert.Contains("Time left: <color=#FFEE00FF>1h 1m</color>", Play("wait 60", "show EventController"));

        // An end time five seconds in the past makes the event unselectable, so the tap does
        // nothing and the scene stays Main.
        Set(DateTime.Now.AddSeconds(-5));
        Assert.Contains("(not interactable)", Play("pause", "resume", "EventController.EventPopupDisplay", "tap EventController.eventItems[0]", "wait 6"));
        Assert.Equal("Main", Host.ActiveScene);
    }

    [Fact]
    public void TimeFetchedOnAResumeAfterNoConnectionAtLaunchGivesTheRightTimeLeft()
    {
        // No time server at launch; a minute later it answers and the app is left and resumed.
        Scenes.ServerUrl = "http://127.0.0.1:1";
        // Port 1 on the loopback address refuses connections, so the time fetch at launch fails.
        Start();
        Assert.Contains("remainingTime[0] = Event not available", Play("show EventController"));
        // Points the private time URL at the test server's get_time endpoint so that the next
        // resume can fetch the time.
        typeof(_Database).GetField("timeUrl", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .SetValue(_Database.instance, server.Url + "/index.php?index=get_time");
        Set(DateTime.Now.AddSeconds(3750));
        // The expected 1h 2m, the same as with no wait, requires the time left to come from the
        // time fetched on resume rather than from the minute that passed without a server.
        Assert.Contains("Time left: <color=#FFEE00FF>1h 2m</color>", Play("wait 60", "pause", "resume", "wait 1", "pause", "resume", "show EventController"));
    }

    [Fact]
    public void APauseOnTheLoadingScreenStillEntersTheEventMine()
    {
        Start();
        Play("EventController.EventPopupDisplay", "tap EventController.eventItems[0]", "wait 1");
        // A pause during the loading screen must not cancel the switch to the Events scene.
        Assert.Contains("[scene Events]", Play("pause", "resume", "wait 6"));
    }

    /// <summary>
    /// Writes the end time as local time in the "yyyy-MM-dd HH:mm:ss" text form the private field
    /// holds.
    /// </summary>
    static void Set(DateTime end) =>
        typeof(_Database).GetField("endEventTime", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .SetValue(_Database.instance, end.ToString("yyyy-MM-dd HH:mm:ss"));

    [Fact]
    public void RewardButtonsTurnClaimableOnlyOnceThePointsSuffice()
    {
        Start();
        var data = _Database.instance.GetData;
        // With 149 points only the first two rewards are claimable; the third needs the 150 given
        // below.
        data.eventPoints = 149;
        _Database.instance.SetData(data);
        Play("EventController.RewardPopupDisplay");
        Assert.Equal(new[] { true, true, false, false, false }, Enumerable.Range(0, 5).Select(i => ButtonAt(Reward(i), 1).interactable));
        Assert.Contains("(not interactable)", Play("tap EventController.rewardItems[2]"));
        // A tap on a disabled reward claims nothing, so no manager card is added.
        Assert.Empty(Manager.instance.Cards);

        data.eventPoints = 150;
        _Database.instance.SetData(data);
        Play("EventController.RewardPopupDisplay", "tap EventController.rewardItems[2]", "EventController.RewardPopupDisplay");
        Assert.True(ButtonAt(Reward(1), 1).interactable);
        // Once claimed, reward 2 hides its button and shows its third child in its place. Reward 1
        // is still unclaimed and stays claimable.
        Assert.False(ButtonAt(Reward(2), 1).gameObject.activeSelf);
        Assert.True(Reward(2).transform.GetChild(2).gameObject.activeSelf);
        Assert.Contains(Manager.instance.Cards, card => card.skill == Skill.MultiplyTotalTransportation && card.position == Position.Elevator);
        // The notify icon stays active while claimable rewards remain and turns inactive once
        // rewards 0 and 1 are claimed as well.
        Assert.Contains("notifyIcon (active)", Play("show EventController"));
        Play("EventController.ClaimReward 0", "EventController.ClaimReward 1", "EventController.CloseEventRewardPopup");
        Assert.Contains("notifyIcon (inactive)", Play("show EventController"));
    }

    [Fact]
    public void EventSystemRulesFollowTheConfiguration()
    {
        Start();
        Enter();
        var system = _EventSystem.instance;
        // The unlock prices double, then quadruple, in turn: 10 ×2 = 20, ×4 = 80, ×2 = 160, ×4 =
        // 640, and so on.
        Assert.Equal(new double[] { 10, 20, 80, 160, 640, 1280, 5120 }, Enumerable.Range(0, 7).Select(f => system.GetMineShaftUnlockPrice(f)));

        var shaft = system.GetMineShaftProperties(4, 0, 1, 1f);
        Assert.Equal((2, 10d, 5d, 2d), (shaft.miners, shaft.workerCapacity, shaft.miningSpeed, shaft.totalExtraction));
        shaft = system.GetMineShaftProperties(4, 0, 5, 1f);
        Assert.Equal((4, 51d, 26d, 9d), (shaft.miners, shaft.workerCapacity, shaft.miningSpeed, shaft.totalExtraction));
        // Changing the second argument from 0 to 1 doubles the worker capacity from 10 to 20.
        Assert.Equal(20, system.GetMineShaftProperties(4, 1, 1, 1f).workerCapacity);

        var elevator = system.GetElevatorProperties(3, 1);
        Assert.Equal((500d, 500d, 4.2f, 206d), (elevator.load, elevator.loadingSpeed, elevator.movementSpeed, elevator.totalTransportation));
        elevator = system.GetElevatorProperties(3, 5);
        Assert.Equal((1428d, 5.5f), (elevator.load, elevator.movementSpeed));
        var warehouse = system.GetWarehouseProperties(7, 1);
        Assert.Equal((2, 500d, 4f, 91d), (warehouse.transporter, warehouse.loadPerTransporter, warehouse.walkingSpeed, warehouse.totalTransportation));
        Assert.Equal(3, system.GetWarehouseProperties(7, 5).transporter);

        Assert.Equal(120, system.GetUpgradePrice(1, 1, Position.Elevator, 0));
        Assert.Equal(3115, system.GetUpgradePrice(1, 10, Position.Warehouse, 0));
        Assert.Equal(96, system.GetUpgradePrice(1, 1, Position.MineShaft, 2));
        Assert.Equal(5, system.GetMaxUpgradeLevel(1000, 1, 0, Position.Elevator, 0));
        Assert.Equal(8, system.GetMaxUpgradeLevel(1000, 1, 50, Position.Elevator, 0));
        // Never past the max level: a maxed shaft shows no level-up arrow and the max step stays buyable.
        Assert.Equal((3, 0), (system.GetMaxUpgradeLevel(1e9, 2, 0, Position.MineShaft, 0), system.GetMaxUpgradeLevel(1e9, 5, 0, Position.MineShaft, 0)));
        // Boosts come at levels 3 and 5. From level 5 there is no next one, which is reported as
        // int.MaxValue.
        Assert.Equal((3, 0, 5, 3, int.MaxValue, 5), (system.GetNextBoostAtLevel(1, Position.MineShaft), system.GetLastBoostAtLevel(1, Position.MineShaft),
            system.GetNextBoostAtLevel(3, Position.MineShaft), system.GetLastBoostAtLevel(3, Position.MineShaft),
            system.GetNextBoostAtLevel(5, Position.MineShaft), system.GetLastBoostAtLevel(5, Position.MineShaft)));

        // Each fence costs eight times the previous one in cash and lasts ten seconds longer. Its
        // super cash price is its time divided by five: 10/5 = 2, 20/5 = 4, 30/5 = 6.
        Assert.Equal(new[] { (40d, 10, 2), (320d, 20, 4), (2560d, 30, 6) }, new[] { 2, 4, 6 }.Select(f => system.GetFenceProperties(f))
            .Select(fence => (fence.cashPrice, fence.remaining, fence.superCashPrice)));
    }

    [Fact]
    public void ManagersCostDoubleEachAndGetOnlySkillsOfTheirPosition()
    {
        Start();
        Enter();
        var system = _EventSystem.instance;
        // Each further mine shaft manager costs twice as much as the one before.
        Assert.Equal(new double[] { 20, 40, 80 }, Enumerable.Range(0, 3).Select(i => system.GetManagerPrice(i, Position.MineShaft)));
        for (var i = 0; i < 40; i++)
        {
            var elevator = system.GetManagerProfile(Position.Elevator, 20);
            Assert.DoesNotContain(elevator.skill, new[] { Skill.MiningSpeed, Skill.WalkingSpeed });
            // The cooldown depends on experience: 60 for Junior, 50 for Senior and 40 otherwise.
            Assert.Equal(elevator.experience == Experience.Junior ? 60 : elevator.experience == Experience.Senior ? 50 : 40, elevator.cooldown);
            Assert.DoesNotContain(system.GetManagerProfile(Position.MineShaft, 20).skill, new[] { Skill.LoadExpansion, Skill.MovementSpeed, Skill.LoadingSpeed });
        }

        // A manager hired while one transporter of a tapped trip is back and the other still carries sets both going.
        Find<_EventElevator>().SetCash(400);
        Play("tap _EventWarehouse.appointButton", "wait 4");
        Hire("_EventWarehouse");
        Play("wait 2");
        Assert.All(Field<System.Collections.Generic.List<Transform>>(Find<_EventWarehouse>(), "transporters"), t => Assert.True(t.position.x < 4));
    }

    [Fact]
    public void ABoostThatRanOutWhileAwayFromTheEventMineIsCoolingDownOnReturn()
    {
        Start();
        Enter();
        Play("tap _Events.unlockButton");
        Hire("_EventMineShaft#1");
        Hire("_EventElevator");
        Hire("_EventWarehouse");
        Play("_EventMineShaft.ManagerSkill", "_EventElevator.ManagerSkill", "_EventWarehouse.ManagerSkill", "_Events.ExitEventMine", "wait 2");

        // Back ten seconds after each boost ended.
        foreach (var kept in Kept.profile)
            kept.skillTime = DateTime.Parse(kept.skillTime).AddSeconds(-kept.maintain - 10).ToString();
        Enter();
        Assert.Equal(3, Kept.profile.Count);
        // The five-second range allows for the time that passes while the mine is entered again. A
        // running cooldown keeps the boost button hidden.
        Assert.All(Kept.profile, p => Assert.InRange(p.cooldownRemaining, p.cooldown - 15, p.cooldown - 10));
        Assert.Contains("boostButton (inactive)", Play("show _EventElevator"));
    }

    [Fact]
    public void FenceTimerOpensTheNextFloorAndKeepsRunningAcrossAnExit()
    {
        Start();
        Enter();
        Play("_Events.UnlockMineShaft", "_Events.UnlockMineShaft");
        var events = Find<_Events>();
        var barrier = Field<Transform>(events, "barrier").gameObject;
        Assert.False(barrier.activeSelf);
        // The fence's timer runs 10 seconds, so 7s is left after three seconds. The fence costs
        // 40, and 30 cash remains after paying.
        Assert.Contains("cashPriceLabel = 40", Play("tap _EventFence#1.unlockButton", "wait 3", "show _EventFence#1"));
        Assert.Equal(30, Field<double>(events, "cash"));
        Assert.Contains("timerLabel = 7s", Play("show _EventFence#1"));

        // Only the first event is selectable while the fence is still running.
        Play("_Events.ExitEventMine", "wait 2", "EventController.EventPopupDisplay");
        Assert.Equal((true, false), (Select(0).interactable, Select(1).interactable));
        Enter();
        var fence = Find<_EventFence>();
        Assert.True(fence.Property.process);
        // The timer keeps counting while the player is away; the 8-second wait after returning
        // finishes it. The fence then hides, the barrier shows and fence index 4 is saved.
        Assert.InRange(fence.Property.remaining, 5, 7);
        Play("wait 8");
        Assert.False(fence.gameObject.activeSelf);
        Assert.True(Field<Transform>(Find<_Events>(), "barrier").gameObject.activeSelf);
        Assert.Equal(4, Kept.fenceIndex);
    }

    [Fact]
    public void SuperCashFinishesAFenceAtOneSuperCashForEachFiveSecondsLeft()
    {
        Start();
        Controller.instance.SetSuperCash(1);
        Enter();
        // Paying with super cash before the timer has started does nothing.
        Play("_Events.UnlockMineShaft", "_Events.UnlockMineShaft", "_EventFence#1.UnlockWithSuperCash");
        var fence = Find<_EventFence>();
        Assert.False(fence.Property.process);
        // With 9 seconds left the price is 2 (9 / 5 rounded up), so the single super cash is not
        // enough.
        Assert.Contains("[notify] Not enough super cash.", Play("tap _EventFence#1.unlockButton", "wait 1", "tap _EventFence#1.superCashButton"));
        Assert.Equal(2, fence.Property.superCashPrice);
        // With 4 seconds left the price falls to 1, which spends the last super cash and unlocks
        // the fence.
        Play("wait 5", "tap _EventFence#1.superCashButton");
        Assert.False(fence.gameObject.activeSelf);
        Assert.Equal(0, Database.instance.GetData.superCash);
        Assert.True(fence.Property.unlock);
    }
}

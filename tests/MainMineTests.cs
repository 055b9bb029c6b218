/*
 * Drives the main mine through the player's lines and checks cash, prices, parts and saved state
 * against the numbers the game's settings give. Each test starts on a fresh save from GameTest.
 * SetCash and SetSuperCash add to the balance rather than replace it: the start balance is 25, so
 * SetCash 985 gives 1000. Time away is made by moving the mine's offline stamp back, either in the
 * saved JSON after a quit (ComeBackAfter) or in the live data between pause and resume
 * (ResumeAfter). Expected numbers are traced from each test's own purchases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class MainMineTests : GameTest
{
    /// <summary>
    /// Reads the controller's private cash field by reflection, so tests compare exact doubles
    /// instead of formatted labels such as 1.2K.
    /// </summary>
    static double Cash => Field<double>(Controller.instance, "cash");
    static Database.Mine Mine => Controller.instance.Data.mine[0];
    static Elevator.Properties Lift => Elevator.instance.Property;

    /// <summary>
    /// The whole screen as the Graphic object prints it; tests search it for "name = value" and
    /// "(active)" lines.
    /// </summary>
    string Screen() => Play("show Graphic");

    // Quits, moves the save's "last seen" stamp back by the time away, and starts again.
    void ComeBackAfter(int seconds)
    {
        Play("quit");
        // The save is read only after the quit has written it; editing it before quitting would be
        // overwritten by the quit's own save.
        var data = JsonUtility.FromJson<Database.Data>(PlayerPrefs.GetString("Data"));
        data.mine[0] = Away(data.mine[0], seconds);
        PlayerPrefs.SetString("Data", JsonUtility.ToJson(data));
        // Rebuilding the host and scenes makes the start read the edited save as a fresh launch
        // would.
        Host.Reset();
        Scenes.Register();
        player.Start();
    }

    // The same while the game only sleeps in the background.
    void ResumeAfter(int seconds)
    {
        Play("pause");
        // Changed while paused, so the resume sees the older stamp and counts the seconds as time
        // away.
        Controller.instance.Data.mine[0] = Away(Mine, seconds);
        Play("resume");
    }

    static Database.Mine Away(Database.Mine mine, int seconds)
    {
        // DateTime.Now minus the seconds, kept as a string; for 600 seconds the collect popup
        // shows 10m.
        mine.offline = DateTime.Now.AddSeconds(-seconds).ToString();
        return mine;
    }

    void HireManagers()
    {
        // Hires a manager for the shaft, the elevator and the warehouse; with all three on one
        // shaft, idle cash reads 2/s.
        foreach (var part in new[] { "MineShaft", "Elevator", "Warehouse" })
            Play("tap " + part + ".managerButton", "Manager.HireManager false", "Manager.CloseManagerPopup");
    }

    /// <summary>
    /// Tests follow collecting with a wait and accept a range, since the mine keeps earning while
    /// the wait runs.
    /// </summary>
    double Gain(params string[] lines)
    {
        var before = Cash;
        Play(lines);
        return Cash - before;
    }

    /// <summary>
    /// Passes only if every text appears somewhere in seen.
    /// </summary>
    static void Shows(string seen, params string[] texts) => Assert.All(texts, text => Assert.Contains(text, seen));

    /// <summary>
    /// Taps the unlock button count times, once per shaft.
    /// </summary>
    void OpenShafts(int count)
    {
        for (var i = 0; i < count; i++)
            Play("tap Controller.unlockButton");
    }

    [Fact]
    public void OpeningAShaftTakesItsPriceAndLengthensTheCable()
    {
        // 25 cash less the first shaft's price of 10 leaves 15, and the next price reads 50; the
        // cable's y scale is 2 with one shaft and 4 with two.
        Start();
        Assert.Contains("unlockPriceLabel = 50", Play("Controller.UnlockMineShaftWithCash", "show Controller"));
        Assert.Equal(15, Cash);
        Assert.Single(Host.FindAll<MineShaft>());
        Assert.Equal(2f, Field<Transform>(Elevator.instance, "cable").localScale.y);

        Play("Controller.SetCash 985");
        HireManagers();
        // Super cash 4 is one short of the price of 5; adding 1 makes it exact, and the unlock
        // leaves 0.
        Assert.Contains("unlockSuperCash = 5", Play("Controller.SetSuperCash 4", "show Controller"));
        Assert.Contains("[notify] Not enough super cash.", Play("Controller.UnlockMineShaftWithSuperCash"));
        Play("Controller.SetSuperCash 1", "Controller.UnlockMineShaftWithSuperCash", "Confirm.Yes");
        Assert.Equal(2, Host.FindAll<MineShaft>().Count);
        Assert.Equal(0, Controller.instance.GetSuperCash);
        Assert.Equal(4f, Field<Transform>(Elevator.instance, "cable").localScale.y);
    }

    [Fact]
    public void MinersElevatorAndTransportersCarryTheCashToThePlayer()
    {
        // The shaft mines 20 in six seconds, the elevator lifts all 20 and leaves the shaft at 0,
        // and the warehouse adds them to the 15 left after the unlock, giving 35.
        Start();
        Play("Controller.UnlockMineShaftWithCash", "MineShaft.StartMining", "wait 6");
        Assert.Contains("cashLabel = 20", Play("show MineShaft"));
        Play("tap Elevator.appointButton", "wait 8");
        Assert.Contains("cashLabel = 20", Play("show Elevator"));
        Assert.Equal(0, Find<MineShaft>().Property.cash);
        Play("tap Warehouse.appointButton", "wait 8");
        Assert.Contains("mainScreen.cash = 35", Screen());
        Assert.Equal(0, Lift.cash);
    }

    [Fact]
    public void UpgradesTakeTheirPriceRaiseThePartsAndPaySuperCashAtABoostLevel()
    {
        Start();
        Play("Controller.UnlockMineShaftWithCash", "Controller.SetCash 985", "tap MineShaft.levelButton");
        Assert.Contains("mineShaftPopup.upgradePrice = 11", Screen());
        Play("Controller.SetUpgradeMineShaftStep 1", "tap Graphic.mineShaftPopup.upgradeButton", "Controller.CloseMineShaftPopup",
            "tap Elevator.levelButton", "Controller.SetUpgradeElevatorStep 10", "tap Graphic.elevatorPopup.upgradeButton", "Controller.CloseElevatorPopup",
            "tap Warehouse.levelButton", "Controller.SetUpgradeWarehouseStep 10", "tap Graphic.warehousePopup.upgradeButton");
        var seen = Screen();

        // 15 + 985 = 1000, less 11 for one shaft level and 351 each for ten elevator and ten
        // warehouse levels, the prices GetUpgradePrice returns in the model test.
        Assert.Equal(1000 - 11 - 351 - 351, Cash);
        Assert.Equal((2, 22d), (Find<MineShaft>().Property.level, Find<MineShaft>().Property.workerCapacity));
        Assert.Equal((11, 121d), (Lift.level, Lift.load));
        Assert.Equal(2, Host.FindAll<Transporter>().Count);
        Shows(seen, "warehousePopup.level = Level 11", "mainScreen.superCash = 4");
    }

    [Fact]
    public void ComingBackPaysIdleCashForTheTimeAwayAndOffersItAgainForAnAd()
    {
        Start();
        Play("Controller.UnlockMineShaftWithCash", "Controller.SetCash 985");
        HireManagers();
        Assert.Contains("mainScreen.idleCash = 2/s", Screen());

        Play("Boost.AddAdsBoost");
        // 600 seconds at 2/s gives 1200, shown as 1.2K over 10m.
        ComeBackAfter(600);
        Shows(Screen(), "popup.collectPopup (active)", "collectPopup.offlineCash = 1.2K", "collectPopup.offlineTime = 10m");

        Assert.InRange(Gain("Controller.CollectIdleCash", "wait 3"), 1200, 1260);
        Shows(Screen(), "popup.recollectPopup (active)", "recollectPopup.offlineCash = 1.2K");
        // Collecting is offered again for an ad; watching it pays the same sum once more and
        // closes the recollect popup.
        Assert.InRange(Gain("Recollect.WatchAdsToRecollect", "wait 2"), 1200, 1260);
        Assert.Contains("popup.recollectPopup (inactive)", Screen());
    }

    [Fact]
    public void AFenceOpensWhenItsTimerRunsOut()
    {
        Start();
        // 200000 + 25 less 7810 for five shafts (10 + 50 + 250 + 1250 + 6250) and 31250 for the
        // fence; a sixth unlock tap shows nothing while the fence stands.
        Play("Controller.SetCash 200000");
        OpenShafts(5);
        Assert.Contains("(not shown)", Play("tap Controller.unlockButton"));
        Assert.Equal(5, Host.FindAll<MineShaft>().Count);
        Shows(Play("show Fence#1", "tap Fence#1.unlockButton", "show Fence#1"), "cashPriceLabel = 31.25K", "superCashPriceLabel = 5", "processGroup (active)", "timerLabel = 30s");
        Assert.Equal(200025 - 7810 - 31250, Cash);

        // Once the 30 s timer ends, the fence hides, fenceIndex moves to 10, the mission flag is
        // set and a sixth shaft can open.
        Play("wait 31");
        Assert.False(Find<Fence>().gameObject.activeSelf);
        Assert.Equal(10, Mine.fenceIndex);
        Assert.True(Controller.instance.Data.mission);
        OpenShafts(1);
        Assert.Equal(6, Host.FindAll<MineShaft>().Count);
    }

    [Fact]
    public void SuperCashOpensAFenceAtOnceAndTooLittleOfEitherSaysSo()
    {
        Start();
        // 7785 + 25 is exactly the five shafts' price, so cash and super cash are both 0, both
        // fence prices fail and no timer starts.
        Play("Controller.SetCash 7785");
        OpenShafts(5);
        Shows(Play("Fence#1.UnlockWithCash", "Fence#1.UnlockWithSuperCash"), "[notify] Not enough cash.", "[notify] Not enough super cash.");
        Assert.False(Find<Fence>().Property.process);

        Play("Controller.SetSuperCash 5", "Fence#1.UnlockWithSuperCash", "Confirm.Yes");
        Assert.False(Find<Fence>().gameObject.activeSelf);
        Assert.Equal(10, Mine.fenceIndex);
        Assert.Equal(0, Controller.instance.GetSuperCash);
    }

    [Fact]
    public void AnAdAndTimeAwayShortenTheFenceTimer()
    {
        Start();
        Play("Controller.SetCash 100000");
        OpenShafts(5);
        // The ad cuts the 30 s timer to 20. Five paused seconds bring it to about 15, with slack
        // for frame time, and sixty seconds away end it.
        Play("Fence#1.UnlockWithCash", "Fence#1.WatchAdsToReduceTime");
        Assert.Equal(20, Find<Fence>().Property.remaining);

        ResumeAfter(5);
        Assert.InRange(Find<Fence>().Property.remaining, 13, 15);

        ComeBackAfter(60);
        Assert.False(Find<Fence>().gameObject.activeSelf);
        Assert.Equal(10, Mine.fenceIndex);
    }

    [Fact]
    public void OfflineCashNeedsTheMinimumTimeIsCappedAndAnAdDoublesIt()
    {
        Start();
        Play("Controller.UnlockMineShaftWithCash", "Controller.SetCash 985");
        HireManagers();

        // 20 s away is below the minimum and brings no popup. 36000 s is capped at two hours: 2/s
        // × 7200 = 14400, and the double button makes it 28800.
        ResumeAfter(20);
        Assert.Contains("popup.collectPopup (inactive)", Screen());

        ResumeAfter(36000);
        Shows(Screen(), "collectPopup.offlineCash = 14.4K", "collectPopup.offlineTime = 2h 0m");

        Assert.Contains("collectPopup.offlineCash = 28.8K", Play("tap Graphic.collectPopup.doubleButton", "show Graphic"));
        Assert.InRange(Gain("tap Graphic.collectPopup.claimButton", "wait 3"), 28800, 28860);
        // Claiming after doubling leaves no recollect offer.
        Assert.Contains("popup.recollectPopup (inactive)", Screen());
    }

    [Fact]
    public void ModelPricesAndPropertiesFollowTheSettings()
    {
        Start();
        var model = Find<Model>();
        // Shaft prices grow fivefold up to 6250, then tenfold to 62500.
        Assert.Equal(new double[] { 10, 50, 250, 1250, 6250, 62500 }, Enumerable.Range(0, 6).Select(model.GetMineShaftPriceWithCash));
        Assert.Equal((11d, 351d, 351d), (model.GetUpgradePrice(0, 1, 1, Position.MineShaft),
            model.GetUpgradePrice(0, 1, 10, Position.Elevator), model.GetUpgradePrice(0, 1, 10, Position.Warehouse)));
        // Exactly 351, the price of ten elevator levels from level 1, buys ten; one less buys
        // nine.
        Assert.Equal((10, 9), (model.GetMaxUpgradeLevel(351, 0, 1, Position.Elevator, 0), model.GetMaxUpgradeLevel(350, 0, 1, Position.Elevator, 0)));
        Assert.Equal((2, 5, 0), (model.GetSuperCashBonus(11, 1, Position.MineShaft), model.GetSuperCashBonus(25, 9, Position.Warehouse),
            model.GetSuperCashBonus(24, 10, Position.Elevator)));
        Assert.Equal((0, 10, 800), (model.GetLastBoostAtLevel(9, Position.MineShaft), model.GetLastBoostAtLevel(24, Position.Elevator),
            model.GetLastBoostAtLevel(900, Position.Warehouse)));
        Assert.Equal((5, 52, 100), (model.GetMineShaftPriceWithSuperCash(1, 2), model.GetMineShaftPriceWithSuperCash(4, 2),
            model.GetMineShaftPriceWithSuperCash(5, 2)));

        // The fence at index 10, the index the first opened fence moves to.
        var fence = model.GetFenceProperty(10);
        Assert.Equal((195312500d, 60, 10, 20, true), (fence.cashPrice, fence.duration, fence.superCashPrice, fence.reduced, fence.locked));

        var shaft = model.GetMineShaftProperty(4, 0, 1, 9, 1);
        Assert.Equal((10, 2, 47d, 24d), (shaft.level, shaft.miners, shaft.workerCapacity, shaft.miningSpeed));
        var elevator = model.GetElevatorProperty(2, 1, 10);
        Assert.Equal((11, 121d, 60d, 1.83f), (elevator.level, elevator.load, elevator.loadingSpeed, elevator.movementSpeed));
        Assert.Equal((2, 121d), (model.GetWarehouseProperty(4, 1, 9).transporter, model.GetWarehouseProperty(4, 1, 10).loadPerTransporter));
    }

    [Fact]
    public void NotEnoughCashBuysNothing()
    {
        Start();
        // With 15 cash nothing is affordable: the second shaft costs 50, every upgrade call leaves
        // its level at 1, and the warehouse popup still prices one level at 22.
        Play("Controller.UnlockMineShaftWithCash", "Controller.UnlockMineShaftWithCash",
            "tap MineShaft.levelButton", "Controller.SetUpgradeMineShaftStep 10", "Controller.UpgradeMineShaft", "Controller.CloseMineShaftPopup",
            "tap Elevator.levelButton", "Controller.UpgradeElevator", "Controller.CloseElevatorPopup",
            "tap Warehouse.levelButton", "Controller.UpgradeWarehouse");
        Assert.Equal(15, Cash);
        Assert.Single(Host.FindAll<MineShaft>());
        Assert.Equal((1, 1, 1), (Find<MineShaft>().Property.level, Lift.level, Warehouse.instance.Property.level));
        Assert.Contains("warehousePopup.upgradePrice = 22", Screen());
    }

    [Fact]
    public void EveryUpgradeStepRunsAndMaxBuysWhatTheCashAffords()
    {
        // Collects the host's log lines, so an exception in any upgrade path fails the test even
        // if play goes on.
        var logged = new List<string>();
        Action<string> log = logged.Add;
        Host.Logged += log;
        Start();
        Play("Controller.UnlockMineShaftWithCash", "Controller.SetCash 1000000");
        // Steps 1, 10 and 50 on each part raise level 1 to 1 + 1 + 10 + 50 = 62, and no printed
        // line may contain "! ".
        foreach (var part in new[] { "MineShaft", "Elevator", "Warehouse" })
            Assert.DoesNotContain("! ", Play(new[] { 1, 10, 50 }.SelectMany(step => new[] { "Controller.SetUpgrade" + part + "Step " + step,
                "Controller.Upgrade" + part }).Prepend("tap " + part + ".levelButton").Append("Controller.Close" + part + "Popup").ToArray()));
        Assert.Equal((62, 62, 62), (Find<MineShaft>().Property.level, Lift.level, Warehouse.instance.Property.level));

        // Step 0 buys as many levels as cash allows, so afterwards cash is below the price of one
        // more elevator level.
        Assert.DoesNotContain("! ", Play("tap Elevator.levelButton", "Controller.SetUpgradeElevatorStep 0", "Controller.UpgradeElevator", "show Graphic"));
        Assert.True(Cash < Find<Model>().GetUpgradePrice(0, Lift.level, 1, Position.Elevator));
        Host.Logged -= log;
        Assert.DoesNotContain(logged, line => line.Contains("Exception"));
    }

    [Fact]
    public void TheElevatorTakesNoMoreThanItsLoad()
    {
        Start();
        // 50 + 25 pays for two shafts at 10 and 50. After ten seconds the elevator holds 30, the
        // first shaft is empty and 40 is left in the second.
        Play("Controller.SetCash 50", "Controller.UnlockMineShaftWithCash", "Controller.UnlockMineShaftWithCash",
            "MineShaft#1.StartMining", "MineShaft#2.StartMining", "wait 6", "tap Elevator.appointButton", "wait 10");
        Assert.Equal((30d, 0d, 40d), (Lift.cash, Find<MineShaft>(1).Property.cash, Find<MineShaft>(2).Property.cash));
    }
}

/*
 * Drives the game through GameTest's scripted Play commands to check income boosts, shop
 * purchases, daily gifts and the piggy bank. Each test calls Start, then passes Play command
 * strings (method calls, taps, waits, "show" dumps) and asserts on the text Play returns or on
 * private fields read through Field and Find. Restart checks what carries over to a new run, such
 * as remaining boost time, the gift day count and the ad cooldown. One test pins server.Clock and
 * restores it in a finally block.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class BoostTests : GameTest
{
    /// <summary>
    /// Reads Controller's private cash field by reflection on every access, so a value taken before
    /// a step can be compared with one taken after it.
    /// </summary>
    static double Cash => Field<double>(Controller.instance, "cash");

    [Fact]
    public void AnAdBoostDoublesTheIncomeCountsDownAndSurvivesARestart()
    {
        Start();
        Play("Controller.UnlockMineShaftWithCash", "Boost.OpenBoostPopup", "Boost.AddAdsBoost", "wait 3");
        var shown = Play("show Boost");
        // After one ad boost and three seconds, 1m 57s is left, which fits a 120-second boost (120
        // - 3 = 117 s).
        Assert.Contains("boostRemaining = 1m 57s", shown);
        Assert.Contains("boostTotalLabel = x2", shown);
        Assert.Contains("boostBorder (active)", shown);

        Play("MineShaft.StartMining", "wait 6", "Elevator.StartRiding", "wait 7", "Warehouse.StartTransport", "wait 8");
        Assert.Contains("mainScreen.cash = 55", Play("show Graphic"));

        var left = Boost.instance.AdsBoostRemaining;
        Restart();
        // The lower bound allows up to three seconds to pass during Restart; a value above left
        // would mean the restored timer had grown or been reset.
        Assert.InRange(Boost.instance.AdsBoostRemaining, left - 3, left);
        Assert.Contains("boostTotalLabel = x2", Play("show Boost"));
    }

    [Fact]
    public void AdBoostTimeStopsAtTheMaximumAndBoostsMultiplyEachOther()
    {
        Start();
        var shown = Play(Enumerable.Repeat("Boost.AddAdsBoost", 5).ToArray());
        // Five ads at 120 seconds each reach the 600-second cap exactly, so none of them triggers
        // the maximum notice; only the sixth one does.
        Assert.Equal(600, Boost.instance.AdsBoostRemaining);
        Assert.DoesNotContain("Boost Maximium", shown);
        Assert.Contains("[notify] Boost Maximium", Play("Boost.AddAdsBoost"));
        Assert.Contains("boostRemaining = 10m 0s", Play("show Boost"));

        var boost = Boost.instance;
        // The two identical x2 items are expected to merge into one entry with 5 + 5 = 10 seconds,
        // while the x3 item stays separate.
        boost.AddItemBoost(new Item { boostEffective = 2, boostDuration = 5 });
        boost.AddItemBoost(new Item { boostEffective = 2, boostDuration = 5 });
        boost.AddItemBoost(new Item { boostEffective = 3, boostDuration = 20 });
        Assert.Equal(2, boost.ItemBoosts.Count);
        Assert.Equal(10, boost.ItemBoosts[0].boostRemaining);
        // The expected values fit item boosts adding among themselves and the sum multiplying the
        // other boosts: (2 + 3) × ad x2 = 10, then × ForeverBoost 2 = 20.
        Assert.Equal(10f, boost.BoostEffective);
        boost.ForeverBoost = 2;
        Assert.Equal(20f, boost.BoostEffective);

        // After 11 seconds the 10-second x2 item has run out and 3 × 2 × 2 = 12; the ad boost is
        // still running because it started at 600 seconds.
        Play("wait 11");
        Assert.Equal(12f, boost.BoostEffective);
        // After 21 seconds the 20-second x3 item has also ended, leaving only ad x2 × forever x2 =
        // 4.
        Play("wait 10");
        Assert.Empty(boost.ItemBoosts);
        Assert.Equal(4f, boost.BoostEffective);
    }

    [Fact]
    public void ABoostBoughtInTheShopStacksInTheInventoryAndIsUsedFromThere()
    {
        Start();
        // Twenty super cash buys product 0 twice, so each purchase costs 10; the second purchase
        // stacks onto the first inventory item instead of adding another.
        Play("Controller.SetSuperCash 20", "Shop.OpenShop x", "Shop.SelectProduct 0", "Confirm.Yes");
        Assert.Contains("[notify] Item moved to inventory.", Play("Shop.SelectProduct 0", "Confirm.Yes"));
        var item = Assert.Single(Inventory.instance.Items);
        // The boost duration of 300 seconds is the "5m 0s" that the use notice shows below.
        Assert.Equal((ItemTYPE.BoostIncome, 2, 300, 2), (item.itemTYPE, item.itemCount, item.boostDuration, item.boostEffective));
        Assert.Contains("mainScreen.superCash = 0", Play("show Graphic"));

        Assert.Contains("popup.inventoryPopup (active)", Play("Controller.InventoryDisplay", "show Graphic"));
        Assert.Contains("[notify] x2 income for 5m 0s", Play("Inventory.Use 0"));
        Assert.Equal(1, item.itemCount);
        Assert.Contains("boostTotalLabel = x2", Play("show Boost"));
        // Using the last item removes it from the inventory. The second use adds 300 seconds to
        // the existing boost entry, which gives about 600 seconds less the few that have elapsed.
        Play("Inventory.Use 0");
        Assert.Empty(Inventory.instance.Items);
        Assert.Contains("emptyLabel (active)", Play("show Inventory"));
        Assert.InRange(Assert.Single(Boost.instance.ItemBoosts).boostRemaining, 595, 600);
    }

    [Fact]
    public void TheDaysGiftIsCollectedOnceAndTheDayCountAdvances()
    {
        Start();
        Play("DailyGifts.DailyGiftDisplay");
        var cash = Cash;
        // Collecting day one's gift is expected to add 1000 cash.
        Assert.Contains("[notify] Collect successfully.", Play("tap DailyGifts.collectButton"));
        Assert.Equal(cash + 1000, Cash);
        var days = Field<GameObject[]>(Find<DailyGifts>(), "daysItem");
        // The third child of the first day's item is expected to turn active once that gift is
        // collected.
        Assert.True(days[0].transform.GetChild(2).gameObject.activeSelf);
        Assert.Contains("(not interactable)", Play("tap DailyGifts.collectButton"));

        // After a relaunch on the same day the count stays at 1 and the gift cannot be collected
        // again; precision 0 makes the double comparison tolerant of rounding.
        Restart();
        Play("DailyGifts.DailyGiftDisplay");
        Assert.Equal(1, Find<DailyGifts>().DailyGift);
        Assert.Contains("(not interactable)", Play("tap DailyGifts.collectButton"));
        Assert.Equal(cash + 1000, Cash, 0);
    }

    [Fact]
    public void ANewDayGivesTheNextDaysGiftAndAfterTheSeventhDayTheFirstAgain()
    {
        Start();
        var gifts = Find<DailyGifts>();
        // The values are set on the live instance and must survive Restart for the new run to see
        // a new day.
        gifts.DailyGift = 1;
        gifts.LastGift = DateTime.Now.AddDays(-1);
        Restart();
        Play("DailyGifts.DailyGiftDisplay", "tap DailyGifts.collectButton");
        // Day two's gift is expected to be 10 super cash.
        Assert.Contains("mainScreen.superCash = 10", Play("show Graphic"));
        Assert.Equal(2, Find<DailyGifts>().DailyGift);

        // Find is called again because Restart gives new scene objects; the old reference would no
        // longer be the one in play.
        gifts = Find<DailyGifts>();
        gifts.DailyGift = 7;
        gifts.LastGift = DateTime.Now.AddDays(-1);
        Restart();
        var cash = Cash;
        Play("DailyGifts.DailyGiftDisplay", "tap DailyGifts.collectButton");
        // Collecting on day seven wraps the count to 1 and pays the same 1000 cash as day one.
        Assert.Equal(1, Find<DailyGifts>().DailyGift);
        Assert.Equal(cash + 1000, Cash);
    }

    [Fact]
    public void ANewPlayerGetsTheFirstGiftOnNewYearsDay()
    {
        // Pins the time server to a fixed moment at the turn of a year; the finally block puts the
        // live clock back even if an assertion fails.
        server.Clock = () => new DateTimeOffset(new DateTime(2036, 1, 1, 12, 0, 0));
        try
        {
            Start();
            Assert.Contains("[notify] Collect successfully.", Play("DailyGifts.DailyGiftDisplay", "tap DailyGifts.collectButton"));
            Assert.Equal(1, Find<DailyGifts>().DailyGift);
        }
        finally
        {
            server.Clock = () => DateTimeOffset.UtcNow;
        }
    }

    [Fact]
    public void TheShopSellsInstantCashForSuperCash()
    {
        Start();
        var shown = Play("Controller.SetSuperCash 10", "Shop.OpenShop x", "show Graphic");
        Assert.Contains("popup.shopPopup (active)", shown);
        // The third booth is the instant-cash product: its first child shows the amount (1K) and
        // the label under its third child shows the price (10).
        var booth = Field<GameObject[]>(Find<Shop>(), "superCashBooth")[2].transform;
        Assert.Equal("1K", booth.GetChild(0).GetComponent<Text>().text);
        Assert.Equal("10", booth.GetChild(2).GetChild(0).GetComponent<Text>().text);

        var cash = Cash;
        // Buying it turns all 10 super cash into 1000 cash.
        Assert.Contains("[notify] Purchase Complete.", Play("Shop.SelectProduct 2", "Confirm.Yes"));
        Assert.Equal(cash + 1000, Cash);
        Assert.Equal(0, Controller.instance.GetSuperCash);
    }

    [Fact]
    public void SuperCashFromTheShopIsFreeOnceThenThreeAdsThenACooldown()
    {
        Start();
        Play("Shop.OpenShop x");
        // Five taps: the expected four grants are the free one plus three ads, and the fifth tap
        // finds the button disabled.
        var shown = Play(Enumerable.Repeat("tap Shop.superCashAds.watchAdsButton", 5).ToArray());
        // Splitting on the message gives one more piece than there are occurrences, hence the
        // minus one.
        Assert.Equal(4, shown.Split("Received 5 Super Cash").Length - 1);
        Assert.EndsWith("(not interactable)", shown.Trim());
        // Four grants of 5 give 20.
        Assert.Equal(20, Controller.instance.GetSuperCash);
        shown = Play("show Shop");
        Assert.Contains("superCashAds.unavailable (active)", shown);
        Assert.Contains("superCashAds.cooldownRemaining = 4h 0m", shown);

        // The 4-hour cooldown persists across a relaunch, so the button stays disabled and no
        // super cash is added.
        Restart();
        Play("Shop.OpenShop x");
        Assert.Contains("(not interactable)", Play("tap Shop.superCashAds.watchAdsButton"));
        Assert.Equal(20, Controller.instance.GetSuperCash);
    }

    [Fact]
    public void TooLittleSuperCashBuysNothingInTheShop()
    {
        Start();
        // Five super cash is less than product 0's price of 10, so the confirm popup never opens
        // and nothing reaches the inventory.
        var shown = Play("Controller.SetSuperCash 5", "Shop.SelectProduct 0", "show Confirm");
        Assert.Contains("[notify] Not enough super cash.", shown);
        Assert.Contains("confirmPopup (inactive)", shown);
        Assert.Empty(Inventory.instance.Items);
        Assert.Equal(5, Controller.instance.GetSuperCash);
    }

    [Fact]
    public void FromThreeShaftsThePigComesAndItsPiggyBankIsCollected()
    {
        Start();
        // Cash is set to 1000 so that three shafts can be unlocked; the pig only appears once
        // there are three of them.
        Play("Controller.SetCash 1000", "Controller.UnlockMineShaftWithCash", "Controller.UnlockMineShaftWithCash",
            "Controller.UnlockMineShaftWithCash");
        var pig = Field<GUIButton>(Find<PigletGift>(), "pig").gameObject;
        Assert.False(pig.activeSelf);
        // Waits in 5-second steps, at most 20 times (100 seconds), for the pig to appear.
        for (var i = 0; i < 20 && !pig.activeSelf; i++)
            Play("wait 5");
        Assert.True(pig.activeSelf);
        var shown = Play("tap PigletGift.pig", "show Graphic");
        Assert.Contains("popup.piggyBankPopup (active)", shown);
        // The popup offers the stored 1K and a 5K option; Collect takes the plain 1K.
        Assert.Contains("piggyBankPopup.cashLabel = 1K", shown);
        Assert.Contains("piggyBankPopup.doubleCashLabel = 5K", shown);

        var cash = Cash;
        Assert.Contains("[notify] Received 1K cash", Play("PigletGift.Collect"));
        Assert.Equal(cash + 1000, Cash);
        Assert.Contains("popup.piggyBankPopup (inactive)", Play("show Graphic"));
    }
}

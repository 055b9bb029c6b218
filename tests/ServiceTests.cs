/*
 * Tests remote config, rewarded ads, store purchases and the time server by driving the game
 * through GameTest's Start, Play and Restart. Each test seeds PlayerPrefs or a static stub before
 * starting, then checks both the live singletons and the text Play returns: "[notify]" lines and
 * "show" dumps. Two tests change shared statics, server.Clock and Scenes.ServerUrl, and restore
 * them in finally so that later tests get the normal values back.
 */
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

// Job 20 (remote config) and the outside services' paths: ads, the store, the time server.
public class ServiceTests : GameTest
{

    [Fact]
    public void RemoteConfigLoadsTheSavedValuesThroughFirebaseAndSavesThem()
    {
        // These values are saved before Start, so the assertion shows they win over the defaults.
        // forceAds is stored as the string "True", not as an int.
        PlayerPrefs.SetInt("adsRate", 7);
        PlayerPrefs.SetInt("adsDelay", 30);
        PlayerPrefs.SetString("forceAds", "True");
        Start();
        var remote = RemoteController.instance;
        Assert.Equal((7, 30, true), (remote.adsRate, remote.adsDelay, remote.forceAds));

        // With PlayerPrefs empty, the restart falls back to 3, 120 and false and writes them back.
        // forceAds is written as the string "False".
        PlayerPrefs.DeleteAll();
        Restart();
        remote = RemoteController.instance;
        Assert.Equal((3, 120, false), (remote.adsRate, remote.adsDelay, remote.forceAds));
        Assert.Equal((3, 120, "False"), (PlayerPrefs.GetInt("adsRate"), PlayerPrefs.GetInt("adsDelay"), PlayerPrefs.GetString("forceAds")));
    }

    [Fact]
    public void RewardedAdPaysItsRewardAndANotLoadedAdSaysSo()
    {
        Start();
        // Each watched ad pays 5 super cash, so two ads leave a balance of 10.
        Assert.Contains("[notify] Received 5 Super Cash", Play("Shop.WatchAdsToGetSuperCash"));
        Assert.Contains("[notify] Received 5 Super Cash", Play("Shop.WatchAdsToGetSuperCash"));
        Assert.Equal(10, Controller.instance.GetSuperCash);

        // With the ad marked as not loaded, the attempt only notifies and pays nothing, so the
        // balance stays at 10.
        GalriTraUtils.AdsLoaded = false;
        Assert.Contains("[notify] No video rewarded.", Play("Shop.WatchAdsToGetSuperCash"));
        Assert.Equal(10, Controller.instance.GetSuperCash);
    }

    [Fact]
    public void StoreAnswersUnpaidAndOnlyAPaidPurchaseGivesSuperCash()
    {
        Start();
        // StubStore answers unpaid unless PayNext is set, and "wait 0.5" gives that answer time to
        // arrive. A failed purchase must not create the "Paid" key, which SettingsTests' forced-ad
        // rule reads.
        Assert.Contains("[notify] Purchase failed.", Play("Shop.BuySuperCash 0", "wait 0.5"));
        Assert.Equal(0, Controller.instance.GetSuperCash);
        Assert.False(PlayerPrefs.HasKey("Paid"));

        // PayNext is set again before each purchase that should be paid. Product 1 gives 300 super
        // cash and records "Paid".
        StubStore.PayNext = true;
        Assert.Contains("[notify] Purchase Complete.", Play("Shop.BuySuperCash 1", "wait 0.5"));
        Assert.Equal(300, Controller.instance.GetSuperCash);
        Assert.True(PlayerPrefs.HasKey("Paid"));

        StubStore.PayNext = true;
        // The private checkUrl is changed by reflection to a local address that the test expects
        // to fail. The purchase then ends with "No internet connection" even though a paid answer
        // is queued, and cash stays at 300.
        typeof(Network).GetField("checkUrl", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Find<Network>(), "http://127.0.0.1:1/");
        Assert.Contains("[notify] No internet connection.", Play("Shop.BuySuperCash 0", "wait 0.5"));
        Assert.Equal(300, Controller.instance.GetSuperCash);
    }

    [Fact]
    public void TheTimeServerAnswerReachesTheEventAndTheDailyMission()
    {
        // A fixed clock makes the event's remaining time predictable; the test expects exactly 1h
        // 59m.
        var now = new DateTimeOffset(new DateTime(2035, 12, 31, 21, 59, 59));
        server.Clock = () => now;
        try
        {
            Start();
            Assert.True(_Database.instance.Actived);
            Assert.Contains("remainingTime[0] = Time left: <color=#FFEE00FF>1h 59m</color>", Play("show EventController"));

            // Five shafts are bought on a billion cash, and the daily-mission button stays
            // inactive until the fence is unlocked.
            Play("Controller.SetCash 1000000000", "Controller.UnlockMineShaftWithCash", "Controller.UnlockMineShaftWithCash",
                "Controller.UnlockMineShaftWithCash", "Controller.UnlockMineShaftWithCash", "Controller.UnlockMineShaftWithCash");
            Assert.Contains("dailyMissionButton (inactive)", Play("show DailyMission"));
            Assert.Contains("dailyMissionButton (active)", Play("Controller.UnlockFence", "wait 0.5", "show DailyMission"));
            // DailyMission's private current equals the server time converted to local time, so
            // the mission follows the server clock and not the machine's.
            Assert.Equal(now.LocalDateTime, Field<DateTime>(Find<DailyMission>(), "current"));
        }
        finally
        {
            server.Clock = () => DateTimeOffset.UtcNow;
        }
    }

    [Fact]
    public void WithoutTheTimeServerTheEventIsNotAvailable()
    {
        var url = Scenes.ServerUrl;
        // With the time server unreachable, Actived stays false and the event shows as unavailable
        // with its pack hidden.
        Scenes.ServerUrl = "http://127.0.0.1:1";
        try
        {
            Start();
            Assert.False(_Database.instance.Actived);
            var shown = Play("show EventController");
            Assert.Contains("remainingTime[0] = Event not available", shown);
            Assert.Contains("eventPack[0] (inactive)", shown);
        }
        finally
        {
            Scenes.ServerUrl = url;
        }
    }
}

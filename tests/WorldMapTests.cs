/*
 * Tests the world map, unlocking, entering and resetting (prestige) mines, the prestige tower, the
 * epic miner skin, the rating and more-games popups, and Model's price tables. RestartWithCash
 * edits the saved "Data" JSON and relaunches, so a test can start from a chosen balance without
 * earning it. Scene changes appear as "[scene Splash]" and need a "wait 3" before the new scene is
 * used. The Data helper reads Controller's live data on each use, so it follows reloads.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class WorldMapTests : GameTest
{
    static Database.Data Data => Find<Controller>().Data;

    // Quits and starts again on a save holding this much cash and this many floors of the tower, as if the player had earned them.
    void RestartWithCash(double cash, int floors = 0)
    {
        // Quitting first makes the game write "Data", so the edit below starts from a full save.
        player.Step("quit");
        var data = JsonUtility.FromJson<Database.Data>(PlayerPrefs.GetString("Data"));
        data.cash = cash;
        // Both fields are set so the tower counts as built up to that floor.
        data.skill.currentSkill = data.skill.lastSkill = floors;
        PlayerPrefs.SetString("Data", JsonUtility.ToJson(data));
        // The host is reset and the scenes registered again before starting, so the new run loads
        // the edited save like a fresh launch.
        Host.Reset();
        Scenes.Register();
        player.Start();
    }

    [Fact]
    public void WorldMapUnlocksEntersAndResetsMines()
    {
        Start();
        // 70000 covers the 50K price of mine 1 and, afterwards, a shaft and the first reset of
        // mine 0.
        RestartWithCash(70000);
        var map = Play("WorldMap.OpenWorldMap", "show WorldMap");
        Assert.Contains("prestigePopup (inactive)", map);
        Assert.Contains("mineItems[0].state = Here x1", map);
        Assert.Contains("mineItems[1].state = Locked", map);
        Assert.Contains("mineItems[1].price = Unlock 50K", map);

        Assert.Contains("[scene Splash]", Play("Controller.UnlockMine 1", "wait 3"));
        // Unlocking saves a second mine and makes it the target; entering mine 0 later switches
        // the target back without adding a mine.
        Assert.Equal(new[] { 1, 2 }, new[] { Data.targetMine, Data.mine.Count });
        Assert.Contains("mineItems[1].state = Here x2", Play("WorldMap.OpenWorldMap", "show WorldMap"));

        Assert.Contains("[scene Splash]", Play("Controller.EnterMine 0", "wait 3"));
        Assert.Equal(0, Data.targetMine);
        Play("Controller.UnlockMineShaftWithCash", "wait 1");
        // The capacity is kept so it can be compared with a shaft built after the reset, which
        // should show the x1 to x2 multiplier.
        var capacity = Find<MineShaft>().Property.workerCapacity;
        Play("WorldMap.OpenWorldMap");
        // The listener of item 0's prestige button is invoked directly to open the prestige popup
        // for mine 0.
        Field<WorldMap.MineItem[]>(Find<WorldMap>(), "mineItems")[0].prestigeButton.onClick.Invoke();
        var prestige = Play("show WorldMap");
        Assert.Contains("prestigePopup (active)", prestige);
        Assert.Contains("prestigePrice = 15K", prestige);
        Assert.Contains("prestigeBonus = +10", prestige);
        Assert.Contains("prestigeMultiplier = x1 > x2", prestige);

        Assert.Contains("[scene Splash]", Play("tap WorldMap.prestigeButton", "wait 3"));
        Assert.Equal(1, Data.mine[0].resetCount);
        Assert.Equal(10, Data.superCash);
        // Cash falls from 70000 to 20000 with the mine 1 unlock, then loses 10 for the shaft and
        // 15000 for the reset, leaving 4990.
        Assert.Equal(20000 - 10 - 15000, Data.cash);
        Assert.Empty(Host.FindAll<MineShaft>());
        // A shaft built after the tower floor is finished has twice the capacity it had before the
        // reset.
        Play("SkillBuilder.Build", "wait 2", "SkillBuilder.ClosePrestigeTower", "Controller.UnlockMineShaftWithCash", "wait 1");
        Assert.Equal(capacity * 2, Find<MineShaft>().Property.workerCapacity);
    }

    [Fact]
    public void AResetBuildsTheNextFloorOfThePrestigeTower()
    {
        Start();
        // 15000 is exactly the 15K reset price shown for mine 0.
        RestartWithCash(15000);
        Play("Controller.ResetMine 0", "wait 3");
        Assert.Contains("popup.skillBuilderPopup (active)", Play("show Graphic"));
        var builder = Find<SkillBuilder>();
        // Before the floor is built, the build button is usable and the close button is hidden, so
        // the player cannot leave without building.
        Assert.True(Field<Button>(builder, "buildButton").interactable);
        Assert.Contains("closeButton (inactive)", Play("show SkillBuilder"));

        // The second tap comes after the build, when the button is no longer interactable, so only
        // one floor is built.
        var built = Play("tap SkillBuilder.buildButton", "wait 2", "show SkillBuilder", "tap SkillBuilder.buildButton");
        Assert.Contains("(not interactable)", built);
        Assert.Contains("prestigeLabel = 1/11", built);
        Assert.Contains("closeButton (active)", built);
        var floor = Field<GameObject[]>(builder, "floors")[0];
        Assert.Equal(1f, floor.GetComponent<Image>().fillAmount);
        // A built floor is fully filled and its child 1 is hidden.
        Assert.False(floor.transform.GetChild(1).gameObject.activeSelf);

        Assert.Contains("popup.skillBuilderPopup (inactive)", Play("SkillBuilder.ClosePrestigeTower", "show Graphic"));
        // Opening the tower from the world map hides the world map.
        var opened = Play("WorldMap.OpenWorldMap", "SkillBuilder.OpenPrestigeTower", "wait 1", "show Graphic");
        Assert.Contains("popup.skillBuilderPopup (active)", opened);
        Assert.Contains("popup.worldMap (inactive)", opened);

        Restart();
        Assert.Contains("popup.skillBuilderPopup (inactive)", Play("show Graphic"));
        // After the restart the popup stays closed and lastSkill is still 1, so the built floor
        // was saved.
        Assert.Equal(1, SkillBuilder.instance.Property.lastSkill);
    }

    [Fact]
    public void TheSecondResetsSkillMakesAManagersBoostLastHalfAgainAsLong()
    {
        Start();
        RestartWithCash(61000);
        var reset = new[] { "Controller.ResetMine 0", "wait 3", "SkillBuilder.Build", "wait 2", "SkillBuilder.ClosePrestigeTower" };
        // Two resets run back to back build floors 1 and 2, and the second floor sets the manager
        // boost time to 50.
        Play(reset.Concat(reset).ToArray());
        Assert.Equal(50f, SkillBuilder.instance.Property.managerBoostTime);
        Play("Controller.UnlockMineShaftWithCash", "wait 1", "tap MineShaft.managerButton", "Manager.HireManager False", "wait 1",
            "MineShaft.ManagerSkill");
        var profile = Find<MineShaft>().Profiles;
        // The boost lasts half again as long as normal. For example, maintain 40 gives 40 * 3 / 2
        // = 60.
        Assert.Equal(profile.maintain * 3 / 2, profile.maintainRemaining);

        // A boost still running at a restart keeps its extra time.
        Play("Manager.CloseManagerPopup", "tap Elevator.managerButton", "Manager.HireManager False", "Manager.CloseManagerPopup",
            "Elevator.ManagerSkill");
        Restart();
        foreach (var boosted in new[] { Find<MineShaft>().Profiles, Elevator.instance.Profiles })
            Assert.InRange(boosted.maintainRemaining, boosted.maintain * 3 / 2 - 3, boosted.maintain * 3 / 2);
    }

    [Fact]
    public void TheTowersProductionFloorRaisesWhatTheWarehousePaysByItsPercentage()
    {
        Start();
        RestartWithCash(600010);
        var reset = new[] { "Controller.ResetMine 0", "wait 3", "SkillBuilder.Build", "wait 2", "SkillBuilder.ClosePrestigeTower" };
        // Four resets build four floors, then one shaft mines and the elevator lifts the ore to
        // the warehouse.
        Play(Enumerable.Repeat(reset, 4).SelectMany(r => r).Concat(new[] { "Controller.UnlockMineShaftWithCash", "MineShaft.StartMining", "wait 6",
            "Elevator.StartRiding", "wait 7" }).ToArray());
        Assert.Equal(10f, SkillBuilder.instance.Property.productionAllMine);
        var (lifted, cash) = (Find<Elevator>().Property.cash, Field<double>(Controller.instance, "cash"));
        Play("Warehouse.StartTransport", "wait 8");
        // Cash gained equals the amount taken from the elevator times 1.1, the 10% production
        // bonus, checked to three decimal places.
        Assert.Equal((lifted - Find<Elevator>().Property.cash) * 1.1, Field<double>(Controller.instance, "cash") - cash, 3);
    }

    [Fact]
    public void APrestigePastTheTowersLastFloorStillResetsTheMineAndBuildsNothing()
    {
        Start();
        // With 11 floors, which is the tower's full 1/11 count, 15010 pays for a 10-cash shaft and
        // the 15000 reset.
        RestartWithCash(15010, 11);
        Play("Controller.UnlockMineShaftWithCash", "wait 1");
        Assert.DoesNotContain("! ", Play("Controller.ResetMine 0", "wait 3"));
        Assert.Equal("Main", Host.ActiveScene);
        Assert.Equal(1, Data.mine[0].resetCount);
        Assert.Empty(Host.FindAll<MineShaft>());
        // The reset still happens, but no scene load follows, no floor is added and the tower
        // popup stays closed.
        Assert.Equal(11, SkillBuilder.instance.Property.currentSkill);
        Assert.Contains("popup.skillBuilderPopup (inactive)", Play("show Graphic"));
        Assert.Contains("mineItems[0].state = Here x2", Play("WorldMap.OpenWorldMap", "show WorldMap"));
    }

    [Fact]
    public void PrestigeUnlocksTheEpicMinerSkinWhichDoublesTheMinersLoad()
    {
        Start();
        // Before any prestige, selecting skin 1 only notifies and leaves it locked.
        Assert.Contains("[notify] Prestige more in any mine to unlock.", Play("Collectible.OpenCollectible", "Collectible.SelectSkin 1"));
        Assert.Contains("skinItems[1].state = Locked", Play("show Collectible"));
        RestartWithCash(15100);
        Play("Controller.ResetMine 0", "wait 3", "SkillBuilder.Build", "wait 2", "SkillBuilder.ClosePrestigeTower",
            "Controller.UnlockMineShaftWithCash", "wait 1");

        Play("Collectible.OpenCollectible");
        // The skin item's button listener is invoked directly, which moves the equipped mark from
        // item 0 to item 1.
        Field<Collectible.SkinItem[]>(Collectible.instance, "skinItems")[1].button.onClick.Invoke();
        var skins = Play("show Collectible");
        // The carriage returns are removed so that the "\n" match works with either line ending.
        Assert.Contains("skinItems[0].state = Equip\n", skins.Replace("\r", ""));
        Assert.Contains("skinItems[1].state = Equipped", skins);
        var miner = Find<Miner>();
        Assert.Equal("miner1Epic", miner.GetComponentInChildren<Spine.Unity.SkeletonAnimator>().skeleton.Skin.Name);
        Assert.Equal(2f, Collectible.instance.GetSkinEffective(Collectible.SkinTYPE.Miner));
        var shaft = Find<MineShaft>();
        Play("tap MineShaft.appointButton", "wait 10");
        // With a skin effect of 2, one miner trip leaves twice the worker capacity in the shaft's
        // cash.
        Assert.Equal(shaft.Property.workerCapacity * 2, shaft.Property.cash);

        Restart();
        // The chosen skin is saved and loaded again after the restart.
        Assert.Equal(1, Data.collectible.minerSkin);
    }

    [Fact]
    public void RatingAndMoreGamesPopups()
    {
        Start();
        // RateNow closes the popup, opens the store page once and saves Rated as 1.
        Assert.Contains("popup.ratingPopup (active)", Play("Rating.RatingPopup true", "show Graphic"));
        Assert.Contains("popup.ratingPopup (inactive)", Play("Rating.RateNow", "show Graphic"));
        Assert.Equal(new[] { "https://store.example/idle-mine" }, Application.OpenedUrls.ToArray());
        Restart();
        Assert.Equal(1, Find<Rating>().Rated);

        Assert.Contains("popup.moreGamePopup (active)", Play("MoreGame.MoreGamePopup true", "show Graphic"));
        Assert.Contains("popup.moreGamePopup (inactive)", Play("MoreGame.MoreGamePopup false", "show Graphic"));
    }

    [Fact]
    public void TheRatingPopupComesByItselfAtTheFifthShaftOnlyWhileNotRated()
    {
        Start();
        RestartWithCash(31000);
        var fiveShafts = Enumerable.Repeat("Controller.UnlockMineShaftWithCash", 5).Append("wait 1").ToArray();
        // The rating popup opens by itself at the fifth shaft. After NoThanks sets Rated to 2 and
        // a reset clears the shafts, five new shafts no longer open it.
        Assert.Contains("popup.ratingPopup (active)", Play(fiveShafts.Append("show Graphic").ToArray()));
        Play("Rating.NoThanks", "Controller.ResetMine 0", "wait 3", "SkillBuilder.Build", "wait 2", "SkillBuilder.ClosePrestigeTower");
        Assert.Equal(2, Find<Rating>().Rated);
        Assert.Contains("popup.ratingPopup (inactive)", Play(fiveShafts.Append("show Graphic").ToArray()));
        Assert.Equal(5, Host.FindAll<MineShaft>().Count);
    }

    [Fact]
    public void PricesAndMultipliersFollowTheSettings()
    {
        Start();
        var model = Find<Model>();
        // Unlock prices grow tenfold per mineral and reset prices threefold per reset. Copper's
        // reset price at reset 1 is ten times coal's, 150000 against 15000.
        Assert.Equal(new[] { 5000d, 50000, 500000 }, new[] { 0, 1, 2 }.Select(i => model.GetMineUnlockPrice((Mineral)i)));
        Assert.Equal(new[] { 5000d, 15000, 45000 }, new[] { 0, 1, 2 }.Select(r => model.GetPrestigePrice(Mineral.Coal, r)));
        Assert.Equal(150000d, model.GetPrestigePrice(Mineral.Copper, 1));
        // Coal's multiplier goes 1, 2, 4, 6 with the reset count, while copper starts at 2.
        Assert.Equal(new[] { 1f, 2, 4, 6 }, new[] { 0, 1, 2, 3 }.Select(r => model.GetMineMultiplier(Mineral.Coal, r)));
        Assert.Equal(new[] { 2f, 4 }, new[] { 0, 1 }.Select(r => model.GetMineMultiplier(Mineral.Copper, r)));
        Assert.Equal(20, model.GetSuperCashBonusOnReset(Mineral.Copper));
    }

    [Fact]
    public void WithoutEnoughCashNoMineIsUnlockedOrReset()
    {
        Start();
        // 14999 is one short of the 15000 reset price, and far short of the 50K unlock.
        RestartWithCash(14999);
        Assert.Contains("[notify] Not enough cash.", Play("Controller.UnlockMine 1", "wait 1"));
        Assert.Contains("[notify] Not enough cash.", Play("WorldMap.PrestigePopupDisplay 0", "WorldMap.Prestige", "wait 3"));
        Assert.Equal("Main", Host.ActiveScene);
        Assert.Single(Data.mine);
        Assert.Equal(0, Data.mine[0].resetCount);
        Assert.Equal(0, Data.superCash);
        // 14999 shows as 14.99K, so the display cuts the value to two decimals rather than
        // rounding it up.
        Assert.Contains("mainScreen.cash = 14.99K", Play("show Graphic"));
    }
}

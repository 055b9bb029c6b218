/*
 * Exercises managers through the manager popup and its profile cards: hiring at a rising price,
 * assigning, selling, the overview's boost-all button, skill boosts with their duration and
 * cooldown, card levels, and chests bought with super cash. ItemOf maps a profile to the
 * "ProfileItem#n" name the player's lines use, counting only active cards, so it needs the popup
 * to be showing them. Some tests edit the live data or the save and restart, then check that skill
 * times and cards survive the reload.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class ManagerTests : GameTest
{
    // The manager popup's card that shows this profile, as the player's line names it.
    static string ItemOf(Profile profile)
    {
        // Matches the profile by reference among active cards; n is 1-based, and if no card
        // matches, FindIndex's -1 gives "ProfileItem#0".
        var items = Host.FindAll<ProfileItem>();
        return "ProfileItem#" + (items.FindIndex(i => i.gameObject.activeSelf && Field<Profile>(i, "profile") == profile) + 1);
    }

    void Hire(params string[] parts)
    {
        // Hires through the popup's button, paying the current hire price for that part.
        foreach (var part in parts)
            Play("tap " + part + ".managerButton", "tap Manager.hireButton", "Manager.CloseManagerPopup");
    }

    static double Cash => Field<double>(Controller.instance, "cash");

    [Fact]
    public void ManagersRunTheMineAndAreSwappedSoldAndBoostedAllAtOnce()
    {
        Start();
        Play("Controller.UnlockMineShaftWithCash", "Controller.SetCash 2000");
        Hire("MineShaft", "Elevator", "Warehouse");
        Assert.Contains("mainScreen.idleCash = 2/s", Play("show Graphic"));

        var shaft = Find<MineShaft>();
        var first = shaft.Profiles;
        // A second hire for the shaft lands unassigned at the end of the list, with its assign
        // button shown.
        Play("tap MineShaft.managerButton", "tap Manager.hireButton");
        var second = Manager.instance.Profiles.Last();
        Assert.False(second.assign);
        Assert.Contains("assignButton (active)", Play("show " + ItemOf(second)));

        // A hire by ad never gives a Junior and counts one in hiredManagerByAds.
        Play("Manager.HireManagerNoJunior");
        Assert.NotEqual(Experience.Junior, Manager.instance.Profiles.Last().experience);
        Assert.Equal(1, PopupData.instance.hiredManagerByAds);

        // Assigning the second manager swaps it in and unassigns the first.
        Play(ItemOf(second) + ".Assign");
        Assert.Same(second, shaft.Profiles);
        Assert.False(first.assign);

        var cash = Cash;
        // Selling first asks for confirmation. Manager.Sell 2 completes it and pays half the
        // price, rounded, as the notice states.
        Assert.Contains("confirmPopup (active)", Play(ItemOf(first) + ".Sell", "show Manager"));
        Assert.Contains("[notify] Manager sold for " + Utilities.ConvertCash(System.Math.Round(first.price / 2)) + " cash",
            Play("Manager.Sell 2"));
        Assert.Equal(cash + System.Math.Round(first.price / 2), Cash);
        Assert.DoesNotContain(first, Manager.instance.Profiles);
        Assert.Contains("confirmPopup (inactive)", Play("show Manager"));

        // Opening, closing and reopening the overview still leaves three items, one per part, and
        // the third is the shaft.
        Play("Manager.CloseManagerPopup", "Manager.OverviewDisplay", "Manager.CloseOverview", "Manager.OverviewDisplay");
        Assert.Equal(3, Host.FindAll<OverviewItem>().Count);
        Assert.Contains("title = Mine Shaft Level 1", Play("show OverviewItem#3"));
        // After the boost-all button, each of the three managers is either boosting or cooling
        // down.
        Play("tap Manager.activeButton");
        Assert.All(new[] { shaft.Profiles, Elevator.instance.Profiles, Warehouse.instance.Profiles },
            p => Assert.True(p.maintainRemaining > 0 || p.cooldownRemaining > 0));
    }

    [Fact]
    public void TheHirePriceDoublesWithEachHireAndTooLittleCashLocksTheHireButton()
    {
        // With 15 cash the price of 50 makes the hire button not interactable, and no profile is
        // assigned. After adding 1000, one hire leaves 965, the shaft's price then reads 100 and
        // 200, and the elevator's first hire reads 100.
        Start();
        Play("Controller.UnlockMineShaftWithCash", "tap MineShaft.managerButton");
        Assert.Contains("hirePriceLabel = 50", Play("show Manager"));
        Assert.Contains("(not interactable)", Play("tap Manager.hireButton"));
        Assert.Null(Find<MineShaft>().Profiles);

        Play("Controller.SetCash 1000", "tap Manager.hireButton");
        Assert.Equal(1015 - 50, Cash);
        Assert.Contains("hirePriceLabel = 100", Play("show Manager"));
        Play("tap Manager.hireButton");
        Assert.Contains("hirePriceLabel = 200", Play("show Manager"));
        Play("Manager.CloseManagerPopup", "tap Elevator.managerButton");
        Assert.Contains("hirePriceLabel = 100", Play("show Manager"));
    }

    [Fact]
    public void CardsLevelUpAsTheyAddUpSuperManagersUseTheLevelAndTheMaxLevelPaysCash()
    {
        Start();
        Play("Controller.UnlockMineShaftWithCash", "Controller.SetCash 1000");
        Hire("MineShaft", "Elevator", "Warehouse");
        var manager = Manager.instance;
        ManagerCard Add(int cards)
        {
            // Each add passes the count as both leftCard and addCard; Single requires exactly one
            // card for the skill.
            manager.AddManagerCard(new ManagerCard { skill = Skill.InstantBigBonusCash, leftCard = cards, addCard = cards });
            return manager.Cards.Single(c => c.skill == Skill.InstantBigBonusCash);
        }

        // Nine cards stay at level 0. The tenth reaches level 1 with none left, and 65 more reach
        // level 3 with 5 left; the effect grows by 60 per level, to 180.
        var card = Add(9);
        Assert.Equal((0, 9), (card.level, card.leftCard));
        Add(1);
        Assert.Equal((1, 0), (card.level, card.leftCard));
        Assert.Equal(60, manager.GetSuperManagerEffective(Skill.InstantBigBonusCash));
        Add(65);
        Assert.Equal((3, 5), (card.level, card.leftCard));
        Assert.Equal(180, manager.GetSuperManagerEffective(Skill.InstantBigBonusCash));
        Assert.Equal(90, manager.GetSuperManagerCooldown(Skill.InstantBigBonusCash));

        // At level 5 added cards no longer level up: the three leave leftCard at 0 and pay 2 ×
        // 3600 cash.
        card.level = 5;
        var cash = Cash;
        Add(3);
        Assert.Equal((5, 0), (card.level, card.leftCard));
        Assert.Equal(cash + 2 * 3600, Cash);

        // An expert elevator manager with this skill and its card doubles both movement and
        // loading speed.
        manager.AddManagerCard(new ManagerCard { position = Position.Elevator, skill = Skill.MultiplyTotalTransportation, leftCard = 10 });
        var lift = Elevator.instance;
        (lift.Profiles.experience, lift.Profiles.skill) = (Experience.Expert, Skill.MultiplyTotalTransportation);
        Play("Elevator.ManagerSkill");
        Assert.Equal((2, 2), (lift.Boosts.movementSpeed, lift.Boosts.loadingSpeed));
    }

    [Fact]
    public void AManagersSkillBoostsTheShaftForItsDurationThenCoolsDown()
    {
        Start();
        Play("Controller.UnlockMineShaftWithCash", "Controller.SetCash 1000", "tap MineShaft.managerButton", "tap Manager.hireButton");
        var shaft = Find<MineShaft>();
        var profile = shaft.Profiles;
        // A fresh boost after Refresh is the unboosted value the shaft's boosts are compared with.
        var idle = new MineShaft.MineShaftBoost();
        idle.Refresh();
        Assert.Equal(idle, shaft.Boosts);

        // Within a second the skill changes the boosts and hides the shaft's boost button.
        Play(ItemOf(profile) + ".ManagerSkill", "wait 1");
        Assert.NotEqual(idle, shaft.Boosts);
        Assert.Contains("boostButton (inactive)", Play("show MineShaft"));

        // After maintain seconds the boosts return to idle and the cooldown runs; the range allows
        // two seconds already spent.
        Play("wait " + profile.maintain);
        Assert.Equal(idle, shaft.Boosts);
        Assert.InRange(profile.cooldownRemaining, profile.cooldown - 2, profile.cooldown);
        Assert.Contains("timerLabel = " + Utilities.ConvertTime(profile.cooldownRemaining), Play("show MineShaft"));
        // Using the skill during the cooldown changes nothing.
        Play(ItemOf(profile) + ".ManagerSkill", "wait 1");
        Assert.Equal(idle, shaft.Boosts);

        // After the cooldown the timer reads 0 and the boost button shows again.
        Play("wait " + profile.cooldown);
        Assert.Equal(0, profile.cooldownRemaining);
        Assert.Contains("boostButton (active)", Play("show MineShaft"));
    }

    [Fact]
    public void ABoostThatRanOutWhileTheGameWasClosedIsCoolingDownAtTheNextStart()
    {
        Start();
        Play("Controller.UnlockMineShaftWithCash", "Controller.SetCash 2000");
        Hire("MineShaft", "Elevator", "Warehouse");
        Play("Manager.OverviewDisplay", "tap Manager.activeButton", "Manager.CloseOverview", "quit");

        // The save as if the game had stayed closed until ten seconds after each boost ended.
        var data = JsonUtility.FromJson<Database.Data>(PlayerPrefs.GetString("Data"));
        // Moving each skillTime back by maintain + 10 seconds makes every boost end ten seconds
        // before the next start; the range allows five more seconds for start-up.
        foreach (var saved in data.mine[0].profile)
            saved.skillTime = System.DateTime.Parse(saved.skillTime).AddSeconds(-saved.maintain - 10).ToString();
        PlayerPrefs.SetString("Data", JsonUtility.ToJson(data));
        Host.Reset();
        Scenes.Register();
        player.Start();

        foreach (var profile in new[] { Find<MineShaft>().Profiles, Elevator.instance.Profiles, Warehouse.instance.Profiles })
            Assert.InRange(profile.cooldownRemaining, profile.cooldown - 15, profile.cooldown - 10);
        Assert.Contains("boostButton (inactive)", Play("show Warehouse"));
    }

    [Fact]
    public void AChestBoughtWithSuperCashAddsItsCardsAndTooLittleSuperCashBuysNone()
    {
        Start();
        // Ten super cash buys box 0 and leaves 0. After the wait, five cards have been added, at
        // least two of them to one card.
        Play("Controller.SetSuperCash 10", "Gacha.BuyBox 0", "Confirm.Yes", "wait 4");
        Assert.Equal(5, Manager.instance.Cards.Sum(c => c.leftCard));
        Assert.Contains(Manager.instance.Cards, c => c.leftCard >= 2);
        var shown = Play("show Graphic", "show Gacha");
        Assert.Contains("mainScreen.superCash = 0", shown);
        Assert.Contains("popup.gachaPopup (active)", shown);
        Assert.Contains("closeButton (active)", shown);

        // A second buy with 0 super cash adds no card.
        Assert.Contains("[notify] Not enough super cash.", Play("Gacha.BuyBox 0"));
        Assert.Equal(5, Manager.instance.Cards.Sum(c => c.leftCard));
        Assert.Contains("popup.shopPopup (active)", Play("Gacha.CloseGachaPopup", "show Graphic"));

        // The five cards are still in the saved data after a restart.
        Restart();
        Assert.Equal(5, Find<Controller>().Data.cards.Sum(c => c.leftCard));
    }
}

/*
 * Checks that a first start shows 25 cash and that a restart keeps the bought shaft and the main
 * screen's cash.
 */
using Xunit;

public class StartTests : GameTest
{
    [Fact]
    public void FirstStartGetsTheStartingCashAndAQuitKeepsTheMine()
    {
        Start();
        Assert.Contains("mainScreen.cash = 25", Play("show Graphic"));
        Play("Controller.UnlockMineShaftWithCash", "wait 1");
        var cash = Play("show Graphic");

        Restart();

        Assert.Equal("Main", UnityEngine.Host.ActiveScene);
        Assert.Single(UnityEngine.Host.FindAll<MineShaft>());
        // Row 5 of the Graphic dump is compared before and after the restart.
        Assert.Contains(cash.Split('\n')[5], Play("show Graphic"));
    }
}

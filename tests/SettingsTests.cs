/*
 * Tests the settings popup and sound persistence, Escape handling of popups and the quit dialog,
 * Confirm, camera dragging, and the forced-ad counter. The Popups and CanDrag helpers read private
 * fields of Graphic and FlyCam by reflection. Because they are properties, they are evaluated
 * again on each use and so find the current instances after a restart. Forced-ad behaviour depends
 * on the "adsRate", "adsDelay", "forceAds" and "Paid" keys, which are set directly here and not
 * through the store.
 */
using UnityEngine;
using Xunit;

// Job 19 (settings, sound toggles, Confirm, Notify, the quit dialog, CloseAllPopup), job 21 (camera drag) and Graphic's forced-ad rule.
public class SettingsTests : GameTest
{
    static Graphic.Popup Popups => Field<Graphic.Popup>(Find<Graphic>(), "popup");

    /// <summary>
    /// FlyCam's private flag. These tests expect it to be false while any popup is open and true
    /// again once all popups are closed.
    /// </summary>
    static bool CanDrag => Field<bool>(Find<FlyCam>(), "canDrag");

    [Fact]
    public void SettingTogglesMusicAndSoundAndARestartKeepsThem()
    {
        Start();
        var shown = Play("Controller.SettingDisplay", "show Graphic");
        Assert.Contains("popup.settingPopup (active)", shown);
        Assert.Contains("settingPopup.musicLabel = MUSIC ON", shown);

        shown = Play("Sound.ToggleMusic", "Sound.ToggleSound", "show Graphic");
        Assert.Contains("settingPopup.musicLabel = MUSIC OFF", shown);
        Assert.Contains("settingPopup.soundLabel = SOUND OFF", shown);

        // After the restart, both the labels and the AudioSource mute flags still show music and
        // sound as off, so the toggles are saved.
        Restart();
        shown = Play("show Graphic");
        Assert.Contains("settingPopup.musicLabel = MUSIC OFF", shown);
        Assert.Contains("settingPopup.soundLabel = SOUND OFF", shown);
        Assert.True(Field<AudioSource>(Sound.instance, "musicSource").mute);
        Assert.True(Field<AudioSource>(Sound.instance, "soundSource").mute);

        shown = Play("Sound.ToggleMusic", "show Graphic");
        Assert.Contains("settingPopup.musicLabel = MUSIC ON", shown);
        Assert.False(Field<AudioSource>(Sound.instance, "musicSource").mute);
    }

    [Fact]
    public void EscapeOpensTheQuitDialogClosesOpenPopupsAndQuitGameSaves()
    {
        Start();
        // With nothing open, Escape shows the quit dialog together with its overlay, and
        // QuitCancel hides both.
        Play("key Escape");
        Assert.True(Popups.exitPopup.activeSelf && Popups.overlay.activeSelf);
        Play("Graphic.QuitCancel");
        Assert.False(Popups.exitPopup.activeSelf || Popups.overlay.activeSelf);

        Play("Controller.SettingDisplay", "Controller.InventoryDisplay");
        // socialPopup is opened directly so that three popups are open at once. Escape then closes
        // all of them instead of showing the quit dialog, and dragging is allowed again.
        Popups.socialPopup.SetActive(true);
        Assert.False(CanDrag);
        Play("key Escape");
        Assert.False(Popups.settingPopup.activeSelf || Popups.inventoryPopup.activeSelf || Popups.socialPopup.activeSelf);
        Assert.False(Popups.exitPopup.activeSelf || Popups.overlay.activeSelf);
        Assert.True(CanDrag);

        // Unlocking with super cash opens Confirm. Escape dismisses it without running the unlock
        // and without opening the quit dialog, so the 100 super cash are kept.
        Play("Controller.SetSuperCash 100", "Controller.UnlockMineShaftWithSuperCash", "key Escape");
        Assert.False(Confirm.instance.isShowing);
        Assert.False(Popups.exitPopup.activeSelf);

        // QuitGame only requests a quit. Resetting the host, registering the scenes and starting
        // again simulates a new launch. The saved shaft and the 100 super cash come back, which
        // shows that QuitGame saved the game.
        Play("Controller.UnlockMineShaftWithCash", "key Escape", "Graphic.QuitGame");
        Assert.True(Host.QuitRequested);
        Host.Reset();
        Scenes.Register();
        Start();
        Assert.Single(Host.FindAll<MineShaft>());
        Assert.Equal(100, Controller.instance.GetSuperCash);
    }

    [Fact]
    public void ConfirmRunsItsActionOnYesOnly()
    {
        Start();
        // Without super cash the unlock only notifies and never opens Confirm.
        Assert.Contains("[notify] Not enough super cash.", Play("Controller.UnlockMineShaftWithSuperCash"));
        Assert.False(Confirm.instance.isShowing);

        var shown = Play("Controller.SetSuperCash 100", "Controller.UnlockMineShaftWithSuperCash", "show Confirm");
        Assert.Contains("confirmPopup (active)", shown);
        Assert.Contains("messageLabel = Do you want to unlock mine shaft for", shown);
        // No discards the action: no shaft is built and no super cash is spent.
        Play("Confirm.No");
        Assert.Empty(Host.FindAll<MineShaft>());
        Assert.Equal(100, Controller.instance.GetSuperCash);

        Assert.Contains("confirmPopup (inactive)", Play("Controller.UnlockMineShaftWithSuperCash", "Confirm.Yes", "show Confirm"));
        Assert.Single(Host.FindAll<MineShaft>());
        Assert.True(Controller.instance.GetSuperCash < 100);
    }

    [Fact]
    public void DragMovesTheCameraWithinItsTopBound()
    {
        Start();
        // Dragging 300 pixels down moves the camera; the last trace line shows it at y -1.67.
        // Dragging far up then stops the camera at its top bound of 0.
        var seen = Play("press 540 960", "wait 0.2", "move 540 1260", "wait 1", "release");
        Assert.EndsWith("[camera -1.67]", seen.Trim());

        seen = Play("press 540 960", "wait 0.2", "move 540 0", "wait 1", "release");
        Assert.Equal(0, Find<FlyCam>().transform.position.y, 2);
    }

    [Fact]
    public void NoDragWhileAPopupIsOpenEvenWhenTheShopClosesOverTheInventory()
    {
        Start();
        // With the settings popup open, the same drag leaves the camera at 0.
        Play("Controller.SettingDisplay", "press 540 960", "wait 0.2", "move 540 1260", "wait 1", "release");
        Assert.Equal(0, Find<FlyCam>().transform.position.y, 3);

        // The shop is opened over the inventory and then closed. Closing the shop must not allow
        // dragging again while the inventory is still open; only closing the inventory does.
        Play("Controller.CloseSettingPopup", "Controller.InventoryDisplay", "Shop.OpenShop x", "Shop.CloseShop");
        Assert.False(CanDrag);
        Play("Controller.CloseInventoryPopup");
        Assert.True(CanDrag);
    }

    [Fact]
    public void ForcedAdComesAfterAdsRateClosesFromFiveShaftsAndNeverForAPayer()
    {
        // A rate of 1, no delay and forced ads switched on let every popup close count toward a
        // forced ad.
        PlayerPrefs.SetInt("adsRate", 1);
        PlayerPrefs.SetInt("adsDelay", 0);
        PlayerPrefs.SetString("forceAds", "True");
        Start();
        var graphic = Find<Graphic>();
        Play("Controller.SetCash 1000000000");
        // With four shafts, closing the inventory leaves forceAdsCount at 0. The counter starts
        // only from the fifth shaft.
        for (var i = 0; i < 4; i++)
            Play("Controller.UnlockMineShaftWithCash");
        Play("Controller.InventoryDisplay", "Controller.CloseInventoryPopup");
        Assert.Equal(0, Field<int>(graphic, "forceAdsCount"));

        Play("Controller.UnlockMineShaftWithCash", "Controller.InventoryDisplay", "Controller.CloseInventoryPopup");
        // The fifth shaft makes the next close raise the count to 1. The close after that brings
        // it back to 0.
        Assert.Equal(1, Field<int>(graphic, "forceAdsCount"));
        Play("Controller.InventoryDisplay", "Controller.CloseInventoryPopup");
        Assert.Equal(0, Field<int>(graphic, "forceAdsCount"));

        // Once the "Paid" key exists, closing the popup no longer raises the count.
        PlayerPrefs.SetInt("Paid", 1);
        Play("Controller.InventoryDisplay", "Controller.CloseInventoryPopup");
        Assert.Equal(0, Field<int>(graphic, "forceAdsCount"));
    }
}

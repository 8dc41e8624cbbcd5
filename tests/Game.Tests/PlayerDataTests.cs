/*
 * Checks what the game keeps for a player: settings toggles, coins, best score, characters bought
 * with coins or videos, loot-box rewards, and store purchases on the revive and upgrade screens.
 * Each test starts from GameTest's reset: empty PlayerPrefs, a store that answers unpaid, and a
 * reachable network. It then launches past the tutorial and drives the game through typed
 * commands. Results are read both from the persister and from the console text that Do returns.
 * Tests about persistence call Launch a second time, so the checked values must come back from a
 * fresh launch and not only from memory.
 */
using System.Linq;
using Billing;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// xUnit builds a new instance for every fact, so GameTest's constructor resets prefs, store
/// answer, network and random seed before each test here.
/// </summary>
public class PlayerDataTests : GameTest
{
    [Fact]
    public void SettingsTogglesAreKeptAcrossARestart()
    {
        LaunchPastTutorial();
        // The settings button toggles the panel, so the second press must hide it again.
        Do("press SettingsButtonClicked");
        Assert.True(Ui.settButtonController.panel.activeSelf);
        Do("press SettingsButtonClicked");
        Assert.False(Ui.settButtonController.panel.activeSelf);
        // Sound is switched off by the first press, so none of the three presses may print the
        // button sound, while the music press must stop the music group.
        var output = Do("press SoundButtonPressed", "press MusicButtonPressed", "press TapticButtonPressed");
        Assert.Contains("[music] musicGroup stopped", output);
        Assert.DoesNotContain("buttonSound", output);

        // The relaunch rebuilds the scenes from saved flags: music must not start and all three
        // toggles must show their disabled icons.
        output = Launch();
        Assert.DoesNotContain("musicGroup playing", output);
        Assert.False(Sp.SoundEnabled || Sp.MusicEnabled || Sp.TapticEnabled);
        Assert.Same(Ui.soundDisabledIcon, Ui.soundImage.sprite);
        Assert.Same(Ui.musicDisabledIcon, Ui.musicImage.sprite);
        Assert.Same(Ui.tapticDisabledIcon, Ui.tapticImage.sprite);
        Do("press PlayButtonPressed");
        // Five seconds of punching must score points yet print no sound or vibrate lines while the
        // flags are off.
        output = Fight(5);
        Assert.True(Game.currentScore > 0);
        Assert.DoesNotContain("[sound]", output);
        Assert.DoesNotContain("[vibrate]", output);

        // Turning taptic back on mid-run is enough for vibrations to appear in the next five
        // seconds of fighting.
        Do("press TapticButtonPressed");
        Assert.Contains("[vibrate]", Fight(5));
    }

    [Fact]
    public void CoinsAndBestScoreAreKeptAcrossARestart()
    {
        // Seven starting coins make a kept total distinguishable from a reset to zero.
        LaunchPastTutorial(coins: 7);
        Do("press PlayButtonPressed");
        Fight(5);
        Die();
        // Score and coins are captured at death, then must equal the persisted best and total
        // after the relaunch.
        int best = Game.currentScore, coins = Sp.TotalCoins;
        Assert.True(best > 0);

        Launch();
        Assert.Equal(best, Sp.BestScore);
        Assert.Equal(coins, Sp.TotalCoins);
        Do("press PlayButtonPressed");
        Die();
        // The second run dies without punching, so its score is 0 while the best stays from the
        // first run; the one-second wait lets the end screen fill its texts before show prints
        // them.
        var screen = Do("wait 1", "show");
        Assert.Contains($"bestScoreText: {best}\n", screen);
        Assert.Contains($"endgameTotalCoinsText: {coins}\n", screen);
        Assert.Contains("endgameScoreText: 0\n", screen);
    }

    [Fact]
    public void TheShopOpensOnTheAffordableOfferAndBuysItWithCoins()
    {
        // 120 coins covers the Tiger price of 100 asserted below, so the menu notifier starts
        // active.
        LaunchPastTutorial(coins: 120);
        var notifier = Field<GameObject>(Ui, "_textNotifier");
        Assert.True(notifier.activeSelf);
        // Samples the notifier colour over eight 0.05 s steps; at least one sample must differ
        // from white, so the notifier is animating.
        var colors = Enumerable.Range(0, 8).Select(_ => { Do("wait 0.05"); return notifier.GetComponent<Image>().color.ToString(); }).ToList();
        Assert.Contains(colors, c => c != Color.white.ToString());
        Do("press ShopButtonPressed");
        var screen = Do("show");
        Assert.Contains("charName: Tiger\n", screen);
        Assert.Contains("buyCoinsButtonText: 100\n", screen);
        // The shop opens already centred on item 1, at the same x of 540 the carousel test finds
        // for a centred item.
        Assert.Equal(540, Field<RectTransform[]>(Ui.scrollControllerNew, "_objects")[1].anchoredPosition.x);

        // Buying spends 100 of 120, leaving 20, unlocks character 1, swaps the buy button for
        // select and removes the item's grey material.
        Do("press BuyCoinsButtonPressed");
        Assert.True(Sp.CharOpened(Sp.chars[1]));
        Assert.Equal(20, Sp.TotalCoins);
        Assert.True(Ui.selectButton.activeSelf);
        Assert.False(Ui.buyCoinsButton.activeSelf);
        Assert.Null(Field<RectTransform[]>(Ui.scrollControllerNew, "_objects")[1].GetComponent<Image>().material);
        Assert.Contains("allCoinsNumber: 20\n", Do("show"));
        // An offer index of -1 marks that no affordable offer remains; after leaving the shop the
        // notifier turns off and returns to white.
        Assert.Equal(-1, Sp.FirstCharOfferIndex);
        Do("press BackButtonPressed", "wait 0.3");
        Assert.False(notifier.activeSelf);
        Assert.Equal(Color.white.ToString(), notifier.GetComponent<Image>().color.ToString());
    }

    [Fact]
    public void BuyingWithTooFewCoinsOrSelectingALockedCharacterDoesNothing()
    {
        // 90 coins is below the 100 price, so no offer is flagged.
        LaunchPastTutorial(coins: 90);
        Assert.False(Field<GameObject>(Ui, "_textNotifier").activeSelf);
        Do("press ShopButtonPressed");
        ShopTo("Tiger");
        // Buying then selecting a locked character must change nothing: coins stay 90, the current
        // index stays 0, the shop stays open and the buy button stays shown.
        Do("press BuyCoinsButtonPressed", "press ShopSelectButtonPressed");
        Assert.False(Sp.CharOpened(Sp.chars[1]));
        Assert.Equal(90, Sp.TotalCoins);
        Assert.Equal(0, Sp.CurrentCharIndex);
        Assert.True(Ui.uiAnimator.GetBool("ShopToggle"));
        Assert.True(Ui.buyCoinsButton.activeSelf);
    }

    [Fact]
    public void AVideoCharacterOpensAfterItsPriceInVideos()
    {
        LaunchPastTutorial();
        Do("press ShopButtonPressed");
        ShopTo("Ninja");
        Assert.Contains("buyVideoButtonText: 0/3\n", Do("show"));
        // Each press watches one video; after two the counter reads 2/3 and the character is still
        // locked, and the third press opens it.
        Do("press CharForVideoPressed", "press CharForVideoPressed");
        Assert.Contains("buyVideoButtonText: 2/3\n", Do("show"));
        Assert.False(Sp.CharOpened(Sp.chars[3]));
        var output = Do("press CharForVideoPressed");
        Assert.Contains("[ads] rewarded video watched", output);
        Assert.True(Sp.CharOpened(Sp.chars[3]));
        Assert.True(Ui.selectButton.activeSelf);

        // Selecting index 3 updates the persister, the player's Char animator parameter and the
        // shop button sprite, and closes the shop.
        Do("press ShopSelectButtonPressed");
        Assert.Equal(3, Sp.CurrentCharIndex);
        Assert.Equal(3, Game.playerController.GetComponent<Animator>().GetInteger("Char"));
        Assert.Same(Ui.shopButtonController.regSprites[3], Ui.shopButtonController.GetComponent<Image>().sprite);
        Assert.False(Ui.uiAnimator.GetBool("ShopToggle"));
    }

    [Fact]
    public void LootBoxCoinsFollowTheFreeSequenceThenCoinsForVideo()
    {
        LaunchPastTutorial();
        // Rewards run 20, 30, 50, then 25 for each later box; from zero coins the five add up to
        // 150 and the counter reaches 5.
        Assert.Equal(new[] { 20, 30, 50, 25, 25 }, Enumerable.Range(0, 5).Select(_ => Sp.AddCoinsForLootboxVideo()));
        Assert.Equal(150, Sp.TotalCoins);
        Assert.Equal(5, Sp.LootBoxCounter);
    }

    [Fact]
    public void TheWatchVideoButtonAddsCoinsForVideo()
    {
        LaunchPastTutorial(coins: 10);
        // A threshold of one play makes the earn button show after this single run.
        Ui.PlaysToShowEarnButton = 1;
        Do("press PlayButtonPressed");
        Die();
        Do("wait 1");
        Assert.True(Ui.watchVideoButton.activeSelf);
        Assert.Contains("watchVideoButtonText: 25 coins\n", Do("show"));
        // The video pauses music and adds 25 to the 10 starting coins, giving the 35 the end
        // screen shows.
        var output = Do("press WatchVideoButtonPressed", "wait 2");
        Assert.Contains("[ads] rewarded video watched", output);
        Assert.Contains("[music] musicGroup paused", output);
        Assert.Equal(35, Sp.TotalCoins);
        Assert.Contains("endgameTotalCoinsText: 35\n", Do("show"));
    }

    [Fact]
    public void AnUnpaidCoinsPurchaseOnTheReviveScreenGrantsNothingAndEndsTheRun()
    {
        LaunchPastTutorial();
        Do("press PlayButtonPressed");
        // Eleven seconds of fighting is long enough for the revive screen, which the state check
        // below confirms.
        Fight(11);
        Die();
        var coins = Sp.TotalCoins;
        Assert.Equal(Constants.UIState.ReviveScreenState, UiState);
        // The 1.5 s wait lets the revive screen settle before the press; the store answers unpaid,
        // so coins stay put, the run stays dead and the UI heads to the end screen.
        var output = Do("wait 1.5", "press ReviveCoinsPressed", "wait 1");
        Assert.Contains("[store] buy coins_pack: not paid", output);
        Assert.Equal(coins, Sp.TotalCoins);
        Assert.Equal(Constants.GameState.GameDead, Sp.gameState);
        Assert.Equal(Constants.UIState.ReviveScreenToEndScreenTransition, UiState);
    }

    [Fact]
    public void APaidCoinsPurchaseOnTheReviveScreenRevives()
    {
        LaunchPastTutorial();
        // With the store answering paid, the pack adds 500 and the revive costs 50, and the run
        // resumes with its score intact.
        AppStore.AnswerPaidForTests(true);
        Do("press PlayButtonPressed");
        Fight(11);
        var score = Game.currentScore;
        Die();
        var coins = Sp.TotalCoins;
        Do("wait 1.5", "press ReviveCoinsPressed", "wait 2");
        Assert.Equal(coins + 500 - 50, Sp.TotalCoins);
        Assert.Equal(Constants.GameState.GameRunning, Sp.gameState);
        Assert.Equal(score, Game.currentScore);
    }

    [Fact]
    public void PaidUpgradesGrantTheirItemsShowDoneAndComeBackOnRestore()
    {
        LaunchPastTutorial();
        // While the store answers unpaid, the remove-ads press leaves the flag off and its button
        // visible.
        Do("press UpgradeButtonPressed", "press BuyRemoveAdsButtonPressed");
        Assert.False(Sp.RemoveAllAdsBought);
        Assert.True(Field<GameObject>(Ui, "_removeAdsButton").activeSelf);

        AppStore.AnswerPaidForTests(true);
        Do("press BuyRemoveAdsButtonPressed");
        Assert.True(Sp.RemoveAllAdsBought);
        Assert.False(Field<GameObject>(Ui, "_removeAdsButton").activeSelf);
        Assert.True(Field<GameObject>(Ui, "_removeAdsDoneImage").activeSelf);
        Assert.False(Field<GameObject>(Ui, "_unlockAllDoneImage").activeSelf);

        // Unlock-all opens every character, and with remove-ads already owned the combined offer
        // also shows as done.
        Do("press BuyUnlockAllButtonPressed");
        Assert.All(Sp.chars, c => Assert.True(Sp.CharOpened(c)));
        Assert.True(Field<GameObject>(Ui, "_unlockAllRemoveAdsDoneImage").activeSelf);

        // Wiping prefs drops the flags; restore must report both earlier purchases and set both
        // flags again.
        PlayerPrefs.DeleteAll();
        LaunchPastTutorial();
        Assert.False(Sp.RemoveAllAdsBought);
        var output = Do("press RestorePurchasesButtonPressed");
        Assert.Contains("[store] restore: 2 purchase(s)", output);
        Assert.True(Sp.RemoveAllAdsBought && Sp.UnlockAllHeroesBought);
        Do("press PlayButtonPressed");
        // With remove-ads restored, neither dying nor the end-screen wait prints a banner ad.
        Assert.DoesNotContain("[ads] banner", Die() + Do("wait 2"));

        PlayerPrefs.DeleteAll();
        LaunchPastTutorial();
        // Buying the combined offer alone sets all three flags and shows all three done images.
        Do("press UpgradeButtonPressed", "press BuyUnlockAllRemoveAdsButtonPressed");
        Assert.True(Sp.UnlockAllHeroesRemoveAdsBought && Sp.RemoveAllAdsBought && Sp.UnlockAllHeroesBought);
        Assert.All(new[] { "_removeAdsDoneImage", "_unlockAllDoneImage", "_unlockAllRemoveAdsDoneImage" },
            done => Assert.True(Field<GameObject>(Ui, done).activeSelf));
    }
}

/*
 * Exercises the screens around a run: the end screen and its button layout, the revive screen and
 * each way it ends, loot-box chests, the shop carousel, back-key handling, leaderboard and share,
 * the marketing restart area, and the arena's camera fit, zones and lights. Tests reuse the
 * GameTest helpers. Fight punches nearby enemies in 0.05 s steps, Die waits in 0.1 s steps until
 * the state is GameDead, and Do returns the console text that the assertions search. Several
 * UIManager thresholds and persister values are set directly, so an offer appears without playing
 * many runs first.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ScreenTests : GameTest
{
    static RectTransform Rect(GameObject o) => o.GetComponent<RectTransform>();

    /// <summary>Plays a run long enough to be offered a revive, then dies.</summary>
    static void DieAfterRevivalTime()
    {
        Do("press PlayButtonPressed");
        // Eleven seconds of punching is the run length these tests use to reach the revive offer;
        // Die then waits without punching until the run is over.
        Fight(11);
        Die();
    }

    [Fact]
    public void TheEndScreenShowsScoreAndNewBestAndLaysOutTheBottomButtons()
    {
        LaunchPastTutorial();
        Do("press PlayButtonPressed");
        // The first run beats the empty best, so the end screen must print the new-best sound and
        // show its image alongside the banner and game_over event.
        Fight(6);
        var output = Die() + Do("wait 1");
        Assert.Contains("[analytics] game_over", output);
        Assert.Contains("[sound] newBestSound", output);
        Assert.Contains("[ads] banner", output);
        Assert.True(Ui.newBestImage.activeSelf);
        var screen = Do("show");
        Assert.Contains($"endgameScoreText: {Game.currentScore}\n", screen);
        Assert.Contains($"bestScoreText: {Sp.BestScore}\n", screen);
        // One play left before the earn button: no-ads alone, centred and wide.
        Assert.False(Ui.watchVideoButton.activeSelf || Ui.upgradeButton.activeSelf);
        // Position and width are compared as one tuple, so a single failure reports both values.
        Assert.Equal((0f, 280f), (Rect(Ui.noAdsButton).anchoredPosition.x, Rect(Ui.noAdsButton).sizeDelta.x));

        // The second run dies without punching, so there is no new best; it reaches the
        // earn-button threshold, and the row splits into two buttons at x -74 and 75, each 131
        // wide.
        Do("press PlayButtonPressed");
        Die();
        Do("wait 1");
        Assert.False(Ui.newBestImage.activeSelf);
        Assert.True(Ui.watchVideoButton.activeSelf && Ui.noAdsButton.activeSelf);
        Assert.Equal((-74f, 131f), (Rect(Ui.watchVideoButton).anchoredPosition.x, Rect(Ui.watchVideoButton).sizeDelta.x));
        Assert.Equal((75f, 131f), (Rect(Ui.noAdsButton).anchoredPosition.x, Rect(Ui.noAdsButton).sizeDelta.x));

        // Offline before the third run, the loot-box screen comes first; once it is skipped, both
        // online buttons are hidden and only upgrade remains.
        Do("offline", "press PlayButtonPressed");
        Die();
        Do("wait 2");
        Assert.Equal(Constants.UIState.LootBoxScreenState, UiState);
        Do("press SkipLootBox", "wait 1");
        Assert.False(Ui.watchVideoButton.activeSelf || Ui.noAdsButton.activeSelf);
        Assert.True(Ui.upgradeButton.activeSelf);

        // The switch after a pause opens the same end screen.
        Do("press BackButtonPressed");
        // Called directly with a 0.5 s delay; one second later the animator must be in the end
        // screen state.
        Ui.SwitchToEndGameScreen(0.5f);
        Do("wait 1");
        Assert.Equal(Constants.UIState.EndScreenState, UiState);
    }

    [Fact]
    public void TheReviveScreenOffersVideoOrCoinsAndEndsOnSkipTimeoutOrLostConnection()
    {
        LaunchPastTutorial(coins: 100);
        // At death the motivation text is hidden, the video revive button shows and the coins
        // revive button does not.
        DieAfterRevivalTime();
        Assert.Equal(Constants.UIState.ReviveScreenState, UiState);
        Assert.False(Field<Text>(Ui, "_motivationText").enabled);
        Assert.True(Field<RectTransform>(Ui, "_reviveVideoButton").gameObject.activeSelf);
        Assert.False(Field<RectTransform>(Ui, "_reviveCoinsButton").gameObject.activeSelf);
        var score = Game.currentScore;
        // After the 1.5 s settle, the video revive resumes the run with its score kept.
        Assert.Contains("[ads] rewarded video watched", Do("wait 1.5", "press ReviveForVideo", "wait 1"));
        Assert.Equal(Constants.GameState.GameRunning, Sp.gameState);
        Assert.Equal(score, Game.currentScore);

        // The ring runs out: the run ends. A revive is offered once a run.
        Die();
        Assert.NotEqual(Constants.UIState.ReviveScreenState, UiState);
        // The fresh launch starts a new run; setting the best one above the current score makes
        // the revive screen show its close-to-best text.
        LaunchPastTutorial(coins: 100);
        Do("press PlayButtonPressed");
        Fight(11);
        Sp.BestScore = Game.currentScore + 1;
        Die();
        Assert.True(Field<Text>(Ui, "_motivationText").enabled);
        Assert.Contains("_motivationText: So close to your best!", Do("show"));
        // The revive screen holds through 5.5 s and has moved to the end transition by 6.5 s.
        Do("wait 5.5");
        Assert.Equal(Constants.UIState.ReviveScreenState, UiState);
        Do("wait 1");
        Assert.Equal(Constants.UIState.ReviveScreenToEndScreenTransition, UiState);

        // Skip, and coins short with the connection gone: both end the run.
        foreach (var end in new[] { new[] { "press ReviveSkipPressed" }, new[] { "offline", "press ReviveCoinsPressed" } })
        {
            // Each ending is tried from a fresh launch with no coins.
            LaunchPastTutorial();
            DieAfterRevivalTime();
            // Waiting 7 s past either ending must print no store call and exactly one game_over
            // line, so the run is not ended a second time by the timeout.
            var output = Do(end) + Do("wait 7");
            Assert.DoesNotContain("[store]", output);
            Assert.Single(output.Split('\n'), line => line.Contains("game_over"));
            Assert.Equal(Constants.UIState.ReviveScreenToEndScreenTransition, UiState);
            Assert.Equal(Constants.GameState.GameDead, Sp.gameState);
        }

        // Offline and short of coins, no revive is offered.
        LaunchPastTutorial();
        // Offline before dying, with no coins, the revive screen is not offered at all.
        Do("offline");
        DieAfterRevivalTime();
        Assert.NotEqual(Constants.UIState.ReviveScreenState, UiState);
    }

    [Fact]
    public void AFreeChestIsClaimedAndTheEndScreenCountsTheCoinsUpWhilePlayWaits()
    {
        LaunchPastTutorial(coins: 5);
        // A threshold of one play offers the loot box after this first run.
        Ui.PlaysToOfferLootBox = 1;
        Do("press PlayButtonPressed");
        Fight(3);
        var start = 5;
        Die();
        // A Play press 0.6 s after death does not start a run: the state stays GameDead and the
        // loot-box screen follows.
        Do("wait 0.6", "press PlayButtonPressed");
        Assert.Equal(Constants.GameState.GameDead, Sp.gameState);
        Do("wait 1");
        Assert.Equal(Constants.UIState.LootBoxScreenState, UiState);
        Assert.Contains("_lootBoxMotivationTextValue: " + UIManager.kFreeChestText.Replace("\n", " "), Do("show"));
        // The free chest shows 20 coins, and the total must be at least the 5 starting coins plus
        // those 20.
        Do("press OpenFreeChest");
        Assert.Equal(Constants.UIState.LootBoxClaimState, UiState);
        Assert.Contains("_coinText: 20\n", Do("show"));
        var total = Sp.TotalCoins;
        Assert.True(total >= start + 20);

        // 0.7 s after closing, the end-screen counter is still mid-count, strictly below the final
        // total; two seconds later it has reached the total and the count loop sound has played.
        var output = Do("press CloseLootBox", "wait 0.7");
        Assert.Equal(Constants.UIState.LootBoxEndScreenState, UiState);
        var counting = int.Parse(Ui.endgameTotalCoinsText.text);
        Assert.InRange(counting, start, total - 1);
        output += Do("wait 2");
        Assert.Contains("[sound] scoreCountLoop\n", output);
        Assert.Equal(total.ToString(), Ui.endgameTotalCoinsText.text);
        // After the count, Play starts a new run.
        Do("press PlayButtonPressed");
        Assert.Equal(Constants.GameState.GameRunning, Sp.gameState);
    }

    [Fact]
    public void AVideoChestSlidesItsSkipButtonInAndPaysCoinsForVideo()
    {
        LaunchPastTutorial();
        // With the counter at 3, the chest is the fourth in the 20, 30, 50, 25 sequence, so it
        // pays 25 and the counter becomes 4; threshold 0 offers it on this end screen.
        Sp.LootBoxCounter = 3;
        Ui.PlaysToOfferLootBox = 0;
        Do("press PlayButtonPressed");
        Die();
        Assert.Contains(UIManager.kVideoChestText.Replace("\n", " "), Do("show"));
        // The skip button starts at y -200, is partway up after 2.1 s and rests at 30 after 2.4 s.
        var skip = Field<RectTransform>(Ui, "_lootBoxSkipBtn");
        Assert.Equal(-200, skip.anchoredPosition.y);
        Do("wait 2.1");
        Assert.InRange(skip.anchoredPosition.y, -199, 29);
        Do("wait 0.3");
        Assert.Equal(30, skip.anchoredPosition.y);
        Do("press ContinueLootBoxPressed");
        Assert.Equal(25, Sp.TotalCoins);
        Assert.Equal(4, Sp.LootBoxCounter);

        // Resetting the threshold to 0 offers another chest on the next end screen; skipping it
        // goes straight to the end screen and adds no coins.
        Ui.PlaysToOfferLootBox = 0;
        Do("press CloseLootBox", "press PlayButtonPressed");
        Die();
        Do("press SkipLootBox");
        Assert.Equal(Constants.UIState.EndScreenState, UiState);
        Assert.Equal(25, Sp.TotalCoins);
    }

    [Fact]
    public void TheShopCarouselDragsSpinsAndSnapsWithLockedCharactersGreyed()
    {
        LaunchPastTutorial();
        var items = Field<RectTransform[]>(Ui.scrollControllerNew, "_objects");
        var grey = Field<Material>(Ui.scrollControllerNew, "_bwMaterial");
        Assert.Null(items[0].GetComponent<Image>().material);
        // Only the first, owned character is drawn in colour; every other item shares the
        // greyscale material.
        Assert.All(items.Skip(1), i => Assert.Same(grey, i.GetComponent<Image>().material));
        Do("press ShopButtonPressed");
        // Opening the shop draws the centred item at scale 2.
        Assert.Equal(2f, items[0].localScale.x);

        // A short drag of -30 snaps back to Rocky at the centre x of 540 and plays its voice.
        var output = Do("drag -30");
        Assert.Equal("Rocky", Ui.charName.text);
        Assert.Equal(540, items[0].anchoredPosition.x);
        Assert.Contains("[sound] rockyVoice", output);

        // A drag of -100 moves one item: Tiger is centred at scale 2, Rocky shrinks towards 1, and
        // the slider sound plays with Tiger's voice.
        output = Do("drag -100");
        Assert.Equal("Tiger", Ui.charName.text);
        Assert.Equal((540f, 2f), (items[1].anchoredPosition.x, items[1].localScale.x));
        Assert.InRange(items[0].localScale.x, 1, 1.9f);
        Assert.Contains("[sound] sliderSound", output);
        Assert.Contains("[sound] tigerVoice", output);
        Assert.True(Ui.buyCoinsButton.activeSelf && !Ui.selectButton.activeSelf);

        // Items wrap: eight one-item flicks come back round.
        for (var i = 0; i < 8; i++) Do("drag -100");
        Assert.Equal("Tiger", Ui.charName.text);
        // After wrapping, every item stays inside the -200 to 1800 x band.
        Assert.All(items, i => Assert.InRange(i.anchoredPosition.x, -200, 1800));

        // Viking, index 4, is sold for money: the money button replaces the coins button, and an
        // unpaid store answer leaves it locked.
        ShopTo("Viking");
        Assert.True(Ui.buyMoneyButton.activeSelf && !Ui.buyCoinsButton.activeSelf);
        Assert.Contains("[store] buy viking: not paid", Do("press BuyMoneyButtonPressed"));
        Assert.False(Sp.CharOpened(Sp.chars[4]));
    }

    [Fact]
    public void BackKeyClosesUpgradeThenShopThenTheEndScreenAndIsIgnoredInARun()
    {
        LaunchPastTutorial();
        // Escape during a run leaves the gameplay state unchanged.
        Do("press PlayButtonPressed", "key escape");
        Assert.Equal(Constants.UIState.GameplayState, UiState);
        Die();
        // Upgrade is opened from the shop and then again while offline, which leaves the
        // remove-ads button disabled with an empty price.
        Do("wait 1", "press ShopButtonPressed", "press UpgradeButtonPressedFromShop", "offline", "press UpgradeButtonPressed");
        Assert.False(Field<BuyCoinsButtonController>(Ui, "noAdsButtonController").Enabled);
        Assert.Contains("_removeAdsPrice: \n", Do("show"));
        // Escape closes the upgrade panel first and leaves the shop open; Back then returns to the
        // end screen.
        Do("key escape");
        Assert.True(Ui.uiAnimator.GetBool("ShopToggle"));
        Assert.False(Ui.uiAnimator.GetBool("UpgradeToggle"));
        Do("press BackButtonPressed");
        Assert.False(Ui.uiAnimator.GetBool("ShopToggle"));
        Assert.Equal(Constants.UIState.EndScreenState, UiState);
        // A further escape goes back to the menu, clears every enemy and hides the end-screen
        // buttons.
        Do("key escape");
        Assert.Equal(Constants.UIState.MenuScreenState, UiState);
        Assert.Equal(Constants.GameState.GameStartScreen, Sp.gameState);
        Assert.Empty(Enemies());
        Assert.False(Ui.noAdsButton.activeSelf || Ui.upgradeButton.activeSelf);
    }

    [Fact]
    public void LeaderboardSignsInFirstThenShowsTheBestAndShareAndLinksOpen()
    {
        LaunchPastTutorial();
        Do("press PlayButtonPressed");
        Fight(3);
        Die();
        // The first leaderboard press only signs in and lists no scores.
        var output = Do("press LeadersButtonPressed");
        Assert.Contains("[game services] signed in as Player", output);
        Assert.DoesNotContain("[leaderboard]", output);

        Do("press PlayButtonPressed");
        Fight(6);
        Die();
        // Once signed in, the press lists the best score at rank one and shows the banner.
        output = Do("press LeadersButtonPressed");
        Assert.Contains($"[leaderboard] 1. Player {Sp.BestScore}", output);
        Assert.Contains("[ads] banner", output);

        // The share text carries the best score; terms and privacy each print a URL line.
        output = Do("press ShareButtonPressed", "press TermsButtonPressed", "press PrivacyButtonPressed");
        Assert.Contains($"[share] I scored {Sp.BestScore} in the arena. Can you beat it? https://example.com/arena with image _icon", output);
        Assert.Contains("[url] https://example.com/terms", output);
        Assert.Contains("[url] https://example.com/privacy", output);
    }

    [Fact]
    public void AMarketingBuildShowsTheRestartAreaAndRestartStartsANewRun()
    {
        LaunchPastTutorial();
        // The restart area is off by default; the flag only takes effect once the main scene
        // reloads.
        Assert.False(Ui._restartArea.activeSelf);
        Sp.isMarketingBuild = true;
        UnityEngine.SceneManagement.SceneManager.LoadScene(Scenes.Main);
        Do("wait 0.1");
        Assert.True(Ui._restartArea.activeSelf);
        Do("press PlayButtonPressed");
        Fight(3);
        // Restart mid-run resets the score to 0 and keeps the state running.
        Do("press Restart");
        Assert.Equal(0, Game.currentScore);
        Assert.Equal(Constants.GameState.GameRunning, Sp.gameState);
    }

    [Fact]
    public void TheArenaFitsTheCameraAndChangesZoneAndSpotlightsWithRuns()
    {
        LaunchPastTutorial();
        // The camera fit is compared to three decimal places.
        Assert.Equal(1.1f, GameObject.FindObjectOfType<ResizerForCamera>().transform.localScale.x, 3);
        Assert.Equal(new Vector3(0, 4, 0).ToString(), GameObject.FindObjectOfType<PositionIncamera>().transform.position.ToString());
        Assert.Equal(5, GameObject.FindObjectOfType<SpriteText>().GetComponent<Renderer>().sortingOrder);
        Assert.Contains("[sound] crowdCheer", Do("press PlaySoundNow"));

        var zones = Game.zoneManager;
        var seen = new System.Collections.Generic.HashSet<string>();
        // The base constructor seeds Random with 7, so the zone picked over these six runs repeats
        // from test to test.
        for (var run = 0; run < 6; run++)
        {
            var output = Do("press PlayButtonPressed", "wait 1");
            Assert.Contains("[tween] Light1 fades to 0.3", output);
            Assert.Contains("[tween] Light1 turns to", output);
            // Exactly one zone shows its cross each run, and the background must take that zone's
            // colour.
            var zone = zones.zones.Single(z => z.cross.activeSelf);
            Assert.Equal(zone.colorBG.ToString(), zones.colorBG.color.ToString());
            seen.Add(zone.name);
            // The lights fade to 0.3 when a run starts and back to 1 when it ends; more than one
            // zone must appear across the six runs.
            Assert.Contains("[tween] Light1 fades to 1", Die());
            Do("press SkipLootBox");
        }
        Assert.True(seen.Count > 1);
    }
}

/*
 * Plays whole fights through the GameTest harness. Each test starts the game with Launch or
 * LaunchPastTutorial, then feeds it text commands through Do (waits, swipes, button presses),
 * Fight and Die. It then checks game state, UI state, score, coins and the printed output, such as
 * the [sound], [anim] and [tween] lines. Enemies are told apart by their lane and by their
 * distance from the world origin. The helpers At and WaitForLane use these to wait frame by frame
 * until the field has the layout a swipe check needs. Several tests set tuning values on Sp or on
 * the player controller before pressing PlayButtonPressed.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class FightTests : GameTest
{
    [Fact]
    public void TutorialTeachesFourLanesThenStartsARunAndIsNotShownAgain()
    {
        Launch();
        Assert.True(Ui.termsAndPrivacy.activeSelf);
        foreach (var lane in new[] { "left", "right", "up", "down" })
        {
            Do("wait 2");
            Assert.Equal(lane, Lane(Enemies().Single()));
            // The expected hint is built from the lane by upper-casing its first letter; for
            // "left" it is "tutorial: LeftHand".
            Assert.Contains("tutorial: " + char.ToUpper(lane[0]) + lane.Substring(1) + "Hand", Do("show"));
            // Throughout the tutorial the state stays GameStartScreen; only after all four swipes
            // and half a second more does it become GameRunning.
            Assert.Equal(Constants.GameState.GameStartScreen, Sp.gameState);
            Assert.Contains("[sound] punchSound", Do("swipe " + lane));
            Assert.False(Ui.termsAndPrivacy.activeSelf);
        }
        Do("wait 0.5");
        Assert.Equal(Constants.GameState.GameRunning, Sp.gameState);

        // A second launch lands on the menu with no enemies, which shows that the finished
        // tutorial is remembered across launches.
        Launch();
        Do("wait 2");
        Assert.Equal(Constants.GameState.GameStartScreen, Sp.gameState);
        Assert.Empty(Enemies());
        Assert.Equal(Constants.UIState.MenuScreenState, UiState);
    }

    [Fact]
    public void ARunSendsEnemiesAlongRandomLanesAndPunchingThemRaisesScoreAndCoins()
    {
        LaunchPastTutorial();
        var output = Do("press PlayButtonPressed", "wait 0.5");
        Assert.Equal(Constants.UIState.GameplayState, UiState);
        var lanes = Enemies().Select(Lane).ToList();
        // Forty half-second fights give twenty seconds of play, and the lane of every enemy is
        // collected after each one; the check below needs all four lanes to have appeared.
        for (var i = 0; i < 40; i++)
        {
            output += Fight(0.5f);
            lanes.AddRange(Enemies().Select(Lane));
        }
        Assert.Equal(Constants.GameState.GameRunning, Sp.gameState);
        Assert.Equal(4, lanes.Distinct().Count());
        Assert.True(Game.currentScore > 10);
        Assert.True(Sp.TotalCoins > 0);
        // The trailing newline pins the exact number, so a score of 12 cannot pass against a shown
        // 123.
        Assert.Contains($"currentScoreText: {Game.currentScore}\n", Do("show"));
        Assert.Contains($"totalCoinsText: {Sp.TotalCoins}\n", Do("show"));
        Assert.Contains("[tween] Main Camera moves by", output);
    }

    static readonly string[] Lanes = { "left", "right", "up", "down" };

    /// <summary>Waits, frame by frame, until a lane matches; returns the first that does.</summary>
    static string WaitForLane(System.Func<string, bool> matches)
    {
        // The wait is capped at 3000 steps of 0.02 s, sixty seconds in all, and stops as soon as
        // any lane matches; if none ever does, the NotNull check fails the test.
        for (var i = 0; i < 3000 && !Lanes.Any(matches); i++) Do("wait 0.02");
        var lane = Lanes.FirstOrDefault(matches);
        Assert.NotNull(lane);
        return lane;
    }

    /// <summary>
    /// Matches an enemy in the lane whose distance from the origin is within 0.01 of the given
    /// whole number, so distance 1 accepts 0.99 to 1.01; it gives null when there is none.
    /// </summary>
    static EnemyController At(string lane, int distance) => Enemies().FirstOrDefault(e =>
        Lane(e) == lane && Mathf.Abs(e.transform.position.magnitude - distance) < 0.01f);

    [Fact]
    public void ASwipeKillsTheBorderEnemyOfItsLaneElseTheOneBehindAndAnEmptySwipeMisses()
    {
        LaunchPastTutorial();
        Do("press PlayButtonPressed");

        // The lane needs enemies at both 1 and 2, so the swipe shows that only the nearer one
        // dies.
        var lane = WaitForLane(l => At(l, 1) != null && At(l, 2) != null);
        EnemyController border = At(lane, 1), behind = At(lane, 2);
        Do("swipe " + lane);
        Assert.True(border.IsDead);
        Assert.False(behind.IsDead);
        Assert.Equal(1, Game.currentScore);

        // No enemy may be anywhere nearer than 1.99, not even between steps, so the enemy at 2 is
        // the nearest and the swipe must reach one step further.
        lane = WaitForLane(l => At(l, 1) == null && At(l, 2) != null && !Enemies().Any(e => Lane(e) == l && e.transform.position.magnitude < 1.99f));
        behind = At(lane, 2);
        Do("swipe " + lane);
        Assert.True(behind.IsDead);
        Assert.Equal(2, Game.currentScore);

        // No enemy may be within 2.99 of the lane, so the swipe hits nothing and the score must
        // stay at 2.
        lane = WaitForLane(l => !Enemies().Any(e => Lane(e) == l && e.transform.position.magnitude < 2.99f));
        var output = Do("swipe " + lane);
        Assert.Contains("[sound] emptyPunchSound", output);
        Assert.DoesNotContain("[sound] punchSound", output);
        Assert.Equal(2, Game.currentScore);
    }

    [Fact]
    public void CoinEnemiesGiveTwoCoinsWhileDoubleCoinsAreEnabled()
    {
        LaunchPastTutorial();
        Sp.DoubleCoinsEnabled = true;
        Do("press PlayButtonPressed");
        while (Sp.TotalCoins == 0) Fight(0.5f);
        Assert.True(Game.currentScore < 10);
        Assert.Equal(2, Sp.TotalCoins);
    }

    [Fact]
    public void TheTurnIntervalShortensButNeverReachesTheMinimum()
    {
        LaunchPastTutorial();
        // The minimum is 0.8, phase one lasts 2 s, and the phase-two decrement is 0.05, so three
        // seconds of fighting already reach phase two.
        Sp.MinimumGameTurnInterval = 0.8f;
        Sp.PhaseOneTime = 2;
        Sp.GameTurnDecrementPhaseTwo = 0.05f;
        Do("press PlayButtonPressed");
        Fight(3);
        var early = Field<float>(Game, "_currentGameTurnInterval");
        // After three seconds the interval must already be below 0.99, yet still at or above the
        // minimum.
        Assert.InRange(early, 0.8f, 0.99f);
        Fight(20);
        Assert.Equal(Constants.GameState.GameRunning, Sp.gameState);
        Assert.InRange(Field<float>(Game, "_currentGameTurnInterval"), 0.8f, early);
        // Twenty more seconds may shorten it further, but never all the way to exactly 0.8.
        Assert.NotEqual(0.8f, Field<float>(Game, "_currentGameTurnInterval"));
    }

    [Fact]
    public void DeathFlashesShakesAndKeepsTheBestThenOpensTheEndScreenLootBoxOrRevive()
    {
        LaunchPastTutorial();
        Do("press PlayButtonPressed");
        Fight(3);
        var score = Game.currentScore;
        var output = Die();
        // A single death must produce the white flash, the camera shake, the death sound, a
        // vibration and the music lowered to 0.4.
        foreach (var effect in new[] { "[anim] WhiteFlash: Flash", "[anim] Main Camera: KillVibrate", "[sound] deathSound", "[vibrate]", "[music] musicGroup volume 0.4" })
            Assert.Contains(effect, output);
        Assert.Equal(score, Sp.BestScore);
        Do("wait 1");
        Assert.Equal(Constants.UIState.EndScreenState, UiState);
        // One ordinary death leaves the loot-box countdown at 2, so the end screen rather than the
        // loot box is shown.
        Assert.Equal(2, Ui.PlaysToOfferLootBox);

        // A chest is due: the loot box opens instead.
        Ui.PlaysToOfferLootBox = 0;
        Do("press PlayButtonPressed");
        Die();
        Assert.Equal(Constants.UIState.LootBoxScreenState, UiState);
        // Opening the loot box resets the countdown to 3.
        Assert.Equal(3, Ui.PlaysToOfferLootBox);
        // Dying straight after the press leaves the earlier best unchanged.
        Assert.Equal(score, Sp.BestScore);

        // After TimeToRevive seconds the revive screen is offered.
        Do("press SkipLootBox", "press PlayButtonPressed");
        Fight(11);
        Die();
        Assert.Equal(Constants.UIState.ReviveScreenState, UiState);
        // Eleven seconds of fighting beat the three-second run, so the best rises.
        Assert.True(Sp.BestScore > score);
    }

    [Fact]
    public void AFullBarMakesTheNextSwipeASuperStrikeThatKillsEveryEnemyForOneCoinEach()
    {
        LaunchPastTutorial();
        // A strike some steps long: an enemy that comes in meanwhile steps next to the fighter
        // right after the pause.
        Game.playerController.superStrikeTime = 1.5f;
        Do("press PlayButtonPressed");
        while (!Sp.readyForSuperStrike) Fight(0.1f);
        Assert.Equal(1f, Ui.barController.fill.fillAmount);
        while (Enemies().Length < 3) Do("wait 0.05");
        var enemies = Enemies();
        int score = Game.currentScore, coins = Sp.TotalCoins;
        var output = Do("swipe " + Lane(enemies[0]));
        Assert.Contains("[sound] rockySuperStrike", output);
        Assert.Contains("[anim] Main Camera: SuperVibrate", output);
        Assert.Equal(Constants.GameState.GamePerformingSuperStrike, Sp.gameState);
        Assert.False(Sp.readyForSuperStrike);
        Assert.All(enemies, e => Assert.True(e.IsDead));
        // The strike gives one point for each enemy, and one coin for each enemy whose coin is not
        // null.
        Assert.Equal(score + enemies.Length, Game.currentScore);
        Assert.Equal(coins + enemies.Count(e => e.coin != null), Sp.TotalCoins);

        Do("wait 1.5");
        Assert.Equal(Constants.GameState.GameRunning, Sp.gameState);
        // The bar is empty again once the strike has ended.
        Assert.Equal(0f, Ui.barController.fill.fillAmount);
        Assert.Equal(score + enemies.Length, Game.currentScore);

        // After the pause the steps go on.
        Fight(6);
        Assert.Equal(Constants.GameState.GameRunning, Sp.gameState);
        // More than two points beyond the strike within six seconds show that enemies keep coming
        // after the pause.
        Assert.True(Game.currentScore > score + enemies.Length + 2);
    }

    [Fact]
    public void ReviveForCoinsResumesTheRunKeepingTheScore()
    {
        // Sixty coins cover the 50 that the revive costs, as the check on TotalCoins below
        // confirms.
        LaunchPastTutorial(coins: 60);
        Do("offline", "press PlayButtonPressed");
        Fight(11);
        var score = Game.currentScore;
        var coins = Sp.TotalCoins;
        Die();
        Assert.Equal(Constants.UIState.ReviveScreenState, UiState);
        // Pressed at once, before the ring starts: the ring must not start later and end the run.
        Do("press ReviveCoinsPressed", "wait 2");
        Assert.Equal(Constants.GameState.GameRunning, Sp.gameState);
        Assert.Equal(coins - 50, Sp.TotalCoins);
        Assert.Equal(score, Game.currentScore);
        Fight(6);
        Assert.Equal(Constants.GameState.GameRunning, Sp.gameState);
        // The UI state is still ReviveScreenToGameplayTransition six seconds after the revive,
        // while the run goes on.
        Assert.Equal(Constants.UIState.ReviveScreenToGameplayTransition, UiState);
        Assert.True(Game.currentScore > score);
    }
}

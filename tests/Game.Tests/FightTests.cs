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
            Assert.Equal(Constants.GameState.GameStartScreen, Sp.gameState);
            Assert.Contains("[sound] punchSound", Do("swipe " + lane));
        }
        Assert.False(Ui.termsAndPrivacy.activeSelf);
        Do("wait 0.5");
        Assert.Equal(Constants.GameState.GameRunning, Sp.gameState);

        Launch();
        Do("wait 2");
        Assert.Equal(Constants.GameState.GameStartScreen, Sp.gameState);
        Assert.Empty(Enemies());
        Assert.Equal(Constants.UIState.MenuScreenState, UiState);
    }
}

public class Constants
{
    public enum GameState { GameStartScreen, GameRunning, GameDead, GamePerformingSuperStrike }

    public enum TimerState { kPhaseOne, kPhaseTwo }

    /// <summary>Lanes are indexed by EnemyController.EnemyDirection; there are four.</summary>
    public enum Directions { NumDirections = 4 }

    /// <summary>Layers of a lane from the start point (0) to the border line next to the fighter.</summary>
    public enum GameLayers { BeforeBorderLine = 2, BorderLine = 3, NumLayers = 4 }

    /// <summary>Values of the UI animator's "UIState" integer.</summary>
    public enum UIState
    {
        MenuScreenState,
        GameplayState,
        EndScreenState,
        ReviveScreenState,
        ReviveScreenToGameplayTransition,
        ReviveScreenToEndScreenTransition,
        LootBoxScreenState,
        LootBoxClaimState,
        LootBoxEndScreenState
    }
}

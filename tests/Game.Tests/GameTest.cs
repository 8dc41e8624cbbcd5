using System;
using System.IO;
using System.Linq;
using Billing;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from emptied PlayerPrefs and a fresh launch of the real scenes, built by the
/// example's scene code, and plays through the example's commands.
/// </summary>
public abstract class GameTest
{
    protected GameTest()
    {
        PlayerPrefs.DeleteAll();
        UIManager.ReviveAction = null;
        AppStore.AnswerPaidForTests(false);
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        UnityEngine.Random.InitState(7);
    }

    protected static StatePersister Sp => Toolbox.Instance.statePersister;
    protected static UIManager Ui => UnityEngine.Object.FindObjectOfType<UIManager>();
    protected static GameManager Game => UnityEngine.Object.FindObjectOfType<GameManager>();
    protected static Constants.UIState UiState => (Constants.UIState)Ui.uiAnimator.GetInteger("UIState");

    /// <summary>Runs the commands as a player types them; returns what the game printed and showed.</summary>
    protected static string Do(params string[] commands) => Capture(() =>
    {
        foreach (var c in commands) Player.Do(c);
    });

    protected static string Launch() => Capture(Player.Launch);

    static string Capture(Action action)
    {
        var output = new StringWriter();
        var console = Console.Out;
        Console.SetOut(output);
        try { action(); }
        finally { Console.SetOut(console); }
        return output.ToString();
    }

    /// <summary>A player who has passed the tutorial and accepted the terms starts the game.</summary>
    protected static void LaunchPastTutorial(int coins = 0)
    {
        Launch();
        Sp.TutorialPassed = true;
        Sp.TermsAndPrivacyAccepted = true;
        Sp.TotalCoins = coins;
        Launch();
    }

    /// <summary>A field of the scene that the screen shows but the code keeps private.</summary>
    protected static T Field<T>(object target, string name) => (T)target.GetType()
        .GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).GetValue(target);

    /// <summary>Drags the shop carousel until the named character is in the middle.</summary>
    protected static void ShopTo(string character)
    {
        for (var i = 0; i < 8 && Ui.charName.text != character; i++) Do("drag -100");
        Assert.Equal(character, Ui.charName.text);
    }

    /// <summary>The live enemies on the field.</summary>
    protected static EnemyController[] Enemies() => GameObject.FindGameObjectsWithTag("Enemy")
        .Select(e => e.GetComponent<EnemyController>()).Where(e => !e.IsDead).ToArray();

    protected static string Lane(EnemyController e) => e.EnemyDir.ToString().Substring("kEnemy".Length).ToLower();

    /// <summary>Plays for the given time, punching every enemy that comes within a step of the fighter.</summary>
    protected static string Fight(float seconds)
    {
        var output = "";
        for (var t = 0f; t < seconds && Sp.gameState != Constants.GameState.GameDead; t += 0.05f)
        {
            var near = Enemies().FirstOrDefault(e => e.transform.position.magnitude <= 1.01f);
            output += near != null ? Do("swipe " + Lane(near)) : Do("wait 0.05");
        }
        return output;
    }

    /// <summary>Waits, without punching, until the run ends.</summary>
    protected static string Die()
    {
        var output = "";
        for (var i = 0; i < 600 && Sp.gameState != Constants.GameState.GameDead; i++) output += Do("wait 0.1");
        Assert.Equal(Constants.GameState.GameDead, Sp.gameState);
        return output;
    }
}

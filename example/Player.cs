// The host's part: starts the game and turns typed commands into what a player does.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Player
{
    public const string Commands = "commands: swipe left|right|up|down, press METHOD, drag DX, key escape, wait SECONDS, offline, online, show, quit";

    /// <summary>Loads the splash scene as a fresh launch and runs frames until the main scene has started.</summary>
    public static void Launch()
    {
        EngineLoop.Reset();
        Scenes.Register();
        EngineLoop.LoadScene(Scenes.Splash);
        EngineLoop.Run(0.5f);
    }

    /// <summary>Carries out one command; false for quit.</summary>
    public static bool Do(string line)
    {
        var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return true;
        var arg = words.Length > 1 ? words[1] : "";
        switch (words[0])
        {
            case "swipe": Swipe(arg); break;
            case "press": Press(arg); break;
            case "drag": Drag(float.Parse(arg, System.Globalization.CultureInfo.InvariantCulture)); break;
            case "key" when arg == "escape": Input.PressKey(KeyCode.Escape); EngineLoop.Frame(); break;
            case "wait": EngineLoop.Run(float.Parse(arg, System.Globalization.CultureInfo.InvariantCulture)); break;
            case "offline": Application.internetReachability = NetworkReachability.NotReachable; break;
            case "online": Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork; break;
            case "show": Console.Write(Show()); break;
            case "quit": return false;
            default: Console.WriteLine(Commands); break;
        }
        return true;
    }

    /// <summary>A finger pressed in the middle of the screen, moved a fifth of its width or height, then lifted.</summary>
    static void Swipe(string direction)
    {
        var middle = new Vector3(Screen.width / 2f, Screen.height / 2f);
        var way = direction switch
        {
            "left" => new Vector3(-1, 0), "right" => new Vector3(1, 0), "up" => new Vector3(0, 1), "down" => new Vector3(0, -1),
            _ => throw new ArgumentException("swipe left|right|up|down"),
        };
        Input.SetMouse(true, middle);
        EngineLoop.Frame();
        Input.SetMouse(true, middle + way * (Screen.width / 5f));
        EngineLoop.Frame();
        Input.SetMouse(false, middle);
        EngineLoop.Frame();
    }

    /// <summary>Calls the public method of the scene's component that has it, as a UI button does.</summary>
    static void Press(string method)
    {
        foreach (var component in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
        {
            var m = component.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
                .FirstOrDefault(x => x.Name == method && x.GetParameters().All(p => p.IsOptional));
            if (m == null) continue;
            m.Invoke(component, m.GetParameters().Select(p => p.DefaultValue).ToArray());
            EngineLoop.Frame();
            return;
        }
        Console.WriteLine($"nothing on screen does {method}");
    }

    /// <summary>A finger drags the shop carousel by DX pixels over ten frames and lets go; the carousel then settles.</summary>
    static void Drag(float dx)
    {
        var carousel = UnityEngine.Object.FindObjectOfType<ScrollControllerNew>();
        var step = new PointerEventData { delta = new Vector2(dx / 10, 0) };
        carousel.OnBeginDrag(step);
        for (var i = 0; i < 10; i++)
        {
            carousel.OnDrag(step);
            EngineLoop.Frame();
        }
        carousel.OnEndDrug(step);
        EngineLoop.Run(1.5f);
    }

    /// <summary>What the screen shows: the screens the UI animator's state opens, their texts, and the enemies.</summary>
    public static string Show()
    {
        var ui = UnityEngine.Object.FindObjectOfType<UIManager>();
        var animator = ui.uiAnimator;
        var state = (Constants.UIState)animator.GetInteger("UIState");
        var screen = state switch
        {
            Constants.UIState.MenuScreenState => "MenuPanel",
            Constants.UIState.GameplayState or Constants.UIState.ReviveScreenToGameplayTransition => "GameplayPanel",
            Constants.UIState.ReviveScreenState => "RevivePanel",
            Constants.UIState.LootBoxScreenState or Constants.UIState.LootBoxClaimState => "LootBoxPanel",
            _ => "EndScreenPanel",
        };
        var shown = new[] { screen, animator.GetBool("ShopToggle") ? "ShopPanel" : null,
            animator.GetBool("UpgradeToggle") ? "UpgradePanel" : null, "SettingsPanel" };
        var text = $"screen: {state}, shop {(animator.GetBool("ShopToggle") ? "open" : "closed")}, upgrade {(animator.GetBool("UpgradeToggle") ? "open" : "closed")}; "
                   + $"game: {Toolbox.Instance.statePersister.gameState}\n";
        var canvas = ui.uiAnimator.transform;
        foreach (var panel in shown.Where(p => p != null).Select(p => canvas.Find(p)).Where(p => p.gameObject.activeInHierarchy))
            foreach (var t in panel.GetComponentsInChildren<Text>().Where(t => t.enabled && t.gameObject.activeInHierarchy))
                text += $"  {t.name}: {t.text.Replace("\n", " ")}\n";
        var tutorial = UnityEngine.Object.FindObjectOfType<TutorialShadowController>().transform;
        for (var i = 0; i < tutorial.childCount; i++) text += $"  tutorial: {tutorial.GetChild(i).name}\n";
        foreach (var enemy in GameObject.FindGameObjectsWithTag("Enemy").Select(e => e.GetComponent<EnemyController>()).Where(e => !e.IsDead))
            text += $"  enemy {enemy.EnemyDir} at {enemy.transform.position}{(enemy.coin != null ? " with a coin" : "")}\n";
        return text;
    }
}

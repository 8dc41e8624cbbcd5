// The host's part: builds the game's two scenes as Unity would load them, with their fields set.
// Art is a blank placeholder; sounds are named assets.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EZObjectPools;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds the Splash and Main scenes in code instead of from scene files. Each builder creates root
/// objects, sets their fields directly or by reflection, and then uses Fill to give every reference
/// field still left empty a placeholder object.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// These two names are the keys that Register ties to the builders. Player.Launch loads Splash
    /// by this name, and BuildSplash's NextSceneLoader points at Main by the other.
    /// </summary>
    public const string Splash = "Splash";
    public const string Main = "Main";

    /// <summary>Which panel of the canvas holds each of UIManager's objects; the rest go to the canvas.</summary>
    static readonly Dictionary<string, string> Panels = new Dictionary<string, string>
    {
        ["GameplayPanel"] = "currentScoreText totalCoinsText",
        ["EndScreenPanel"] = "endgameScoreText bestScoreText endgameTotalCoinsText newBestImage upgradeButton watchVideoButton watchVideoButton/watchVideoButtonText noAdsButton",
        ["RevivePanel"] = "_reviveVideoButton _reviveCoinsButton _reviveCoinsButton/_reviveCoinsBtnText _reviveScoreText _reviveHighScoreText _reviveCoinsText _reviveImage _motivationText",
        ["LootBoxPanel"] = "_lootBoxChestImage _lootBoxContinueBtn _lootBoxOpenBtn _lootBoxSkipBtn _lootBoxMotivationText _lootBoxMotivationText/_lootBoxMotivationTextValue _lootBoxClaimBtn _lootBoxCoinsBar _lootBoxCoinsBar/_coinText",
        ["ShopPanel"] = "charName selectButton selectedSprite buyCoinsButton buyCoinsButton/buyCoinsButtonText buyCoinsButtonController buyVideoButtonController allCoinsTransorm allCoinsTransorm/allCoinsNumber buyMoneyButton buyMoneyButton/buyMoneyButtonText buyVideoButton buyVideoButton/buyVideoButtonText",
        ["UpgradePanel"] = "_restorePurchasesItem _removeAdsButton _removeAdsButton/_removeAdsPrice _removeAdsDoneImage _unlockAllButton _unlockAllButton/_unlockAllPrice _unlockAllDoneImage _unlockAllRemoveAdsButton _unlockAllRemoveAdsButton/_unlockAllRemoveAdsPrice _unlockAllRemoveAdsDoneImage noAdsButtonController unlockButtonController unlockNoAdsButtonController restoreButtonController",
        ["SettingsPanel"] = "soundImage musicImage tapticImage",
    };

    /// <summary>
    /// The eight characters. Index i here lines up with opens[i], tiers[i] and videos[i] in
    /// BuildSplash, and with the shop sprites and carousel items in BuildMain. A ninth name would
    /// run past the end of those three arrays and throw IndexOutOfRangeException.
    /// </summary>
    static readonly string[] names = { "Rocky", "Tiger", "Bolt", "Ninja", "Viking", "Samurai", "Robot", "Ghost" };

    /// <summary>
    /// Only stores the builder delegates, so nothing is built until EngineLoop loads a scene by
    /// name. Player.Launch calls this after EngineLoop.Reset and before loading Splash.
    /// </summary>
    public static void Register()
    {
        EngineLoop.RegisterScene(Splash, BuildSplash);
        EngineLoop.RegisterScene(Main, BuildMain);
    }

    static void BuildSplash()
    {
        // The loader is given Main, the name that Register ties to BuildMain.
        Add<NextSceneLoader>("NextSceneLoader").sceneToLoad = Main;

        var sound = Add<SoundManager>("SoundManager");
        sound.playMusicOnStart = true;
        // A null parent makes Fill create plain root objects rather than UI ones, for every empty
        // reference field of the sound manager.
        Fill(sound, null);

        var sp = Add<StatePersister>("StatePersister");
        // opens, tiers and videos are read by character index. For example, i = 3 (Ninja) opens
        // for Video with price 3, and i = 5 (Samurai) opens for CoinsAndMoney with priceTier 2 and
        // price 0.
        var opens = new[] { StatePersister.OpensFor.Coins, StatePersister.OpensFor.Coins, StatePersister.OpensFor.Coins,
            StatePersister.OpensFor.Video, StatePersister.OpensFor.Money, StatePersister.OpensFor.CoinsAndMoney,
            StatePersister.OpensFor.Coins, StatePersister.OpensFor.Video };
        int[] tiers = { 0, 0, 1, 0, 0, 2, 2, 0 };
        int[] videos = { 0, 0, 0, 3, 0, 0, 0, 5 };
        // The lower-cased name doubles as iapPostfix and as the stem of both sound assets, so
        // Rocky gets "rockyVoice" and "rockySuperStrike".
        sp.chars = names.Select((n, i) => new StatePersister.CharInfo
        {
            name = n, iapPostfix = n.ToLower(), opensFor = opens[i], priceTier = tiers[i], price = videos[i],
            sliderSound = new InAudioNode(n.ToLower() + "Voice"), superSound = new InAudioNode(n.ToLower() + "SuperStrike"),
        }).ToArray();
        sp.CoinPrices = new[] { 100, 250, 500 };
        sp.InitialGameTurnInterval = 1f;
        sp.MinimumGameTurnInterval = 0.35f;
        sp.GameTurnDecrementPhaseOne = 0.02f;
        sp.GameTurnDecrementPhaseTwo = 0.01f;
        sp.GameTurnAccelerationDecrement = 0.00001f;
        sp.PhaseOneTime = 30f;
        sp.ChanceToPassPlacingNewEnemy = 4;
        sp.GetCoinFactor = 0.3f;
        sp.CoinsForVideo = 25;
        // {0} is a composite-format slot that a string.Format call fills.
        sp.TextForSharing = "I scored {0} in the arena. Can you beat it?";
        sp.URLForSharingAndroid = "https://example.com/arena";
        sp.URLPrivacy = "https://example.com/privacy";
        sp.URLTerms = "https://example.com/terms";

        Add<InAppManager>("InAppManager").coinsInPack = 500;
    }

    static void BuildMain()
    {
        // The camera's Animator is handed to GameManager as cameraAnimator further down. A z of
        // -10 keeps the sprites at z 0 in front of the camera.
        var camera = Obj("Main Camera", null, typeof(Camera), typeof(Animator));
        camera.tag = "MainCamera";
        camera.transform.position = new Vector3(0, 0, -10);

        // The arena
        var background = Obj("Background", null, typeof(ResizerForCamera));
        background.GetComponent<SpriteRenderer>().sprite = new Sprite("background", 10, 10);
        background.GetComponent<ResizerForCamera>().resizeType = ResizerForCamera.ResizeType.SaveAspect;
        var board = Add<PositionIncamera>("ScoreBoard");
        // Normalized portrait coordinates put the board at the horizontal centre, nine tenths of
        // the way up the screen.
        board.normPosInPortrait = new Vector2(0.5f, 0.9f);
        board.useAutoPos = true;
        board.posDelay = 0.1f;
        var sign = Obj("Sign", null, typeof(SpriteRenderer));
        // Sorting order 5 draws the sign above sprites left at the default order 0.
        sign.GetComponent<SpriteRenderer>().sortingOrder = 5;
        Obj("SignText", sign.transform, typeof(SpriteRenderer), typeof(SpriteText));
        Add<PlaySound>("CrowdCheer").sound = new AudioClip("crowdCheer");

        var spotlights = Add<SpotlightsControlller>("Spotlights");
        float[] lightX = { -4, -2, 2, 4 };
        // lightX is used here only for its count of four. The loop below places Light1..4 at y 6
        // and LightDisk1..4 at y -1, each pair above the other at x -4, -2, 2 and 4.
        spotlights.lights = lightX.Select((x, i) => Obj("Light" + (i + 1), null, typeof(SpriteRenderer))).ToArray();
        spotlights.lightCircles = lightX.Select((x, i) => Obj("LightDisk" + (i + 1), null, typeof(SpriteRenderer))).ToArray();
        for (var i = 0; i < 4; i++)
        {
            spotlights.lights[i].transform.position = new Vector3(lightX[i], 6);
            spotlights.lightCircles[i].transform.position = new Vector3(lightX[i], -1);
        }
        // The target sits at y -1, the same height as the light disks.
        spotlights.posToLightOn = At("LightTarget", 0, -1);

        var zones = Add<ZoneManager>("ZoneManager");
        zones.crowd = Enumerable.Range(1, 3).Select(i => Obj("Crowd" + i, null, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>()).ToArray();
        Obj("Square", zones.crowd[0].transform, typeof(SpriteRenderer));
        // Concat keeps order, so sprites[0..3] come from Light1..4 and sprites[4..7] from
        // LightDisk1..4. The two tuple assignments below rely on this.
        var sprites = spotlights.lights.Concat(spotlights.lightCircles).Select(l => l.GetComponent<SpriteRenderer>()).ToArray();
        (zones.spotlight1, zones.spotlight2, zones.spotlight3, zones.spotlight4) = (sprites[0], sprites[1], sprites[2], sprites[3]);
        (zones.lightDisk1, zones.lightDisk2, zones.lightDisk3, zones.lightDisk4) = (sprites[4], sprites[5], sprites[6], sprites[7]);
        // Each zone repeats one colour across all its background, crowd, mask and vignette slots.
        // The Fill call after it leaves these fields alone, because it only touches null ones.
        zones.zones = new[] { ("Red", new Color(0.6f, 0.1f, 0.1f)), ("Blue", new Color(0.1f, 0.2f, 0.6f)), ("Green", new Color(0.1f, 0.5f, 0.2f)) }
            .Select(z => new ZoneManager.ZoneInfo
            {
                name = z.Item1, cross = Obj(z.Item1 + "Cross", null), colorBG = z.Item2, crowdBG = z.Item2, maskColor = z.Item2,
                vignetteColor = z.Item2, crowdColors = new[] { z.Item2, Color.white, z.Item2 }, spotlightColor1 = Color.white,
                spotlightColor2 = Color.yellow, lightdiskColor1 = Color.white, lightdiskColor2 = Color.yellow,
            }).ToArray();
        Fill(zones, null);

        var tutorial = Add<TutorialShadowController>("TutorialShadow");
        // Set looks fields up by reflection, so the names built here must exist. For "Left" they
        // are _animationLeftHandPrefab and _animationHandLeftPosition. GetField returns null for a
        // missing name, so Set would throw NullReferenceException.
        foreach (var (lane, x, y) in new[] { ("Left", -2f, 0f), ("Right", 2f, 0f), ("Up", 0f, 2f), ("Down", 0f, -2f) })
        {
            Set(tutorial, $"_animation{lane}HandPrefab", GameObject.Asset(lane + "Hand", typeof(SpriteRenderer)));
            Set(tutorial, $"_animationHand{lane}Position", At(lane + "HandPosition", x, y));
        }
        Fill(tutorial, null);

        // The fight
        var game = Add<GameManager>("GameManager");
        // Start points sit 4 units from the fighter on each axis and fly-in points 8 units out on
        // the same line. An enemy that moves from a fly start to its start point therefore covers
        // 4 units.
        game.leftStartPoint = At("LeftStart", -4, 0);
        game.rightStartPoint = At("RightStart", 4, 0);
        game.upStartPoint = At("UpStart", 0, 4);
        game.downStartPoint = At("DownStart", 0, -4);
        game.leftFlyStartPoint = At("LeftFlyStart", -8, 0);
        game.rightFlyStartPoint = At("RightFlyStart", 8, 0);
        game.upFlyStartPoint = At("UpFlyStart", 0, 8);
        game.downFlyStartPoint = At("DownFlyStart", 0, -8);
        game.playerStartPoint = At("PlayerStart", 0, 0);
        game.stepSize = 1;
        game.swipeDetector = Add<SwipeDetectorController>("SwipeDetector");
        game.playerController = Obj("Player", null, typeof(Animator), typeof(PlayerController)).GetComponent<PlayerController>();
        // PlayerController's super strike calls back into the game manager to shake the camera and
        // to start the pause after the strike, so this link has to be set.
        game.playerController.gameManager = game;
        game.enemyPrefab = GameObject.Asset("Enemy", typeof(SpriteRenderer), typeof(EnemyController));
        // Player.Show and PlayerController's super strike find enemies by this tag and then read
        // the EnemyController on the prefab. An enemy without the tag is invisible to both.
        game.enemyPrefab.tag = "Enemy";
        GameObject.Asset("Shadow", typeof(SpriteRenderer)).transform.SetParent(game.enemyPrefab.transform);
        game.coinPrefab = GameObject.Asset("Coin", typeof(SpriteRenderer));
        game.enemiesContainer = Obj("Enemies", null).transform;
        game.whiteFlash = Obj("WhiteFlash", null, typeof(Animator));
        game.zoneManager = zones;
        game.spotlightsController = spotlights;
        game.tutorialShadowCtrl = tutorial;
        game.cameraAnimator = camera.GetComponent<Animator>();
        // The explosion and trail pools each draw from a blank template.
        // EnemyController.FlyAwayAndDie takes one object from each pool it is given.
        game.particlesExplPool = Add<EZObjectPool>("ExplosionPool");
        game.particlesExplPool.Template = GameObject.Asset("Explosion");
        game.particlesTrailPool = Add<EZObjectPool>("TrailPool");
        game.particlesTrailPool.Template = GameObject.Asset("Trail");

        // The screens
        var canvas = Ui("Canvas", null, typeof(CanvasScaler), typeof(Animator));
        // The canvas and its scaler share a 1080×1920 portrait reference size.
        canvas.GetComponent<RectTransform>().sizeDelta = new Vector2(1080, 1920);
        canvas.GetComponent<CanvasScaler>().referenceResolution = new Vector2(1080, 1920);
        // MenuPanel is added here because no UIManager field is assigned to it in Panels.
        // Player.Show finds panels by these same names under the animator's transform, so renaming
        // one here breaks it there.
        var panels = Panels.Keys.Append("MenuPanel").ToDictionary(p => p, p => Ui(p, canvas.transform).transform);
        // The settings panel starts hidden. Show always names SettingsPanel, but it only lists
        // panels that are active in the hierarchy.
        panels["SettingsPanel"].gameObject.SetActive(false);

        var ui = Add<UIManager>("UIManager");
        game.uiManager = ui;
        ui.gameManager = game;
        // The canvas's Animator becomes uiAnimator, so its transform is the canvas. That is where
        // Show looks for the panels.
        ui.uiAnimator = canvas.GetComponent<Animator>();
        ui.barController = Ui("ProgressBar", panels["GameplayPanel"], typeof(Animator), typeof(ProgressBarController)).GetComponent<ProgressBarController>();
        ui.barController.fill = Ui("ProgressBarFill", ui.barController.transform, typeof(Image)).GetComponent<Image>();
        ui.settButtonController = Ui("SettingsButton", canvas.transform, typeof(SettingsButtonController)).GetComponent<SettingsButtonController>();
        ui.settButtonController.panel = panels["SettingsPanel"].gameObject;
        ui.shopButtonController = Ui("ShopButton", panels["EndScreenPanel"], typeof(Image), typeof(Button), typeof(ShopButtonController)).GetComponent<ShopButtonController>();
        ui.shopButtonController.regSprites = names.Select(n => new Sprite(n + "Button")).ToArray();
        ui.shopButtonController.tapSprites = names.Select(n => new Sprite(n + "ButtonPressed")).ToArray();
        var notifier = Ui("ShopNotifier", panels["EndScreenPanel"], typeof(Image), typeof(ImageColorRelay));
        // The notifier is stored in two private fields: once as a GameObject and once as its
        // ImageColorRelay.
        Set(ui, "_textNotifier", notifier);
        Set(ui, "_notifierEnabler", notifier.GetComponent<ImageColorRelay>());
        var content = Ui("MenuContent", panels["MenuPanel"], typeof(UIContentController)).GetComponent<UIContentController>();
        content.content = Ui("MenuButtons", panels["MenuPanel"]);
        // The menu content starts hidden, and its controller starts disabled.
        content.content.SetActive(false);
        content.enabled = false;
        Set(ui, "_contentController", content);
        Set(ui, "_hideOnTutor", new[] { panels["MenuPanel"].gameObject, ui.settButtonController.gameObject });
        Set(ui, "_timeBeforeSkipMoved", 2f);
        Set(ui, "_durationSkipMoved", 0.3f);

        var carousel = Ui("Carousel", panels["ShopPanel"], typeof(ScrollControllerNew));
        ui.scrollControllerNew = carousel.GetComponent<ScrollControllerNew>();
        Set(ui.scrollControllerNew, "_objects", names.Select((n, i) =>
        {
            var item = Ui(n, carousel.transform, typeof(LayoutElement), typeof(Image));
            item.GetComponent<LayoutElement>().minWidth = 200;
            item.GetComponent<Image>().sprite = new Sprite(n);
            // Items are 200 wide and placed 216 apart, leaving a gap of 16. Their x values run
            // 100, 316, 532 and so on up to 1612 for i = 7. Player.Drag scrolls this carousel.
            item.GetComponent<RectTransform>().anchoredPosition = new Vector2(100 + i * 216, 0);
            return item.GetComponent<RectTransform>();
        }).ToArray());
        Fill(ui.scrollControllerNew, null);

        // Each entry fills one UIManager field. A plain name goes under its panel; "a/b" goes
        // under the object already in field a. Parents are listed before their children, as in
        // "watchVideoButton watchVideoButton/watchVideoButtonText". If a child came first,
        // Transform would read a null parent and throw.
        foreach (var panel in Panels)
            foreach (var field in panel.Value.Split(' ').Select(f => f.Split('/')))
                Fill(ui, field.Length == 1 ? panels[panel.Key] : Transform(ui, field[0]), field.Last());
        // Runs after the panel pass, so every field not placed in a panel ends up directly under
        // the canvas. Fields that were already filled keep their panel.
        Fill(ui, canvas.transform);
        // The three purchase "done" images and newBestImage start hidden.
        foreach (var done in new[] { "_removeAdsDoneImage", "_unlockAllDoneImage", "_unlockAllRemoveAdsDoneImage", "newBestImage" })
            Transform(ui, done).gameObject.SetActive(false);
        Transform(ui, "_motivationText").GetComponent<Text>().text = "So close to your best!";
    }

    /// <summary>
    /// worldPositionStays false keeps the object's local position, so a child placed under a parent
    /// keeps its local coordinates.
    /// </summary>
    static GameObject Obj(string name, Transform parent, params Type[] types)
    {
        var obj = new GameObject(name, types);
        if (parent != null) obj.transform.SetParent(parent, false);
        return obj;
    }

    /// <summary>
    /// Puts RectTransform first in the list, so every UI object is created with one.
    /// </summary>
    static GameObject Ui(string name, Transform parent, params Type[] types) =>
        Obj(name, parent, types.Prepend(typeof(RectTransform)).ToArray());

    /// <summary>
    /// A root object named name that holds only T.
    /// </summary>
    static T Add<T>(string name) where T : Component => Obj(name, null).AddComponent<T>();

    /// <summary>
    /// An empty root marker, used wherever a field wants a Transform at a fixed point (z stays 0).
    /// </summary>
    static Transform At(string name, float x, float y)
    {
        var point = Obj(name, null).transform;
        point.position = new Vector3(x, y);
        return point;
    }

    /// <summary>
    /// Matches Unity's rule for serialized fields: public or marked [SerializeField], minus
    /// [HideInInspector]. EnemyController's hidden fields, for example, are never filled. Private
    /// fields declared on base classes are not returned.
    /// </summary>
    static FieldInfo[] Fields(Type type) => type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
        .Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(HideInInspector))).ToArray();

    /// <summary>
    /// Returns null when the type has no field of that name, so callers throw
    /// NullReferenceException.
    /// </summary>
    static FieldInfo Field(object target, string field) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

    /// <summary>
    /// The field must hold a GameObject or a Component. Any other value fails the cast.
    /// </summary>
    static Transform Transform(object target, string field)
    {
        var value = Field(target, field).GetValue(target);
        return (value as GameObject)?.transform ?? ((Component)value).transform;
    }

    static void Set(object target, string field, object value) => Field(target, field).SetValue(target, value);

    /// <summary>
    /// Fills each empty reference field (or only the one named) with a new object of the field's
    /// type named after the field: a GameObject or component under the parent, or a blank asset.
    /// A new component of the game's own gets its empty fields filled in turn.
    /// </summary>
    static void Fill(object target, Transform parent, string only = null)
    {
        // A non-null parent makes Fill create UI objects. This includes the nested Fill below,
        // which always passes the new component's transform.
        var ui = parent != null;
        foreach (var f in Fields(target.GetType()).Where(f => (only == null || f.Name == only) && f.GetValue(target) == null))
        {
            // An array field is filled with a one-element array of its element type.
            var type = f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType;
            // A local function, so that a GameObject is only created in the branches that need
            // one; sprites and assets make none.
            GameObject Made() => ui ? Ui(f.Name, parent) : Obj(f.Name, parent);
            object value;
            if (type == typeof(GameObject)) value = Made();
            else if (typeof(Transform).IsAssignableFrom(type)) value = Made().transform;
            else if (typeof(Component).IsAssignableFrom(type))
            {
                var made = Made().AddComponent(type);
                // Only the game's own component types are filled in turn; engine components such
                // as Image are left as they are.
                if (type.Assembly == typeof(UIManager).Assembly) Fill(made, made.transform);
                value = made;
            }
            else if (type == typeof(Sprite)) value = new Sprite(f.Name);
            else if (typeof(UnityEngine.Object).IsAssignableFrom(type)) value = Activator.CreateInstance(type, f.Name);
            else continue;
            if (f.FieldType.IsArray)
            {
                var array = Array.CreateInstance(type, 1);
                array.SetValue(value, 0);
                value = array;
            }
            f.SetValue(target, value);
        }
    }
}

/*
 * Drives the game's screens (menu, gameplay, revive, loot box, end screen, shop and upgrade) by
 * setting the Animator's UIState integer and its ShopToggle and UpgradeToggle flags. It keeps
 * buttons, texts and coin counters in step with the state held in StatePersister. A run ends on
 * the revive screen, whose timed ring falls through to SwitchToEndGameScreen. That may offer a
 * loot box, and the loot box returns to the end screen along a path that offers no second chest.
 * Rewarded videos and in-app purchases report back through callbacks and events that refresh the
 * shop and replay a coin count from totalCoinsLastValue, which PlayButtonPressed records at the
 * start of each run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using HM;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using VoxelBusters.NativePlugins;

public class UIManager : MonoBehaviour {

    /// <summary>
    /// Shown on the loot box screen while IsFreeChestAvailable is true; the video text below is
    /// shown once the free chests run out.
    /// </summary>
    public const string kFreeChestText = "You've found a treasure.\n Pick it up!";
    public const string kVideoChestText = "Watch a short video \nto get free coins";

    /// <summary>
    /// Tells SwitchToEndGameScreen which screen the player is leaving, which picks the Animator
    /// state and whether a loot box may still be offered afterwards.
    /// </summary>
    public enum ComeFrom {
        Revive,
        LootBox,
        LootBoxSkip,
        Default
    }

    /// <summary>
    /// Anchored Y positions for the loot box skip button: it is parked off-screen at the hide value
    /// and tweened up to the show value.
    /// </summary>
    private readonly float skipAnchoredYPosShow = 30;
    private readonly float skipAnchoredYPosHide = -200;

    private readonly float _reviveBuyAnchoredYPosUp = 100;
    private readonly float _reviveBuyAnchoredYPosDown = 30;

    /// <summary>
    /// Invoked by ContinueGameOnRevive to resume the run, so some other component must assign it
    /// before any revive can succeed; a null delegate throws at that call.
    /// </summary>
    public static System.Action ReviveAction;

    public Animator uiAnimator;
    public GameManager gameManager;

    [Header("Test")] public GameObject _restartArea;

    [Header("Canvas")] public GameObject _canvasObj;

    [Header("Terms and privacy")] public GameObject termsAndPrivacy;

    [SerializeField] private UIContentController _contentController;
    [SerializeField] private GameObject[] _hideOnTutor;

    [Header("Gameplay screen")] public Text currentScoreText;
    public Text totalCoinsText;
    public ProgressBarController barController;

    [Header("Endgame Screen")] public Text endgameScoreText;
    public Text bestScoreText;
    public Text endgameTotalCoinsText;
    public SettingsButtonController settButtonController;
    public GameObject newBestImage;

    [SerializeField, Space] private Texture2D _icon;
    
    [Header("Bottom buttons")] public GameObject upgradeButton;
    public GameObject watchVideoButton;
    public Text watchVideoButtonText;
    public GameObject noAdsButton;
    [SerializeField] private GameObject _textNotifier;
    [SerializeField] private ImageColorRelay _notifierEnabler;

    [Header("Shop screen")] public Text charName;
    public ScrollControllerNew scrollControllerNew;
    public ShopButtonController shopButtonController;
    public GameObject selectButton;
    public GameObject selectedSprite; 
    public GameObject buyCoinsButton;
    public BuyCoinsButtonController buyCoinsButtonController;
    public BuyCoinsButtonController buyVideoButtonController;
    public Text buyCoinsButtonText;
    public Text allCoinsNumber;
    public RectTransform allCoinsTransorm;
    public GameObject buyMoneyButton;
    public Text buyMoneyButtonText;
    public GameObject buyVideoButton;
    public Text buyVideoButtonText;

    [Header("Upgrade Screen")] [SerializeField]
    private GameObject _restorePurchasesItem;

    [SerializeField] private GameObject _removeAdsButton;
    [SerializeField] private GameObject _removeAdsDoneImage;
    [SerializeField] private GameObject _unlockAllButton;
    [SerializeField] private GameObject _unlockAllDoneImage;
    [SerializeField] private GameObject _unlockAllRemoveAdsButton;
    [SerializeField] private GameObject _unlockAllRemoveAdsDoneImage;
    
    [SerializeField] private Text _removeAdsPrice;
    [SerializeField] private Text _unlockAllPrice;
    [SerializeField] private Text _unlockAllRemoveAdsPrice;
    
    [SerializeField] private BuyCoinsButtonController noAdsButtonController;
    [SerializeField] private BuyCoinsButtonController unlockButtonController;
    [SerializeField] private BuyCoinsButtonController unlockNoAdsButtonController;
    [SerializeField] private BuyCoinsButtonController restoreButtonController;
    
    [Header("Settings buttons")] public Image soundImage;
    public Image musicImage;
    public Image tapticImage;

    [Header("Lootbox")]
    [SerializeField] private GameObject _lootBoxScreen;
    [SerializeField] private Transform _lootBoxChestImage;
    [SerializeField] private Transform _lootBoxContinueBtn;
    [SerializeField] private Transform _lootBoxOpenBtn;
    [SerializeField] private RectTransform _lootBoxSkipBtn;
    [SerializeField] private Transform _lootBoxMotivationText;
    [SerializeField] private Text _lootBoxMotivationTextValue;
    [SerializeField] private Transform _lootBoxClaimBtn;
    [SerializeField] private Transform _lootBoxCoinsBar;
    [SerializeField] private Text _coinText;
    /// <summary>
    /// Seconds the skip button waits below the screen before it slides in on the video chest
    /// screen; the next field is the slide's length in seconds.
    /// </summary>
    [SerializeField] private float _timeBeforeSkipMoved;
    [SerializeField] private float _durationSkipMoved;

    [Header("Revive")]
    [SerializeField] private RectTransform _reviveVideoButton;
    [SerializeField] private RectTransform _reviveCoinsButton;
    [SerializeField] private Text _reviveCoinsBtnText;
    [SerializeField] private GameObject _bgCommon;
    [SerializeField] private Text _reviveScoreText;
    [SerializeField] private Text _reviveHighScoreText;
    [SerializeField] private Text _reviveCoinsText;
    [SerializeField] private Image _reviveImage;
    [SerializeField] private Text _motivationText;
    
    [Header("Settings buttons sprites")] public Sprite soundEnabledIcon;
    public Sprite soundDisabledIcon;
    public Sprite musicEnabledIcon;
    public Sprite musicDisabledIcon;
    public Sprite tapticEnabledIcon;
    public Sprite tapticDisabledIcon;

    /// <summary>
    /// Set by gameplay code and read by AnimateNewBest to play the new-best sound and badge;
    /// OnDisable clears it.
    /// </summary>
    [HideInInspector] public bool wasNewMaxScore;
    /// <summary>
    /// Index into _sp.chars of the hero shown in the shop. It differs from _sp.CurrentCharIndex
    /// while the player browses, and CheckPurchaseAvailable may overwrite it with the first
    /// affordable offer.
    /// </summary>
    private int _currentSelectedCharInShop;
    private StatePersister _sp;
    /// <summary>
    /// The revive ring is split into 24 equal sectors; _half is half a sector and offsets each step
    /// so that it lands mid-sector.
    /// </summary>
    private readonly float _sector = 1f / 24;
    private readonly float _half = 1f / 48;
    /// <summary>
    /// Start and target of the running coin count. They are shared by every count, and the
    /// coroutine reads _toCoins on each tick, so starting a new count changes the target of one
    /// still running.
    /// </summary>
    private int _fromCoins;
    private int _toCoins;

    /// <summary>
    /// Loaded from remote settings in Start; the earn-coins button shows only when this is zero or
    /// below.
    /// </summary>
    [HideInInspector] public int PlaysToShowEarnButton;
    /// <summary>
    /// Loaded in Start and decremented once per end screen reached outside the loot box paths, in
    /// AnimateNewBestBefore.
    /// </summary>
    [HideInInspector] public int PlaysToOfferLootBox = 0;

    /// <summary>
    /// Holds either the one-second delay coroutine or the ring coroutine itself, so one
    /// StopCoroutine call halts the countdown at either stage.
    /// </summary>
    private Coroutine _reviveCircleCoroutine;
    /// <summary>
    /// True only while a coin pack bought from the revive screen is pending, so the shared purchase
    /// events know to finish or cancel the revive.
    /// </summary>
    private bool _coinsPurchase = false;
    /// <summary>
    /// True from the moment a loot box is scheduled until the end screen is reached from a loot box
    /// path; it blocks PlayButtonPressed so a run can't start under the chest screen.
    /// </summary>
    private bool _animateLootboxStarted;

    public void EnableUIContentController() {
        _contentController.enabled = true;
    }

    /// <summary>
    /// Toggles every object listed in _hideOnTutor; ShowUiForTutorial below reverses it.
    /// </summary>
    public void HideUiForTutorial() {
        foreach (var t in _hideOnTutor) {
            t.SetActive(false);
        }
    }

    public void ShowUiForTutorial() {
        foreach (var t in _hideOnTutor) {
            t.SetActive(true);
        }
    }

    void Awake() {
        // Fetched in Awake so that Start and the handlers attached in OnEnable can rely on it.
        _sp = Toolbox.Instance.statePersister;
        _restartArea.SetActive(_sp.isMarketingBuild);
    }

    void Start() {
        // Start reads remote settings and persisted state once, so the cost label, the shop
        // selection and the earn and loot box counters show the values loaded at launch.
        FixReviveCircleScale();
        _reviveCoinsBtnText.text = RSettings.GetInt("ReviveCost").ToString();
        _currentSelectedCharInShop = _sp.CurrentCharIndex;

        // May replace the selection just taken from CurrentCharIndex with the first affordable
        // offer, so the name and buttons below describe the offer.
        CheckPurchaseAvailable();

        charName.text = _sp.chars[_currentSelectedCharInShop].name;
        shopButtonController.UpdatePicture();

        UpdateShopButtons();

        PlaysToShowEarnButton = RSettings.GetInt("ptseb");
        PlaysToOfferLootBox = RSettings.GetInt("ptolb");

        // Restore purchases stays hidden from launch; nothing in this class shows it again.
        _restorePurchasesItem.SetActive(false);
        UpdateSettingsButtonsSprites();
    }

    private void FixReviveCircleScale() {
        // Narrow screens get a larger ring: 1080x1920 gives an aspect of 0.5625, under 0.6, so the
        // scale is 0.75, while 1536x2048 gives 0.75 and a scale of 0.5.
        var aspect = (float) Screen.width / Screen.height;
        _reviveImage.transform.localScale = Vector3.one * (aspect < 0.6f ? 0.75f : 0.5f);
    }

    private void OnEnable() {
        // Each handler added here is removed in OnDisable. The ad and purchase events are static,
        // so without the removal they would keep calling into a disabled or destroyed manager.
        scrollControllerNew.onCharChangedInShop += ShopCharChangedByDrag;
        AdsManager.OnFullscreenStarted += OnFullscreenStarted;
        AdsManager.OnFullscreenFinished += OnFullscreenFinished;
        InAppManager.OnBought += OnIAPBought;
        InAppManager.OnPurchaseFailedAction += OnIAPFailed;
    }

    private void OnDisable() {
        // Clears the new-best flag so a later enable does not replay the new-best sound and badge.
        wasNewMaxScore = false;
        scrollControllerNew.onCharChangedInShop -= ShopCharChangedByDrag;
        AdsManager.OnFullscreenStarted -= OnFullscreenStarted;
        AdsManager.OnFullscreenFinished -= OnFullscreenFinished;
        InAppManager.OnBought -= OnIAPBought;
        InAppManager.OnPurchaseFailedAction -= OnIAPFailed;
    }

    /// <summary>
    /// A fullscreen ad hides other ads and the banner and pauses music; the finished handler brings
    /// the banner back only when ads were not removed, and resumes the music.
    /// </summary>
    private void OnFullscreenStarted() {
        AdsManager.Instance.CancelAllAds();
        AdsManager.Instance.CancelBanner();
        Toolbox.Instance.soundManager.PauseMusic();
    }

    private void OnFullscreenFinished() {
        if (!_sp.RemoveAllAdsBought) {
            AdsManager.Instance.ShowBanner();
        }

        Toolbox.Instance.soundManager.ResumeMusic();
    }

    void Update() {
        // Escape is also the Android back key in Unity. It acts only when the upgrade or shop
        // panel is open or the end screen is showing, so it can't interrupt gameplay or the revive
        // and loot box screens.
        if (Input.GetKeyDown(KeyCode.Escape)) {
            if (uiAnimator.GetBool("UpgradeToggle") || uiAnimator.GetBool("ShopToggle") ||
                uiAnimator.GetInteger("UIState") == (int) Constants.UIState.EndScreenState) {
                BackButtonPressed();
            }
        }
    }

    public bool IsFreeChestAvailable() {
        // The first chests are free, one per entry in the remote FreeLootBoxSequence array. With
        // three entries, counters 0 to 2 get a free chest and from 3 on the chest costs a video;
        // an empty array means no chest is ever free.
        return _sp.LootBoxCounter < RSettings.GetIntArray("FreeLootBoxSequence").Length;
    }

    public void OpenLootBox() {
        // Cleared here and set only after a loot box video pays out, so AnimateNewBest skips the
        // game-over interstitial just after that video.
        _sp.LootBoxShowed = false;

        _lootBoxSkipBtn.gameObject.SetActive(false);

        if (IsFreeChestAvailable()) {
            _lootBoxMotivationTextValue.text = kFreeChestText;
            _lootBoxOpenBtn.gameObject.SetActive(true);
            _lootBoxContinueBtn.gameObject.SetActive(false);
            _lootBoxMotivationText.gameObject.SetActive(false);
        }
        else {
            _lootBoxMotivationTextValue.text = kVideoChestText;
            _lootBoxOpenBtn.gameObject.SetActive(false);
            _lootBoxContinueBtn.gameObject.SetActive(true);

            // Kills any earlier tween before parking the button off-screen, so a slide still
            // running from a previous chest can't move it back up early.
            _lootBoxSkipBtn.DOKill();
            _lootBoxSkipBtn.SetAnchoredY(skipAnchoredYPosHide);
            _lootBoxSkipBtn.gameObject.SetActive(true);
            StartCoroutine(DelayedStart(_timeBeforeSkipMoved, () => {
                _lootBoxSkipBtn.transform.DOKill();
                _lootBoxSkipBtn.DOAnchorPosY(skipAnchoredYPosShow, _durationSkipMoved);
            }));
        }

        _lootBoxMotivationText.gameObject.SetActive(true);
        _lootBoxChestImage.gameObject.SetActive(true);
        _lootBoxClaimBtn.gameObject.SetActive(false);
        _lootBoxCoinsBar.gameObject.SetActive(false);
        uiAnimator.SetInteger("UIState", (int) Constants.UIState.LootBoxScreenState);
    }

    /// <summary>
    /// Shared helper: waits the given seconds, then runs the callback on the main thread; used for
    /// the skip slide, the revive ring and delayed end-screen work.
    /// </summary>
    private IEnumerator DelayedStart(float delay, Action callback) {
        yield return new WaitForSeconds(delay);
        callback();
    }

    public void ContinueLootBoxPressed() {
        // The skip button is hidden first so it can't fire during the ad. If the video pays out,
        // the coins are added and the claim state opens; if it fails or there is no connection,
        // the chest closes straight to the end screen.
        _lootBoxSkipBtn.gameObject.SetActive(false);
        _bgCommon.SetActive(true);
        Toolbox.Instance.soundManager.PlayTapSound();
        
        if (_sp.IsInternetAvailable()) {
            AdsManager.Instance.StartRewardedAd((adPlace, rewardReceived) => {
                if (rewardReceived) {
                    Debug.Log("Rewarded Video Shown: " + adPlace);
                    _coinText.text = _sp.AddCoinsForLootboxVideo().ToString();
                    _sp.LootBoxShowed = true;
                    OpenClaimLootBox();
                }
                else {
                    CloseLootBox();
                }
            });
        }
        else {
            CloseLootBox();
        }
    }

    /// <summary>
    /// The free chest pays the same coins as the video chest but leaves LootBoxShowed false, so the
    /// game-over interstitial may still run afterwards.
    /// </summary>
    public void OpenFreeChest() {
        Toolbox.Instance.soundManager.PlayTapSound();
        _coinText.text = _sp.AddCoinsForLootboxVideo().ToString();
        OpenClaimLootBox();
    }

    public void OpenClaimLootBox() {
        _lootBoxClaimBtn.gameObject.SetActive(true);
        _lootBoxCoinsBar.gameObject.SetActive(true);
        uiAnimator.SetInteger("UIState", (int) Constants.UIState.LootBoxClaimState);
    }

    /// <summary>
    /// Goes through the LootBox path of SwitchToEndGameScreen, which leads to AnimateNewBest and
    /// not to AnimateNewBestBefore, so the end screen can't offer a second chest.
    /// </summary>
    public void CloseLootBox(bool showAdsAfter = true) {
        Toolbox.Instance.soundManager.PlayTapSound();
        SwitchToEndGameScreen(ComeFrom.LootBox, true);
    }

    /// <summary>
    /// The skip path ends in the plain end screen state, not the loot box end state, and also calls
    /// AnimateNewBest directly.
    /// </summary>
    public void SkipLootBox() {
        Toolbox.Instance.soundManager.PlayTapSound();
        _bgCommon.SetActive(true);
        _lootBoxSkipBtn.gameObject.SetActive(false);
        SwitchToEndGameScreen(ComeFrom.LootBoxSkip, true);
    }

    public void OpenReviveScreen(bool isCloseToTop = false) {
        // The motivation line shows only when the caller reports the score is close to the top.
        _motivationText.enabled = isCloseToTop;
        _reviveScoreText.text = gameManager.currentScore.ToString();
        _reviveHighScoreText.text = Toolbox.Instance.statePersister.BestScore.ToString();
        _reviveCoinsText.text = Toolbox.Instance.statePersister.TotalCoins.ToString();
        // Only one revive option is offered: the video button when a rewarded ad is ready,
        // otherwise the coin button.
        if (AdsManager.Instance.IsRewardedAdAvailable()) {
            _reviveVideoButton.gameObject.SetActive(true);
            _reviveCoinsButton.gameObject.SetActive(false);
        }
        else {
            _reviveVideoButton.gameObject.SetActive(false);
            _reviveCoinsButton.gameObject.SetActive(true);
        }

        StartCircle();
        uiAnimator.SetInteger("UIState", (int) Constants.UIState.ReviveScreenState);
    }
    
    private void StartCircle() {
        if (_reviveCircleCoroutine != null) {
            StopCoroutine(_reviveCircleCoroutine);
        }

        // The ring starts one second after the screen opens. The delayed start's handle is kept
        // until then, so a revive or skip in that first second keeps the ring from starting.
        _reviveCircleCoroutine = StartCoroutine(DelayedStart(1f, () => {
            _reviveCircleCoroutine = StartCoroutine(ReviveCircleProgress());
        }));
    }

    /// <summary>
    /// Empties the ring in 24 steps over TimeToDecideRevive seconds, then skips the revive. counter
    /// rises by deltaTime / duration, so it reaches 1 after duration seconds. At most one sector
    /// advances per frame.
    /// </summary>
    private IEnumerator ReviveCircleProgress() {
        var duration = RSettings.GetInt("TimeToDecideRevive");
        _reviveImage.fillAmount = 1f;
        var sectorNum = 0;
        float counter = 0;
        float treshold = _half;
        while (sectorNum < 24) {
            // Worked through: at counter 1/48 sectorNum becomes 1, the next threshold is 3/48 and
            // fill drops to 47/48. At 47/48 sectorNum reaches 24 with fill 1/48, so the skip fires
            // after about 47/48 of the duration, near 9.8 s for a 10 s setting.
            if (counter >= treshold) {
                treshold = (++sectorNum) * _sector + _half;
                _reviveImage.fillAmount = GetFillAmount(sectorNum - 1);
            }

            counter += Time.deltaTime / duration;

            yield return null;
        }

        ReviveSkipPressed();
    }

    private float GetFillAmount(int sector) {
        // Fill after a step: sector 0 gives 1 - 1/48 = 47/48 and sector 23 gives 1/48, so the ring
        // never drawn fully empty.
        return 1f - _half - _sector * sector;
    }

    public void ReviveForVideo() {
        Toolbox.Instance.soundManager.PlayTapSound();
        // Stops the countdown before the ad so the ring can't skip the revive while the video
        // plays. With no connection or no ready ad it goes straight to the end screen, without a
        // second tap sound.
        StopCoroutine(_reviveCircleCoroutine);
        if (!_sp.IsInternetAvailable() || !AdsManager.Instance.IsRewardedAdAvailable()) {
            ReviveSkip(false);
            return;
        }

        AdsManager.Instance.StartRewardedAd((adPlace, rewardReceived) => {
            if (rewardReceived) {
                Debug.Log("Rewarded Video Shown: " + adPlace);
                ContinueGameOnRevive();
            }
            else {
                ReviveSkip(false);
            }
        });
    }

    public void ReviveSkipPressed() {
        ReviveSkip();
    }

    /// <summary>
    /// Shared exit from the revive screen. playSound is false when a button handler has already
    /// played the tap. The ReviveCircleProgress coroutine also ends here when the ring runs out.
    /// </summary>
    private void ReviveSkip(bool playSound = true) {
        if (playSound) {
            Toolbox.Instance.soundManager.PlayTapSound();
        }

        StopCoroutine(_reviveCircleCoroutine);
        _bgCommon.SetActive(true);

        SwitchToEndGameScreen(ComeFrom.Revive);
    }

    public void ReviveCoinsPressed() {
        Toolbox.Instance.soundManager.PlayTapSound();
        StopCoroutine(_reviveCircleCoroutine);
        // Short of coins with a connection, a coin pack purchase starts and _coinsPurchase makes
        // OnIAPBought take the cost and revive, or makes OnIAPFailed skip. Without a connection
        // the revive is skipped.
        if (_sp.TotalCoins < RSettings.GetInt("ReviveCost")) {
            if (_sp.IsInternetAvailable()) {
                _coinsPurchase = true;
                Toolbox.Instance.inAppManager.BuyCoins();
            }
            else {
                ReviveSkip(false);
            }
        }
        else {
            // Takes the cost, then counts the label from the balance recorded at the start of the
            // run down to the new total; the run continues only when the count ends.
            _sp.TotalCoins -= RSettings.GetInt("ReviveCost");
            AnimateTextCoins(_reviveCoinsText, _sp.totalCoinsLastValue, _sp.TotalCoins, ContinueGameOnRevive);
        }
    }

    private void ContinueGameOnRevive() {
        UpdateScores();
        // Scores are refreshed before the Animator leaves the revive screen, so the gameplay HUD
        // shows current numbers when ReviveAction resumes the run.
        uiAnimator.SetInteger("UIState", (int) Constants.UIState.ReviveScreenToGameplayTransition);
        ReviveAction();
    }

    public void AcceptTermsAndPrivacy() {
        termsAndPrivacy.SetActive(false);
        _sp.TermsAndPrivacyAccepted = true;
    }

    public void PrivacyButtonPressed() {
        Application.OpenURL(_sp.URLPrivacy);
    }

    public void TermsButtonPressed() {
        Application.OpenURL(_sp.URLTerms);
    }

    public void Restart() {
        // Marks the run dead first so PlayButtonPressed starts a fresh game from any state.
        _sp.gameState = Constants.GameState.GameDead;
        PlayButtonPressed();
    }

    public void PlayButtonPressed() {
        // Ignored while a loot box is scheduled, so a tap in the delay before OpenLootBox can't
        // start a run under the chest.
        if (_animateLootboxStarted) {
            return;
        }

        AdsManager.Instance.TrackEvent(AnalyticsKeys.GAME_START);
        AdsManager.Instance.CancelAllAds();
        _bgCommon.SetActive(false);
        StopCoroutine("AnimateEndGameScreenCoinsCorutine");
        Toolbox.Instance.soundManager.StopScoreCountLoop();
        Toolbox.Instance.soundManager.PlayTapSound();
        settButtonController.HideSettingsButton();
        // Baseline for the coin count on the end screen, revive and video rewards: every later
        // animation counts from the balance the run started with.
        _sp.totalCoinsLastValue = _sp.TotalCoins;

        // With a tutorial shadow controller present and the tutorial not passed, the button only
        // stops sounds and hides UI; the gameplay screen, bar and game are started elsewhere.
        if (true == _sp.TutorialPassed || gameManager.tutorialShadowCtrl == null) {
            SwitchToGameplayScreen();
            barController.StartDecrementingProgress();
            gameManager.StartGame();
        }
    }

    public void LeadersButtonPressed() {
        Toolbox.Instance.soundManager.StopScoreCountLoop();
        Toolbox.Instance.soundManager.PlayTapSound();
        // An unauthenticated player is sent to sign in instead of seeing the board. While the
        // board is open the banner is hidden, and LeadersFinished restores it unless ads were
        // removed.
        if (NPBinding.GameServices.LocalUser.IsAuthenticated) {
            AdsManager.Instance.TrackEvent(AnalyticsKeys.LEADERBOARD_OPEN);
            AdsManager.Instance.CancelBanner();
            NPBinding.GameServices.ShowLeaderboardUIWithGlobalID("BEST_SCORE",
                eLeaderboardTimeScope.TODAY,
                LeadersFinished);
        }
        else {
            Toolbox.RunGameCenter();
        }
    }

    private void LeadersFinished(string _error) {
        Debug.Log("Leaderboard view dismissed, error: " + _error);
        if (!_sp.RemoveAllAdsBought) {
            AdsManager.Instance.ShowBanner();
        }
    }

    public void ShopButtonPressed() {
        AdsManager.Instance.TrackEvent(AnalyticsKeys.SHOP_CLICK);
        AdsManager.Instance.CancelAllAds();
        Toolbox.Instance.soundManager.PlayTapSound();
        Toolbox.Instance.soundManager.StopScoreCountLoop();
        // The shop opens over the end screen state with ShopToggle set, which BackButtonPressed
        // later clears.
        newBestImage.SetActive(false);
        uiAnimator.SetInteger("UIState", (int) Constants.UIState.EndScreenState);
        uiAnimator.SetBool("ShopToggle", true);
        UpdateShopButtons();
        UpdateAllCoinsInShop();
    }

    /// <summary>
    /// Back closes one layer at a time: an open upgrade panel first, then the shop, and only with
    /// neither open does it leave the end screen for the menu and reset the game to its start
    /// screen.
    /// </summary>
    public void BackButtonPressed() {
        CheckPurchaseAvailable();
        _bgCommon.SetActive(false);
        Toolbox.Instance.soundManager.PlayTapSound();
        settButtonController.HideSettingsButton();
        if (uiAnimator.GetBool("UpgradeToggle")) {
            uiAnimator.SetBool("UpgradeToggle", false);
        }
        else {
            if (!uiAnimator.GetBool("ShopToggle") && !uiAnimator.GetBool("UpgradeToggle")) {
                StopCoroutine("AnimateEndGameScreenCoinsCorutine");
                Toolbox.Instance.soundManager.StopScoreCountLoop();
                uiAnimator.SetInteger("UIState", (int) Constants.UIState.MenuScreenState);
                gameManager.ReturningToStartScreen();
                UpdateVideoButtonVisibility(true);
            }
            else {
                if (!uiAnimator.GetBool("UpgradeToggle")) {
                    uiAnimator.SetBool("ShopToggle", false);
                }
                else {
                    uiAnimator.SetBool("UpgradeToggle", false);
                }
            }
        }
    }

    public void ShopSelectButtonPressed() {
        Toolbox.Instance.soundManager.PlayTapSound();
        // Locked heroes can't be selected; for an opened hero the choice is saved, the player
        // model updated and the shop closed through BackButtonPressed.
        if (_sp.CharOpened(_sp.chars[_currentSelectedCharInShop])) {
            _sp.CurrentCharIndex = _currentSelectedCharInShop;
            gameManager.UpdateChar();
            BackButtonPressed();
        }
    }

    /// <summary>
    /// Both upgrade entry points share UpgradePressed and differ only in the analytics event they
    /// send.
    /// </summary>
    public void UpgradeButtonPressedFromShop() {
        AdsManager.Instance.TrackEvent(AnalyticsKeys.SHOP_UPGRADE_CLICK);
        UpgradePressed();
    }

    public void UpgradeButtonPressed() {
        AdsManager.Instance.TrackEvent(AnalyticsKeys.UPGRADE_CLICK);
        UpgradePressed();
    }

    private void UpgradePressed() {
        AdsManager.Instance.CancelAllAds();
        Toolbox.Instance.soundManager.PlayTapSound();
        settButtonController.HideSettingsButton();
        // The upgrade panel shows over whatever screen is active; prices and enabled states are
        // refreshed each time it opens.
        uiAnimator.SetBool("UpgradeToggle", true);
        UpdateUpgradeScreenButtons();
    }

    public void WatchVideoButtonPressed() {
        Toolbox.Instance.soundManager.PlayTapSound();
        AdsManager.Instance.TrackEvent(AnalyticsKeys.REWARD_VIDEO_CLICK);
        // The baseline is taken before the ad so the count on the end screen starts from the
        // balance before the reward. Nothing happens when the video does not pay out.
        _sp.totalCoinsLastValue = Toolbox.Instance.statePersister.TotalCoins;
        if (_sp.IsInternetAvailable()) {
            AdsManager.Instance.StartRewardedAd((adPlace, rewardReceived) => {
                if (rewardReceived) {
                    Debug.Log("Rewarded Video Shown: " + adPlace);
                    _sp.AddCoinsForVideo();
                    UpdateScores();
                    UpdateVideoButtonVisibility();
                    AnimateEndGameScreenCoins(_sp.totalCoinsLastValue, _sp.TotalCoins);
                }
            });
        }

        UpdateVideoButtonVisibility();
    }

    public void BuyCoinsButtonPressed() {
        Toolbox.Instance.soundManager.PlayTapSound();
        // The coin price comes from the CoinPrices table indexed by the hero's price tier. With
        // too few coins the tap does nothing but play a sound.
        var coinPrice = _sp.CoinPrices[_sp.chars[_currentSelectedCharInShop].priceTier];
        if (coinPrice <= _sp.TotalCoins) {
            var iapPostfix = _sp.chars[_currentSelectedCharInShop].iapPostfix;
            AdsManager.Instance.TrackEvent(AnalyticsKeys.HERO_UNLOCKED + iapPostfix);
            _sp.OpenCharByIAPPostfix(iapPostfix);
            _sp.TotalCoins -= coinPrice;
            UpdateShopButtons();
            UpdateAllCoinsInShop();
            scrollControllerNew.UpdateColors();
            endgameTotalCoinsText.text = _sp.TotalCoins.ToString();
            // The baseline is moved to the reduced balance so a later count does not replay this
            // spend.
            _sp.totalCoinsLastValue = _sp.TotalCoins;
        }
    }

    public void BuyMoneyButtonPressed() {
        Toolbox.Instance.soundManager.PlayTapSound();
        // Only starts the store purchase; the shop refreshes when InAppManager raises OnBought.
        Toolbox.Instance.inAppManager.BuyCharByName(_sp.chars[_currentSelectedCharInShop].iapPostfix);
    }

    public void CharForVideoPressed() {
        Toolbox.Instance.soundManager.PlayTapSound();
        AdsManager.Instance.StartRewardedAd((adPlace, rewardReceived) => {
            if (rewardReceived) {
                Debug.Log("Rewarded Video Shown: " + adPlace);
                VideoViewed();
            }
        });
    }

    /// <summary>
    /// Each paid video adds one to the hero's stored count, and the hero opens when the count
    /// equals its price: with a price of 3 the third view unlocks it. The label then shows the new
    /// count, such as 2/3.
    /// </summary>
    private void VideoViewed() {
        var character = _sp.GetCharByIndex(_currentSelectedCharInShop);
        var videoCount = _sp.GetCharVideoCount(character);
        _sp.SetCharVideoCount(character, ++videoCount);
        if (videoCount == character.price) {
            _sp.OpenChar(_currentSelectedCharInShop);
            scrollControllerNew.UpdateColors();
        }

        UpdateShopButtons();
    }

    public void RestorePurchasesButtonPressed() {
        AdsManager.Instance.TrackEvent(AnalyticsKeys.RESTORE_PURCHASES_CLICK);
        Toolbox.Instance.soundManager.PlayTapSound();
        Toolbox.Instance.inAppManager.RestorePurchases();
    }

    /// <summary>
    /// These three purchases only start the store flow; OnIAPBought refreshes the upgrade buttons
    /// once the store confirms.
    /// </summary>
    public void BuyRemoveAdsButtonPressed() {
        AdsManager.Instance.TrackEvent(AnalyticsKeys.UPGRADE_REMOVE_ADS_CLICK);
        Toolbox.Instance.soundManager.PlayTapSound();
        Toolbox.Instance.inAppManager.BuyRemoveAds();
    }

    public void BuyUnlockAllButtonPressed() {
        AdsManager.Instance.TrackEvent(AnalyticsKeys.UPGRADE_UNLOCK_HEROES_CLICK);
        Toolbox.Instance.soundManager.PlayTapSound();
        Toolbox.Instance.inAppManager.BuyUnlockAll();
    }

    public void BuyUnlockAllRemoveAdsButtonPressed() {
        AdsManager.Instance.TrackEvent(AnalyticsKeys.UPGRADE_UNLOCK_HEROES_REMOVE_ADS_CLICK);
        Toolbox.Instance.soundManager.PlayTapSound();
        Toolbox.Instance.inAppManager.BuyRemoveUnlock();
    }

    public void ShareButtonPressed() {
        AdsManager.Instance.TrackEvent(AnalyticsKeys.SHARE);
        AdsManager.Instance.CancelBanner();
        
        var shareSheet = new ShareSheet();
        // TextForSharing is a format string whose {0} receives the best score. The banner is
        // hidden while the share sheet is open and comes back in FinishedSharing unless ads were
        // removed.
        shareSheet.Text = string.Format(_sp.TextForSharing, _sp.BestScore);
        shareSheet.URL = _sp.URLForSharingAndroid;

        shareSheet.AttachImage(_icon);
        NPBinding.UI.SetPopoverPointAtLastTouchPosition();
        NPBinding.Sharing.ShowView(shareSheet, FinishedSharing);
    }

    private void FinishedSharing(eShareResult _result) {
        Debug.Log("Share Result: " + _result);
        if (!_sp.RemoveAllAdsBought) {
            AdsManager.Instance.ShowBanner();
        }
    }

    public void UpdateShopButtonLogo() {
        shopButtonController.UpdatePicture();
    }

    public void SwitchToEndGameScreen(float pause) {
        // Invoke calls only methods without parameters, so the switch is started after the pause
        // through DelayedStart.
        StartCoroutine(DelayedStart(pause, () => SwitchToEndGameScreen()));
    }

    /// <summary>
    /// Shared entry to the end screen. When isRewarded is set and the balance differs from the
    /// start-of-run value, the coin count starts after half a second. Loot box paths go straight to
    /// AnimateNewBest after 0.25 s, while the others go through AnimateNewBestBefore after 0.5 s,
    /// which may first offer a chest.
    /// </summary>
    public void SwitchToEndGameScreen(ComeFrom from = ComeFrom.Default, bool isRewarded = false) {
        AdsManager.Instance.TrackEvent(AnalyticsKeys.GAME_OVER);
        if (isRewarded) {
            if (_sp.totalCoinsLastValue != _sp.TotalCoins) {
                StartCoroutine(DelayedStart(0.5f, () => {
                    AnimateEndGameScreenCoins(_sp.totalCoinsLastValue, _sp.TotalCoins);
                }));
            }
        }

        endgameScoreText.text = gameManager.currentScore.ToString();
        endgameTotalCoinsText.text = _sp.TotalCoins.ToString();
        UpdateVideoButtonVisibility();

        if (from == ComeFrom.LootBoxSkip || from == ComeFrom.LootBox) {
            // Reaching the end screen from a chest lifts the block on PlayButtonPressed.
            _animateLootboxStarted = false;
            uiAnimator.SetInteger("UIState", from == ComeFrom.LootBoxSkip ? (int) Constants.UIState.EndScreenState : (int) Constants.UIState.LootBoxEndScreenState);
            // Invoke finds the method by its name at runtime, so a renamed method must also be
            // renamed in these strings.
            Invoke("AnimateNewBest", 0.25f);
        } else {
            var state = (int) Constants.UIState.EndScreenState;
            if (from == ComeFrom.Revive) {
                state = (int) Constants.UIState.ReviveScreenToEndScreenTransition;
            }

            uiAnimator.SetInteger("UIState", state);
            Invoke("AnimateNewBestBefore", 0.5f);
        }
    }

    /// <summary>
    /// Runs for each end screen reached outside the loot box paths. When gameManager allows a
    /// chest, the chest opens 0.75 s later and the play button stays blocked until then; otherwise
    /// ads and the new-best badge are handled at once.
    /// </summary>
    private void AnimateNewBestBefore() {
        PlaysToOfferLootBox--;
        
        if (gameManager.CanShowChest()) {
            _animateLootboxStarted = true;
            Invoke("OpenLootBox", 0.75f);
        }
        else {
            AnimateNewBest();
        }
    }

    public void SwitchToGameplayScreen() {
        newBestImage.SetActive(false);
        uiAnimator.SetInteger("UIState", (int) Constants.UIState.GameplayState);
        UpdateScores();
    }

    /// <summary>
    /// Refreshes the HUD and end-screen labels at once, with no animation; the animated coin count
    /// on the end screen goes through AnimateEndGameScreenCoins.
    /// </summary>
    public void UpdateScores() {
        currentScoreText.text = gameManager.currentScore.ToString();
        totalCoinsText.text = Toolbox.Instance.statePersister.TotalCoins.ToString();
        bestScoreText.text = Toolbox.Instance.statePersister.BestScore.ToString();
    }

    public void UpdateEndGameScores() {
        AnimateEndGameScreenCoins(_sp.totalCoinsLastValue, _sp.TotalCoins);
        endgameScoreText.text = gameManager.currentScore.ToString();
    }

    public void FlashProgressBarByHit() {
        // Hits are ignored unless a run is in progress, so late hits can't flash the bar on other
        // screens.
        if (Toolbox.Instance.statePersister.gameState != Constants.GameState.GameRunning) {
            return;
        }

        barController.FlashBar();
    }

    public void AddProgressByHit() {
        barController.AddProgressByKill();
    }

    public void StopProgressBarDec() {
        barController.StopDecrementingProgress();
    }

    public void SuperStrikeFinished() {
        barController.StartDecrementingProgress();
    }

    public void AnimateNewBest() {
        // The corner ad starts only when ads weren't removed. p_alert is tried on each call; only
        // when it doesn't start and ads weren't removed is p_game_over tried, and that is skipped
        // just after a paid loot box video. The banner is the fallback when p_game_over doesn't
        // start.
        if (!_sp.RemoveAllAdsBought) {
            AdsManager.Instance.StartAdAtPlace("p_corner_game_over");
        }

        if (!AdsManager.Instance.StartAdAtPlace("p_alert") && !_sp.RemoveAllAdsBought) {
            if (!_sp.LootBoxShowed && !AdsManager.Instance.StartAdAtPlace("p_game_over")) {
                AdsManager.Instance.ShowBanner();
            }
        }

        if (wasNewMaxScore) {
            Toolbox.Instance.soundManager.PlayNewBestSound();
            bestScoreText.text = Toolbox.Instance.statePersister.BestScore.ToString();
            newBestImage.SetActive(true);
        }
    }

    public void ShowBar() {
        barController.gameObject.SetActive(true);
        barController.StartDecrementingProgress();
    }

    public void MusicButtonPressed() {
        Toolbox.Instance.soundManager.PlayTapSound();
        // Music stops or starts at once with the new setting; sound and taptic only change the
        // stored flag, and each toggle redraws all three icons.
        _sp.MusicEnabled = !_sp.MusicEnabled;
        if (!_sp.MusicEnabled) {
            Toolbox.Instance.soundManager.StopMusic();
        }
        else {
            Toolbox.Instance.soundManager.PlayMusic();
        }

        UpdateSettingsButtonsSprites();
    }

    public void SoundButtonPressed() {
        _sp.SoundEnabled = !_sp.SoundEnabled;
        Toolbox.Instance.soundManager.PlayTapSound();
        UpdateSettingsButtonsSprites();
    }

    public void TapticButtonPressed() {
        _sp.TapticEnabled = !_sp.TapticEnabled;
        Toolbox.Instance.soundManager.PlayTapSound();
        UpdateSettingsButtonsSprites();
    }

    private void UpdateSettingsButtonsSprites() {
        soundImage.sprite = _sp.SoundEnabled ? soundEnabledIcon : soundDisabledIcon;
        musicImage.sprite = _sp.MusicEnabled ? musicEnabledIcon : musicDisabledIcon;
        tapticImage.sprite = _sp.TapticEnabled ? tapticEnabledIcon : tapticDisabledIcon;
    }

    /// <summary>
    /// Called by the shop scroller when the player drags to another hero; it moves the shop
    /// selection and redraws the buttons.
    /// </summary>
    private void ShopCharChangedByDrag(int charIndex) {
        charName.text = _sp.chars[charIndex].name;
        _currentSelectedCharInShop = charIndex;
        UpdateShopButtons();
    }

    /// <summary>
    /// Buttons need a connection to be enabled. Bought items switch to their done image, and
    /// nothing here switches them back.
    /// </summary>
    private void UpdateUpgradeScreenButtons() {
        _removeAdsPrice.text = Toolbox.Instance.inAppManager.GetPriceForRemoveAds();
        _unlockAllPrice.text = Toolbox.Instance.inAppManager.GetPriceForUnlockAll();
        _unlockAllRemoveAdsPrice.text = Toolbox.Instance.inAppManager.GetPriceForUnlockAllRemoveAds();
        var connection = _sp.IsInternetAvailable();
        noAdsButtonController.Enabled = connection;
        unlockButtonController.Enabled = connection;
        unlockNoAdsButtonController.Enabled = connection;
        restoreButtonController.Enabled = connection;
        if (_sp.RemoveAllAdsBought || _sp.UnlockAllHeroesRemoveAdsBought) {
            _removeAdsButton.SetActive(false);
            _removeAdsDoneImage.SetActive(true);
        }

        if (_sp.UnlockAllHeroesBought || _sp.UnlockAllHeroesRemoveAdsBought) {
            _unlockAllButton.SetActive(false);
            _unlockAllDoneImage.SetActive(true);
        }

        // && binds tighter than ||, so the bundle counts as owned when it was bought itself or
        // when both separate purchases were made.
        if (_sp.UnlockAllHeroesRemoveAdsBought || _sp.UnlockAllHeroesBought && _sp.RemoveAllAdsBought) {
            _unlockAllRemoveAdsButton.SetActive(false);
            _unlockAllRemoveAdsDoneImage.SetActive(true);
        }
    }

    /// <summary>
    /// Three exclusive cases: the hero in use shows only the selected mark, an opened hero shows
    /// only Select, and a locked hero shows the buy buttons for its unlock type.
    /// </summary>
    private void UpdateShopButtons() {
        var character = _sp.chars[_currentSelectedCharInShop];
        if (_currentSelectedCharInShop == _sp.CurrentCharIndex) {
            selectButton.SetActive(false);
            selectedSprite.SetActive(true);
            buyCoinsButton.SetActive(false);
            buyMoneyButton.SetActive(false);
            buyVideoButton.SetActive(false);

            return;
        }

        if (_sp.CharOpened(character)) {
            selectButton.SetActive(true);
            selectedSprite.SetActive(false);
            buyCoinsButton.SetActive(false);
            buyMoneyButton.SetActive(false);
            buyVideoButton.SetActive(false);

            return;
        }

        selectButton.SetActive(false);
        selectedSprite.SetActive(false);

        SetBuyButtons(character);

        var priceTier = character.priceTier;
        var coinPrice = _sp.CoinPrices[priceTier];
        buyCoinsButtonText.text = coinPrice.ToString();
        // The coin buy button needs a connection, and the video button also needs a ready rewarded
        // ad.
        buyCoinsButtonController.Enabled = _sp.IsInternetAvailable();
        buyVideoButtonController.Enabled = _sp.IsInternetAvailable() && AdsManager.Instance.IsRewardedAdAvailable();
    }

    private void SetBuyButtons(StatePersister.CharInfo character) {
        switch (character.opensFor) {
            case StatePersister.OpensFor.Coins:
                buyCoinsButton.SetActive(true);
                buyMoneyButton.SetActive(false);
                buyVideoButton.SetActive(false);
                break;
            case StatePersister.OpensFor.Money:
                buyCoinsButton.SetActive(false);
                buyMoneyButton.SetActive(true);
                buyVideoButton.SetActive(false);
                // The store price is written only after product info has arrived; until then the
                // label keeps whatever text it had.
                if (Toolbox.Instance.inAppManager.InfoRecieved) {
                    buyMoneyButtonText.text =
                        Toolbox.Instance.inAppManager.GetPriceForChar(_sp.chars[_currentSelectedCharInShop].iapPostfix);
                }
                break;
            case StatePersister.OpensFor.CoinsAndMoney:
                buyCoinsButton.SetActive(true);
                buyMoneyButton.SetActive(true);
                buyVideoButton.SetActive(false);
                break;
            case StatePersister.OpensFor.Video:
                buyCoinsButton.SetActive(false);
                buyMoneyButton.SetActive(false);
                buyVideoButton.SetActive(true);
                buyVideoButtonText.text = GetCharForVideoText(character);
                break;
        }
    }

    private string GetCharForVideoText(StatePersister.CharInfo character) {
        return string.Format("{0}/{1}",
            _sp.GetCharVideoCount(character), _sp.GetCharByIap(character.iapPostfix).price);
    }

    /// <summary>
    /// On the start screen all three bottom buttons are hidden. After a death, earn coins and no
    /// ads show when allowed, and upgrade takes their place only when both are hidden.
    /// </summary>
    public void UpdateVideoButtonVisibility(bool pauseUpgradeActivation = false) {
        CheckPurchaseAvailable();
        if (_sp.gameState == Constants.GameState.GameStartScreen) {
            watchVideoButton.SetActive(false);
            noAdsButton.SetActive(false);
            upgradeButton.SetActive(false);
        }
        else {
            if (_sp.gameState == Constants.GameState.GameDead) {
                watchVideoButton.SetActive(AdsManager.Instance.IsRewardedAdAvailable() && PlaysToShowEarnButton <= 0);
                watchVideoButtonText.text = String.Format("{0} coins", _sp.CoinsForVideo);
                noAdsButton.SetActive(!_sp.RemoveAllAdsBought && !_sp.UnlockAllHeroesRemoveAdsBought &&
                                      _sp.IsInternetAvailable());
                upgradeButton.SetActive(!watchVideoButton.activeSelf && !noAdsButton.activeSelf);

                // With both buttons visible, each is 131 wide and sits at -74 or 75 from the
                // center; with only one visible, it is centered at 0 and 280 wide.
                var leftAnchor = -74f;
                var rightAnchor = 75f;
                var buttonWidth = 280f;
                var negativeButtonWidth = 131f;

                var watchVideoRecTransform = watchVideoButton.GetComponent<RectTransform>();
                watchVideoRecTransform.anchoredPosition = new Vector2(
                    noAdsButton.activeSelf ? leftAnchor : 0, watchVideoRecTransform.anchoredPosition.y);
                watchVideoRecTransform.sizeDelta = new Vector2(
                    noAdsButton.activeSelf ? negativeButtonWidth : buttonWidth, watchVideoRecTransform.sizeDelta.y);

                var noAdsRecTransform = noAdsButton.GetComponent<RectTransform>();
                noAdsRecTransform.anchoredPosition = new Vector2(
                    watchVideoButton.activeSelf ? rightAnchor : 0, noAdsRecTransform.anchoredPosition.y);
                noAdsRecTransform.sizeDelta = new Vector2(
                    watchVideoButton.activeSelf ? negativeButtonWidth : buttonWidth, noAdsRecTransform.sizeDelta.y);
            }
        }
    }
    
    /// <summary>
    /// When StatePersister reports a hero the player can get, the shop selection jumps to the first
    /// such offer and the notifier is shown. Start, BackButtonPressed and
    /// UpdateVideoButtonVisibility call this, so each of them can reset the browsed hero.
    /// </summary>
    private void CheckPurchaseAvailable() {
        var available = _sp.HasAvailableChar();
        if (available) {
            _currentSelectedCharInShop = _sp.FirstCharOfferIndex;
        }

        _textNotifier.SetActive(available);
        _notifierEnabler.enabled = available;
    }

    private void ActivateUpgradeButton() {
        upgradeButton.SetActive(true);
    }

    private void UpdateAllCoinsInShop() {
        allCoinsNumber.text = _sp.TotalCoins.ToString();
        // The layouts are rebuilt in the same frame so the coin box fits the new number's width
        // before it is drawn.
        LayoutRebuilder.ForceRebuildLayoutImmediate(allCoinsNumber.rectTransform);
        LayoutRebuilder.ForceRebuildLayoutImmediate(allCoinsTransorm);
    }

    /// <summary>
    /// One handler serves every purchase type, so every screen a purchase could affect is
    /// refreshed. A coin pack bought from the revive screen then pays the revive cost and resumes
    /// the run after the count.
    /// </summary>
    private void OnIAPBought() {
        UpdateShopButtonLogo();
        UpdateShopButtons();
        scrollControllerNew.UpdateColors();
        UpdateUpgradeScreenButtons();
        UpdateVideoButtonVisibility();

        if (_coinsPurchase) {
            _coinsPurchase = false;
            _sp.TotalCoins -= RSettings.GetInt("ReviveCost");
            AnimateTextCoins(_reviveCoinsText, _sp.totalCoinsLastValue, _sp.TotalCoins, ContinueGameOnRevive);
        }
    }

    /// <summary>
    /// A failed purchase matters here only for the revive coin pack, which skips to the end screen;
    /// other failures change nothing in this class.
    /// </summary>
    private void OnIAPFailed() {
        if (_coinsPurchase) {
            _coinsPurchase = false;
            ReviveSkipPressed();
        }
    }

    private void AnimateEndGameScreenCoins(int fromValue, int toValue) {
        AnimateTextCoins(endgameTotalCoinsText, fromValue, toValue);
    }

    private void AnimateTextCoins(Text animateText, int fromValue, int toValue, Action callback = null) {
        animateText.text = fromValue.ToString();

        _fromCoins = fromValue;
        _toCoins = toValue;
        StartCoroutine(AnimateTextCoinsCorutine(animateText, callback));
    }
    
    /// <summary>
    /// Counts the label in about 20 ticks. Diff 10 gives 10 steps of 1, 0.05 s apart. Diff 200
    /// gives 0.05 / 10 = 0.005 s and steps of 10. Diff 30 gives a step of 1.5 truncated to 1. A
    /// step can jump past the target, but the final text is always the exact target.
    /// </summary>
    private IEnumerator AnimateTextCoinsCorutine(Text animateText, Action callback) {
        int sign = _fromCoins < _toCoins ? 1 : -1;
        int curCoins = _fromCoins;
        int diff = Mathf.Abs(_toCoins - _fromCoins);
        float interval = 0.05f; //sec
        if (diff * 0.05f > 1f) {
            interval = interval / (diff * 0.05f / 1f);
        }

        yield return new WaitForSeconds(0.15f);
        WaitForSeconds waitForSeconds = new WaitForSeconds(interval);
        float step = ((diff <= 20) ? 1 : (diff / 20f));
        Toolbox.Instance.soundManager.StartScoreCountLoop();
        // CompareTo returns -1, 0 or 1, so this loops while curCoins is still short of the target
        // in the count's direction; when start equals target the sign is -1 and the loop is
        // skipped.
        while (curCoins.CompareTo(_toCoins) == -sign) {
            animateText.text = curCoins.ToString();
            // The parent layout is rebuilt each tick so the surrounding box fits the changing
            // digit count.
            LayoutRebuilder.ForceRebuildLayoutImmediate(animateText.rectTransform.parent.GetComponent<RectTransform>());
            yield return waitForSeconds;
            curCoins += ((int) step) * sign;
        }

        Toolbox.Instance.soundManager.StopScoreCountLoop();
        animateText.text = _toCoins.ToString();
        LayoutRebuilder.ForceRebuildLayoutImmediate(animateText.rectTransform.parent.GetComponent<RectTransform>());

        // The callback runs only after the final value is shown, which is how the coin revive
        // waits for its count before resuming the run.
        if (callback != null) {
            callback();
        }
    }
}

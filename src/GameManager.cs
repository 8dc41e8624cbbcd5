/*
 * Runs a four-lane punching game: enemies sit in a grid indexed by lane and layer, move one layer
 * toward the player each timed turn, and are removed when the player swipes toward their lane.
 * Update shortens the turn interval over time and calls MakeStep whenever the countdown runs out;
 * MakeStep shifts enemies forward and may spawn a new one at layer 0 through PlaceEnemyAt. Swipe
 * events become hits through TryToHitEnemy, and enemy callbacks report kills or an enemy reaching
 * the player, which leads to StopGame and the choice of revive, chest or end screen. StartGame and
 * OnRevive reset the timer state and rebuild the grid, and both rely on Start having already
 * fetched the state persister. On a first run, a tutorial coroutine walks through the four swipes
 * before it calls StartGame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using HM;
using EZObjectPools;

/// <summary>
/// Game state, coins, best score and all speed tuning values are read from and written to the state
/// persister fetched in Start; this class keeps only per-run counters, timers and the lane grid.
/// </summary>
public class GameManager : MonoBehaviour {

    /// <summary>
    /// StartGame sets this to zero, each kill adds one, and StopGame compares it with the best
    /// score; OnRevive leaves it unchanged, so a revived run keeps its score.
    /// </summary>
    [HideInInspector]
    public int currentScore;

    /// <summary>
    /// Each lane uses two points: a regular enemy is placed at the lane's fly start point and given
    /// the start point as its target, while a tutorial enemy is placed one stepSize inward from the
    /// start point.
    /// </summary>
    [Header("Start points")]
    public Transform leftStartPoint, rightStartPoint, upStartPoint, downStartPoint;
    //starting points of enemies while flying on their pass distance
    public Transform leftFlyStartPoint, rightFlyStartPoint, upFlyStartPoint, downFlyStartPoint; 
    public Transform playerStartPoint;
    /// <summary>
    /// Distance of one layer; every enemy receives it, and PlaceEnemyAt uses it to offset tutorial
    /// enemies from their start point.
    /// </summary>
    public float stepSize;

    public SwipeDetectorController swipeDetector;
    public PlayerController       playerController;

    public GameObject             enemyPrefab;
    public Transform              enemiesContainer;
    public UIManager              uiManager;
    public GameObject             coinPrefab;

    public GameObject whiteFlash;
    public ZoneManager zoneManager;
    public SpotlightsControlller spotlightsController;
    public TutorialShadowController tutorialShadowCtrl;

    [Header("Camera animations")]
    public Animator cameraAnimator;

    [Header("Pools")]
    public EZObjectPool particlesExplPool;
    public EZObjectPool particlesTrailPool;

    private StatePersister  _sp;
    private SoundManager    _sm;

    //
    //  Timer and speed probelms
    //
    private float           _timeFromGameStart;
    /// <summary>
    /// Only StartGame sets this; CanRevive measures elapsed real time from it, and OnRevive does
    /// not reset it.
    /// </summary>
    private float           _realTimeSinceGameStart;
    /// <summary>
    /// Switches from phase one to phase two once the run time passes PhaseOneTime, as checked in
    /// UpdateSpeed.
    /// </summary>
    private Constants.TimerState _timerState;
    /// <summary>
    /// Seconds between turns; starts at InitialGameTurnInterval and shrinks on every running frame,
    /// but is never set to a value at or below MinimumGameTurnInterval.
    /// </summary>
    private float           _currentGameTurnInterval;
    private float           _gameTurnDecrement;
    private float           _gameTurnAccelerationDecrement;
    
    //
    //  _arrayOfDirections contains all enemies on field
    //  
    private List<List<EnemyController>> _arrayOfDirections;
    /// <summary>
    /// Countdown to the next turn; Update subtracts frame time, and MakeStep refills it with the
    /// current interval only after a full step.
    /// </summary>
    private float           _timeToNextStep;
    /// <summary>
    /// Decreases by one for each up-lane enemy and is reset to 0 for each run, so every newer up
    /// enemy gets a lower sorting order.
    /// </summary>
    private int             _upEnemyOrderInLayer;
    /// <summary>
    /// Captured once in Awake; ShakeCameraBack always returns the camera to this position.
    /// </summary>
    private Vector3         _cameraDefPos;
    public  float           cameraHitOffset = 10f;
    public  float           cameraHitTime = 0.07f;
    /// <summary>
    /// Allows one revive per run: OnRevive sets it, StartGame clears it, and CanRevive checks it
    /// first.
    /// </summary>
    private bool            _hasRevived;

    private int             _tutorialStep = 100; //100 - we'r not in tutorial
    /// <summary>
    /// The swipe handler whose direction matches the current tutorial step sets its flag, and the
    /// tutorial coroutine waits on each flag in turn.
    /// </summary>
    private bool            _swipedLeft;
    private bool            _swipedRight;
    private bool            _swipedUp;
    private bool            _swipedDown;

    void Awake(){
        _cameraDefPos = Camera.main.gameObject.transform.position;
        // Subscribes to the static revive event on UIManager.
        UIManager.ReviveAction += OnRevive;
    }

    /// <summary>
    /// Resumes a dead run where it stopped: speed, grid and character are reset as in StartGame,
    /// but the score, the zone and the revive timestamp are kept, and _hasRevived blocks a second
    /// revive.
    /// </summary>
    public void OnRevive(){
        // Adds back the play that StopGame subtracted from this counter, so a revived run counts
        // as one play.
        uiManager.PlaysToShowEarnButton++;

        _hasRevived = true;
        _upEnemyOrderInLayer = 0;

        _timeFromGameStart = 0;
        _timerState = Constants.TimerState.kPhaseOne;
        
        _currentGameTurnInterval = _sp.InitialGameTurnInterval;
        _gameTurnDecrement = _sp.GameTurnDecrementPhaseOne;
        _gameTurnAccelerationDecrement = _sp.GameTurnAccelerationDecrement;
        _timeToNextStep = _currentGameTurnInterval;

        Camera.main.gameObject.GetComponent<Animator>().enabled = false;
        
        // Enemies are destroyed by tag and the grid is then rebuilt, so no lane keeps a reference
        // to a destroyed enemy.
        RemoveAllEnemies();
        
        PrepareArrays();
        
        _sp.gameState = Constants.GameState.GameRunning;
        swipeDetector.enabled = true;
        Toolbox.Instance.soundManager.MusicLoud();
        playerController.ResetChar();
        spotlightsController.Show();
        // Invoke forces the first turn 0.3 seconds later instead of waiting a full interval.
        Invoke("MakeStep", 0.3f);
    }

    /// <summary>
    /// Fetches the persister and sound manager; every method that uses _sp depends on this having
    /// run.
    /// </summary>
    void Start(){
        _sp = Toolbox.Instance.statePersister;
        _sm = Toolbox.Instance.soundManager;
        // Step 0 sends the first left swipe to the tutorial flag instead of to gameplay.
        if ( !_sp.TutorialPassed && tutorialShadowCtrl != null)
            _tutorialStep = 0;
        zoneManager.SetRandomZone();
        playerController.SetChar(_sp.CurrentCharIndex);
        
        uiManager.termsAndPrivacy.SetActive(!_sp.TermsAndPrivacyAccepted);
        
        if ( _sp.TutorialPassed){
            uiManager.EnableUIContentController();
            StartAds();
        } else {
            uiManager.HideUiForTutorial();
            uiManager.SwitchToGameplayScreen();
            uiManager.barController.gameObject.SetActive(false);
            StartTutorial();
        }
    }

    /// <summary>
    /// Tries ad placements in a fixed order. The corner placement runs unless ads were removed, and
    /// the alert placement is tried regardless. If the alert placement does not start and ads are
    /// not removed, the startup placement is tried, with the banner as the last fallback.
    /// </summary>
    public void StartAds(){
        if (!_sp.RemoveAllAdsBought){
            AdsManager.Instance.StartAdAtPlace("p_corner_main_menu");
        }
        if (!AdsManager.Instance.StartAdAtPlace("p_alert")){
            if (!_sp.RemoveAllAdsBought){
                if (!AdsManager.Instance.StartAdAtPlace("p_startup")){
                    AdsManager.Instance.ShowBanner();
                }
            }
        }
    }
    
    /// <summary>
    /// Swipe handlers are attached and detached together with the component's enabled state, so a
    /// disabled manager ignores swipes.
    /// </summary>
    void OnEnable(){
        swipeDetector.onLeftSwipe  += LeftSwipe;
        swipeDetector.onRightSwipe += RightSwipe;
        swipeDetector.onUpSwipe    += UpSwipe;
        swipeDetector.onDownSwipe  += DownSwipe;
    }
    void OnDisable(){
        swipeDetector.onLeftSwipe  -= LeftSwipe;
        swipeDetector.onRightSwipe -= RightSwipe;
        swipeDetector.onUpSwipe    -= UpSwipe;
        swipeDetector.onDownSwipe  -= DownSwipe;
    }
    
    /// <summary>
    /// Speed is updated every frame, but the turn countdown runs only while the game is running or
    /// performing a super strike; in any other state it is frozen.
    /// </summary>
    void Update () {
        UpdateSpeed();
        
        if (_sp.gameState == Constants.GameState.GameRunning || _sp.gameState == Constants.GameState.GamePerformingSuperStrike) {
            _timeToNextStep -= Time.deltaTime;
            if (_timeToNextStep <= 0) {
                // Once the countdown is at or below zero, MakeStep is called on each frame until
                // it completes a full step and refills the countdown.
                MakeStep();
            }
        }
    }

    /// <summary>
    /// Called when a super strike ends; the coroutine holds turns for one second before they
    /// resume.
    /// </summary>
    public void ActivateAfterStrikePause() {
        uiManager.SuperStrikeFinished();
        StartCoroutine(AfterStrikePause());
    }

    public void ShakeCameraOnSuperStrike(){
        Camera.main.gameObject.GetComponent<Animator>().enabled = true;
        cameraAnimator.SetTrigger("SuperVibrate");
        
    }
    
    /// <summary>
    /// Starts a fresh run: restores the initial speed values, clears enemies, rebuilds the grid and
    /// resets the score.
    /// </summary>
    public void StartGame(){
        uiManager.ShowUiForTutorial();
        
        uiManager.EnableUIContentController();

        _hasRevived = false;
        _upEnemyOrderInLayer = 0;

        _timeFromGameStart = 0;
        _realTimeSinceGameStart = Time.realtimeSinceStartup;
        _timerState = Constants.TimerState.kPhaseOne;
        
        _currentGameTurnInterval = _sp.InitialGameTurnInterval;
        _gameTurnDecrement = _sp.GameTurnDecrementPhaseOne;
        _gameTurnAccelerationDecrement = _sp.GameTurnAccelerationDecrement;
        _timeToNextStep = _currentGameTurnInterval;

        Camera.main.gameObject.GetComponent<Animator>().enabled = false;
        
        RemoveAllEnemies();
        // This reads the state before it is set to GameRunning below, so a new random zone is
        // chosen only when the previous run ended in death.
        if (_sp.gameState == Constants.GameState.GameDead)
            zoneManager.SetRandomZone();
        
        PrepareArrays();
        
        _sp.gameState = Constants.GameState.GameRunning;
        swipeDetector.enabled = true;
        Toolbox.Instance.soundManager.MusicLoud();
        currentScore = 0;
        uiManager.wasNewMaxScore = false;
        uiManager.UpdateScores();
        playerController.ResetChar();
        spotlightsController.Show();
        
        Invoke("MakeStep", 0.3f);
    }

    /// <summary>
    /// Ends the run and picks the next screen: a loot box when no revive is possible and a chest
    /// can be shown, otherwise the revive screen when a revive is possible, otherwise the end
    /// screen.
    /// </summary>
    public void StopGame(){
        _sp.gameState = Constants.GameState.GameDead;
        spotlightsController.Hide();
        swipeDetector.enabled = false;
        uiManager.StopProgressBarDec();
        Toolbox.Instance.soundManager.MusicQuite();
        
        // The best score is raised before the revive percentage is computed, so a new record makes
        // percent exactly 1.
        if (_sp.BestScore < currentScore){
            _sp.BestScore = currentScore;
            uiManager.wasNewMaxScore = true;
        }
        uiManager.UpdateScores();
        
        uiManager.PlaysToShowEarnButton--;
        
        var canRevive = CanRevive();
        if (!canRevive && CanShowChest()){
            uiManager.PlaysToOfferLootBox = RSettings.GetInt("ptolb");
            uiManager.OpenLootBox();
        } else if (canRevive){
            // Example: a best of 50 and a score of 40 give 0.8, and the revive is offered if 0.8
            // reaches RevivePercent. A best of 0 yields 0 rather than a division by zero, and a
            // new record (percent 1) is never offered.
            var percent = _sp.BestScore == 0 ? 0 : (float) currentScore / _sp.BestScore;
            var offer = percent >= RSettings.GetFloat("RevivePercent") && percent < 1;
            uiManager.OpenReviveScreen(offer);
        } else {
            uiManager.SwitchToEndGameScreen(UIManager.ComeFrom.Default, false);
        }
    }

    /// <summary>
    /// Returns true only when the play counter has run out and either a free chest or a rewarded ad
    /// for the chest placement is available. The counter is refilled whenever it has run out, even
    /// when the result is false.
    /// </summary>
    public bool CanShowChest(){
        var val = uiManager.PlaysToOfferLootBox <= 0;
        if (val){
            uiManager.PlaysToOfferLootBox = RSettings.GetInt("ptolb");
        }

        return val && (uiManager.IsFreeChestAvailable() || AdsManager.Instance.IsRewardedAdAvailable("p_open_chest"));
    }

    /// <summary>
    /// A revive needs no earlier revive in this run, at least TimeToRevive seconds of real time
    /// since StartGame, and one of three conditions: enough coins, a rewarded ad that is ready, or
    /// an internet connection.
    /// </summary>
    private bool CanRevive(){
        if (_hasRevived) return false;
        if (Time.realtimeSinceStartup - _realTimeSinceGameStart < RSettings.GetInt("TimeToRevive")) return false;

        return _sp.TotalCoins >= RSettings.GetInt("ReviveCost")
               || AdsManager.Instance.IsRewardedAdAvailable(null)
               || _sp.IsInternetAvailable();
    }

    public void UpdateChar(){
        playerController.SetChar(_sp.CurrentCharIndex);
        uiManager.UpdateShopButtonLogo();
    }

    public void ReturningToStartScreen() {
        //we need to delete all enemies from the playfield
        RemoveAllEnemies();
        // The grid is not rebuilt here; StartGame rebuilds it when the next run begins.
        playerController.ResetChar();
        _sp.gameState = Constants.GameState.GameStartScreen;
    }

    public void StartTutorial(){
        AdsManager.Instance.TrackEvent(AnalyticsKeys.TUTORIAL_START, null, AnalyticsNetwork.ForAnalytics);
        StartCoroutine(StartTutorialCorutine());
    }

    /// <summary>
    /// Scores a swipe kill. An enemy carrying a coin adds one coin, or two when double coins are
    /// on. Every kill adds one point and updates the progress bar.
    /// </summary>
    void EnemyKilled(EnemyController ec){
        if (ec.coin != null){
            if (_sp.DoubleCoinsEnabled)
                _sp.TotalCoins += 2;
            else
                _sp.TotalCoins += 1;
        }
        ec.FlyAwayAndDie();
        currentScore += 1;
        uiManager.UpdateScores();
        uiManager.FlashProgressBarByHit();
        uiManager.AddProgressByHit();
    }

    /// <summary>
    /// During a super strike, an enemy that reaches the player is sent away instead of ending the
    /// run. Otherwise StopGame runs before the death animation, so the state is already GameDead
    /// when the player dies.
    /// </summary>
    void EnemyReachedPlayer(EnemyController en){
        if (_sp.gameState == Constants.GameState.GamePerformingSuperStrike){
            en.FlyAwayAndDie();
            return;
        }
        
        whiteFlash.GetComponent<Animator>().SetTrigger("Flash");
        ShakeCameraOnKilled();
        StopGame();
        
        playerController.Die(en.EnemyDir, 0.2f);
        Toolbox.Instance.soundManager.PlayDeathSound();
        TapticManager.Notification(TapticNotification.Error);
    }

    /// <summary>
    /// Handles kills reported through the EnemyKilledByBolid callback: a coin enemy adds exactly
    /// one coin, and the progress bar is not changed.
    /// </summary>
    void EnemyKilledByBolid(EnemyController ec){
        if (ec.coin != null){
            _sp.TotalCoins += 1;
        }
        ec.FlyAwayAndDie();
        currentScore += 1;
        uiManager.UpdateScores();
    }

    /// <summary>
    /// During the tutorial, only the swipe matching the current step is captured as a flag. Any
    /// other swipe falls through to normal handling, which does nothing unless the state is
    /// GameRunning.
    /// </summary>
    void LeftSwipe(){
        if (_tutorialStep == 0){
            _swipedLeft = true;
            return;
        }
        
        if (_sp.gameState != Constants.GameState.GameRunning) return;
        playerController.AnimateHitLeft();
        TryToHitEnemy(EnemyController.EnemyDirection.kEnemyLeft);
    }

    void RightSwipe(){
        if (_tutorialStep == 1){
            _swipedRight = true;
            return;
        }
        
        if (_sp.gameState != Constants.GameState.GameRunning) return;
        playerController.AnimateHitRight();
        TryToHitEnemy(EnemyController.EnemyDirection.kEnemyRight);
    }

    void UpSwipe(){
        if (_tutorialStep == 2){
            _swipedUp = true;
            return;
        }
        
        if (_sp.gameState != Constants.GameState.GameRunning) return;
        playerController.AnimateHitUp();
        TryToHitEnemy(EnemyController.EnemyDirection.kEnemyUp);
    }

    void DownSwipe(){
        if (_tutorialStep == 3){
            _swipedDown = true;
            return;
        }
        
        if (_sp.gameState != Constants.GameState.GameRunning) return;
        playerController.AnimateHitDown();
        TryToHitEnemy(EnemyController.EnemyDirection.kEnemyDown);
    }

    /// <summary>
    /// Hits at most one enemy, in the swiped lane. The loop acts only when i equals the swipe
    /// direction, so an enemy at BorderLine is hit first, and one at BeforeBorderLine is hit only
    /// when the border slot is empty. Clearing the slot before EnemyKilled keeps MakeStep from
    /// moving the dead enemy.
    /// </summary>
    void TryToHitEnemy(EnemyController.EnemyDirection direction){
        if (_sp.gameState != Constants.GameState.GameRunning) return;
        
        // When a super strike is ready, a swipe in any direction triggers it instead of a normal
        // hit.
        if (_sp.readyForSuperStrike == false){
            var hasHit = false;
            for (var i = 0; i < (int) Constants.Directions.NumDirections; ++i){
                if (_arrayOfDirections[i][(int) Constants.GameLayers.BorderLine] != null && i == (int)direction){
                    var ec = _arrayOfDirections[i][(int) Constants.GameLayers.BorderLine];
                    ShakeCameraOnHit(direction);
                    hasHit = true;
                    _arrayOfDirections[i][(int) Constants.GameLayers.BorderLine] = null;
                    _sm.PlayPunchSound();
                    TapticManager.Impact(TapticImpact.Heavy);
                    EnemyKilled(ec);
                }
            }

            if (hasHit == false
                && _arrayOfDirections[(int) direction][(int) Constants.GameLayers.BeforeBorderLine] != null) {
                var ec = _arrayOfDirections[(int) direction][(int) Constants.GameLayers.BeforeBorderLine];
                ShakeCameraOnHit(direction);
                hasHit = true;
                _arrayOfDirections[(int) direction][(int) Constants.GameLayers.BeforeBorderLine] = null;
                _sm.PlayPunchSound();
                TapticManager.Impact(TapticImpact.Heavy);

                EnemyKilled(ec);
            }

            // A swipe that hits nothing plays the miss sound, but only when sound is enabled.
            if (hasHit == false){
                if (_sp.SoundEnabled == true){
                    _sm.PlayEmptyPunchSound();
                }
            }
        } else {
            playerController.SuperStrike();
        }
    }

    /// <summary>
    /// Each tutorial round places a tutorial enemy that is not stored in the grid, waits one
    /// initial turn interval, moves it one step, and then waits for the matching swipe flag.
    /// Nothing advances until the player makes that swipe, so the tutorial cannot be lost.
    /// </summary>
    IEnumerator StartTutorialCorutine(){
        swipeDetector.enabled = true;
        //tutorial - swipe left
        _tutorialStep = 0;
        tutorialShadowCtrl.ShowTutorialLeft();
        var ec = PlaceEnemyAt(EnemyController.EnemyDirection.kEnemyLeft, true);
        yield return new WaitForSeconds(_sp.InitialGameTurnInterval);
        ec.Step();

        yield return new WaitUntil(() => _swipedLeft);
        playerController.AnimateHitLeft();
        _sm.PlayPunchSound();
        TapticManager.Impact(TapticImpact.Heavy);
        //Receive acceptation of terms of use
        uiManager.AcceptTermsAndPrivacy();
        ec.FlyAwayAndDie();
        yield return new WaitForSeconds(0.2f);

        //tutorial - swipe right
        _tutorialStep = 1;
        tutorialShadowCtrl.ShowTutorialRight();
        ec = PlaceEnemyAt(EnemyController.EnemyDirection.kEnemyRight, true);
        yield return new WaitForSeconds(_sp.InitialGameTurnInterval);
        ec.Step();
        
        yield return new WaitUntil(() => _swipedRight);
        playerController.AnimateHitRight();
        _sm.PlayPunchSound();
        TapticManager.Impact(TapticImpact.Heavy);
        ec.FlyAwayAndDie();
        yield return new WaitForSeconds(0.2f);

        //tutorial - swipe up
        _tutorialStep = 2;
        tutorialShadowCtrl.ShowTutorialUp();
        ec = PlaceEnemyAt(EnemyController.EnemyDirection.kEnemyUp, true);
        yield return new WaitForSeconds(_sp.InitialGameTurnInterval);
        ec.Step();
        
        yield return new WaitUntil(() => _swipedUp);
        playerController.AnimateHitUp();
        _sm.PlayPunchSound();
        TapticManager.Impact(TapticImpact.Heavy);
        ec.FlyAwayAndDie();
        yield return new WaitForSeconds(0.2f);

        //tutorial - swipe down
        _tutorialStep = 3;
        tutorialShadowCtrl.ShowTutorialDown();
        ec = PlaceEnemyAt(EnemyController.EnemyDirection.kEnemyDown, true);
        yield return new WaitForSeconds(_sp.InitialGameTurnInterval);
        ec.Step();

        yield return new WaitUntil(() => _swipedDown );
        playerController.AnimateHitDown();
        _sm.PlayPunchSound();
        TapticManager.Impact(TapticImpact.Heavy);
        ec.FlyAwayAndDie();
        yield return new WaitForSeconds(0.2f);

        tutorialShadowCtrl.HideAllTutorial();
        uiManager.ShowBar();
        // TutorialPassed is saved before StartGame, and setting _tutorialStep to 100 lets every
        // swipe reach normal gameplay.
        _sp.TutorialPassed = true;
        _tutorialStep = 100;


        AdsManager.Instance.TrackEvent(AnalyticsKeys.TUTORIAL_FINISH, null, AnalyticsNetwork.ForAnalytics);

        StartGame();
    }

    void ShakeCameraOnKilled(){
        Camera.main.gameObject.GetComponent<Animator>().enabled = true;
        cameraAnimator.SetTrigger("KillVibrate");
    }

    /// <summary>
    /// Stops any running hit tween by name, so repeated hits restart from the camera's current
    /// position. It then moves the camera by cameraHitOffset toward the swiped side over
    /// cameraHitTime seconds; for example, a left hit with offset 10 moves it by (-10, 0, 0). When
    /// the move completes, ShakeCameraBack is called by name.
    /// </summary>
    void ShakeCameraOnHit(EnemyController.EnemyDirection dir){
        string animName = "CameraHit";
        iTween.StopByName(Camera.main.gameObject, animName);

        Vector3 amount = Vector3.zero;
        switch (dir){
            case EnemyController.EnemyDirection.kEnemyDown:
                amount.y -= cameraHitOffset;
                break;
            case EnemyController.EnemyDirection.kEnemyUp:
                amount.y += cameraHitOffset;
                break;
            case EnemyController.EnemyDirection.kEnemyLeft:
                amount.x -= cameraHitOffset;
                break;
            case EnemyController.EnemyDirection.kEnemyRight:
                amount.x += cameraHitOffset;
                break;
        }

        iTween.MoveBy(Camera.main.gameObject, iTween.Hash("name", animName, "time", cameraHitTime,
            "amount", amount, "oncompletetarget", gameObject, "oncomplete", "ShakeCameraBack"));
    }

    /// <summary>
    /// Returns the camera to the position saved in Awake with an elastic ease, so interrupted
    /// tweens leave no lasting offset.
    /// </summary>
    void ShakeCameraBack(){
        string animName = "CameraHit";
        iTween.StopByName(Camera.main.gameObject, animName);
        iTween.MoveTo(Camera.main.gameObject, iTween.Hash("name", animName, "time", cameraHitTime, "position",
            _cameraDefPos, "easetype", iTween.EaseType.easeOutElastic));
    }

    /// <summary>
    /// Finds enemies by tag, which includes tutorial enemies and enemies already flying away; the
    /// grid itself is not changed.
    /// </summary>
    void RemoveAllEnemies(){
        GameObject[] gObjs = GameObject.FindGameObjectsWithTag("Enemy");
        foreach (GameObject gObj in gObjs)
            Destroy(gObj);
    }

    /// <summary>
    /// Setting the timer to infinity stops Update from stepping during the one-second pause; the
    /// timer is set to zero before MakeStep, so a step that returns early is finished on the next
    /// frame, and a full step sets the timer back to the normal interval.
    /// </summary>
    IEnumerator AfterStrikePause() {
        _timeToNextStep = Mathf.Infinity;
        yield return new WaitForSeconds(1f);
        Camera.main.gameObject.GetComponent<Animator>().enabled = false;
        _timeToNextStep = 0;
        MakeStep();
    }

    /// <summary>
    /// Advances every lane by one layer, walking from the deepest movable layer (BeforeBorderLine)
    /// back to layer 0 so that an enemy moving up never lands on one that has not moved yet. When
    /// an enemy enters BorderLine the method returns at once: no other lane moves, no new enemy is
    /// placed and _timeToNextStep is not reset, so Update calls MakeStep again on the next frame
    /// because the timer is already at or below zero.
    /// </summary>
    void MakeStep() {
        if (_sp.gameState != Constants.GameState.GameRunning && _sp.gameState != Constants.GameState.GamePerformingSuperStrike)
            return;
        for ( var i = (int)Constants.GameLayers.BeforeBorderLine; i >= 0 ; --i ){
            for ( var j = 0; j < (int)Constants.Directions.NumDirections; j++ ){
                if ( _arrayOfDirections[j][i] != null ){
                    var ec = _arrayOfDirections[j][i];
                    // The guard skips a layer that has no layer beyond it, so i + 1 always indexes
                    // inside the lane list.
                    if ( i + 1 != (int)Constants.GameLayers.NumLayers ){
                        if ( i + 1 == (int)Constants.GameLayers.BorderLine ){
                            ec.Step();
                            ec.StartLastChance();
                            _arrayOfDirections[j][i] = _arrayOfDirections[j][i + 1];
                            _arrayOfDirections[j][i + 1] = ec;
                            return;
                        }

                        ec.Step();
                        // Swapping rather than overwriting moves whatever held slot i + 1 back to
                        // slot i, so no reference is lost.
                        _arrayOfDirections[j][i] = _arrayOfDirections[j][i + 1];
                        _arrayOfDirections[j][i + 1] = ec;
                    }
                }
            }
        }
        TryToPlaceEnemy();
        _timeToNextStep = _currentGameTurnInterval;
    }

    /// <summary>
    /// Places a new enemy with probability (n-1)/n, where n is ChanceToPassPlacingNewEnemy, because
    /// integer Random.Range excludes the upper bound. Example: with n = 4, one turn in four places
    /// no enemy; with n = 1, no enemy is ever placed.
    /// </summary>
    void TryToPlaceEnemy() {
        if (_sp.gameState == Constants.GameState.GameRunning || _sp.gameState == Constants.GameState.GamePerformingSuperStrike ) {
            if (UnityEngine.Random.Range(0, _sp.ChanceToPassPlacingNewEnemy) != 0) {
                // The lane is chosen uniformly among the directions.
                PlaceEnemyAt((EnemyController.EnemyDirection) UnityEngine.Random.Range(0, (int) Constants.Directions.NumDirections));
            }
        }
    }
    
    /// <summary>
    /// Creates an enemy, gives it the pools and the two callbacks, and positions it for its lane.
    /// Tutorial enemies get no coin, start one step inward from the start point, and are neither
    /// stored in the grid nor sent on their first fly step. Only normal enemies go into layer 0 of
    /// their lane, where MakeStep and TryToHitEnemy can reach them.
    /// </summary>
    EnemyController PlaceEnemyAt ( EnemyController.EnemyDirection dir, bool tutorial = false ){
        var newObj = Instantiate(enemyPrefab);
        var enCont = newObj.GetComponent<EnemyController>();
        newObj.transform.parent = enemiesContainer;
        enCont.stepSize = stepSize;
        enCont.particleExplPool = particlesExplPool;
        enCont.particleTrailPool = particlesTrailPool;
        enCont.EnemyReachedPlayerAction = EnemyReachedPlayer;
        enCont.EnemyKilledByBolid = EnemyKilledByBolid;

        // A coin is attached with probability GetCoinFactor; for example, 0.25 gives about one
        // coin enemy in four.
        if (!tutorial && UnityEngine.Random.value < _sp.GetCoinFactor)
            enCont.coin = coinPrefab;
        else
            enCont.coin = null;

        switch (dir){
            case EnemyController.EnemyDirection.kEnemyLeft:
                newObj.transform.position = leftFlyStartPoint.position; //left starting position for this enemy
                enCont.startPoint = leftStartPoint; // left position where the enemy will start from after flying
                if (tutorial)
                    newObj.transform.position = leftStartPoint.position + new Vector3(stepSize, 0, 0);
                break;
            case EnemyController.EnemyDirection.kEnemyRight:
                newObj.transform.position = rightFlyStartPoint.position;
                enCont.startPoint = rightStartPoint;
                if (tutorial)
                    newObj.transform.position = rightStartPoint.position + new Vector3(-stepSize, 0, 0);
                break;
            case EnemyController.EnemyDirection.kEnemyDown:
                newObj.transform.position = downFlyStartPoint.position;
                enCont.startPoint = downStartPoint;
                if (tutorial)
                    newObj.transform.position = downStartPoint.position + new Vector3(0, stepSize, 0);
                break;
            case EnemyController.EnemyDirection.kEnemyUp:
                // Each new up-lane enemy gets a lower sorting order than the previous one, and its
                // shadow one lower still, so newer enemies draw behind older ones.
                _upEnemyOrderInLayer--;
                newObj.GetComponent<SpriteRenderer>().sortingOrder = _upEnemyOrderInLayer;
                var shadow = newObj.transform.Find("Shadow");
                if (shadow != null)
                    shadow.GetComponent<SpriteRenderer>().sortingOrder = _upEnemyOrderInLayer - 1;
                newObj.transform.position = upFlyStartPoint.position;
                enCont.startPoint = upStartPoint;
                if (tutorial)
                    newObj.transform.position = upStartPoint.position + new Vector3(0, -stepSize, 0);
                break;
        }
        enCont.EnemyDir = dir;
        
        if ( !tutorial ){
            _arrayOfDirections[(int)dir][0] = enCont;
            enCont.MakeFirstFlyStep();
        }
        return enCont;
    }
    
    /// <summary>
    /// Builds NumDirections lists of NumLayers slots, indexed first by lane and then by layer; a
    /// null slot is empty.
    /// </summary>
    void PrepareArrays() {
        _arrayOfDirections = new List<List<EnemyController>>();
        for (int i = 0; i < (int)Constants.Directions.NumDirections; i++) {
            List<EnemyController> templist = new List<EnemyController>();
            for (int j = 0; j < (int)Constants.GameLayers.NumLayers; j++) {
                templist.Add(null);
            }

            _arrayOfDirections.Add(templist);
        }
    }
    
    /// <summary>
    /// Runs only while GameRunning, so super strikes and all other states pause the speed-up. On
    /// each frame, the interval shrinks by the decrement times the frame time.
    /// </summary>
    void UpdateSpeed (){
        if ( _sp.gameState == Constants.GameState.GameRunning) {
            _timeFromGameStart += Time.deltaTime;

            // After PhaseOneTime seconds, the decrement switches once to the phase two value.
            if (_timeFromGameStart > _sp.PhaseOneTime && _timerState == Constants.TimerState.kPhaseOne) {
                _timerState = Constants.TimerState.kPhaseTwo;
                _gameTurnDecrement = _sp.GameTurnDecrementPhaseTwo;
            }
            // In phase two, the decrement shrinks by the acceleration step on every frame while
            // the result stays positive, so the speed-up slows down but never reverses.
            if ( (_timerState == Constants.TimerState.kPhaseTwo) && ((_gameTurnDecrement - _sp.GameTurnAccelerationDecrement) > 0 )) {
                _gameTurnDecrement -= _sp.GameTurnAccelerationDecrement;
            }

            // Example: an interval of 1.0, a decrement of 0.05 and a 0.02 s frame give 0.999. A
            // result at or below the minimum is discarded, so the interval stays just above
            // MinimumGameTurnInterval instead of being clamped to it.
            var nextGameTurnInterval = _currentGameTurnInterval - _gameTurnDecrement * Time.deltaTime;
            if (nextGameTurnInterval > _sp.MinimumGameTurnInterval ){
                _currentGameTurnInterval = nextGameTurnInterval;
            }
        }
    }
}

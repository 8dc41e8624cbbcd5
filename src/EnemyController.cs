using System;
using System.Collections;
using EZObjectPools;
using UnityEngine;

/// <summary>
/// An enemy on one lane: it flies in to its start point, steps toward the fighter, and on the
/// border line gives the player a last chance before it reaches him. A killed enemy flies away
/// and is destroyed.
/// </summary>
public class EnemyController : MonoBehaviour {

    public enum EnemyDirection {
        kEnemyLeft,
        kEnemyRight,
        kEnemyUp,
        kEnemyDown
    }

    public float flyInTime = 0.2f;
    public float stepTime = 0.1f;
    public float lastChanceTime = 0.4f;
    public float flyAwayTime = 0.5f;
    public float flyAwayDistance = 10f;

    [HideInInspector] public float stepSize;
    [HideInInspector] public EZObjectPool particleExplPool;
    [HideInInspector] public EZObjectPool particleTrailPool;
    [HideInInspector] public Transform startPoint;
    [HideInInspector] public GameObject coin;
    [HideInInspector] public EnemyDirection EnemyDir;
    public Action<EnemyController> EnemyReachedPlayerAction;
    public Action<EnemyController> EnemyKilledByBolid;

    private Vector3 _target;
    private bool _hasTarget;
    private bool _dead;

    public bool IsDead {
        get { return _dead; }
    }

    void Start() {
        // A coin enemy carries a copy of the coin.
        if (coin != null) {
            coin = Instantiate(coin, transform);
        }
    }

    /// <summary>
    /// Left enemies walk toward +x, right ones toward -x, up ones toward -y and down ones toward +y.
    /// </summary>
    private Vector3 TowardPlayer() {
        switch (EnemyDir) {
            case EnemyDirection.kEnemyLeft: return new Vector3(1, 0);
            case EnemyDirection.kEnemyRight: return new Vector3(-1, 0);
            case EnemyDirection.kEnemyUp: return new Vector3(0, -1);
            default: return new Vector3(0, 1);
        }
    }

    public void MakeFirstFlyStep() {
        MoveTo(startPoint.position, flyInTime);
    }

    public void Step() {
        if (_dead) return;
        MoveTo((_hasTarget ? _target : transform.position) + TowardPlayer() * stepSize, stepTime);
    }

    private void MoveTo(Vector3 target, float time) {
        _target = target;
        _hasTarget = true;
        iTween.MoveTo(gameObject, iTween.Hash("position", target, "time", time));
    }

    public void StartLastChance() {
        if (_dead) return;
        StartCoroutine(LastChance());
    }

    /// <summary>
    /// Unless it is killed in the window, the enemy reaches the fighter, if a run is still on.
    /// </summary>
    private IEnumerator LastChance() {
        yield return new WaitForSeconds(lastChanceTime);
        var state = Singleton<Toolbox>.Instance.statePersister.gameState;
        if (!_dead && (state == Constants.GameState.GameRunning || state == Constants.GameState.GamePerformingSuperStrike)) {
            EnemyReachedPlayerAction(this);
        }
    }

    public void FlyAwayAndDie() {
        if (_dead) return;
        _dead = true;
        StopAllCoroutines();
        GameObject explosion, trail;
        particleExplPool.TryGetNextObject(transform.position, Quaternion.identity, out explosion);
        particleTrailPool.TryGetNextObject(transform.position, Quaternion.identity, out trail);
        iTween.MoveBy(gameObject, iTween.Hash("amount", TowardPlayer() * -flyAwayDistance, "time", flyAwayTime));
        StartCoroutine(DieAfterFlight(explosion, trail));
    }

    private IEnumerator DieAfterFlight(GameObject explosion, GameObject trail) {
        yield return new WaitForSeconds(flyAwayTime);
        explosion.SetActive(false);
        trail.SetActive(false);
        Destroy(gameObject);
    }
}

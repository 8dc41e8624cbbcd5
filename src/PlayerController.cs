using System.Collections;
using UnityEngine;

/// <summary>
/// The fighter in the middle of the arena: the current character's look, punches, death and the
/// super strike, all through his Animator.
/// </summary>
public class PlayerController : MonoBehaviour {

    public GameManager gameManager;
    public float superStrikeTime = 0.5f;

    private Animator _animator;

    void Awake() {
        _animator = GetComponent<Animator>();
    }

    public void SetChar(int charIndex) {
        _animator.SetInteger("Char", charIndex);
    }

    public void ResetChar() {
        _animator.SetTrigger("Idle");
    }

    public void AnimateHitLeft() { _animator.SetTrigger("HitLeft"); }
    public void AnimateHitRight() { _animator.SetTrigger("HitRight"); }
    public void AnimateHitUp() { _animator.SetTrigger("HitUp"); }
    public void AnimateHitDown() { _animator.SetTrigger("HitDown"); }

    public void Die(EnemyController.EnemyDirection direction, float delay) {
        StartCoroutine(DieAfter(direction, delay));
    }

    private IEnumerator DieAfter(EnemyController.EnemyDirection direction, float delay) {
        yield return new WaitForSeconds(delay);
        _animator.SetInteger("DieDirection", (int) direction);
        _animator.SetTrigger("Die");
    }

    public void SuperStrike() {
        StartCoroutine(SuperStrikeCorutine());
    }

    /// <summary>
    /// Every enemy on the field is killed through its EnemyKilledByBolid; the run goes on after the
    /// strike and GameManager's pause.
    /// </summary>
    private IEnumerator SuperStrikeCorutine() {
        var sp = Singleton<Toolbox>.Instance.statePersister;
        sp.gameState = Constants.GameState.GamePerformingSuperStrike;
        sp.readyForSuperStrike = false;
        _animator.SetTrigger("SuperStrike");
        Singleton<Toolbox>.Instance.soundManager.PlayCurrentCharSuperStrikeSound();
        gameManager.ShakeCameraOnSuperStrike();
        foreach (var enemy in GameObject.FindGameObjectsWithTag("Enemy")) {
            var ec = enemy.GetComponent<EnemyController>();
            if (!ec.IsDead) {
                ec.EnemyKilledByBolid(ec);
            }
        }

        yield return new WaitForSeconds(superStrikeTime);
        sp.gameState = Constants.GameState.GameRunning;
        gameManager.ActivateAfterStrikePause();
    }
}

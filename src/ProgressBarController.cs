using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The super-strike bar: kills fill it and time drains it; a full bar readies the super strike.
/// </summary>
public class ProgressBarController : MonoBehaviour {

    public Image fill;
    public float progressPerKill = 0.1f;
    public float decrementPerSecond = 0.05f;

    private bool _decrementing;

    private StatePersister Sp {
        get { return Singleton<Toolbox>.Instance.statePersister; }
    }

    void Update() {
        if (_decrementing && !Sp.readyForSuperStrike) {
            fill.fillAmount = Mathf.Max(0, fill.fillAmount - decrementPerSecond * Time.deltaTime);
        }
    }

    public void AddProgressByKill() {
        if (Sp.readyForSuperStrike) return;
        fill.fillAmount = Mathf.Min(1, fill.fillAmount + progressPerKill);
        if (fill.fillAmount >= 1) {
            Sp.readyForSuperStrike = true;
            Singleton<Toolbox>.Instance.soundManager.PlayFullEnergySound();
        }
    }

    /// <summary>
    /// Starts from an empty bar.
    /// </summary>
    public void StartDecrementingProgress() {
        fill.fillAmount = 0;
        Sp.readyForSuperStrike = false;
        _decrementing = true;
    }

    public void StopDecrementingProgress() {
        _decrementing = false;
    }

    public void FlashBar() {
        GetComponent<Animator>().SetTrigger("Flash");
    }
}

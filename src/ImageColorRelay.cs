/*
 * Blinks the attached Image between white and yellow, 0.2 seconds each way, while the component is
 * enabled; disabling it kills the tweens and restores white.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ImageColorRelay : MonoBehaviour
{

    private Image image;

    void OnEnable()
    {
        image = GetComponent<Image>();
        image.DOKill();
        image.color = Color.white;
        Colorize();
    }

    void OnDisable()
    {
        image.DOKill();
        image.color = Color.white;
    }


    void Colorize()
    {
        image.DOColor(Color.white, 0.2f);
        image.DOColor(Color.yellow, 0.2f).SetDelay(0.2f).OnComplete(() => Colorize());
    }
}

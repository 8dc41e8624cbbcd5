using UnityEngine;

/// <summary>
/// Enabling it shows the UI content it holds.
/// </summary>
public class UIContentController : MonoBehaviour {

    public GameObject content;

    void OnEnable() {
        content.SetActive(true);
    }
}

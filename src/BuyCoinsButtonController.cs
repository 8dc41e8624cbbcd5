using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class BuyCoinsButtonController : MonoBehaviour {

    /// <summary>
    /// Whether the button can be pressed.
    /// </summary>
    public bool Enabled {
        get { return GetComponent<Button>().interactable; }
        set { GetComponent<Button>().interactable = value; }
    }
}

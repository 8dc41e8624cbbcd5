/*
 * Toggles the assigned panel on each settings button click, after a tap sound, and lets other code
 * hide it directly.
 */
using UnityEngine;

public class SettingsButtonController : MonoBehaviour
{
    public GameObject panel;
    void Start(){
    }
    public void SettingsButtonClicked(){

        Singleton<Toolbox>.Instance.soundManager.PlayTapSound();

        if(panel.activeSelf==true){
            panel.SetActive(false);
        } else {
            panel.SetActive(true);
        }

}

    public void HideSettingsButton(){
        panel.SetActive(false);
    }


}

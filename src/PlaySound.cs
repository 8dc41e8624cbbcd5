using UnityEngine;

public class PlaySound : MonoBehaviour {

	public AudioClip sound;

	void Start () {
		
	}

	public void PlaySoundNow(){
	}
}

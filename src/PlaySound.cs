/*
 * Plays the assigned clip at this object's position only when the persisted sound setting is on.
 */
using UnityEngine;

public class PlaySound : MonoBehaviour {

	public AudioClip sound;

	void Start () {
		
	}

	public void PlaySoundNow(){
		if (Singleton<Toolbox>.Instance.statePersister.SoundEnabled)
			AudioSource.PlayClipAtPoint(sound, transform.position);
	}
}

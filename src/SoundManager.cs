/*
 * Provides one scene-persistent object that registers itself in the shared Toolbox and plays
 * InAudio sounds and music on its own GameObject. Sound playback checks the persisted sound
 * setting, and PlayMusic checks the music setting. Both read the StatePersister that Start
 * fetches. Music is faded down to 0.4 on Start and can be raised to full volume or lowered again.
 */
using UnityEngine;

public class SoundManager : MonoBehaviour {

    [HeaderAttribute("Options")]
    public bool playMusicOnStart;

    [HeaderAttribute("In-game sounds")]
    public InAudioNode shSound;
    public InAudioNode coinSound;
    public InAudioNode deathSound;
    public InAudioNode fullEnergySound;
    public InAudioNode punchSound;
    public InAudioNode emptyPunchSound;
    

    [HeaderAttribute("UI sounds")]
    public InAudioNode popupSound;
	public InAudioNode sliderSound;
	public InAudioNode buttonSound;
    public InAudioNode newBestSound;
    public InAudioNode scoreCountLoop;

    [HeaderAttribute("Music")]
    public InMusicGroup musicGroup;

    StatePersister _sm;

	void Awake ()	{
		// Survives scene loads, and Awake publishes this instance through the Toolbox so other
		// scripts can call it.
		DontDestroyOnLoad(gameObject);
		Singleton<Toolbox>.Instance.soundManager = this;
	}

    void Start () {
        // _sm is assigned only here, so the play methods need Start to have run first.
        _sm = Singleton<Toolbox>.Instance.statePersister;
        // Music always begins quiet: the volume is faded to 0.4 over 0.5 seconds before any
        // optional playback.
        MusicQuite();
        if (playMusicOnStart)
            PlayMusic();
	}

    #region Sounds

    public void PlayPunchSound() {

        if (_sm.SoundEnabled)
        {
            
            InAudio.Play(gameObject, punchSound);
        }
    }

    public void PlayEmptyPunchSound() {

        if (_sm.SoundEnabled)
        {
            InAudio.Play(gameObject, emptyPunchSound);
        }
    }

    public void PlayNewBestSound()
    {
        if (_sm.SoundEnabled)
        {
            InAudio.Play(gameObject, newBestSound);
        }
    }

    public void PlayTapSound()
    {
        if (_sm.SoundEnabled)
        {
            InAudio.Play(gameObject, buttonSound);
        } 
    }

    public void PlayCoinSound()
    {
        if (_sm.SoundEnabled)
        {
            InAudio.Play(gameObject, coinSound);
        } 
    }

    public void PlayDeathSound()
    {
        if (_sm.SoundEnabled)
        {
            InAudio.Play(gameObject, deathSound);
        } 
    }

    public void PlaySliderSound()
    {
        if (_sm.SoundEnabled)
        {
            InAudio.Play(gameObject, sliderSound);
        }
    }

    public void PlayPopupSound()
    {
        if (_sm.SoundEnabled)
        {
            InAudio.Play(gameObject, popupSound);
        }
    }

    public void PlayFullEnergySound()
    {
        if (_sm.SoundEnabled)
        {
            InAudio.Play(gameObject, fullEnergySound);
        }
    }

    public void PlayCurrentCharSuperStrikeSound()
    {
        if (_sm.SoundEnabled)
        {
            // Takes the current character's entry from the persisted character list, so
            // CurrentCharIndex must be within chars.
            InAudio.Play(gameObject, _sm.chars[_sm.CurrentCharIndex].superSound);
        }
    }

    public void PlayCurrentCharSound()
    {
        if (_sm.SoundEnabled)
        {
            InAudio.Play(gameObject, _sm.chars[_sm.CurrentCharIndex].sliderSound);
        }
    }

    public void PlaySound(InAudioNode sound)
    {
        if (_sm.SoundEnabled)
        {
            InAudio.Play(gameObject, sound);
        }
    }

    public void StartScoreCountLoop()
    {
        if (_sm.SoundEnabled)
        {
            InAudio.Play(gameObject, scoreCountLoop);
        }
    }

    public void StopScoreCountLoop()
    {

        // Stopping is not gated on the sound setting, so the loop stops even if sound was turned
        // off while it played.
        InAudio.Stop(gameObject, scoreCountLoop);
    }

    #endregion

    #region Music

    public void PlayMusic()
    {
        if (_sm.MusicEnabled)
        {
            // With no music group assigned, nothing plays.
            if (musicGroup != null)
            {
                InAudio.Music.Play(musicGroup);
            }
        }

    }

    public void MusicLoud()
    {
        // Fades to full volume over 0.5 seconds with an ease-in-out curve; MusicQuite uses the
        // same timing but targets 0.4.
        InAudio.Music.FadeVolume(musicGroup, 1f, 0.5f, InAudioLeanTween.LeanTweenType.easeInOutQuad);
    }


    public void MusicQuite()
    {
        InAudio.Music.FadeVolume(musicGroup, 0.4f, 0.5f, InAudioLeanTween.LeanTweenType.easeInOutQuad);
    }

    public void StopMusic()
    {
        InAudio.Music.Stop(musicGroup);
    }

    public void PauseMusic()
    {
           InAudio.Music.Pause(musicGroup);
    }

    public void ResumeMusic()
    {
        // Resuming calls Play on the group and does not check the music setting.
        InAudio.Music.Play(musicGroup);
    }


    #endregion


}

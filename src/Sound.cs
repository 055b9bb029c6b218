/*
 * Audio singleton that lasts across scenes: the first instance keeps itself and later copies
 * destroy themselves. Awake loads the music and sound mute flags from PlayerPrefs, applies them to
 * two AudioSources and starts looping music. The toggles flip, apply and save a flag and tell any
 * registered display. Play looks up a clip by name and plays it once. Setting onMuteMusic or
 * onMuteSound stores a callback and calls it at once with the current flag, so a UI shows the
 * right state as soon as it registers.
 */
using System;
using UnityEngine;

public class Sound : MonoBehaviour
{
    [SerializeField] private AudioSource musicSource;
    [SerializeField] private AudioSource soundSource;
    [SerializeField] private AudioClip[] clips;

    private const string musicKey = "MuteMusic";
    private const string soundKey = "MuteSound";

    private bool muteMusic;
    private bool muteSound;
    private Action<bool> muteMusicDisplay;
    private Action<bool> muteSoundDisplay;

    public static Sound instance;

    public Action<bool> onMuteMusic
    {
        set
        {
            muteMusicDisplay = value;
            muteMusicDisplay(muteMusic);
        }
    }

    public Action<bool> onMuteSound
    {
        set
        {
            muteSoundDisplay = value;
            muteSoundDisplay(muteSound);
        }
    }

    private void Awake()
    {
        // The early return skips setup, so a copy never touches the sources or PlayerPrefs.
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }

        instance = this;
        DontDestroyOnLoad(gameObject);

        muteMusic = PlayerPrefs.GetInt(musicKey, 0) == 1;
        muteSound = PlayerPrefs.GetInt(soundKey, 0) == 1;

        musicSource.loop = true;
        musicSource.mute = muteMusic;
        soundSource.mute = muteSound;
        musicSource.Play();
    }

    public void Play(string clip)
    {
        // Names must match a clip's name exactly; Array.Find yields null when none does.
        soundSource.PlayOneShot(Array.Find(clips, target => target.name == clip));
    }

    public void ToggleMusic()
    {
        muteMusic = !muteMusic;
        musicSource.mute = muteMusic;
        PlayerPrefs.SetInt(musicKey, muteMusic ? 1 : 0);

        if (muteMusicDisplay != null)
            muteMusicDisplay(muteMusic);
    }

    public void ToggleSound()
    {
        muteSound = !muteSound;
        soundSource.mute = muteSound;
        PlayerPrefs.SetInt(soundKey, muteSound ? 1 : 0);

        if (muteSoundDisplay != null)
            muteSoundDisplay(muteSound);
    }
}

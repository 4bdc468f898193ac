/*
 * Keeps one persistent sound player for the game: Awake makes the first instance the shared
 * Instance and keeps it across scene loads, Init then builds six child AudioSources, and the
 * static Play methods send each clip to one of them. Short effects use PlayOneShot so they can
 * overlap on a shared source, while the click, wand, siren and music sources each hold one
 * assigned clip. The music mute flag lives in the saved data: NextTrack and StopTrack write and
 * save it, and UpdateTrack reapplies it. Init must run before any Play or track call, because the
 * sources are null until then.
 */
using DG.Tweening;
using UnityEngine;

public class SoundManager : MonoBehaviour
{
    [SerializeField] AudioClip _click;
    [SerializeField] AudioClip _feiShow;
    [SerializeField] AudioClip _feiWand;
    [SerializeField] AudioClip _fireShow;
    [SerializeField] AudioClip _fireSiren;
    [SerializeField] AudioClip _buy;
    [SerializeField] AudioClip _buyBuildingUpgrade;
    [SerializeField] AudioClip _activateSuperAbility;
    [SerializeField] AudioClip _collect;
    [SerializeField] AudioClip _mafiaEnter;
    [SerializeField] AudioClip _award;
    [SerializeField] AudioClip _popup;
    [SerializeField] AudioClip _popup2;
    /// <summary>
    /// Music playlist; Init starts on index 0 and NextTrack wraps back to 0 after the last clip, so
    /// it needs at least one entry.
    /// </summary>
    [SerializeField] AudioClip[] _musiClips;
    [SerializeField] AudioClip[] _tapMafiaClips;
    [SerializeField] AudioClip[] _tapClips;
    int _musicIdx;
    AudioSource _audioSourceClick;
    AudioSource _otherAudioSource;
    AudioSource _wandAudioSource;
    AudioSource _fireSirenAudioSource;
    AudioSource _musicAudioSource;
    AudioSource _clipsAudioSource;
    /// <summary>
    /// Guards Init so a repeated call does not create a second set of child sources.
    /// </summary>
    bool _inited;

    public string TrackName
    {
        get { return _musiClips[_musicIdx].name; }
    }

    public static SoundManager Instance { get; private set; }

    public Storage.Data SaveData
    {
        get { return Game.Storage.SaveData; }
    }

    static void Save()
    {
        Game.Storage.Save();
    }

    void Awake()
    {
        // Any later copy destroys its own GameObject and leaves the existing Instance in place.
        if (Instance != null && Instance != this)
        {
            Destroy(this.gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(this.gameObject);
    }

    public void Init()
    {
        if (_inited)
        {
            return;
        }
        _inited = true;

        // Each source sits on its own child object, so a fade or volume change on one leaves the
        // others alone; PlayClick replays the clip assigned here.
        var sourceObject = new GameObject("Click AudioSource");
        sourceObject.transform.SetParent(transform);
        _audioSourceClick = sourceObject.AddComponent<AudioSource>();
        _audioSourceClick.bypassEffects = true;
        _audioSourceClick.loop = false;
        _audioSourceClick.mute = false;
        _audioSourceClick.playOnAwake = false;
        _audioSourceClick.clip = _click;

        sourceObject = new GameObject("Other AudioSource");
        sourceObject.transform.SetParent(transform);
        _otherAudioSource = sourceObject.AddComponent<AudioSource>();
        _otherAudioSource.bypassEffects = true;
        _otherAudioSource.loop = false;
        _otherAudioSource.mute = false;
        _otherAudioSource.playOnAwake = false;

        sourceObject = new GameObject("Wand AudioSource");
        sourceObject.transform.SetParent(transform);
        _wandAudioSource = sourceObject.AddComponent<AudioSource>();
        _wandAudioSource.bypassEffects = true;
        _wandAudioSource.loop = false;
        _wandAudioSource.mute = false;
        _wandAudioSource.playOnAwake = false;
        _wandAudioSource.clip = _feiWand;

        sourceObject = new GameObject("Siren AudioSource");
        sourceObject.transform.SetParent(transform);
        _fireSirenAudioSource = sourceObject.AddComponent<AudioSource>();
        _fireSirenAudioSource.bypassEffects = true;
        _fireSirenAudioSource.loop = true;
        _fireSirenAudioSource.mute = false;
        _fireSirenAudioSource.playOnAwake = false;
        // The siren loops but starts silent; PlayFireSiren fades it in and out.
        _fireSirenAudioSource.volume = 0;
        _fireSirenAudioSource.clip = _fireSiren;

        sourceObject = new GameObject("clips AudioSource");
        sourceObject.transform.SetParent(transform);
        _clipsAudioSource = sourceObject.AddComponent<AudioSource>();
        _clipsAudioSource.bypassEffects = true;
        _clipsAudioSource.loop = false;
        _clipsAudioSource.mute = false;
        _clipsAudioSource.playOnAwake = false;
        _clipsAudioSource.volume = 1;

        sourceObject = new GameObject("Music AudioSource");
        sourceObject.transform.SetParent(transform);
        _musicAudioSource = sourceObject.AddComponent<AudioSource>();
        _musicAudioSource.bypassEffects = true;
        _musicAudioSource.loop = true;
        _musicAudioSource.mute = false;
        _musicAudioSource.playOnAwake = false;
        _musicAudioSource.clip = _musiClips[0];

        // With music on, the track fades from 0 to 1 over 0.55 s. When muted, the clip is started
        // and paused at once, so a later UnPause from StopTrack or UpdateTrack resumes it at full
        // volume.
        if (!SaveData.IsMusicMuted)
        {
            _musicAudioSource.volume = 0;
            _musicAudioSource.Play();
            _musicAudioSource.DOFade(1, .55f);
        }
        else
        {
            _musicAudioSource.volume = 1f;
            _musicAudioSource.Play();
            _musicAudioSource.Pause();
        }
        _musicIdx = 0;
    }

    public static void PlayClick()
    {
        Instance._audioSourceClick.Play();
    }

    public static void PlayCollectClick()
    {
        Instance._otherAudioSource.PlayOneShot(Instance._collect);
    }

    public static void PlayBuyClick()
    {
        Instance._otherAudioSource.PlayOneShot(Instance._buy);
    }

    public static void PlayBuyBuildingUpgradeClick()
    {
        Instance._otherAudioSource.PlayOneShot(Instance._buyBuildingUpgrade);
    }

    public static void PlayActivateSuperAbility()
    {
        Instance._otherAudioSource.PlayOneShot(Instance._activateSuperAbility);
    }

    public static void PlayFeiShow()
    {
        Instance._audioSourceClick.PlayOneShot(Instance._feiShow);
    }

    public static void PlayFeiWand()
    {
        // Starts the wand clip after one second; calling again restarts this single source instead
        // of layering another copy.
        Instance._wandAudioSource.PlayDelayed(1f);
    }

    public static void PlayFireShow()
    {
        Instance._otherAudioSource.PlayOneShot(Instance._fireShow);
    }

    public static void PlayFireSiren(bool play)
    {
        if (play)
        {
            // Killing running tweens first stops a pending fade-out, whose OnComplete would
            // otherwise stop the siren right after it was turned back on.
            Instance._fireSirenAudioSource.DOKill();
            Instance._fireSirenAudioSource.Play();
            Instance._fireSirenAudioSource.DOFade(1f, 1f);
        }
        else
        {
            Instance._fireSirenAudioSource.DOKill();
            // After the one-second fade the volume is pinned to 0 and the source stopped, so the
            // next PlayFireSiren(true) fades in from silence.
            Instance._fireSirenAudioSource.DOFade(0, 1f).OnComplete(() =>
            {
                Instance._fireSirenAudioSource.volume = 0;
                Instance._fireSirenAudioSource.Stop();
            });
        }
    }

    public void NextTrack()
    {
        // With three clips the index goes 0, 1, 2, 0.
        _musicIdx++;
        if (_musicIdx >= _musiClips.Length)
        {
            _musicIdx = 0;
        }

        _musicAudioSource.Stop();
        _musicAudioSource.clip = _musiClips[_musicIdx];

        // Picking a track counts as turning music on, so the mute flag is cleared and saved before
        // the fade-in.
        SaveData.IsMusicMuted = false;
        Save();

        _musicAudioSource.volume = 0;
        _musicAudioSource.Play();
        _musicAudioSource.DOFade(1, .55f);
    }

    public void StopTrack()
    {
        // Works as a toggle: a playing track is paused and marked muted, anything else is unpaused
        // and marked unmuted, and the flag is saved either way.
        if (_musicAudioSource.isPlaying)
        {
            _musicAudioSource.Pause();
            SaveData.IsMusicMuted = true;
            Save();
        }
        else
        {
            _musicAudioSource.UnPause();
            SaveData.IsMusicMuted = false;
            Save();
        }
    }

    public void UpdateTrack()
    {
        // Reapplies the saved flag to the music source without saving it.
        if (SaveData.IsMusicMuted)
        {
            _musicAudioSource.Pause();
        }
        else
        {
            _musicAudioSource.UnPause();
        }
    }

    public static void PlayTap()
    {
        AudioClip clip;
        // While the Boss is active, taps draw from the mafia clip set; the int form of
        // Random.Range excludes its upper bound, so every index of the array can be picked.
        if (Game.Instance != null && Game.Instance.Boss.Active)
        {
            clip = Instance._tapMafiaClips[Random.Range(0, Instance._tapMafiaClips.Length)];
        }
        else
        {
            clip = Instance._tapClips[Random.Range(0, Instance._tapClips.Length)];
        }
        Instance._clipsAudioSource.PlayOneShot(clip);
    }

    public static void PlayMafiaEnter()
    {
        Instance._clipsAudioSource.PlayOneShot(Instance._mafiaEnter);
    }

    public static void PlayAward()
    {
        Instance._clipsAudioSource.PlayOneShot(Instance._award);
    }

    public static void PlayPopup()
    {
        Instance._clipsAudioSource.PlayOneShot(Instance._popup);
    }

    public static void PlayPopup2()
    {
        Instance._clipsAudioSource.PlayOneShot(Instance._popup2);
    }
}

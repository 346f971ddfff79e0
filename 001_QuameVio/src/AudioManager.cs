/*
 * Plays pooled sound effects and crossfaded background music from one persistent singleton
 * component. Each volume is scaled by the clip's configuration, a saved global level and an
 * optional per-channel level. Each sound effect gets an id mapped to a pooled AudioSource. A
 * one-second recycle loop returns finished sources to the AudioSourcePool and lowers the per-clip
 * playing counts that cap how many copies of a clip can run. Changing background music fades the
 * old source out over one second while the new one waits that second and then fades in. Clips
 * configured as stings duck the music to 30 percent while they play, and Update reapplies music
 * volume whenever the sting state flips.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AudioManager : MonoBehaviour {

    /// <summary>
    /// Returns the singleton, creating a new GameObject with this component when none exists yet;
    /// the added component's Awake registers itself as the instance as well.
    /// </summary>
    public static AudioManager instance {
        get {
            if(s_instance == null) {
                GameObject go = new GameObject("AudioManager");
                s_instance = go.AddComponent<AudioManager>();
            }
            return s_instance;
        }
    }

    /// <summary>
    /// Built once on first access from the serialized configurations list. Entries that are null or
    /// have no clip are skipped, and for a duplicate clip the first entry wins. Later edits to the
    /// list are not read again, though the volume overload of PlaySoundEffect adds entries here.
    /// </summary>
    public Dictionary<AudioClip, AudioClipConfiguration> audioClipConfigurations {
        get {
            if(m_audioClipConfigurations == null) {
                m_audioClipConfigurations = new Dictionary<AudioClip, AudioClipConfiguration>();

                if(configurations != null) {
                    foreach(AudioConfigPair pair in configurations) {
                        if(pair == null || pair.audioClip == null) continue;

                        if(m_audioClipConfigurations.ContainsKey(pair.audioClip)) {
                            LogIt.Warn("AudioManager", "Found duplicate audio clip configuration. Audio Clip: " + pair.audioClip.name);
                            continue;
                        }

                        m_audioClipConfigurations.Add(pair.audioClip, pair.config);
                    }
                }
            }

            return m_audioClipConfigurations;
        }
    }

    private AudioSourcePool audioSourcePool {
        get {
            if(m_audioSourcePool == null) {
                m_audioSourcePool = GetComponent<AudioSourcePool>();

                if(m_audioSourcePool == null)
                    m_audioSourcePool = gameObject.AddComponent<AudioSourcePool>();
            }

            return m_audioSourcePool;
        }
    }

    /// <summary>
    /// Read lazily from PlayerPrefs with a default of 1 and cached in the nullable field; the
    /// setter clamps to 0..1 and saves, so 1.4 is stored as 1.
    /// </summary>
    public float sfxVolume {
        get {
            if(m_sfxVolume == null)
                m_sfxVolume = PlayerPrefs.GetFloat("sfxVolume", 1.0f);

            return (float)m_sfxVolume;
        }

        private set {
            m_sfxVolume = Mathf.Clamp01(value);

            PlayerPrefs.SetFloat("sfxVolume", (float)m_sfxVolume);
        }
    }

    /// <summary>
    /// Same caching, clamping and saving as sfxVolume, under its own PlayerPrefs key.
    /// </summary>
    public float bgmVolume {
        get {
            if(m_bgmVolume == null)
                m_bgmVolume = PlayerPrefs.GetFloat("bgmVolume", 1.0f);

            return (float)m_bgmVolume;
        }

        private set {
            m_bgmVolume = Mathf.Clamp01(value);

            PlayerPrefs.SetFloat("bgmVolume", (float)m_bgmVolume);
        }
    }

    private bool stingPlaying {
        get {
            return stingsPlaying.Count > 0;
        }
    }

    private Dictionary<int, AudioSource> soundEffects {
        get {
            if(m_soundEffects == null)
                m_soundEffects = new Dictionary<int, AudioSource>();

            return m_soundEffects;
        }
    }

    private Dictionary<AudioClip, int> soundEffectsLastPlayed{
        get {
            if(s_soundEffectsLastPlayed == null)
                s_soundEffectsLastPlayed = new Dictionary<AudioClip, int>();

            return s_soundEffectsLastPlayed;
        }
    }

    /// <summary>
    /// A clip is refused only when its tracked playing count is above this value, so starts are
    /// allowed while the count is 0 through 3.
    /// </summary>
    private static int MAX_INSTANCES = 3;
    
    public AudioSource ActiveBGM {
        get {
            return activeBgm;
        }
    }
    
    private HashSet<AudioSource> stoppingBgms {
        get {
            if(m_stoppingBgms == null)
                m_stoppingBgms = new HashSet<AudioSource>();

            return m_stoppingBgms;
        }
    }

    private HashSet<AudioSource> stingsPlaying {
        get {
            if(m_stingsPlaying == null)
                m_stingsPlaying = new HashSet<AudioSource>();

            return m_stingsPlaying;
        }
    }

    public Dictionary<AudioClip, int> activePlayingSfxCount {
        get {
            if (m_activePlayingSfxCount == null)
                m_activePlayingSfxCount = new Dictionary<AudioClip, int>();

            return m_activePlayingSfxCount;
        }
    }

    /// <summary>
    /// Music volume is multiplied by this while any sting plays; for example, a config volume of
    /// 1.0 and a bgmVolume of 0.8 give 0.24 during a sting.
    /// </summary>
    private float stingVolumeMultiplier = 0.3f;

    private static AudioManager s_instance;

    [SerializeField] private List<AudioConfigPair> configurations;
    private Dictionary<AudioClip, AudioClipConfiguration> m_audioClipConfigurations;
    private AudioSourcePool m_audioSourcePool;
    private float? m_sfxVolume;
    private float? m_bgmVolume;


    /// <summary>
    /// Static, so ids keep rising for the life of the program and are not reused; refused requests
    /// return -1 instead.
    /// </summary>
    private static int idGenerator;

    private Dictionary<int, AudioSource> m_soundEffects;

    private Dictionary<AudioClip, int> s_soundEffectsLastPlayed;

    // Background music
    private AudioSource activeBgm;
    /// <summary>
    /// Handle to the running fade-in, so it can be stopped when another track starts or the music
    /// is stopped.
    /// </summary>
    private Coroutine fadeInCoroutine;
    /// <summary>
    /// True while StartBackgroundMusic is fading in. SetBackgroundMusicVolume leaves the source
    /// alone then, because the fade recomputes its target from bgmVolume every frame.
    /// </summary>
    private bool bgmTransitioningIn;
    private float activeBgmConfigVolume = 1.0f;

    private HashSet<AudioSource> m_stoppingBgms;
    private HashSet<AudioSource> m_stingsPlaying;

    private Dictionary<AudioClip, int> m_activePlayingSfxCount;



    private int GetId() {
        int id = idGenerator++;
        return id;
    }

    private bool? stingPlayingLastFrame;
    private void Update() {
        // Iterates a copy because entries are removed from stingsPlaying inside the loop, and
        // enumerating the live set while changing it would throw.
        HashSet<AudioSource> copy = new HashSet<AudioSource>(stingsPlaying);
        if (copy.Count > 0) {
            foreach (var audioSource in copy) {
                if (audioSource == null) {
                    LogIt.Error(this, "null sting");
                    continue;
                }

                // A source stays tracked only while its clip is configured as a sting and it is
                // still playing.
                if (!audioClipConfigurations.ContainsKey(audioSource.clip) || !audioClipConfigurations[audioSource.clip].isSting) {
                    stingsPlaying.Remove(audioSource);
                    continue;
                }

                if (!audioSource.isPlaying) {
                    stingsPlaying.Remove(audioSource);
                }
            }
        }


        // Reapplies music volume on the first frame (null last state) and whenever the sting state
        // changes, which adds or removes the 0.3 ducking.
        if (stingPlaying != stingPlayingLastFrame || stingPlayingLastFrame == null)
            SetBackgroundMusicVolume(bgmVolume);

        stingPlayingLastFrame = stingPlaying;
    }

    private bool oneSecondSFXPlaying;
    /// <summary>
    /// Opens a one-second gate in scaled time. Calls made inside the window return false without
    /// playing, and the gate closes even if PlaySoundEffect refuses the clip.
    /// </summary>
    public bool PlaySFXOnceWithinOneSecond(AudioClip sfx) {
        if (!oneSecondSFXPlaying) {
            oneSecondSFXPlaying = true;
            StartCoroutine(ResetOneSecondSFX(1));
            PlaySoundEffect(sfx);
            return true;
        }
        return false;
    }

    private IEnumerator ResetOneSecondSFX(float delay) {
        yield return new WaitForSeconds(delay);
        oneSecondSFXPlaying = false;
    }


    public bool PlaySoundEffect(AudioClip audioClip, out int storeId) {
        if(audioClip == null) {
            LogIt.Error(this, "AudioManager cannot play a null sound.");
            storeId = -1;
            return false;
        }

        // Clips with a configuration use it. Any other clip falls back to volume 1 without
        // looping, and that path also creates and stores a default configuration for the clip.
        if(audioClipConfigurations.ContainsKey(audioClip))
            return PlaySoundEffect(audioClip, audioClipConfigurations[audioClip], out storeId);

        LogIt.Warn("AudioManager", "Couldn't find configuration for " + audioClip.name + " AudioClip. Setting to default.");
        return PlaySoundEffect(audioClip, 1.0f, false, out storeId);
    }

    public bool PlaySoundEffect(AudioClip audioClip) {
        int id;
        return PlaySoundEffect(audioClip, out id);
    }

    public bool PlaySoundEffect(AudioClip audioClip, float volume) {
        int id;
        return PlaySoundEffect(audioClip, volume, false, out id);
    }

    /// <summary>
    /// Overwrites volume and loop on the clip's shared configuration, so later plays of this clip
    /// through the configuration path use these values too.
    /// </summary>
    public bool PlaySoundEffect(AudioClip audioClip, float volume, bool looping, out int storeId) {
        AudioClipConfiguration config;
        if(audioClipConfigurations.ContainsKey(audioClip)) {
            config = audioClipConfigurations[audioClip];
        }
        else {
            config = new AudioClipConfiguration();
            audioClipConfigurations.Add(audioClip, config);
        }

        config.volume = volume;
        config.loop = looping;

        return PlaySoundEffect(audioClip, config, out storeId);
    }

    public bool PlaySoundEffect(AudioClip audioClip, AudioClipConfiguration config, out int storeId) {

        // Allows one start per clip per rendered frame; a second request in the same frame is
        // refused with id -1.
        if (soundEffectsLastPlayed.ContainsKey(audioClip) && soundEffectsLastPlayed[audioClip] == Time.frameCount) {
            storeId = -1;
            return false;
        }

        if (activePlayingSfxCount.ContainsKey(audioClip) && activePlayingSfxCount[audioClip] > MAX_INSTANCES) {
            storeId = -1;
            return false;
        }

        if (soundEffectsLastPlayed.ContainsKey(audioClip))
            soundEffectsLastPlayed[audioClip] = Time.frameCount;
        else soundEffectsLastPlayed.Add(audioClip, Time.frameCount);

        int channel = config.channel;
        // Channels let us control groups of sfx without having to create a mixer group
        // for each category. For example, game sounds would go to channel 0, while UI sound
        // would go to channel 1. That allows us to individually adjust each category's
        // volume without having a more complicated mixer setup. 
        float channelVolume = (channelVolumes != null && channelVolumes.ContainsKey(channel)) ? channelVolumes[channel] : 1.0f;
        AudioSource audioSource = audioSourcePool.GetInstance();
        audioSource.clip = audioClip;
        // Example: a config volume of 0.8, an sfxVolume of 0.5 and a channel volume of 0.5 give
        // 0.2. A channel with no set volume counts as 1.
        audioSource.volume = config.volume * sfxVolume * channelVolume;
        audioSource.loop = config.loop;

        storeId = GetId();

        // The entry stays until a recycle pass finds the source stopped, so the id can still be
        // queried briefly after the sound ends.
        soundEffects.Add(storeId, audioSource);

        if (activePlayingSfxCount.ContainsKey(audioClip))
            activePlayingSfxCount[audioClip]++;
        else activePlayingSfxCount.Add(audioClip, 1);

        audioSource.Play();

        // A stopBgm clip fades out the current music once this effect has started.
        if (config.stopBgm) StopBackgroundMusic();

        // Update polls this set so it can duck background music while the sting plays.
        if (config.isSting) {
            stingsPlaying.Add(audioSource);
        }

        return true;
    }

    /// <summary>
    /// Only stops playback; the source and id stay registered until the next recycle pass returns
    /// them to the pool. Unknown ids are ignored.
    /// </summary>
    public void StopSoundEffect(int id) {
        if(!soundEffects.ContainsKey(id))
            return;

        AudioSource audioSource = soundEffects[id];
        audioSource.Stop();
    }

    public void SetSoundEffectsVolume(float volume) {
        sfxVolume = volume;

        RefreshSfxVolume();
    }

    /// <summary>
    /// Skips a restart when a track with the same clip name is already active, even if it is a
    /// different clip object.
    /// </summary>
    public void PlayBackgroundMusic(AudioClip audioClip) {
        if(activeBgm != null && activeBgm.clip.name == audioClip.name) return;

        PlayBackgroundMusic(audioClip, 1.0f);
    }

    public void PlayBackgroundMusic(AudioClip audioClip, float volume) {
        AudioClipConfiguration config = new AudioClipConfiguration();
        config.volume = volume;
        config.loop = true;

        PlayBackgroundMusic(audioClip, config);
    }

    private void PlayBackgroundMusic(AudioClip audioClip, AudioClipConfiguration config) {
        var tag = audioClip == null ? "null" : audioClip.name;
        LogIt.Garth(this, "Playing " + tag);

        // This guard compares the clip object itself, which matters when the volume overload is
        // called with the active clip.
        if (activeBgm != null && activeBgm.clip == audioClip) return;

        AudioSource newSource = audioSourcePool.GetInstance();
        newSource.clip = audioClip;
        newSource.loop = true;

        // With no music playing, the new track fades in at once. Otherwise the old one fades out
        // over one second while the new one waits one second before fading in.
        if(activeBgm == null) {
            fadeInCoroutine = StartCoroutine(StartBackgroundMusic(newSource, false, config));
        }
        else {
            if(fadeInCoroutine != null)
                StopCoroutine(fadeInCoroutine);

            fadeInCoroutine = StartCoroutine(StartBackgroundMusic(newSource, true, config));
            // Tracked in stoppingBgms so the recycle pass returns the old source to the pool once
            // its fade-out has stopped it.
            stoppingBgms.Add(activeBgm);
            StartCoroutine(StopBackgroundMusic(activeBgm));
        }

        activeBgm = newSource;
        // Kept so later calls to SetBackgroundMusicVolume scale by this track's configured volume.
        activeBgmConfigVolume = config == null ? 1.0f : config.volume;
    }

    public void StopBackgroundMusic() {
        if(activeBgm == null) return;

        if(fadeInCoroutine != null)
            StopCoroutine(fadeInCoroutine);

        stoppingBgms.Add(activeBgm);
        StartCoroutine(StopBackgroundMusic(activeBgm));
        // Cleared at once, so GetActiveBackgroundMusic returns null while the fade-out runs.
        activeBgm = null;
    }

    /// <summary>
    /// The passed volume becomes bgmVolume and is applied times the active track's configured
    /// volume; for example 0.5 with a config volume of 1.0 gives 0.5 before ducking.
    /// </summary>
    public void SetBackgroundMusicVolume(float volume) {
        try {
            bgmVolume = volume;

            // Volume is set by the fadeIn and fadeOut coroutine functions.
            if (!bgmTransitioningIn && activeBgm != null && activeBgm.gameObject != null) {
                // For example, a config volume of 1.0 and a bgmVolume of 0.5 give 0.15 while a
                // sting is playing.
                activeBgm.volume = activeBgmConfigVolume * bgmVolume * (stingPlaying ? stingVolumeMultiplier : 1.0f);
            }
        }
        catch (System.Exception e) {
            LogIt.Error(this, "SetBackgroundMusicVolume got exception " + e + ": " + e.Message);
        }
    }

    public bool IsSoundEffectPlaying(int id) {
        if(soundEffects.ContainsKey(id))
            return soundEffects[id].isPlaying;

        return false;
    }

    /// <summary>
    /// Keeps the first instance; any later copy destroys its own GameObject before registering.
    /// </summary>
    private void Awake() {
        if(s_instance != null) {
            Destroy(gameObject);
            return;
        }

        s_instance = this;
    }

    // Use this for initialization
    void Start() {
        // Persists across scene loads, and the recycle loop runs for the life of the object.
        DontDestroyOnLoad(gameObject);
        StartCoroutine(RecycleLoop());
    }

    /// <summary>
    /// Collects ids first and removes them afterward, because a Dictionary cannot be changed while
    /// it is enumerated. Each stopped effect lowers its clip's count and goes back to the pool.
    /// </summary>
    private void RecycleFinishedSound() {
        List<int> recycledIds = new List<int>();

        foreach(var kvp in soundEffects) {
            int id = kvp.Key;
            AudioSource source = kvp.Value;

            if(source.isPlaying) continue;

            recycledIds.Add(id);
        }

        foreach(int id in recycledIds) {
            if (activePlayingSfxCount.ContainsKey(soundEffects[id].clip))
                activePlayingSfxCount[soundEffects[id].clip]--;
            else activePlayingSfxCount.Add(soundEffects[id].clip, 0);

            audioSourcePool.Pool(soundEffects[id]);
            soundEffects.Remove(id);


        }

        List<AudioSource> recycledBgms = new List<AudioSource>();

        // Music sources leave stoppingBgms only after their fade-out coroutine has called Stop.
        foreach(AudioSource source in stoppingBgms) {
            if(source.isPlaying == false)
                recycledBgms.Add(source);
        }

        foreach(AudioSource source in recycledBgms) {
            stoppingBgms.Remove(source);
            audioSourcePool.Pool(source);
        }
    }

    private bool m_isRunning;
    private IEnumerator RecycleLoop() {
        // The flag keeps a second call from starting a parallel loop. Passes run once per second
        // of scaled time.
        if(!m_isRunning) {
            m_isRunning = true;
            while(gameObject != null) {
                yield return new WaitForSeconds(1.0f);

                RecycleFinishedSound();
            }

            m_isRunning = false;
        }
    }

    private IEnumerator StopBackgroundMusic(AudioSource audioSource) {
        float fadeDuration = 1;
        // Speed comes from the starting volume, so any level reaches zero in about one second: 0.6
        // drops by 0.6 per second. Unscaled time keeps the fade running while the game is paused.
        float speed = audioSource.volume / fadeDuration;

        while(audioSource.volume > 0) {
            yield return null;
            audioSource.volume -= speed * Time.unscaledDeltaTime;
        }

        audioSource.Stop();
    }

    private IEnumerator StartBackgroundMusic(AudioSource audioSource, bool hasDelay, AudioClipConfiguration config) {
        if (config == null) {
            LogIt.Error(this, "null config");
        }
        bgmTransitioningIn = true;
        if(hasDelay) {
            // This one-second wait matches the old track's fade-out, so the two tracks crossfade
            // in sequence. WaitForSeconds uses scaled time.
            yield return new WaitForSeconds(1);
        }

        audioSource.volume = 0;
        audioSource.Play();

        float fadeDuration = 1;
        float volume = config == null ? 1 : config.volume;
        float targetVolume = volume * bgmVolume * (stingPlaying ? stingVolumeMultiplier : 1.0f);

        // The target is recomputed each frame, so the fade follows volume changes and stings that
        // start during it. For example, a config volume of 1.0 and a bgmVolume of 0.5 rise at 0.5
        // per second and reach 0.5 in about one second. A target of 0 skips the loop.
        while(audioSource.volume < targetVolume) {
            yield return null;
            targetVolume = volume * bgmVolume * (stingPlaying ? stingVolumeMultiplier : 1.0f);
            float speed = targetVolume / fadeDuration;
            audioSource.volume += speed * Time.unscaledDeltaTime;
        }

        // Snaps to the exact target, since the last step can overshoot it.
        audioSource.volume = volume * bgmVolume * (stingPlaying ? stingVolumeMultiplier : 1.0f);
        bgmTransitioningIn = false;
    }

    private Dictionary<int, float> channelVolumes;
    /// <summary>
    /// Stores the channel's multiplier as given, without clamping, and reapplies it at once to all
    /// registered sound effects.
    /// </summary>
    public void SetChannelVolume(int channel, float volume) {

        if (channelVolumes == null)
            channelVolumes = new Dictionary<int, float>();

        if (channelVolumes.ContainsKey(channel)) {
            channelVolumes[channel] = volume;
        }
        else channelVolumes.Add(channel, volume);

        RefreshSfxVolume();
    }

    /// <summary>
    /// Recomputes each registered effect from its clip's configuration, the global sfx level and
    /// the channel level. Effects that have finished but are not yet recycled are included. Sources
    /// whose clip has no configuration keep their current volume.
    /// </summary>
    private void RefreshSfxVolume() {
        foreach (var kvp in soundEffects) {
            AudioSource audioSource = kvp.Value;
            if (audioSource == null || audioSource.clip == null) {
                LogIt.Error(this, "null audioSource or clip");
                continue;
            }

            AudioClipConfiguration clipConfig;
            if (audioClipConfigurations == null || !audioClipConfigurations.TryGetValue(audioSource.clip, out clipConfig))
                continue;

            if (clipConfig == null) continue;
            int channel = clipConfig.channel;
            float channelVolume = (channelVolumes != null && channelVolumes.ContainsKey(channel)) ? channelVolumes[channel] : 1.0f;
            audioSource.volume = clipConfig.volume * sfxVolume * channelVolume;
        }
    }

    public AudioClip GetActiveBackgroundMusic() {
        return activeBgm == null ? null : activeBgm.clip;
    }
}

/*
 * Loads three sheets of audio settings (sounds, ambient loops, music sets and a cascade table) and
 * plays them through pools of child GameObjects that each carry an AudioSource. Init reads every
 * sheet into dictionaries and starts coroutines that download ambient and music clips, while sound
 * clips are only fetched the first time they are played. Each frame, Update advances the music
 * timer, rotates tracks inside the current music set and re-applies the volume and mute settings
 * to music sources. Every category uses the same volume formula: the category volume raised to
 * VOLUME_POWER, then multiplied by the master volume and the row's own volume, with a mute flag
 * forcing its factor to 0.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Singleton sound service built on the sheet-manager base, which supplies the named sheets read in
/// Init.
/// </summary>
public class SoundManager : BaseSheetManager<SoundManager>
{
    public UnityEngine.UI.Text debugText;
    public const float FADE_TIME = 1.5f;
    /// <summary>
    /// Exponent applied to each category slider, so a slider at 0.5 gives 0.5^4 = 0.0625 of full
    /// loudness.
    /// </summary>
    public const float VOLUME_POWER = 4f;
    /// <summary>
    /// While true, UpdateDebug rebuilds the on-screen list of sound sources on every frame.
    /// </summary>
    public static bool DEBUG = true;

    /// <summary>
    /// Folder prefixes are filled in Init from the streaming assets path; the file name and
    /// PATH_EXTENSION are appended when loading.
    /// </summary>
    public static string PATH_SOUND = string.Empty;
    public static string PATH_AMBIENT = string.Empty;
    public static string PATH_MUSIC = string.Empty;
    public static string PATH_EXTENSION = ".mp3";

    /// <summary>
    /// One row of a sheet. Only some fields are filled for each category: ambient rows set path and
    /// volume, music rows add pan, delay and duration, and cascade rows set only volume and pitch.
    /// </summary>
    public class AudioData
    {
        public string path;

        public float volume;
        public float pan;
        public float delay;
        public float duration;

        public float pitch;
        /// <summary>
        /// "random" picks a pitch between pitchmin and pitchmax for each play, and "linear"
        /// (looping sounds only) ramps the pitch over pitchtime. Any other value uses pitch.
        /// </summary>
        public string pitcheffect;
        public float pitchmin;
        public float pitchmax;
        public float pitchtime;

        /// <summary>
        /// Number of numbered variants of a file whose path ends in "000"; a value of 1 or less
        /// always plays the path exactly as written.
        /// </summary>
        public int count;
    }

    /// <summary>
    /// Slider values for each category. They are raised to VOLUME_POWER wherever they are used,
    /// except masterVolume, which is applied linearly.
    /// </summary>
    public float masterVolume = 1f;
    public float soundVolume = 1f;
    public float ambientVolume = 1f;
    public float musicVolume = 1f;

    public bool masterMute;
    public bool soundMute;
    public bool ambientMute;
    public bool musicMute;

    /// <summary>
    /// Sound rows keyed by "#id"; the first row with a given id wins.
    /// </summary>
    private Dictionary<string, AudioData> _sound = new Dictionary<string, AudioData>();
    public Sheet soundSheet;

    private Dictionary<string, AudioData> _ambient = new Dictionary<string, AudioData>();
    public Sheet ambientSheet;

    /// <summary>
    /// Music sets: one id can hold several rows, and every row in the set is a candidate track for
    /// that scene.
    /// </summary>
    private Dictionary<string, HashSet<AudioData>> _music = new Dictionary<string, HashSet<AudioData>>();
    public Sheet musicSheet;

    /// <summary>
    /// Caches of downloaded clips keyed by the path from the sheet, without folder or extension.
    /// </summary>
    private Dictionary<string, AudioClip> _loadedSounds = new Dictionary<string, AudioClip>();
    private Dictionary<string, AudioClip> _loadedMusic = new Dictionary<string, AudioClip>();
    private Dictionary<string, AudioClip> _loadedAmbient = new Dictionary<string, AudioClip>();
    /// <summary>
    /// Music paths whose download has already been started, so a path shared by several sets is
    /// only fetched once.
    /// </summary>
    private HashSet<string> loading = new HashSet<string>();

    public Sheet cascadeSheet;
    /// <summary>
    /// Set at the end of Init even when an exception was caught, so a failed initialization is not
    /// retried.
    /// </summary>
    private bool _isInit;


    [Serializable]
    public struct AudioLinker
    {
        public string EventId;
        public string AudioClip;
    }

    /// <summary>
    /// The music timer must be advanced before the debug output is built; UpdateSoundSources
    /// currently does nothing.
    /// </summary>
    private void Update()
    {
        UpdateSoundSources();
        UpdateMusicSources();

        UpdateDebug();
    }

    /// <summary>
    /// Builds a text list of the names of all pooled sound sources. When a name matches a sound id,
    /// the clip path and sheet volume are added, so idle sources that still carry their last id are
    /// listed too.
    /// </summary>
    private void UpdateDebug()
    {
        if (!DEBUG)
            return;

        // The Text component is looked up on a GameObject named "SoundDebug" and cached; if no
        // such object exists, the method returns and searches again on the next frame.
        if (debugText == null)
        {
            var go = GameObject.Find("SoundDebug");
            if (go != null)
            {
                debugText = go.GetComponent<Text>();
            }
            else
            {
                return;
            }
        }

        var text = "Now playing: ";

        foreach (var source in _soundSources)
        {
            text += "\n" + source.name;

            AudioData data = null;
            if (_sound.TryGetValue(source.name, out data))
            {
                text += " clip: " + data.path + " volume: " + data.volume;
            }
        }

        debugText.text = text;
    }

    public override void Awake()
    {
        Init();
    }

    /// <summary>
    /// Must run before any play call, because the id dictionaries are only filled here. Awake calls
    /// it, and the flag makes any further call a no-op.
    /// </summary>
    public override void Init()
    {
        if (_isInit)
            return;

        try
        {
            // Ambient and music files are both read from the same Music folder.
            PATH_SOUND = Application.streamingAssetsPath + "/Audio/Sounds/";
            PATH_AMBIENT = Application.streamingAssetsPath + "/Audio/Music/";
            PATH_MUSIC = Application.streamingAssetsPath + "/Audio/Music/";
            // The base initialization has to run before the indexer can return the named sheets
            // below.
            base.Init();

            soundSheet = this["Sound"];
            ambientSheet = this["Ambient"];
            musicSheet = this["Music"];
            cascadeSheet = this["Cascade"];

            // Order matters: InitCascade blocks until the cascade file finishes downloading, and
            // the ambient and music coroutines are already started before that wait.
            InitSound();
            InitAmbient();
            InitMusic();
            InitCascade();
        }
        catch (Exception e)
        {
            Debug.LogError("SoundManager couldn't initialize " + e);
        }

        _isInit = true;
    }

    private void InitSound()
    {
        foreach (DataRow row in soundSheet.dt.Rows)
        {
            if (_sound.ContainsKey(row["#id"].ToString()))
                continue;

            try
            {
                // Blank pitch range and pitchtime cells default to 1, 1 and 0, and a blank count
                // defaults to 1. Any other conversion failure (for example a blank "#volume") is
                // logged, and the row is skipped.
                _sound.Add(row["#id"].ToString(), new AudioData
                {
                    path = Convert.ToString(row["#filepath"]),
                    volume = Convert.ToSingle(row["#volume"], CultureInfo.InvariantCulture),
                    pan = Convert.ToSingle(row["#pan"], CultureInfo.InvariantCulture),
                    delay = Convert.ToSingle(row["#delay"], CultureInfo.InvariantCulture),

                    pitch = Convert.ToSingle(row["#pitch"], CultureInfo.InvariantCulture),
                    pitcheffect = Convert.ToString(row["#pitcheffect"]),
                    pitchmin = Convert.IsDBNull(row["#pitchmin"]) ? 1f : Convert.ToSingle(row["#pitchmin"], CultureInfo.InvariantCulture),
                    pitchmax = Convert.IsDBNull(row["#pitchmax"]) ? 1f : Convert.ToSingle(row["#pitchmax"], CultureInfo.InvariantCulture),
                    pitchtime = Convert.IsDBNull(row["#pitchtime"]) ? 0f : Convert.ToSingle(row["#pitchtime"], CultureInfo.InvariantCulture),

                    count = Convert.IsDBNull(row["#count"]) ? 1 : Convert.ToInt32(row["#count"]),
                });
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message + e.StackTrace);
            }
        }
    }

    /// <summary>
    /// Unlike sounds, ambient clips are preloaded. A download coroutine is started for every
    /// distinct ambient id, even when two ids share one path.
    /// </summary>
    private void InitAmbient()
    {
        foreach (DataRow row in ambientSheet.dt.Rows)
        {
            if (_ambient.ContainsKey(row["#id"].ToString()))
                continue;

            try
            {
                _ambient.Add(row["#id"].ToString(), new AudioData
                {
                    path = Convert.ToString(row["#filepath"]),
                    volume = Convert.ToSingle(row["#volume"], CultureInfo.InvariantCulture),
                });
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message + e.StackTrace);
            }
        }

        foreach (var v in _ambient.Values)
        {
            StartCoroutine(_LoadAmbient(v.path));
        }
    }

    /// <summary>
    /// A music row that fails to convert is logged, but its id still gets an entry, which may be an
    /// empty set.
    /// </summary>
    private void InitMusic()
    {
        foreach (DataRow row in musicSheet.dt.Rows)
        {
            HashSet<AudioData> l;
            if (!_music.TryGetValue(row["#id"].ToString(), out l))
            {
                l = new HashSet<AudioData>();
                _music.Add(row["#id"].ToString(), l);
            }

            try
            {
                var data = new AudioData
                {
                    path = Convert.ToString(row["#filepath"]),
                    volume = Convert.ToSingle(row["#volume"], CultureInfo.InvariantCulture),
                    pan = Convert.ToSingle(row["#pan"], CultureInfo.InvariantCulture),
                    delay = Convert.ToSingle(row["#delay"], CultureInfo.InvariantCulture),
                    duration = Convert.ToSingle(row["#duration"], CultureInfo.InvariantCulture),
                };

                l.Add(data);
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message + e.StackTrace);
            }
        }

        foreach (var pair in _music)
        {
            foreach (var v in pair.Value)
            {
                var path = v.path;
                // The loading set stops a second coroutine from starting for the same path.
                if (loading.Contains(path))
                    continue;
                StartCoroutine(_LoadMusic(path));
                loading.Add(path);
            }
        }
    }

    public void SetMasterVolume(float val)
    {
        masterVolume = val;
    }

    public void SetSoundVolume(float val)
    {
        soundVolume = val;
    }

    public void SetAmbientVolume(float val)
    {
        ambientVolume = val;
    }

    public void SetMusicVolume(float val)
    {
        musicVolume = val;
    }

    public void SetMasterMute(bool val)
    {
        masterMute = val;
    }

    public void SetSoundMute(bool val)
    {
        soundMute = val;
    }

    public void SetAmbientMute(bool val)
    {
        ambientMute = val;
    }

    public void SetMusicMute(bool val)
    {
        musicMute = val;
    }

    public void ToggleMasterMute()
    {
        masterMute = !(masterMute);
    }

    public void ToggleSoundMute()
    {
        soundMute = !(soundMute);
    }

    public void ToggleAmbientMute()
    {
        ambientMute = !(ambientMute);
    }

    public void ToggleMusicMute()
    {
        musicMute = !(musicMute);
    }

    /// <summary>
    /// Plays a one-shot sound from a pooled source. It returns false only for an empty or unknown
    /// id. It returns true when playback started, when the path is "NoSound", or when the clip is
    /// still downloading, in which case the download coroutine starts playback later.
    /// </summary>
    public bool TryPlaySound(string id, float overridePitch = 0)
    {
        if (id == string.Empty)
            return false;

        AudioData data;
        if (!_sound.TryGetValue(id, out data))
            return false;

        string path = data.path;

        if (path == "NoSound")
            return true;

        // Variant selection: for "step000" with count 4, Random.Range(0, 4) returns 0 to 3, so a
        // roll of 2 gives "step002". Every occurrence of "000" in the path is replaced.
        if (path.EndsWith("000") && data.count > 1)
        {
            var randomSuffix = UnityEngine.Random.Range(0, data.count);
            path = path.Replace("000", randomSuffix.ToString().PadLeft(3, '0'));
        }

        // A reused source may still have a linear pitch coroutine from an earlier looping use, so
        // that coroutine is stopped before the pitch is set.
        var go = GetSoundSource();

        if (_effects.ContainsKey(go))
        {
            StopCoroutine(_effects[go]);
            _effects.Remove(go);
        }

        var source = go.GetComponent<AudioSource>();
        // Example: soundVolume 0.5, masterVolume 1 and a row volume of 0.8 give 0.0625 * 1 * 0.8 =
        // 0.05.
        source.volume = (soundMute ? 0 : Mathf.Pow(soundVolume, VOLUME_POWER))
                        * (masterMute ? 0 : masterVolume)
                        * data.volume;

        source.spatialBlend = 0;
        
        // A non-zero overridePitch takes priority over the row's pitch effect; 0 means no
        // override.
        if (overridePitch != 0)
        {
            source.pitch = overridePitch;
        }
        else
        {
            switch (data.pitcheffect)
            {
                case "random":
                    source.pitch = UnityEngine.Random.Range(data.pitchmin, data.pitchmax);
                    break;

                default: source.pitch = data.pitch; break;
            }
        }

        source.loop = false;

        go.name = id;
        // The source is named after the sound id before the clip is requested, so the debug list
        // and later lookups see the id even while the clip is still loading.
        var clip = GetSoundClip(path, source);
        if (clip == null)
            return true;

        source.clip = clip;
        source.Play();
        return true;


    }



    /// <summary>
    /// Like TryPlaySound, but the source loops and is kept out of the reuse pool until it is
    /// stopped. instanceId receives the GameObject's instance id for StopLoopingSound, and stays 0
    /// when false is returned or the path is "NoSound".
    /// </summary>
    public bool TryPlayLoopingSound(string id, out int instanceId)
    {
        instanceId = 0;

        if (id == string.Empty)
            return false;

        AudioData data;
        if (!_sound.TryGetValue(id, out data))
            return false;

        string path = data.path;

        if (path == "NoSound")
            return true;

        if (path.EndsWith("000") && data.count > 1)
        {
            var randomSuffix = UnityEngine.Random.Range(0, data.count);
            path = path.Replace("000", randomSuffix.ToString().PadLeft(3, '0'));
        }

        GameObject go = GetSoundSource();

        go.GetComponent<AudioSource>().loop = true;
        // Here the row volume is read through the sheet indexer and Utils.ToFloat instead of
        // data.volume.
        go.GetComponent<AudioSource>().volume = (soundMute ? 0 : Mathf.Pow(soundVolume, VOLUME_POWER)) * (masterMute ? 0 : masterVolume) * Utils.ToFloat(soundSheet[id]["#volume"]);
        go.GetComponent<AudioSource>().spatialBlend = 0;

        if (_effects.ContainsKey(go))
        {
            StopCoroutine(_effects[go]);
            _effects.Remove(go);
        }

        switch (data.pitcheffect)
        {
            case "random":
                go.GetComponent<AudioSource>().pitch = UnityEngine.Random.Range(data.pitchmin, data.pitchmax);
                break;

            case "linear":
                // The coroutine is stored under the GameObject so it can be stopped when the
                // source is reused.
                _effects.Add(go, StartCoroutine(PitchLinear(go.GetComponent<AudioSource>(), data.pitchmin, data.pitchmax, data.pitchtime)));
                break;

            default: go.GetComponent<AudioSource>().pitch = data.pitch; break;
        }

        go.name = id;
        instanceId = go.GetInstanceID();

        // The source is registered as looping before the clip lookup, so a clip that is still
        // downloading cannot be given out to another play call in the meantime.
        _loopingSources.Add(go);
        // When the clip is already cached, it starts after data.delay. On a first play, the
        // download coroutine starts it with Play and no delay.
        AudioClip clip = GetSoundClip(path, go.GetComponent<AudioSource>(), true);
        if (clip == null)
        {
            Debug.LogWarning("Clip: " + path + " null");
            return true;
        }

        go.GetComponent<AudioSource>().clip = clip;
        go.GetComponent<AudioSource>().PlayDelayed(data.delay);

        return true;
    }

    /// <summary>
    /// Stops and releases only the first looping source with this instance id; an unknown id does
    /// nothing.
    /// </summary>
    public void StopLoopingSound(int instanceId)
    {
        var source = _loopingSources.Where(o => o.GetInstanceID() == instanceId).FirstOrDefault();
        if (source == null)
            return;

        _loopingSources.Remove(source);
        source.GetComponent<AudioSource>().Stop();
    }

    /// <summary>
    /// Matches by GameObject name, which is the sound id, so when several loops share an id only
    /// the first one found is stopped.
    /// </summary>
    public void StopLoopingSound(string name)
    {
        var source = _loopingSources.Where(o => o.name == name).FirstOrDefault();
        if (source == null)
            return;

        _loopingSources.Remove(source);
        source.GetComponent<AudioSource>().Stop();
    }

    public void StopAllLoopingSounds()
    {
        foreach(var source in _loopingSources)
        {
            source.GetComponent<AudioSource>().Stop();
        }

        _loopingSources.Clear();
    }

    /// <summary>
    /// True only if a looping source named id is actually playing; a source still waiting for its
    /// clip counts as not playing.
    /// </summary>
    public bool IsLoopingSoundPlaying(string id)
    {
        foreach (var source in _loopingSources)
        {
            if (source.name != id)
                continue;
            var s = source.GetComponent<AudioSource>();

            if (s.isPlaying)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Linear pitch coroutines keyed by the source GameObject they drive.
    /// </summary>
    private Dictionary<GameObject, Coroutine> _effects = new Dictionary<GameObject, Coroutine>();

    /// <summary>
    /// Raises the pitch from pitchMin toward pitchMax over time seconds of scaled time, then leaves
    /// it at the last value reached. Example: min 1, max 2 and time 4 give a pitch of 1.25 at t =
    /// 1. If time is 0 or less, the loop body never runs and the pitch is not changed.
    /// </summary>
    private IEnumerator PitchLinear(AudioSource source, float pitchMin, float pitchMax, float time)
    {
        float pitchRange = pitchMax - pitchMin;

        for (float t = 0; t < time; t += Time.deltaTime)
        {
            source.pitch = pitchMin + pitchRange * t / time;

            yield return null;
        }
    }

    /// <summary>
    /// One-shot and looping sources come from the same pool; _loopingSources marks which members
    /// are reserved for loops.
    /// </summary>
    private List<GameObject> _soundSources = new List<GameObject>();
    private List<GameObject> _loopingSources = new List<GameObject>();

    /// <summary>
    /// Returns the first pooled source that is neither playing nor held by a loop; otherwise it
    /// creates a new child source that survives scene loads. This pool only grows.
    /// </summary>
    private GameObject GetSoundSource()
    {
        foreach (var go in _soundSources)
        {
            if (!go.GetComponent<AudioSource>().isPlaying && !_loopingSources.Contains(go))
            {
                return go;
            }
        }

        var source = new GameObject("Sound Source");
        DontDestroyOnLoad(source);

        source.transform.SetParent(transform);
        source.AddComponent<AudioSource>();

        _soundSources.Add(source);
        return source;
    }

    private void UpdateSoundSources()
    {
    }


    /// <summary>
    /// Logical "selected" flag for ambient and music sources, separate from AudioSource.isPlaying,
    /// because inactive music tracks keep playing at volume 0.
    /// </summary>
    public class MusicSource : MonoBehaviour
    {
        public bool isPlaying;
    }

    /// <summary>
    /// Id of the music set most recently passed to PlayMusic; PlayMusic only rebuilds the sources
    /// when this changes.
    /// </summary>
    private string _musicCurrentScene = string.Empty;
    /// <summary>
    /// Seconds before ChangeMusic runs, taken from the chosen track's duration and counted down in
    /// real time by UpdateMusicSources.
    /// </summary>
    private float _musicMaxTimer;
    private float _musicInternalTimer;
    private List<GameObject> _ambientSources = new List<GameObject>();
    private List<GameObject> _musicSources = new List<GameObject>();
    private List<GameObject> _currentMusicSources;
    /// <summary>
    /// Sources already taken during one PlayMusic rebuild. Their logical flag is still false, so
    /// without this list GetMusicSource would hand the same source out twice.
    /// </summary>
    private List<GameObject> _reservedMusicSources = new List<GameObject>();


    /// <summary>
    /// Cross-fades to the ambient loop for id over FADE_TIME. If that id is already the selected
    /// ambient, the call does nothing. An unknown id, or any other exception, is logged as a
    /// warning.
    /// </summary>
    public void PlayAmbient(string id)
    {
        try
        {
            var data = _ambient[id];
            foreach (var go in _ambientSources)
            {
                var source0 = go.GetComponent<MusicSource>();

                if (go.name == id && source0.isPlaying)
                    return;

                if (source0.isPlaying)
                {
                    // When the fade-out finishes, iTween calls DisposeAmbientSource, which only
                    // clears the flag; the GameObject stays in the pool.
                    iTween.AudioTo(go, iTween.Hash("volume", 0f, "time", FADE_TIME, "oncomplete", "DisposeAmbientSource", "oncompletetarget", gameObject, "oncompleteparams", go));
                }
            }

            // An ambient source whose fade-out is still running is still playing, so a separate
            // source is returned for the new loop.
            var go2 = GetAmbientSource();
            go2.name = id;

            var source = go2.GetComponent<AudioSource>();
            // The clip may be null if its preload has not finished; the source then stays silent,
            // because _LoadAmbient does not attach clips to sources.
            source.clip = GetAmbientClip(data.path);
            source.Play();
            source.loop = true;
            source.volume = 0;

            var musicSource = go2.GetComponent<MusicSource>();
            musicSource.isPlaying = true;

            // Starts from volume 0 and fades up to the target volume, so the new loop fades in
            // while the old one fades out.
            iTween.AudioTo(go2, iTween.Hash("volume", (ambientMute ? 0 : Mathf.Pow(ambientVolume, VOLUME_POWER)) * (masterMute ? 0 : masterVolume) * data.volume, "time", FADE_TIME));
        }
        catch
        {
            Debug.LogWarning("Something went wrong when trying to play ambient of id: '" + id + "'");
        }
    }

    /// <summary>
    /// Looks up an already downloaded ambient clip by its sheet path; a missing key is logged and
    /// returns null.
    /// </summary>
    public AudioClip GetAmbientClip(string id)
    {
        try
        {
            return _loadedAmbient[id];
        }
        catch (Exception e)
        {
            Debug.LogWarning("GetAmbientClip exception for: '" + id + "': " + e.Message);
            return null;
        }
    }

    public void DisposeAmbientSource(GameObject obj)
    {
        obj.GetComponent<MusicSource>().isPlaying = false;
    }

    /// <summary>
    /// Reuses the first ambient source whose AudioSource is not playing; otherwise it creates one
    /// with both AudioSource and MusicSource.
    /// </summary>
    private GameObject GetAmbientSource()
    {
        foreach (var go in _ambientSources)
        {
            if (!go.GetComponent<AudioSource>().isPlaying)
            {
                return go;
            }
        }

        var source = new GameObject("Ambient Source");
        DontDestroyOnLoad(source);

        source.transform.SetParent(transform);
        source.AddComponent<AudioSource>();
        source.AddComponent<MusicSource>();

        _ambientSources.Add(source);
        return source;
    }

    private void UpdateAmbientSources()
    {
        foreach (var source in _ambientSources)
        {
            source.GetComponent<AudioSource>().spatialBlend = 0;
            source.GetComponent<AudioSource>().pitch = 1;
        }
    }

    /// <summary>
    /// Switches to the music set named track. On a new set, every distinct path in it gets a
    /// looping source started at volume 0, reusing the currently selected source if its path
    /// belongs to the set. A random entry of the set is then faded in and marked selected, and the
    /// previous track is faded out. If the same set is requested again, it simply picks a new
    /// random track from the existing sources. Throws if track has no entry in _music.
    /// </summary>
    public void PlayMusic(string track)
    {
        #region SHUFFLE

        // The last source flagged as playing counts as the current track.
        GameObject currentAudioPlayer = null;

        foreach (var go in _musicSources)
        {
            if (go.GetComponent<MusicSource>().isPlaying)
            {
                currentAudioPlayer = go;
            }
        }

        if (_musicCurrentScene != track)
        {
            _musicCurrentScene = track;

            _currentMusicSources = new List<GameObject>();

            HashSet<string> added = new HashSet<string>();
            // Keeping the current player when its path belongs to the new set lets that track
            // continue without restarting.
            if (currentAudioPlayer)
            {
                if (_music[_musicCurrentScene].Select(n => n.path).Contains(currentAudioPlayer.name))
                {
                    added.Add(currentAudioPlayer.name);
                    _currentMusicSources.Add(currentAudioPlayer);
                }
            }

            foreach (var clip in _music[_musicCurrentScene])
            {
                if (added.Contains(clip.path)) 
                    continue;
                added.Add(clip.path);
                var go2 = GetMusicSource();
                // Reserving is needed because these sources only get their logical flag later,
                // below.
                ReserveMusicSource(go2);
                go2.name = clip.path;

                var source = go2.GetComponent<AudioSource>();

                _currentMusicSources.Add(go2);

                source.clip = GetMusicClip(clip.path);
                source.Play();
                // Volume 0 keeps all candidate tracks running in sync; selection later only
                // changes volume.
                source.volume = 0;
            }

            // Reservations only matter during this loop, so they are cleared afterwards.
            ClearReservedMusicSources();
        }



        // The index is drawn over the set's rows, so a path listed twice in the set is twice as
        // likely to be picked.
        int index = UnityEngine.Random.Range(0, (_music[_musicCurrentScene]).Count);

        var musicToPlay = (_music[_musicCurrentScene]).ToArray()[index];
        Debug.Log("Now playing "+ musicToPlay.path);

        // When the random pick is already playing, the other flags are cleared and the method
        // returns without resetting the timer.
        if (currentAudioPlayer && musicToPlay.path == currentAudioPlayer.name)
        {
            foreach (var go2 in _musicSources)
            {
                if (go2 != currentAudioPlayer)
                    go2.GetComponent<MusicSource>().isPlaying = false;
            }

            return;
        }

        var musicGo = _currentMusicSources.First(src => src.name == musicToPlay.path);

        // A row duration of 0 makes UpdateMusicSources call ChangeMusic on the next frame.
        _musicMaxTimer = musicToPlay.duration;
        musicGo.GetComponent<MusicSource>().isPlaying = true;
        iTween.Stop(musicGo);
        // This fade-in ignores masterVolume and musicMute. Once the tween component is gone,
        // UpdateMusicSources applies both again.
        iTween.AudioTo(musicGo, iTween.Hash("volume", Mathf.Pow(musicVolume, VOLUME_POWER), "time", FADE_TIME,
            "ignoretimescale", true));

        foreach (var go2 in _musicSources)
        {
            if (go2 != musicGo)
            {
                go2.GetComponent<MusicSource>().isPlaying = false;
            }
        }

        if (currentAudioPlayer != null)
        {
            // A previous track that belongs to the new set only fades to silence and keeps
            // playing. A track from another set is removed and destroyed after its fade through
            // DisposeMusicSource.
            if (_currentMusicSources.Contains(currentAudioPlayer))
                iTween.AudioTo(currentAudioPlayer, iTween.Hash("volume", 0f, "time", FADE_TIME, "ignoretimescale", true));
            else
                iTween.AudioTo(currentAudioPlayer, iTween.Hash("volume", 0f, "time", FADE_TIME, "oncomplete", "DisposeMusicSource", "oncompletetarget", gameObject, "oncompleteparams", currentAudioPlayer, "ignoretimescale", true));
        }

        #endregion

        _musicInternalTimer = _musicMaxTimer;
    }

    /// <summary>
    /// Called when the timer runs out. It fades out the selected track and fades in a randomly
    /// chosen other source from the current set, keeping the remaining timer unchanged.
    /// </summary>
    private void ChangeMusic()
    {
        if (!_music.ContainsKey(_musicCurrentScene))
            return;

        // A set with a single entry has nothing to rotate to.
        if (_music[_musicCurrentScene].Count == 1)
            return;

        GameObject currentAudioPlayer = null;

        foreach (var go in _musicSources)
        {
            if (go.GetComponent<MusicSource>().isPlaying)
            {
                currentAudioPlayer = go;
            }
        }

        if (currentAudioPlayer != null)
        {
            iTween.AudioTo(currentAudioPlayer, 0, 1, FADE_TIME);
            currentAudioPlayer.GetComponent<MusicSource>().isPlaying = false;

            // The current source is removed for the moment, so the random choice below cannot pick
            // it, and it is added back afterwards at the end of the list.
            _musicSources.Remove(currentAudioPlayer);
            var musicSources = _musicSources.Where(_currentMusicSources.Contains).ToArray();
            var fadeOut = musicSources[UnityEngine.Random.Range(0, musicSources.Length)];
            _musicSources.Add(currentAudioPlayer);

            // Overload taking volume, pitch and time: fades the chosen track up over FADE_TIME
            // with pitch 1.
            iTween.AudioTo(fadeOut, Mathf.Pow(musicVolume, VOLUME_POWER), 1, FADE_TIME);
            fadeOut.GetComponent<MusicSource>().isPlaying = true;
        }
    }

    /// <summary>
    /// Reuses a source that is not selected and not reserved; otherwise it creates a looping child
    /// source. Reused sources keep their old clip until PlayMusic assigns a new one.
    /// </summary>
    private GameObject GetMusicSource()
    {
        foreach (var go in _musicSources)
        {
            if (!go.GetComponent<MusicSource>().isPlaying && !_reservedMusicSources.Contains(go))
            {
                return go;
            }
        }

        var source = new GameObject("Music Source");
        DontDestroyOnLoad(source);

        var audioSource = source.AddComponent<AudioSource>();

        source.transform.SetParent(transform);
        source.AddComponent<MusicSource>();

        audioSource.loop = true;

        _musicSources.Add(source);
        return source;
    }

    private void ReserveMusicSource(GameObject go)
    {
        _reservedMusicSources.Add(go);
    }

    private void ClearReservedMusicSources()
    {
        _reservedMusicSources.Clear();
    }

    /// <summary>
    /// Counts down in unscaled time, so music keeps rotating while the game is paused by timeScale.
    /// </summary>
    private void UpdateMusicSources()
    {
        _musicInternalTimer -= Time.unscaledDeltaTime;
        if (_musicInternalTimer <= 0)
        {
            _musicInternalTimer = _musicMaxTimer;
            ChangeMusic();
        }

        foreach (var source in _musicSources)
        {
            // Sources with an active iTween are skipped so the fade is not overwritten;
            // afterwards, the selected flag decides between full music volume and 0.
            if (!source.GetComponent<iTween>())
                source.GetComponent<AudioSource>().volume = (source.GetComponent<MusicSource>().isPlaying && !musicMute ? Mathf.Pow(musicVolume, VOLUME_POWER) : 0) * (masterMute ? 0 : masterVolume);

            source.GetComponent<AudioSource>().spatialBlend = 0;
            source.GetComponent<AudioSource>().pitch = 1;
        }
    }

    /// <summary>
    /// Callback for fade-outs of tracks outside the current set: removes the source from the pool
    /// before destroying it.
    /// </summary>
    private void DisposeMusicSource(GameObject source)
    {
        _musicSources.Remove(source);
        Destroy(source);
    }


    private AudioClip _cascadeClip;

    /// <summary>
    /// Cascade rows keyed by integer id. PlayCascade looks up an entry by key, not by position.
    /// </summary>
    private SortedDictionary<int, AudioData> _cascade = new SortedDictionary<int, AudioData>();

    /// <summary>
    /// Reads the cascade rows, keeping the first row for each id, then loads one shared clip that
    /// every cascade step plays at its own pitch and volume.
    /// </summary>
    private void InitCascade()
    {
        foreach (DataRow row in cascadeSheet.dt.Rows)
        {
            if (_cascade.ContainsKey(Utils.ToInt(row["#id"].ToString())))
                continue;

            var d = new AudioData
            {
                volume = Convert.ToSingle(row["#volume"], CultureInfo.InvariantCulture),
                pitch = Convert.ToSingle(row["#pitch"], CultureInfo.InvariantCulture)
            };

            _cascade.Add(Utils.ToInt(row["#id"].ToString()), d);
        }
        var www = new WWW(PATH_SOUND + "cascade" + PATH_EXTENSION);

        while(!www.isDone)
        {
            // nothing to do really, just a hack to wait for the file to download
        }
        // The clip is decoded in full, not streamed, which differs from the streamed music and
        // ambient clips.
        _cascadeClip = www.GetAudioClip(false, false, AudioType.MPEG);
    }

    /// <summary>
    /// Steps above the last index are clamped to Count - 1. This only hits an existing key when the
    /// ids run 0, 1, 2 and so on without gaps; for example, with ids 0 to 4, step 7 plays entry 4.
    /// </summary>
    public void PlayCascade(int step)
    {
        if (step >= _cascade.Count)
        {
            step = _cascade.Count - 1;
        }

        var go = GetSoundSource();
        go.name = "Cascade_" + step;

        AudioSource source = go.GetComponent<AudioSource>();
        source.pitch = _cascade[step].pitch;
        source.loop = false;
        source.volume = _cascade[step].volume * (soundMute ? 0 : Mathf.Pow(soundVolume, VOLUME_POWER)) * (masterMute ? 0 : masterVolume);
        source.clip = _cascadeClip;

        source.Play();
    }

    /// <summary>
    /// Returns a cached clip, or null after starting a download. The download coroutine then plays
    /// the clip on source itself, so callers treat null as "playback will begin later".
    /// </summary>
    private AudioClip GetSoundClip(string path, AudioSource source = null, bool isLooping = false)
    {
        AudioClip retVal = null;

        if (!_loadedSounds.TryGetValue(path, out retVal))
        {
            StartCoroutine(_LoadSound(path, source, isLooping));
            return null;
        }
        else
        {
            if (retVal != null) return retVal;
            return null;
        }
    }

    /// <summary>
    /// Fetches one sound file, caches it under its path unless it is already cached, and then plays
    /// it on the requesting source with the requested loop setting.
    /// </summary>
    private IEnumerator _LoadSound(string path, AudioSource source, bool isLooping)
    {
        var www = new WWW(PATH_SOUND + path + PATH_EXTENSION);
        yield return www;

        AudioClip clip = null;
        clip = www.GetAudioClip(false, false, AudioType.MPEG);

        clip.name = path;

        if (clip != null && !_loadedSounds.ContainsKey(path))
        {
            _loadedSounds.Add(path, clip);
        }

        // The source is taken over here even if it was reused for another sound while the download
        // was running.
        source.clip = clip;
        source.loop = isLooping;
        source.Play();
    }




    /// <summary>
    /// Downloads one music file as a streamed clip. Sources created by PlayMusic before the
    /// download finished have no clip yet, so they are matched by name here and started.
    /// </summary>
    private IEnumerator _LoadMusic(string path)
    {
        var www = new WWW(PATH_MUSIC + path + PATH_EXTENSION);
        yield return www;

        AudioClip clip = null;
        clip = www.GetAudioClip(false, true, AudioType.MPEG);

        clip.name = path;

        if (clip != null && !_loadedMusic.ContainsKey(path))
        {
            _loadedMusic.Add(path, clip);
        }

        foreach (var go in _musicSources)
        {
            var musicAudio = go.GetComponent<AudioSource>();
            if (go.name == path && musicAudio.clip == null)
            {
                musicAudio.clip = clip;
                musicAudio.Play();
            }
        }
    }

    /// <summary>
    /// Downloads one ambient file into the cache only; PlayAmbient must be called after the
    /// download completes to hear it.
    /// </summary>
    private IEnumerator _LoadAmbient(string path)
    {
        var www = new WWW(PATH_AMBIENT + path + PATH_EXTENSION);
        yield return www;

        AudioClip clip = null;
        clip = www.GetAudioClip(false, true, AudioType.MPEG);

        clip.name = path;

        if (clip != null && !_loadedAmbient.ContainsKey(path))
        {
            _loadedAmbient.Add(path, clip);
        }
    }

    /// <summary>
    /// Returns null when the music download for path has not finished yet; _LoadMusic fills in the
    /// clip later.
    /// </summary>
    private AudioClip GetMusicClip(string path)
    {
        AudioClip clip;
        if (_loadedMusic.TryGetValue(path, out clip))
        {
            return clip;
        }

        return null;
    }
}

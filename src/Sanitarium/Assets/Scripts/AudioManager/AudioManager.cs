/*
 * Plays three kinds of sound from clips loaded through Resources. FX are one-shot or looped
 * sounds, each on its own short-lived AudioSource object. Ambient and music tracks are looping
 * FadeableSource objects that fade in and out. Per-clip volume, pan and type come from a
 * spreadsheet that Awake reads through Load. Group and main volume and mute settings are pushed
 * into live sources when they change, and new sources pick them up when created. Each Update
 * clears out finished FX sources, advances ambient and music fades, drops sources a fade-out has
 * unloaded, and recounts clip memory for the optional OnGUI debug panel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class AudioManager : Singleton<AudioManager>
{
    /// <summary>
    /// Resources folder paths that clip names are appended to; the FX path is also the prefix for
    /// numbered variants such as name01 and name02.
    /// </summary>
    public const string PATH_MUSIC   = "game/assets/common/audio/music";
    public const string PATH_AMBIENT = "game/assets/common/audio/ambient";
    public const string PATH_FX      = "game/assets/common/audio/fx";

    /// <summary>
    /// Toggles the OnGUI info panel; DebugLogVisible below toggles a Debug.Log line for each play
    /// and stop.
    /// </summary>
    public bool DebugInfoVisible = false;
    public bool DebugLogVisible = false;
    /// <summary>
    /// One-pixel background for the debug panel, created in Awake.
    /// </summary>
    private Texture2D _dbgBg = null;

    /// <summary>
    /// Group and master volumes are stored apart from the mute flags, so unmuting restores the
    /// earlier level; a muted group contributes 0 to live sources instead of its stored value.
    /// </summary>
    private float _volMusic = 0.6f;
    private float _volAmbient = 1f;
    private float _volFX = 1f;
    private float _volMain = 1f;

    private bool _muteMusic = false;
    private bool _muteAmbient = false;
    private bool _muteFX = false;
    private bool _muteMain = false;

    /// <summary>
    /// Runtime memory of loaded clips per group, recalculated every frame by UpdateMemoryInfo and
    /// shown only in the debug panel.
    /// </summary>
    private int _bytesFX = 0;
    private int _bytesAmbient = 0;
    private int _bytesMusic = 0;

    /// <summary>
    /// Spreadsheet resource read by Load, with rows of ID, volume in percent, pan and type.
    /// </summary>
    private string _source = "Sheets/audioManager";
    /// <summary>
    /// Per-ID settings from the spreadsheet; FX, ambient and music code all look up this one table
    /// by clip name.
    /// </summary>
    private Dictionary<string, AudioData> _data = new Dictionary<string, AudioData>();

    /// <summary>
    /// Live FX objects, each with one AudioSource; each is destroyed by the next Update once its
    /// source stops playing.
    /// </summary>
    private List<GameObject> _sourcesFX = new List<GameObject>();
    /// <summary>
    /// Cache of loaded FX clips per requested name; a list with several entries holds numbered
    /// variants, and one of them is picked at random.
    /// </summary>
    private Dictionary<string, List<AudioClip>> _clipsFX = new Dictionary<string, List<AudioClip>>();

    /// <summary>
    /// Looping sources keyed by clip name; an entry stays while it fades out and is dropped once
    /// ReadyToRemove turns true.
    /// </summary>
    private Dictionary<string, FadeableSource> _sourcesAmbient = new Dictionary<string, FadeableSource>();
    private Dictionary<string, FadeableSource> _sourcesMusic = new Dictionary<string, FadeableSource>();


    /// <summary>
    /// Wraps one looping AudioSource whose heard volume is Volume times the clip, group and main
    /// factors, with a linear fade driven from outside by UpdateFade and an optional unload when
    /// the fade ends.
    /// </summary>
    private class FadeableSource
    {
        public GameObject Obj = null;

        private float _volClip = 1f;
        private float _volGroup = 1f;
        private float _volMain = 1f;

        private float _fadeVolStart = 0f;
        private float _fadeVolEnd = 0f;
        private float _fadeTimeStart = 0f;
        private float _fadeTimeEnd = 0f;

        private float _volume = 1f;
        private bool _removeAfterFade = false;

        /// <summary>
        /// If the clip fails to load, Obj stays null and removal is flagged, so ReadyToRemove is
        /// true at once; SetAmbient and SetMusic check that to detect the failure.
        /// </summary>
        public FadeableSource(string path, float volClip = 1f, float volGroup = 1f, float volMain = 1f)
        {
            VolClip = volClip;
            VolGroup = volGroup;
            VolMain = volMain;

            AudioClip audioClip = Resources.Load<AudioClip>(path);

            /* AudioClip could not be loaded! */
            if (audioClip == null) {

                _removeAfterFade = true;

            /* Otherwise, all is good. Let's setup an AudioSource. */
            } else {

                /* Create the AudioSource and its GameObject. */
                Obj = new GameObject("Fadeable Audio Source [" + Path.GetFileNameWithoutExtension(path) + "]");
                // Kept across scene loads; the object lives until Unload destroys it.
                UnityEngine.Object.DontDestroyOnLoad(Obj);
                Obj.AddComponent<AudioSource>();

                /***************
                 * AudioSource *
                 ***************/

                AudioSource audioSource = Obj.GetComponent<AudioSource>();

                /* AudioClip to store in the AudioSource. */
                audioSource.clip = audioClip;

                /* Start silent, the source is faded in afterwards. */
                Volume = 0f;

                /* No panning. */
                audioSource.panStereo = 0f;

                /* This ensures the audio is a 2D sound. */
                audioSource.spatialBlend = 0f;

                /* Standard pitch. */
                audioSource.pitch = 1f;

                /* All sources are set to loop, and when we need fade-out. */
                audioSource.loop = true;

                /* Start the audio source. */
                audioSource.Play();
            }
        }

        /// <summary>
        /// Volume of the clip.
        /// </summary>
        public float VolClip
        {
            get { return _volClip; }
            set { _volClip = value; UpdateClipVol(); }
        }

        /// <summary>
        /// Volume of the clip's group (ambient/music).
        /// </summary>
        public float VolGroup
        {
            get { return _volGroup; }
            set { _volGroup = value; UpdateClipVol(); }
        }

        /// <summary>
        /// Volume of the master group.
        /// </summary>
        public float VolMain
        {
            get { return _volMain; }
            set { _volMain = value; UpdateClipVol(); }
        }

        /// <summary>
        /// Actual volume of the clip, disregarding the clip's, group's, and main volumes.
        /// </summary>
        public float Volume
        {
            get { return _volume; }
            set { _volume = value; UpdateClipVol(); }
        }

        public bool IsFading
        {
            get
            {
                // True only during a timed fade; after a fade ends, or after an instant change,
                // both times are 0, so it reads false afterwards.
                return _fadeTimeStart <= Time.time && Time.time <= _fadeTimeEnd;
            }
        }

        public bool ReadyToRemove
        {
            // Both are needed: a source fading out still has its object, and a source never asked
            // to go has no flag.
            get { return Obj == null && _removeAfterFade; }
        }

        /// <summary>
        /// Example: clip 0.8, group 0.6, main 1 gives 0.48; with Volume at 0.5 midway through a
        /// fade, the AudioSource plays at 0.24.
        /// </summary>
        public float VolMultiplier { get { return _volClip * _volGroup * _volMain; } }

        private void UpdateClipVol()
        {
            // Obj is null after a failed load or an unload, and the setters still run then, so the
            // update is skipped instead of reading a missing component.
            if (Obj != null)
            {
                AudioSource source = Obj.GetComponent<AudioSource>();
                source.volume = _volume * VolMultiplier;
            }
        }
        
        /// <summary>
        /// Targets a Volume reached linearly over time seconds, starting from the current Volume,
        /// so a fade can reverse partway through.
        /// </summary>
        public void StartFade(float volume, float time)
        {
            if (Obj == null) {
                return;
            }

            // Any new fade cancels a pending removal; that is how SetAmbient and SetMusic revive a
            // fading-out track, and why Remove sets the flag again after calling this.
            _removeAfterFade = false;

            if (time > 0f) {
                _fadeVolStart = Volume;
                _fadeVolEnd = volume;
                _fadeTimeStart = Time.time;
                _fadeTimeEnd = _fadeTimeStart + time;
            } else {
                Volume = volume;
                _fadeVolStart = 0f;
                _fadeVolEnd = 0f;
                _fadeTimeStart = 0f;
                _fadeTimeEnd = 0f;
            }
        }

        /// <summary>
        /// Without a fade the clip is unloaded and Obj cleared at once; with one, the source fades
        /// to 0 and UpdateFade unloads it when the fade ends.
        /// </summary>
        public void Remove(float fadeTime = 0f)
        {
            if (Obj == null) {
                return;
            }

            if (fadeTime > 0f) {
                StartFade(0, fadeTime);
                // Must come after StartFade, which clears this flag.
                _removeAfterFade = true;
            } else {
                _removeAfterFade = true;
                Unload();
            }
        }

        public void UpdateFade()
        {
            // An unset fade has start and end both 0; returning here also avoids dividing by zero
            // below.
            if (Obj == null || _fadeTimeEnd <= _fadeTimeStart) {
                return;
            }

            // Fraction of the fade that has elapsed. Example: a fade from 0 to 1 over 2 seconds,
            // checked 0.5 seconds in, gives a = 0.25 and Volume 0.25.
            float a = (Time.time - _fadeTimeStart) / (_fadeTimeEnd - _fadeTimeStart);
            if (a <= 0f) {

                Volume = _fadeVolStart;
                
            } else if (a >= 1f) {

                // Snaps to the target and clears the window, so later calls return early.
                Volume = _fadeVolEnd;
                _fadeVolStart = 0f;
                _fadeVolEnd = 0f;
                _fadeTimeStart = 0f;
                _fadeTimeEnd = 0f;

                if (_removeAfterFade) {
                    Unload();
                }
                
            } else {

                Volume = (1f - a) * _fadeVolStart + a * _fadeVolEnd;

            }
        }

        private void Unload()
        {
            // The clip is taken off the source before it is unloaded, then the object is
            // destroyed; a null Obj plus the removal flag makes ReadyToRemove true.
            AudioClip audioClip = Obj.GetComponent<AudioSource>().clip;
            Obj.GetComponent<AudioSource>().clip = null;
            Resources.UnloadAsset(audioClip);
            UnityEngine.Object.Destroy(Obj);
            Obj = null;
        }

    };

    //--------------------------------------------------------------------------

    public class AudioData
    {
        /// <summary>
        /// Volume is a factor from the spreadsheet percentage times 0.01, Pan is read only when
        /// playing FX, and Type matters only as fx_looped, compared in any letter case.
        /// </summary>
        public float Volume;
        public float Pan;
        public string Type;
    };

    //--------------------------------------------------------------------------

    /// <summary>
    /// Volume of the Music group.
    /// </summary>
    public float VolumeMusic
    {
        get { return _volMusic; }
        // Live sources are only updated when the value actually changes.
        set { if (_volMusic != value) { _volMusic = value; UpdateVolumeMusic(); } }
    }

    /// <summary>
    /// Volume of the Ambient group.
    /// </summary>
    public float VolumeAmbient
    {
        get { return _volAmbient; }
        set { if (_volAmbient != value) { _volAmbient = value; UpdateVolumeAmbient(); } }
    }

    /// <summary>
    /// Volume of the FX group.
    /// </summary>
    public float VolumeFX
    {
        get { return _volFX; }
        set { if (_volFX != value) { _volFX = value; UpdateVolumeFX(); } }
    }

    /// <summary>
    /// Volume of the Main group.
    /// </summary>
    public float VolumeMain
    {
        get { return _volMain; }
        set { if (_volMain != value) { _volMain = value; UpdateVolumeMain(); } }
    }

    /// <summary>
    /// Mute Music group.
    /// </summary>
    public bool MuteMusic
    {
        get { return _muteMusic; }

        set
        {
            // Muting leaves the stored volume alone, so turning it back off restores that level.
            if (_muteMusic != value) {
                _muteMusic = value;
                UpdateVolumeMusic();
            }
        }
    }

    /// <summary>
    /// Mute Ambient group.
    /// </summary>
    public bool MuteAmbient
    {
        get { return _muteAmbient; }

        set
        {
            if (_muteAmbient != value) {
                _muteAmbient = value;
                UpdateVolumeAmbient();
            }
        }
    }

    /// <summary>
    /// Mute FX group.
    /// </summary>
    public bool MuteFX
    {
        get { return _muteFX; }

        set
        {
            if (_muteFX != value) {
                _muteFX = value;
                UpdateVolumeFX();
            }
        }
    }

    /// <summary>
    /// Mute Main group.
    /// </summary>
    public bool MuteMain
    {
        get { return _muteMain; }

        set
        {
            if (_muteMain != value) {
                _muteMain = value;
                UpdateVolumeMain();
            }
        }
    }

    //--------------------------------------------------------------------------

    /// <summary>
    /// Updates volume settings of Music AudioSources.
    /// </summary>
    private void UpdateVolumeMusic()
    {
        foreach (KeyValuePair<string, FadeableSource> pair in _sourcesMusic)
        {
            // Only the group factor changes; each source keeps its clip and main factors.
            pair.Value.VolGroup = MuteMusic ? 0f : _volMusic;
        }
    }

    /// <summary>
    /// Updates volume settings of Ambient AudioSources.
    /// </summary>
    private void UpdateVolumeAmbient()
    {
        foreach (KeyValuePair<string, FadeableSource> pair in _sourcesAmbient)
        {
            pair.Value.VolGroup = MuteAmbient ? 0f : _volAmbient;
        }
    }

    /// <summary>
    /// Updates volume settings of FX AudioSources.
    /// </summary>
    private void UpdateVolumeFX()
    {
        // FX sources keep no separate factors, so the whole volume is recomputed as FX times main
        // times the clip's spreadsheet volume. Example: FX 1, main 0.5, clip 0.8 gives 0.4; either
        // mute flag gives 0.
        foreach (GameObject source in _sourcesFX)
        {
            AudioSource audioSource = source.GetComponent<AudioSource>();
            float vol = _volFX * _volMain;

            // The lookup uses the clip's name; numbered variants are renamed to their base name
            // when loaded, so they match that name's row.
            if (_data.ContainsKey(audioSource.clip.name)) {
                vol *= _data[audioSource.clip.name].Volume;
            }

            audioSource.volume = MuteFX || MuteMain ? 0f : vol;
        }
    }

    /// <summary>
    /// Updates volume settings of All AudioSources.
    /// </summary>
    private void UpdateVolumeMain()
    {
        // Music and ambient only need their main factor changed; FX below repeats the full
        // recompute from UpdateVolumeFX because it keeps no factors.
        foreach (KeyValuePair<string, FadeableSource> pair in _sourcesMusic)
        {
            pair.Value.VolMain = MuteMain ? 0f : _volMain;
        }

        foreach (KeyValuePair<string, FadeableSource> pair in _sourcesAmbient)
        {
            pair.Value.VolMain = MuteMain ? 0f : _volMain;
        }

        foreach (GameObject source in _sourcesFX)
        {
            AudioSource audioSource = source.GetComponent<AudioSource>();
            float vol = _volFX * _volMain;

            if (_data.ContainsKey(audioSource.clip.name)) {
                vol *= _data[audioSource.clip.name].Volume;
            }

            audioSource.volume = MuteFX || MuteMain ? 0f : vol;
        }
    }

    //--------------------------------------------------------------------------

    public override void Awake()
    {
        // The base class runs first; the spreadsheet is loaded next, so clip volumes exist before
        // anything plays.
        base.Awake();

        _dbgBg = new Texture2D(1, 1);
        _dbgBg.SetPixel(0, 0, Color.gray);
        
        Load();
    }

    public AudioData GetById(string id)
    {
        // Returns null for an unknown ID.
        return _data.ContainsKey(id) ? _data[id] : null;
    }

    public void Load()
    {
        // Clearing first lets Load run again to reread the sheet without duplicate-key errors.
        _data.Clear();

        // Only the first element of the returned table is read; each of its entries is one row of
        // cells.
        List<List<List<string>>> table = Utils.ReadSpreadsheet(_source);
        int skipLines = 1;

        foreach (List<string> line in table[0])
        {
            /* Skip the header */
            if (skipLines > 0) {
                skipLines--;
                continue;
            }

            /* Only add the data set if it's complete! */
            if (line.Count >= 4)
            {
                /* ID of the sound effect. Because this needs to be something,
                 * all other fields are optional . An empty ID marks the end
                 * of the table.
                 */
                string id = line[0];
                // A row shorter than four cells is skipped without ending the read.
                if (id == string.Empty) {
                    break;
                }

                /* Create the data item. */
                var data = new AudioData()
                {
                    Volume = line[1].Length > 0 ? line[1].ToInt() * 0.01f : 1f,
                    Pan = line[2].ToFloat(),
                    Type = line[3]
                };

                /* Try to add the item... */
                try {
                    // Volume reads as a percentage: "80" gives 0.8, and an empty cell gives 1. A
                    // duplicate ID makes Add throw; the error is logged and the earlier row's data
                    // stays.
                    _data.Add(id, data);
                }
                catch(Exception e) {
                    Debug.LogError("AudioMgr: [id = '" + id + "']: " + e.Message);
                }
            }
        }
    }

    private static string DebugProgress(float progress, int len)
    {
        // Builds a bar of len - 1 dashes with a marker inserted. Example: progress 0.6 and len 10
        // give 9 dashes and index (int)(0.6 * 9) = 5, so "[-----|----]"; progress is clamped to
        // 0..1 and len to at least 1.
        len = Math.Max(1, len);
        string prg = string.Empty;
        for (int i = 0; i < len - 1; ++i) prg += "-";
        return "[" + prg.Insert((int)(Mathf.Clamp01(progress) * (len - 1)), "|") + "]";
    }

    private void Update()
    {
        // The FX pass runs first, so finished sources are gone before the fades run and the memory
        // totals are recounted last from what remains.
        UpdateAudioSourcesFX();
        UpdateAmbientSources();
        UpdateMusicSources();
        UpdateMemoryInfo();
    }

    private void OnGUI()
    {
        if (DebugInfoVisible)
        {
            /* Visuals */
            string gui = "----- Audio Manager Info -----\r\n";
            gui += "Volume: \t\t" + DebugProgress(VolumeMain, 10) + (MuteMain ? " [M]" : string.Empty) + "\r\n";
            gui += "\tMusic: \t\t" + DebugProgress(VolumeMusic, 10) + (MuteMusic ? " [M]" : string.Empty) + "\r\n";
            gui += "\tAmbient: \t" + DebugProgress(VolumeAmbient, 10) + (MuteAmbient ? " [M]" : string.Empty) + "\r\n";
            gui += "\tFX: \t\t\t" + DebugProgress(VolumeFX, 10) + (MuteFX ? " [M]" : string.Empty) + "\r\n";
            
            gui += "Memory:\r\n";
            // Dividing by 1048576 (2^20) turns bytes into megabytes; the FX count is the number of
            // cached clip names, not of playing sources.
            gui += "\tMusic: " + (_bytesMusic / 1048576.0).ToString("0.00") + " MB (" + _sourcesMusic.Count + " clips)\r\n";
            gui += "\tAmbient: " + (_bytesAmbient / 1048576.0).ToString("0.00") + " MB (" + _sourcesAmbient.Count + " clips)\r\n";
            gui += "\tFX: " + (_bytesFX / 1048576.0).ToString("0.00") + " MB (" + _clipsFX.Count + " clips)\r\n";

            gui += "Music sources playing: " + _sourcesMusic.Count.ToString();
            foreach (KeyValuePair<string, FadeableSource> pair in _sourcesMusic)
            {
                if (pair.Value.Obj != null)
                {
                    // Entries already unloaded but not yet removed from the dictionary count in
                    // the total above but are not listed.
                    gui += "\r\n\t" + pair.Key + " \t" + DebugProgress(pair.Value.Volume, 10);
                }
            }

            gui += "\r\nAmbient sources playing:" + _sourcesAmbient.Count.ToString();
            foreach (KeyValuePair<string, FadeableSource> pair in _sourcesAmbient)
            {
                if (pair.Value.Obj != null)
                {
                    gui += "\r\n\t" + pair.Key + " \t" + DebugProgress(pair.Value.Volume, 10);
                }
            }

            gui += "\r\nFX sources playing: " + _sourcesFX.Count.ToString();
            foreach (GameObject source in _sourcesFX)
            {
                AudioSource audio = source.GetComponent<AudioSource>();
                if (audio.clip != null)
                {
                    // Playback time over clip length gives the bar position.
                    gui += "\r\n\t" + audio.clip.name + " \t" + DebugProgress(audio.time / audio.clip.length, 10);
                }
            }

            GUIContent content = new GUIContent(gui);
            GUIStyle style = new GUIStyle(GUI.skin.label);
            style.normal.textColor = Color.black;
            style.normal.background = _dbgBg;

            // The size is measured before padding is set, so the padding is added to the rectangle
            // by hand; the panel's top sits at 11% of the screen height.
            Vector2 size = style.CalcSize(content);
            style.padding = new RectOffset(10, 10, 10, 10);
            GUI.Label(new Rect(0, Screen.height * 0.11f, size.x + style.padding.horizontal, size.y + style.padding.vertical), gui, style);
        }
    }

    protected void OnDestroy()
    {
        // FX objects are destroyed and their cached clips unloaded; ambient and music are removed
        // with no fade, which unloads them at once.
        foreach (GameObject go in _sourcesFX) {
            UnityEngine.Object.Destroy(go);
        }
        _sourcesFX.Clear();
        UnloadClipsFX();

        foreach (KeyValuePair<string, FadeableSource> pair in _sourcesAmbient) {
            pair.Value.Remove();
        }
        _sourcesAmbient.Clear();

        foreach (KeyValuePair<string, FadeableSource> pair in _sourcesMusic) {
            pair.Value.Remove();
        }
        _sourcesMusic.Clear();
    }

    //--------------------------------------------------------------------------
    //
    //    FX
    //
    //--------------------------------------------------------------------------


    #region FX

    private GameObject GetAudioSourceFX()
    {
        /* Try and see if an AudioSource is available that isn't playing something */
        foreach (GameObject source in _sourcesFX)
        {
            // A source is reused only if its playback ended since the last Update pass, which
            // destroys every stopped FX source; otherwise a new one is created.
            if (!source.GetComponent<AudioSource>().isPlaying) {
                return source;
            }
        }

        /* If not, create a new GameObject with an AudioSource */
        GameObject newAudio = new GameObject("FX Audio Source");
        UnityEngine.Object.DontDestroyOnLoad(newAudio);
        newAudio.AddComponent<AudioSource>();
        _sourcesFX.Add(newAudio);
        return newAudio;
    }

    private void UpdateAudioSourcesFX()
    {
        for (int i = 0; i < _sourcesFX.Count; ++i)
        {
            GameObject source = _sourcesFX[i];

            if (!source.GetComponent<AudioSource>().isPlaying)
            {
                source.GetComponent<AudioSource>().clip = null;
                // The index steps back after RemoveAt so the element that shifts into this slot is
                // not skipped.
                _sourcesFX.RemoveAt(i--);
                Destroy(source);
            }
        }
    }

    private void PreloadFX()
    {
        // Only empties the FX clip cache; clips load again on the next PlayFX that asks for them.
        UnloadClipsFX();
    }

    private void UnloadClipsFX()
    {
        foreach (KeyValuePair<string, List<AudioClip>> pair in _clipsFX)
            foreach (AudioClip clip in pair.Value)
                Resources.UnloadAsset(clip);
        _clipsFX.Clear();
    }

    private AudioClip GetAudioClipFX(string name)
    {
        /* Does the relevant clip already exist? */
        if (_clipsFX.ContainsKey(name)) {
            // Random.Range with integers excludes the upper bound, so any cached variant can be
            // chosen.
            return _clipsFX[name][UnityEngine.Random.Range(0, _clipsFX[name].Count)];
        }

        /* No! Let's see if we can load the file single file... */
        AudioClip clip = Resources.Load<AudioClip>(PATH_FX + "/" + name);
        if (clip != null)
        {
            // A single file is cached under the clip's own name.
            _clipsFX[clip.name] = new List<AudioClip>() { clip };
            return clip;
        }

        /* No! Let's try and load a bunch of files (numbered FX) */
        int id = 1;
        List<AudioClip> clips = new List<AudioClip>();
        // Tries name01, name02 and so on with two-digit numbers and stops at the first missing
        // one, so files after a gap are never found. Each variant is renamed to the base name, so
        // IsPlayingFX, StopFX and the spreadsheet lookup treat them as one sound.
        while (id > 0)
        {
            clip = Resources.Load<AudioClip>(PATH_FX + "/" + name + id.ToString("00"));
            if (clip == null)
            {
                break;
            }
            clip.name = name;
            clips.Add(clip);
            id++;
        }
        // Nothing was found in either form; the name is not cached, so a later call tries loading
        // again.
        if (clips.Count <= 0) {
            return null;
        }
        _clipsFX[name] = clips;
        return clips[UnityEngine.Random.Range(0, clips.Count)];
    }

    public bool PlayFX(string name)
    {
        return PlayFX(name, Vector3.zero);
    }

    public bool PlayFX(string name, Vector3 pos)
    {

        /* Get the clip */
        AudioClip clip = GetAudioClipFX(name);
        if (clip == null) {
            Debug.LogError("AudioMgr: Could not play FX '" + name + "'.");
            return false;
        }
        if (DebugLogVisible) {
            Debug.Log("AudioMgr: Playing FX '" + clip.name + "'.");
        }


        // Clip, volume, pan, blend and pitch are all set here because the source may be a reused
        // one.
        AudioSource source = GetAudioSourceFX().GetComponent<AudioSource>();
        source.clip = clip;
        // Mutes act as zero factors. Example: FX 0.8 and main 1 give 0.8, and a spreadsheet volume
        // of 0.5 then brings it to 0.4.
        source.volume = (MuteFX ? 0f : VolumeFX) * (MuteMain ? 0f : VolumeMain);
        // Pan is x divided by half the screen width, so x = 480 on a 1920-wide screen gives 0.5,
        // and the default zero position gives the centre. A spreadsheet row replaces this with its
        // own pan.
        source.panStereo = pos.x / (Screen.width * 0.5f);
        source.spatialBlend = 0f;
        source.pitch = 1f;

        if (_data.ContainsKey(name)) {
            source.volume *= _data[name].Volume;
            source.panStereo = _data[name].Pan;
            // Loop is assigned only when a spreadsheet row exists.
            source.loop = _data[name].Type.ToLowerInvariant() == "fx_looped";
        }
        source.Play();
        return true;
    }

    public bool PlayFX(string name, Transform trans)
    {
        return PlayFX(name, trans == null ? Vector3.zero : trans.position);
    }

    public bool IsPlayingFX(string name)
    {
        foreach (GameObject source in _sourcesFX) {
            // Clip names are compared, so any numbered variant matches its base name.
            if (source.GetComponent<AudioSource>().isPlaying && source.GetComponent<AudioSource>().clip.name == name) {
                return true;
            }
        }

        return false;
    }

    public bool StopFX(string name)
    {
        return StopFX(name, Vector3.zero);
    }

    public bool StopFX(string name, Transform trans)
    {
        return StopFX(name, trans == null ? Vector3.zero : trans.position);
    }

    /// <summary>
    /// Stops at most one matching source: the playing one nearest to pos by squared distance. A
    /// match that has already stopped counts as success and is left alone. Returns false and logs
    /// only when no match is playing and none has stopped.
    /// </summary>
    public bool StopFX(string name, Vector3 pos)
    {
        int nearestClipID = -1;
        float nearestClipDist = 0f;
        bool success = false;

        for (int i = 0; i < _sourcesFX.Count; ++i)
        {
            GameObject source = _sourcesFX[i];

            if (source.GetComponent<AudioSource>().clip.name == name)
            {
                /* If a clip has stopped, we don't need to mute a clip, so we
                 * can just return success.
                 */
                if (!source.GetComponent<AudioSource>().isPlaying) {
                    success = true;
                } else {
                    float dist = (source.transform.position - pos).sqrMagnitude;
                    // -1 means no candidate yet, and <= lets an equal distance replace the earlier
                    // pick, so ties go to the later source.
                    if (nearestClipID == -1 || dist <= nearestClipDist) {
                        nearestClipID = i;
                        nearestClipDist = dist;
                    }
                }
            }
        }

        if (nearestClipID >= 0)
        {
            if (DebugLogVisible) {
                Debug.Log("AudioMgr: Stopping FX '" + name + "'.");
            }
            GameObject source = _sourcesFX[nearestClipID];
            source.GetComponent<AudioSource>().clip = null;
            _sourcesFX.RemoveAt(nearestClipID);
            Destroy(source);
        }
        else if (!success)
        {
            Debug.LogError("AudioMgr: Could not stop FX '" + name + "'.");
            return false;
        }

        return true;
    }
    #endregion


    //--------------------------------------------------------------------------
    //
    //    AMBIENT
    //
    //--------------------------------------------------------------------------


    #region AMBIENT

    public void ClearAmbient(float fadeTime = 2.0f)
    {
        // An empty list fades out and removes every ambient track.
        SetAmbient(new string[0], fadeTime);
    }

    public void SetAmbient(string name, float fadeTime = 2.0f)
    {
        // An empty name becomes an empty list, which clears all ambient tracks.
        SetAmbient(name.Length > 0 ? new string[] { name } : new string[0], fadeTime);
    }

    /// <summary>
    /// Makes the playing set match names: unlisted tracks fade out over fadeTime and are removed,
    /// listed ones already present fade back to full, and the rest are loaded and faded in from
    /// silence. Several ambient tracks can play at once.
    /// </summary>
    public void SetAmbient(string[] names, float fadeTime = 2.0f)
    {
        /* Turn the names into a list so we can easily query them. */
        List<string> toPlay = new List<string>(names);

        /* Clean up clips we don't want to play. */
        foreach (KeyValuePair<string, FadeableSource> pair in _sourcesAmbient)
        {
            // Removal only starts a fade; the entry stays in the dictionary until
            // UpdateAmbientSources drops it.
            if (!toPlay.Contains(pair.Key)) {
                pair.Value.Remove(fadeTime);
            }
        }

        /* Loop through the list of clips we want to play. */
        foreach (string name in toPlay)
        {
            /* Is the clip already playing? */
            if (_sourcesAmbient.ContainsKey(name) && !_sourcesAmbient[name].ReadyToRemove)
            {
                // A track that is fading out is still present and not ready to remove, so this
                // reverses its fade from the current volume and cancels the removal.
                _sourcesAmbient[name].StartFade(1.0f, fadeTime);
            }
            else
            {
                /* Get the clip volume */
                float vol = _data.ContainsKey(name) ? _data[name].Volume : 1f;
                // This replaces an entry that has finished unloading. The new source gets the
                // clip's spreadsheet volume, or 1 if the clip has no row, plus the current group
                // and main levels, using 0 for a muted group.
                FadeableSource source = new FadeableSource(PATH_AMBIENT + "/" + name, vol, MuteAmbient ? 0f : VolumeAmbient, MuteMain ? 0f : VolumeMain);
                if (source.ReadyToRemove) {
                    Debug.LogError("AudioMgr: Could not play ambient '" + name + "'.");
                    // Obj is null here, so Remove does nothing, and the failed source is not
                    // stored.
                    source.Remove();
                } else {
                    if (DebugLogVisible) {
                        Debug.Log("AudioMgr: Playing ambient '" + name + "'.");
                    }
                    source.StartFade(1.0f, fadeTime);
                    _sourcesAmbient[name] = source;
                }
            }
        }
    }

    private void UpdateAmbientSources()
    {
        List<string> toRemove = new List<string>();

        // Entries are removed in a second pass because changing the dictionary while enumerating
        // it would throw.
        foreach (KeyValuePair<string, FadeableSource> pair in _sourcesAmbient)
        {
            pair.Value.UpdateFade();

            if (pair.Value.ReadyToRemove) {
                toRemove.Add(pair.Key);
            }
        }

        foreach (string src in toRemove) {
            _sourcesAmbient.Remove(src);
        }
    }

    #endregion


    //--------------------------------------------------------------------------
    //
    //    MUSIC
    //
    //--------------------------------------------------------------------------

    #region MUSIC

    public void ClearMusic(float fadeTime = 2.0f)
    {
        SetMusic(string.Empty, fadeTime);
    }

    /// <summary>
    /// Keeps at most one requested track: every other entry fades out while the named one fades in,
    /// which crossfades over fadeTime. An empty name fades out everything.
    /// </summary>
    public void SetMusic(string name, float fadeTime = 2.0f)
    {
        /* Clean up tracks we don't want to play. */
        foreach (KeyValuePair<string, FadeableSource> pair in _sourcesMusic)
        {
            if (pair.Key != name || name.Length == 0) {
                pair.Value.Remove(fadeTime);
            }
        }

        if (name.Length > 0)
        {
            /* Is the track already playing? */
            if (_sourcesMusic.ContainsKey(name) && !_sourcesMusic[name].ReadyToRemove)
            {
                // As with ambient, a track still fading out is revived from its current volume.
                _sourcesMusic[name].StartFade(1.0f, fadeTime);
            }
            else
            {
                /* Get the clip volume */
                float vol = _data.ContainsKey(name) ? _data[name].Volume : 1f;
                FadeableSource source = new FadeableSource(PATH_MUSIC + "/" + name, vol, MuteMusic ? 0f : VolumeMusic, MuteMain ? 0f : VolumeMain);
                if (source.ReadyToRemove) {
                    Debug.LogError("AudioMgr: Could not play music '" + name + "'.");
                    source.Remove();
                } else {
                    if (DebugLogVisible) {
                        Debug.Log("AudioMgr: Playing music '" + name + "'.");
                    }
                    source.StartFade(1.0f, fadeTime);
                    _sourcesMusic[name] = source;
                }
            }
        }
    }

    /// <summary>
    /// Same pass as for ambient tracks: advance each fade, then drop unloaded entries once
    /// enumeration is done.
    /// </summary>
    private void UpdateMusicSources()
    {
        List<string> toRemove = new List<string>();

        foreach (KeyValuePair<string, FadeableSource> pair in _sourcesMusic)
        {
            pair.Value.UpdateFade();

            if (pair.Value.ReadyToRemove) {
                toRemove.Add(pair.Key);
            }
        }

        foreach (string src in toRemove) {
            _sourcesMusic.Remove(src);
        }
    }
    #endregion


    //--------------------------------------------------------------------------
    //
    //    INFO
    //
    //--------------------------------------------------------------------------


    #region INFO
    private void UpdateMemoryInfo()
    {
        /****
         * FX
         ****/
        _bytesFX = 0;
        // Counts every cached FX clip, whether or not it is playing.
        foreach (KeyValuePair<string, List<AudioClip>> pair in _clipsFX)
        {
            foreach (AudioClip clip in pair.Value)
            {
                _bytesFX += UnityEngine.Profiling.Profiler.GetRuntimeMemorySize(clip);
            }
        }

        /**********
         * AMBIENT
         **********/
        _bytesAmbient = 0;
        foreach (KeyValuePair<string, FadeableSource> pair in _sourcesAmbient)
        {
            // Only entries that still have an object are counted; unloaded ones add nothing.
            if (pair.Value.Obj != null) {
                _bytesAmbient += UnityEngine.Profiling.Profiler.GetRuntimeMemorySize(pair.Value.Obj.GetComponent<AudioSource>().clip);
            }
        }

        /********
         * MUSIC
         ********/
        _bytesMusic = 0;
        foreach (KeyValuePair<string, FadeableSource> pair in _sourcesMusic)
        {
            if (pair.Value.Obj != null) {
                _bytesMusic += UnityEngine.Profiling.Profiler.GetRuntimeMemorySize(pair.Value.Obj.GetComponent<AudioSource>().clip);
            }
        }
    }
    #endregion

}

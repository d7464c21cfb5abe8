// Stand-in for the Unity engine: assets (textures, sprites, clips, materials, fonts, controllers),
// WWW on local files, Resources over the host's registered assets and a Resources folder, asset bundles.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using StandIn;

namespace UnityEngine
{
    public enum TextureWrapMode { Repeat, Clamp }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        /// <summary>No pixels are kept: there is no renderer.</summary>
        public void SetPixel(int x, int y, Color color) { }

        /// <summary>A texture of the PNG's size (the pixels themselves are not decoded: there is no renderer).</summary>
        internal static Texture2D FromPng(byte[] data, string name)
        {
            if (data == null || data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return null;
            int w = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
            int h = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
            return new Texture2D(w, h) { name = name };
        }
    }

    public class RenderTexture : Texture { }

    public enum SpriteMeshType { FullRect, Tight }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        public Bounds bounds
        {
            get
            {
                Vector2 size = new Vector2(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit);
                Vector2 centre = new Vector2((rect.width / 2 - pivot.x * rect.width) / pixelsPerUnit, (rect.height / 2 - pivot.y * rect.height) / pixelsPerUnit);
                return new Bounds(centre, size);
            }
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f, uint extrude = 0, SpriteMeshType meshType = SpriteMeshType.Tight)
        {
            return new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit, name = texture?.name ?? string.Empty };
        }
    }

    public enum AudioType { UNKNOWN, ACC, AIFF, MOD = 12, MPEG = 13, OGGVORBIS = 14, WAV = 20 }

    public class AudioClip : Object
    {
        public float length { get; set; }

        /// <summary>A clip whose length is read from a WAV header or counted from MPEG frames; 0 when unknown.</summary>
        internal static AudioClip FromBytes(byte[] data, string name)
        {
            // An OGG clip, or any data that is neither WAV nor MPEG, gets length 0 here, while
            // Unity decodes the clip and reports its real length.
            return new AudioClip { name = name, length = WavLength(data) ?? MpegLength(data) };
        }

        private static float? WavLength(byte[] d)
        {
            if (d == null || d.Length < 44 || Encoding.ASCII.GetString(d, 0, 4) != "RIFF") return null;
            int byteRate = BitConverter.ToInt32(d, 28);
            for (int i = 12; i + 8 <= d.Length;)
            {
                int size = BitConverter.ToInt32(d, i + 4);
                if (Encoding.ASCII.GetString(d, i, 4) == "data") return byteRate > 0 ? (float)size / byteRate : 0f;
                i += 8 + size;
            }
            return 0f;
        }

        private static readonly int[] Bitrates = { 0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320 };
        private static readonly int[] Rates = { 44100, 48000, 32000 };

        private static float MpegLength(byte[] d)
        {
            if (d == null) return 0f;
            int i = 0;
            if (d.Length > 10 && d[0] == 'I' && d[1] == 'D' && d[2] == '3')
                i = 10 + (d[6] << 21 | d[7] << 14 | d[8] << 7 | d[9]);
            float seconds = 0;
            while (i + 4 <= d.Length && d[i] == 0xFF && (d[i + 1] & 0xE0) == 0xE0)
            {
                int bi = d[i + 2] >> 4, ri = d[i + 2] >> 2 & 3, pad = d[i + 2] >> 1 & 1;
                if (bi == 0 || bi >= Bitrates.Length || ri >= 3) break;
                int rate = Rates[ri];
                seconds += 1152f / rate;
                i += 144 * Bitrates[bi] * 1000 / rate + pad;
            }
            return seconds;
        }
    }

    public class AnimationClip : Object
    {
        public float length { get; set; }
        /// <summary>The clip's events, in time order, as the animation asset holds them.</summary>
        public AnimationEvent[] events = new AnimationEvent[0];
    }

    /// <summary>A clip's event: the message sent to the animator's object when the clip passes its time.</summary>
    public class AnimationEvent
    {
        public float time;
        public string functionName;
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips = new AnimationClip[0];
    }

    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        private readonly Dictionary<string, AnimationClip> _overrides = new Dictionary<string, AnimationClip>();
        private RuntimeAnimatorController _controller;

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return _controller; }
            set { _controller = value; animationClips = value?.animationClips ?? new AnimationClip[0]; }
        }

        public AnimationClip this[string name]
        {
            get { return _overrides.TryGetValue(name, out AnimationClip c) ? c : animationClips.FirstOrDefault(x => x.name == name); }
            set
            {
                _overrides[name] = value;
                animationClips = animationClips.Select(c => c != null && c.name == name && value != null ? value : c).ToArray();
            }
        }
    }

    public class Shader : Object
    {
        internal static readonly Dictionary<string, float> Globals = new Dictionary<string, float>();
        public static void SetGlobalFloat(string name, float value) { Globals[name] = value; }
        /// <summary>
        /// Always returns a new shader under the given name, while Unity returns null when no
        /// shader of that name exists.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
        private readonly Dictionary<string, Color> _colors = new Dictionary<string, Color>();
        public Shader shader { get; set; }
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { shader = source.shader; color = source.color; name = source.name; }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public void SetColor(string name, Color value) { _colors[name] = value; }
        public Color GetColor(string name) { return _colors.TryGetValue(name, out Color c) ? c : Color.white; }
        public void SetFloat(string name, float value) { _floats[name] = value; }
        public float GetFloat(string name) { return _floats.TryGetValue(name, out float f) ? f : 0f; }
    }

    public class Font : Object { }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
    }

    public class AssetBundle : Object
    {
        internal byte[] Data;
        /// <summary>
        /// Does nothing here, while Unity frees the bundle and, when the argument is true, the
        /// objects loaded from it.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects) { }
    }

    /// <summary>Reads a local path or file:// URL at once; http(s) fails with an error (no network here).</summary>
    public class WWW : IDisposable
    {
        public string url { get; }
        public string error { get; }
        public bool isDone { get { return true; } }
        public byte[] bytes { get; } = new byte[0];
        public Dictionary<string, string> responseHeaders { get; } = new Dictionary<string, string>();

        public WWW(string url)
        {
            this.url = url;
            if (url.StartsWith("http://") || url.StartsWith("https://")) { error = "Cannot connect to destination host"; return; }
            string path = url.StartsWith("file://") ? url.Substring(7) : url;
            if (File.Exists(path)) bytes = File.ReadAllBytes(path);
            else error = "Couldn't open file " + path;
        }

        public string text { get { return Encoding.UTF8.GetString(bytes); } }
        public Texture2D texture { get { return Texture2D.FromPng(bytes, Path.GetFileNameWithoutExtension(url)) ?? new Texture2D(8, 8); } }
        /// <summary>
        /// Wraps whatever bytes were read without checking that they form a bundle, while Unity
        /// gives null for data that is not an asset bundle.
        /// </summary>
        public AssetBundle assetBundle { get { return error == null ? new AssetBundle { Data = bytes, name = Path.GetFileNameWithoutExtension(url) } : null; } }
        /// <summary>
        /// The 3D, stream and audio type arguments are ignored: the length comes from reading the
        /// bytes as WAV or MPEG, whereas Unity decodes by the type given.
        /// </summary>
        public AudioClip GetAudioClip(bool threeD, bool stream, AudioType audioType) { return AudioClip.FromBytes(bytes, Path.GetFileNameWithoutExtension(url)); }
        public AudioClip GetAudioClip(bool threeD = false) { return GetAudioClip(threeD, false, AudioType.UNKNOWN); }
        public void Dispose() { }
    }

    public static class Resources
    {
        private static string Folder { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        public static Object Load(string path, Type type)
        {
            if (Loop.Assets.TryGetValue(path, out Object asset)) return Fit(asset, type);
            string dir = Path.Combine(Folder, Path.GetDirectoryName(path) ?? string.Empty);
            if (!Directory.Exists(dir)) return null;
            string file = Directory.GetFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault();
            return file == null ? null : Fit(FromFile(file), type);
        }

        private static Object Fit(Object asset, Type type)
        {
            if (asset == null || type.IsInstanceOfType(asset)) return asset;
            if (asset is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
            if (asset is Texture2D tex && type == typeof(Sprite))
                return Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
            return null;
        }

        private static Object FromFile(string file)
        {
            byte[] data = File.ReadAllBytes(file);
            string name = Path.GetFileNameWithoutExtension(file);
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".png": return Texture2D.FromPng(data, name);
                case ".wav": case ".mp3": case ".ogg": return AudioClip.FromBytes(data, name);
                default: return new TextAsset(Encoding.UTF8.GetString(data)) { name = name };
            }
        }

        public static T[] LoadAll<T>(string path) where T : Object { return LoadAll(path, typeof(T)).Cast<T>().ToArray(); }

        public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }

        public static Object[] LoadAll(string path, Type type)
        {
            string prefix = path.TrimEnd('/') + "/";
            var found = Loop.Assets.Where(p => p.Key == path || p.Key.StartsWith(prefix)).Select(p => Fit(p.Value, type)).Where(o => o != null).ToList();
            string dir = Path.Combine(Folder, path);
            if (Directory.Exists(dir))
                found.AddRange(Directory.GetFiles(dir).Select(f => Fit(FromFile(f), type)).Where(o => o != null));
            return found.ToArray();
        }

        /// <summary>
        /// Does nothing here, while Unity unloads the asset from memory.
        /// </summary>
        public static void UnloadAsset(Object asset) { }

        /// <summary>
        /// Returns an operation that is already done, while in Unity it completes on later frames.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true }; }
    }
}

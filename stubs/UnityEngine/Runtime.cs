// Stand-in for the Unity engine: time, input, logging, coroutines and their yield instructions,
// application, player preferences, screen, system info and the inspector attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using StandIn;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static float timeSinceLevelLoad { get { return time - _levelLoadTime; } }
        public static float timeScale = 1f;
        private static float _levelLoadTime;

        internal static void Advance(float dt)
        {
            unscaledDeltaTime = dt;
            deltaTime = dt * timeScale;
            time += deltaTime;
            realtimeSinceStartup += dt;
        }

        internal static void LevelLoaded() { _levelLoadTime = time; }

        internal static void Reset()
        {
            time = deltaTime = unscaledDeltaTime = realtimeSinceStartup = _levelLoadTime = 0;
            timeScale = 1f;
        }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift = 304,
        Mouse0 = 323, Mouse1, Mouse2
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> _down = new HashSet<KeyCode>();
        private static Touch[] _touches = new Touch[0];
        private static bool _mouseDown;

        public static Vector3 mousePosition { get; set; }

        public static bool GetKeyDown(KeyCode key) { return _down.Contains(key); }
        /// <summary>
        /// This returns true only on the frame a key was pressed, the same as GetKeyDown, whereas
        /// Unity's GetKey stays true for every frame the key is held.
        /// </summary>
        public static bool GetKey(KeyCode key) { return _down.Contains(key); }
        public static bool GetKeyDown(string name) { return Enum.TryParse(name, true, out KeyCode k) && _down.Contains(k); }
        public static bool anyKeyDown { get { return _down.Count > 0 || _mouseDown; } }
        /// <summary>
        /// Only button 0 can report a press here; Unity also reports the right and middle buttons.
        /// </summary>
        public static bool GetMouseButtonDown(int button) { return button == 0 && _mouseDown; }

        public static int touchCount { get { return _touches.Length; } }
        public static Touch[] touches { get { return (Touch[])_touches.Clone(); } }
        public static Touch GetTouch(int index) { return _touches[index]; }

        internal static void Press(KeyCode key) { _down.Add(key); }
        internal static void PressMouse() { _mouseDown = true; }
        internal static void SetTouches(Touch[] t) { _touches = t; }

        internal static void EndFrame()
        {
            // Keys, clicks and touches given before a frame are seen until that frame ends.
            _down.Clear();
            _mouseDown = false;
            _touches = new Touch[0];
        }

        internal static void Reset() { EndFrame(); mousePosition = Vector3.zero; }
    }

    public static class Debug
    {
        public static void Log(object message) { Loop.Write("Log", message?.ToString()); }
        /// <summary>
        /// The context object is ignored in this stub; Unity uses it to select the object in the
        /// editor when the message is clicked.
        /// </summary>
        public static void Log(object message, Object context) { Log(message); }
        public static void LogWarning(object message) { Loop.Write("Warning", message?.ToString()); }
        public static void LogWarning(object message, Object context) { LogWarning(message); }
        public static void LogError(object message) { Loop.Write("Error", message?.ToString()); }
        public static void LogError(object message, Object context) { LogError(message); }
        public static void LogException(Exception e) { Loop.Write("Exception", e.ToString()); }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;
        public WaitForSeconds(float seconds) { Seconds = seconds; }
    }

    /// <summary>
    /// A coroutine yielding this is resumed on a later frame, as after yield null, rather than at
    /// the end of the current frame as in Unity.
    /// </summary>
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private readonly float _until;
        public WaitForSecondsRealtime(float time) { _until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting { get { return Time.realtimeSinceStartup < _until; } }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }

    /// <summary>A running coroutine: a stack of enumerators and what the top one waits for.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        private readonly MonoBehaviour _owner;
        private readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        private object _wait;
        private float _waitUntil;
        private int _frame;
        internal IEnumerator Routine { get; }
        internal bool Done { get; private set; }

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            _owner = owner;
            Routine = routine;
            _stack.Push(routine);
        }

        internal void Stop()
        {
            Done = true;
            _owner._coroutines.Remove(this);
        }

        internal void Resume()
        {
            if (Done || _frame == Loop.FrameCount) return;
            if (!Ready()) return;
            Step();
        }

        private bool Ready()
        {
            switch (_wait)
            {
                case null: return true;
                case WaitForSeconds _: return Time.time >= _waitUntil;
                case AsyncOperation op: return op.isDone;
                case WWW www: return www.isDone;
                case Coroutine co: return co.Done;
                default: return true;
            }
        }

        internal void Step()
        {
            _frame = Loop.FrameCount;
            while (!Done && _stack.Count > 0)
            {
                IEnumerator top = _stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Stop();
                    return;
                }
                if (!more)
                {
                    _stack.Pop();
                    continue;
                }
                object current = top.Current;
                if (current is CustomYieldInstruction custom)
                {
                    _wait = null;
                    if (!custom.keepWaiting) continue;
                    _stack.Push(custom);
                    return;
                }
                if (current is IEnumerator nested)
                {
                    _stack.Push(nested);
                    continue;
                }
                _wait = current;
                if (current is WaitForSeconds w) _waitUntil = Time.time + w.Seconds;
                return;
            }
            if (_stack.Count == 0) Stop();
        }
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }

    public static class Application
    {
        public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }
        public static string persistentDataPath { get { return Path.Combine(AppContext.BaseDirectory, "PersistentData"); } }
        /// <summary>
        /// This is fixed here, unlike Unity, which reports the platform the player actually runs
        /// on, as it also does for the real bundle identifier and version below.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        public static string identifier { get { return "com.standin.game"; } }
        public static string version { get { return "1.0"; } }
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>
        /// Nothing is opened here: the URL is only recorded and logged, whereas Unity hands it to
        /// the system browser or handler.
        /// </summary>
        public static void OpenURL(string url) { Loop.OpenedUrls.Add(url); Loop.Write("Log", "OpenURL " + url); }
        /// <summary>Asks to quit (as closing the window does): every behaviour gets OnApplicationQuit, where CancelQuit may refuse.</summary>
        public static void Quit()
        {
            Loop.QuitRequested = true;
            Loop.Write("Log", "Application.Quit");
            foreach (MonoBehaviour mb in Object.FindObjectsOfType<MonoBehaviour>()) Messages.Invoke(mb, "OnApplicationQuit");
        }
        public static void CancelQuit() { Loop.QuitRequested = false; }
    }

    /// <summary>Keys and values kept in memory and written as XML under persistentDataPath on Save.</summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, object> _values;
        private static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.xml"); } }

        private static Dictionary<string, object> Values
        {
            get
            {
                if (_values != null) return _values;
                _values = new Dictionary<string, object>();
                if (File.Exists(FilePath))
                    foreach (XElement e in XDocument.Load(FilePath).Root.Elements())
                    {
                        string v = e.Value, k = (string)e.Attribute("key");
                        switch (e.Name.LocalName)
                        {
                            case "int": _values[k] = int.Parse(v, CultureInfo.InvariantCulture); break;
                            case "float": _values[k] = float.Parse(v, CultureInfo.InvariantCulture); break;
                            default: _values[k] = v; break;
                        }
                    }
                return _values;
            }
        }

        internal static void Reload() { _values = null; }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteAll() { Values.Clear(); if (File.Exists(FilePath)) File.Delete(FilePath); }
        public static void SetInt(string key, int value) { Values[key] = value; }
        public static void SetFloat(string key, float value) { Values[key] = value; }
        public static void SetString(string key, string value) { Values[key] = value ?? string.Empty; }
        public static int GetInt(string key, int defaultValue = 0) { return Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue; }
        public static float GetFloat(string key, float defaultValue = 0f) { return Values.TryGetValue(key, out object v) && v is float f ? f : defaultValue; }
        public static string GetString(string key, string defaultValue = "") { return Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue; }

        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            var root = new XElement("prefs", Values.Select(p => new XElement(
                p.Value is int ? "int" : p.Value is float ? "float" : "string",
                new XAttribute("key", p.Key), Convert.ToString(p.Value, CultureInfo.InvariantCulture))));
            new XDocument(root).Save(FilePath);
        }
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() { return width + " x " + height; }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1024;
        public static int height { get; private set; } = 768;
        public static bool fullScreen { get; set; }
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        public static Resolution[] resolutions
        {
            // This is a fixed list of three sizes here; Unity lists the modes that the current
            // display supports.
            get { return new[] { new Resolution { width = 1024, height = 768 }, new Resolution { width = 1280, height = 720 }, new Resolution { width = 1920, height = 1080 } }; }
        }
        /// <summary>
        /// Width and height change at once in this stub, while in Unity the switch takes effect
        /// only after the current frame ends.
        /// </summary>
        public static void SetResolution(int w, int h, bool full) { width = w; height = h; fullScreen = full; }
        internal static void Reset() { width = 1024; height = 768; fullScreen = false; sleepTimeout = SleepTimeout.SystemSetting; }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class SystemInfo
    {
        /// <summary>
        /// Both values are fixed strings here, unlike Unity, which reads the real device model and
        /// a per-device identifier.
        /// </summary>
        public static string deviceModel { get { return "StandIn"; } }
        public static string deviceUniqueIdentifier { get { return "standin-device"; } }
    }

    /// <summary>The Java bridge of an Android device: there is no device here, so every call answers a blank object or the default value.</summary>
    public class AndroidJavaObject
    {
        public AndroidJavaObject(string className, params object[] args) { ClassName = className; }
        public string ClassName { get; }
        public T Call<T>(string methodName, params object[] args) { return Blank<T>(methodName); }
        public T CallStatic<T>(string methodName, params object[] args) { return Blank<T>(methodName); }
        public T GetStatic<T>(string fieldName) { return Blank<T>(fieldName); }
        private static T Blank<T>(string name) { return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(name) : default(T); }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }

    public enum CursorMode { Auto, ForceSoftware }

    public static class Cursor
    {
        public static Texture2D current { get; private set; }
        /// <summary>
        /// The hotspot and mode are ignored and only the texture is kept, whereas Unity applies
        /// both to the displayed cursor.
        /// </summary>
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode mode) { current = texture; }
    }

    public enum FullScreenMovieControlMode { Full, Minimal, CancelOnInput, Hidden }
    public enum FullScreenMovieScalingMode { None, AspectFit, AspectFill, Fill }

    public static class Handheld
    {
        /// <summary>Movies asked for (no video is played here).</summary>
        public static readonly List<string> Played = new List<string>();
        public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode, FullScreenMovieScalingMode scalingMode)
        {
            Played.Add(path);
            Loop.Write("Log", "PlayFullScreenMovie " + path);
            return true;
        }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    /// <summary>
    /// The header text is discarded in this stub; Unity keeps it in a field and draws it in the
    /// inspector, as it does with the tooltip, space height and range limits of the next three
    /// attributes, which are dropped here too.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public sealed class SpaceAttribute : Attribute { public SpaceAttribute() { } public SpaceAttribute(float height) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        internal Type m_Type0, m_Type1;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
    }
}

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        /// <summary>A rough size: textures by their pixels, other objects a fixed small amount.</summary>
        public static int GetRuntimeMemorySize(Object o)
        {
            return o is Texture t ? t.width * t.height * 4 : 64;
        }
    }
}

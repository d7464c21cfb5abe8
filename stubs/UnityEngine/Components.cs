// Stand-in for the Unity engine: the built-in components. There is no renderer: renderers, canvases and
// text hold their values (a renderer counts as visible while a camera's view holds its bounds); the camera
// converts points for an orthographic view of the screen; the animator keeps the state last played and its
// parameters, and sends the events of the clip it plays as time passes; an audio source plays for its clip's length.
using System;
using System.Collections.Generic;
using System.Linq;
using StandIn;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled = true;
        public string sortingLayerName = "Default";
        public int sortingOrder;
        private Material _material;
        public Material[] materials = new Material[0];

        public Material material
        {
            get { return _material ?? (_material = new Material((Shader)null) { name = "Default" }); }
            set { _material = value; }
        }

        /// <summary>
        /// One material serves as both material and sharedMaterial here, whereas in Unity reading
        /// material gives the renderer its own copy of the shared one, so a change made through
        /// material here also shows through sharedMaterial.
        /// </summary>
        public Material sharedMaterial { get { return material; } set { material = value; } }

        /// <summary>True when an enabled camera's view holds some of the renderer's bounds.</summary>
        public bool isVisible
        {
            get
            {
                if (!enabled || !gameObject.activeInHierarchy) return false;
                Bounds b = bounds;
                return FindObjectsOfType<Camera>().Any(c =>
                {
                    Vector3 min = c.WorldToViewportPoint(b.min), max = c.WorldToViewportPoint(b.max);
                    return c.enabled && min.x <= 1 && max.x >= 0 && min.y <= 1 && max.y >= 0;
                });
            }
        }

        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;

        public override Bounds bounds
        {
            get
            {
                if (sprite == null) return base.bounds;
                Bounds b = sprite.bounds;
                Vector3 s = transform.lossyScale;
                return new Bounds(transform.position + Vector3.Scale(b.center, s), Vector3.Scale(b.size, new Vector3(Math.Abs(s.x), Math.Abs(s.y), 1)));
            }
        }
    }

    public class ParticleSystemRenderer : Renderer { }

    public class TextMesh : Component
    {
        public string text = string.Empty;
        public Color color = Color.white;
    }

    public class ParticleSystem : Component
    {
        public float duration = 1f;
        public bool isPlaying { get; private set; }
        /// <summary>
        /// isPlaying stays true until Stop is called, while Unity also ends a non-looping system
        /// once its duration has passed and its particles have died; Clear and Simulate do nothing
        /// here but act on the particles in Unity.
        /// </summary>
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
        public void Clear() { }
        public void Simulate(float t) { }
        public void Simulate(float t, bool withChildren, bool restart) { }
    }

    public class Camera : Behaviour
    {
        public bool orthographic = true;
        public float orthographicSize = 5f;
        public float fieldOfView = 60f;

        public static Camera main
        {
            get
            {
                Camera[] all = FindObjectsOfType<Camera>().Where(c => c.enabled).ToArray();
                // When no enabled camera is tagged MainCamera, this falls back to the first
                // enabled camera, while Unity returns null in that case.
                return all.FirstOrDefault(c => c.CompareTag("MainCamera")) ?? all.FirstOrDefault();
            }
        }

        /// <summary>
        /// The view is always taken as orthographic from orthographicSize and the screen's aspect,
        /// ignoring the orthographic flag, fieldOfView and the camera's rotation, unlike Unity.
        /// Example: size 5 on a 1920 by 1080 screen gives a half width of about 8.89 world units.
        /// </summary>
        private float HalfHeight { get { return orthographicSize; } }
        private float HalfWidth { get { return orthographicSize * Screen.width / Screen.height; } }

        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            return new Vector3((p.x - c.x) / (2 * HalfWidth) + 0.5f, (p.y - c.y) / (2 * HalfHeight) + 0.5f, p.z - c.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 v = WorldToViewportPoint(p);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 p) { return new Vector3(p.x / Screen.width, p.y / Screen.height, p.z); }

        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            Vector3 v = ScreenToViewportPoint(p);
            return new Vector3(c.x + (v.x - 0.5f) * 2 * HalfWidth, c.y + (v.y - 0.5f) * 2 * HalfHeight, c.z + p.z);
        }
    }

    public class AudioListener : Behaviour
    {
        public static float volume = 1f;
    }

    public class Canvas : Behaviour
    {
        public bool overrideSorting;
        public float scaleFactor = 1f;
        public string sortingLayerName = "Default";
        public int sortingOrder;
        public Camera worldCamera;
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
    }

    public class Collider2D : Behaviour
    {
        public Vector2 offset;
        public virtual Bounds bounds { get { return new Bounds(transform.position + (Vector3)offset, Vector3.zero); } }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;

        public override Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return new Bounds(transform.position + Vector3.Scale(offset, s), new Vector3(Math.Abs(size.x * s.x), Math.Abs(size.y * s.y), 0));
            }
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
        public Vector2 point { get; internal set; }
        public static implicit operator bool(RaycastHit2D hit) { return hit.collider != null; }
    }

    public static class Physics2D
    {
        /// <summary>The enabled collider that contains the origin (a point cast, as a 2D click test does); the last one created wins.</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity)
        {
            // Only checks whether the origin lies inside each collider's bounds and ignores
            // direction and distance, while Unity casts a ray from the origin along the direction
            // up to the distance.
            foreach (Collider2D c in Object.FindObjectsOfType<Collider2D>().Reverse())
            {
                if (!c.enabled) continue;
                Bounds b = c.bounds;
                if (origin.x >= b.min.x && origin.x <= b.max.x && origin.y >= b.min.y && origin.y <= b.max.y)
                    return new RaycastHit2D { collider = c, point = origin };
            }
            return new RaycastHit2D();
        }
    }

    public struct AnimatorStateInfo
    {
        internal string Name;
        public float normalizedTime { get; internal set; }
        public bool IsName(string name) { return Name == name || Name != null && Name.EndsWith("." + name); }
    }

    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public class AnimatorControllerParameter
    {
        public string name { get; set; }
        public AnimatorControllerParameterType type { get; set; }
    }

    public class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController;
        public float speed = 1f;
        /// <summary>Parameters the controller declares (set by the host as the controller asset would).</summary>
        public AnimatorControllerParameter[] parameters = new AnimatorControllerParameter[0];
        /// <summary>State machine behaviours of the controller; each gets OnStateEnter when a state is played.</summary>
        public List<StateMachineBehaviour> behaviours = new List<StateMachineBehaviour>();
        private readonly Dictionary<int, string> _states = new Dictionary<int, string>();
        private readonly Dictionary<int, float> _weights = new Dictionary<int, float>();
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        /// <summary>Triggers set and not yet consumed.</summary>
        public readonly HashSet<string> triggers = new HashSet<string>();
        /// <summary>Per layer: the clip played, when it began and the index of its next event.</summary>
        [NonSerialized] private readonly Dictionary<int, (AnimationClip clip, float start, int next)> _clips = new Dictionary<int, (AnimationClip, float, int)>();

        public void Play(string stateName) { Play(stateName, -1); }

        public void Play(string stateName, int layer, float normalizedTime = 0f)
        {
            int l = Math.Max(layer, 0);
            _states[l] = stateName;
            var info = new AnimatorStateInfo { Name = stateName, normalizedTime = normalizedTime };
            _clips.Remove(l);
            AnimationClip clip = runtimeAnimatorController?.animationClips.FirstOrDefault(c => c != null && c.name == stateName);
            if (clip != null && clip.events.Length > 0)
            {
                _clips[l] = (clip, Time.time, 0);
                Loop.Animators.Add(this);
            }
            foreach (StateMachineBehaviour b in behaviours.ToArray()) b.OnStateEnter(this, info, l);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            // normalizedTime is always 0 here, whatever time has passed or was given to Play,
            // while Unity reports how far the current state has played.
            _states.TryGetValue(layerIndex, out string s);
            return new AnimatorStateInfo { Name = s };
        }

        public void SetTrigger(string name) { triggers.Add(name); }
        public void SetBool(string name, bool value) { _values[name] = value; }
        public bool GetBool(string name) { return _values.TryGetValue(name, out object v) && v is bool b && b; }
        public void SetInteger(string name, int value) { _values[name] = value; }
        public void SetFloat(string name, float value) { _values[name] = value; }
        public void SetLayerWeight(int layerIndex, float weight) { _weights[layerIndex] = weight; }
        public float GetLayerWeight(int layerIndex) { return _weights.TryGetValue(layerIndex, out float w) ? w : layerIndex == 0 ? 1f : 0f; }

        /// <summary>Sends each event that the clips played have passed; false once none is left to send.</summary>
        internal bool SendEvents()
        {
            foreach (int l in _clips.Keys.ToArray())
                while (_clips.TryGetValue(l, out var p) && p.next < p.clip.events.Length && p.clip.events[p.next].time <= (Time.time - p.start) * speed)
                {
                    _clips[l] = (p.clip, p.start, p.next + 1);
                    gameObject.SendMessage(p.clip.events[p.next].functionName);
                }
            return _clips.Values.Any(p => p.next < p.clip.events.Length);
        }
    }

    public class Animation : Behaviour
    {
        public string lastPlayed { get; private set; }
        /// <summary>
        /// Records the object's name and plays nothing, while Unity plays the default clip.
        /// </summary>
        public bool Play() { lastPlayed = name; return true; }
        public bool Play(string animation) { lastPlayed = animation; return true; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public float volume = 1f;
        public float pitch = 1f;
        public float panStereo;
        public float spatialBlend;
        private bool _playing;
        private float _start;

        public bool isPlaying
        {
            get
            {
                if (!_playing || clip == null) return false;
                if (loop) return true;
                return Time.realtimeSinceStartup < _start + clip.length / Math.Max(Math.Abs(pitch), 0.01f);
            }
        }

        public float time
        {
            get { return _playing ? Math.Max(0, Time.realtimeSinceStartup - _start) : 0f; }
            set { _start = Time.realtimeSinceStartup - value; }
        }

        public void Play() { PlayDelayed(0f); }

        public void PlayDelayed(float delay)
        {
            if (clip == null) return;
            _playing = true;
            _start = Time.realtimeSinceStartup + delay;
        }

        public void Stop() { _playing = false; }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        /// <summary>
        /// Draws nothing, as do Graphics.Blit and the GUI.Label overloads below, while Unity draws
        /// lines, copies textures and draws labels.
        /// </summary>
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
    }

    public class GUIContent
    {
        public string text;
        public GUIContent() { }
        public GUIContent(string text) { this.text = text; }
    }

    public class GUIStyleState
    {
        public Texture2D background;
        public Color textColor = Color.black;
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public class GUIStyle
    {
        public GUIStyleState normal = new GUIStyleState();
        public RectOffset padding = new RectOffset();
        public int fontSize = 12;
        public TextAnchor alignment;
        public GUIStyle() { }
        public GUIStyle(GUIStyle other) { normal = other.normal; padding = other.padding; fontSize = other.fontSize; alignment = other.alignment; }

        /// <summary>A fixed-width estimate: half the font size a character, plus padding.</summary>
        public Vector2 CalcSize(GUIContent content)
        {
            int n = content?.text?.Length ?? 0;
            return new Vector2(n * fontSize * 0.5f + padding.horizontal, fontSize + padding.vertical);
        }
    }

    public class GUISkin : Object
    {
        public GUIStyle label = new GUIStyle();
    }

    public static class GUI
    {
        public static GUISkin skin { get; set; } = new GUISkin();
        public static void Label(Rect position, string text) { }
        public static void Label(Rect position, string text, GUIStyle style) { }
        public static void Label(Rect position, GUIContent content, GUIStyle style) { }
    }

    /// <summary>The platform's social services: nobody is signed in here, so sign-in is refused.</summary>
    public static class Social
    {
        private class LocalUser : ILocalUser
        {
            public bool authenticated { get { return false; } }
            public void Authenticate(Action<bool> callback) { callback?.Invoke(false); }
            public void Authenticate(Action<bool, string> callback) { callback?.Invoke(false, "Not signed in"); }
        }

        /// <summary>Progress reports asked for: achievement id and percent.</summary>
        public static readonly List<KeyValuePair<string, double>> Reported = new List<KeyValuePair<string, double>>();

        public static ILocalUser localUser { get; } = new LocalUser();

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            Reported.Add(new KeyValuePair<string, double>(achievementID, progress));
            callback?.Invoke(localUser.authenticated);
        }

        public static void LoadAchievements(Action<IAchievement[]> callback) { callback?.Invoke(new IAchievement[0]); }

        public static void LoadAchievementDescriptions(Action<IAchievementDescription[]> callback) { callback?.Invoke(new IAchievementDescription[0]); }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
        void Authenticate(Action<bool, string> callback);
    }

    public interface IAchievement
    {
        string id { get; set; }
        double percentCompleted { get; set; }
    }

    public interface IAchievementDescription
    {
        string id { get; set; }
        string achievedDescription { get; }
    }
}

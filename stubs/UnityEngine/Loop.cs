// Stand-in only, not a Unity API: the host's side of the stand-in engine. It keeps the world of objects,
// steps frames with a given delta time (messages, coroutines, invokes, scene loads, destruction),
// feeds input (clicks, hover, keys, touches) and resets everything between runs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace StandIn
{
    /// <summary>
    /// Each Step advances time, runs pending scene loads and any due Starts, then FixedUpdate,
    /// Update, animator events, invokes, coroutine resumes and LateUpdate on started active
    /// behaviours, and last the due destroys. Objects built while BuildingAsset is set stay out of
    /// World, and Deferred holds Awake and OnEnable until a whole build has ended.
    /// </summary>
    public static class Loop
    {
        public const string DontDestroyScene = "DontDestroyOnLoad";
        public const float DefaultDelta = 1f / 30f;

        internal static readonly List<GameObject> World = new List<GameObject>();
        private static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
        private static readonly List<Object> _toDestroy = new List<Object>();
        private static readonly List<Invocation> _invokes = new List<Invocation>();
        private static List<MonoBehaviour> _deferred;
        internal static readonly Dictionary<string, Object> Assets = new Dictionary<string, Object>();
        /// <summary>Animators playing a clip with events still to send.</summary>
        internal static readonly HashSet<Animator> Animators = new HashSet<Animator>();

        internal static bool BuildingAsset;
        internal static bool LoadingScene;
        internal static string CurrentScene = "Untitled";
        internal static int FrameCount;

        /// <summary>Every line the game logged, with its level ("Log", "Warning", "Error", "Exception").</summary>
        public static readonly List<string> Log = new List<string>();
        /// <summary>Where log lines are also written (the example prints them); null for none.</summary>
        public static Action<string> Echo;
        /// <summary>URLs that Application.OpenURL was asked to open.</summary>
        public static readonly List<string> OpenedUrls = new List<string>();
        public static bool QuitRequested;

        public static IEnumerable<string> Errors { get { return Log.Where(l => l.StartsWith("Error") || l.StartsWith("Exception")); } }

        internal static void Write(string level, string message)
        {
            string line = level + ": " + message;
            Log.Add(line);
            Echo?.Invoke(line);
        }

        /// <summary>Destroys every object, clears time, input, scenes, assets and the log; PlayerPrefs too unless kept.</summary>
        public static void Reset(bool keepPrefs = false)
        {
            foreach (GameObject go in World.ToArray())
                if (go.transform.parent == null) { try { go.DestroyNow(); } catch (Exception e) { Write("Exception", e.ToString()); } }
            World.Clear(); _behaviours.Clear(); Animators.Clear(); _toDestroy.Clear(); _invokes.Clear(); Assets.Clear();
            _deferred = null; BuildingAsset = false; CurrentScene = "Untitled"; FrameCount = 0;
            Time.Reset(); Input.Reset(); SceneManager.Reset(); Screen.Reset();
            UnityEngine.Random.InitState(0);
            Log.Clear(); OpenedUrls.Clear(); QuitRequested = false; Social.Reported.Clear(); Handheld.Played.Clear();
            if (!keepPrefs) PlayerPrefs.DeleteAll();
            PlayerPrefs.Reload();
            ResetHooks?.Invoke();
        }

        /// <summary>Plug-in stand-ins register here to clear their own state on Reset.</summary>
        public static event Action ResetHooks;

        /// <summary>Builds an asset (a prefab or a loose object) that is not in the world and registers it for Resources.Load.</summary>
        public static GameObject Prefab(string resourcePath, Action<GameObject> build)
        {
            GameObject go = Asset(resourcePath == null ? "Prefab" : resourcePath.Substring(resourcePath.LastIndexOf('/') + 1), build);
            if (resourcePath != null) Assets[resourcePath] = go;
            return go;
        }

        /// <summary>Builds a prefab that a scene field refers to, without registering it under a path.</summary>
        public static GameObject Asset(string name, Action<GameObject> build)
        {
            bool was = BuildingAsset;
            BuildingAsset = true;
            try
            {
                var go = new GameObject(name);
                build?.Invoke(go);
                return go;
            }
            finally { BuildingAsset = was; }
        }

        /// <summary>Registers an asset (material, controller, clip, sprite) for Resources.Load.</summary>
        public static void Register(string resourcePath, Object asset) { Assets[resourcePath] = asset; }

        /// <summary>Steps one frame of <paramref name="dt"/> seconds of real time.</summary>
        public static void Step(float dt = DefaultDelta)
        {
            FrameCount++;
            Time.Advance(dt);
            SceneManager.ProcessPending();
            RunStarts();
            // FixedUpdate runs exactly once per Step, whatever dt is, unlike Unity, which runs it
            // on its own fixed timestep, zero or several times in a frame depending on the frame's
            // length. Here Run(1f) at the default delta gives ceil(30 - 0.0001) = 30 frames, so 30
            // FixedUpdate calls.
            foreach (MonoBehaviour mb in Active()) Messages.Invoke(mb, "FixedUpdate");
            foreach (MonoBehaviour mb in Active()) Messages.Invoke(mb, "Update");
            foreach (Animator a in Animators.ToArray())
                if (Object.IsNull(a) || a.isActiveAndEnabled && !a.SendEvents()) Animators.Remove(a);
            RunInvokes();
            foreach (MonoBehaviour mb in _behaviours.ToArray())
                if (!Object.IsNull(mb))
                    foreach (Coroutine co in mb._coroutines.ToArray()) co.Resume();
            foreach (MonoBehaviour mb in Active()) Messages.Invoke(mb, "LateUpdate");
            RunDestroys();
            Input.EndFrame();
        }

        /// <summary>Steps frames until <paramref name="seconds"/> of real time have passed.</summary>
        public static void Run(float seconds, float dt = DefaultDelta)
        {
            int frames = (int)Math.Ceiling(seconds / dt - 1e-4);
            for (int i = 0; i < frames; i++) Step(dt);
        }

        /// <summary>Steps frames until the condition holds; false if it did not within the time given.</summary>
        public static bool RunUntil(Func<bool> condition, float maxSeconds = 60f, float dt = DefaultDelta)
        {
            for (float t = 0; t < maxSeconds; t += dt)
            {
                if (condition()) return true;
                Step(dt);
            }
            return condition();
        }

        private static IEnumerable<MonoBehaviour> Active()
        {
            foreach (MonoBehaviour mb in _behaviours.ToArray())
                if (!Object.IsNull(mb) && mb._started && mb.isActiveAndEnabled) yield return mb;
        }

        private static void RunStarts()
        {
            bool any = true;
            while (any)
            {
                any = false;
                foreach (MonoBehaviour mb in _behaviours.ToArray())
                    if (!Object.IsNull(mb) && !mb._started && mb._awoken && mb.isActiveAndEnabled)
                    {
                        mb._started = true;
                        any = true;
                        Messages.Invoke(mb, "Start");
                    }
            }
        }

        private static void RunDestroys()
        {
            foreach (Object o in _toDestroy.ToArray())
                if (o._destroyed || o._destroyAt <= Time.time)
                {
                    _toDestroy.Remove(o);
                    if (!o._destroyed) o.DestroyNow();
                }
        }

        internal static void ScheduleDestroy(Object o)
        {
            if (!_toDestroy.Contains(o)) _toDestroy.Add(o);
        }

        internal static bool NeedsRectTransform(Type t)
        {
            return t.Namespace == "UnityEngine.UI" || t.Namespace == "UnityEngine.EventSystems" || t == typeof(Canvas) || t == typeof(CanvasGroup);
        }

        // ---- messages --------------------------------------------------------------------------------

        internal static void ComponentAdded(Component c)
        {
            if (!(c is MonoBehaviour mb)) return;
            _behaviours.Add(mb);
            if (c.gameObject.activeInHierarchy) Wake(mb);
        }

        private static void Wake(MonoBehaviour mb)
        {
            if (_deferred != null) { _deferred.Add(mb); return; }
            if (Object.IsNull(mb) || !mb.gameObject.activeInHierarchy) return;
            if (!mb._awoken)
            {
                mb._awoken = true;
                Messages.Invoke(mb, "Awake");
            }
            if (Object.IsNull(mb) || !mb._enabled || !mb.gameObject.activeInHierarchy) return;
            Messages.Invoke(mb, "OnEnable");
            // A UI object is laid out when it appears, which tells it its rect's dimensions
            if (!Object.IsNull(mb) && mb.transform is RectTransform) Messages.Invoke(mb, "OnRectTransformDimensionsChange");
        }

        /// <summary>Runs <paramref name="build"/> with Awake and OnEnable held until it ends, as Unity does for a loaded scene.</summary>
        internal static void Deferred(Action build)
        {
            if (_deferred != null) { build(); return; }
            var list = _deferred = new List<MonoBehaviour>();
            try { build(); }
            finally
            {
                _deferred = null;
                foreach (MonoBehaviour mb in list) Wake(mb);
            }
        }

        internal static void ActiveChanged(GameObject go, bool active)
        {
            foreach (Component c in go._components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || Object.IsNull(mb)) continue;
                if (active) Wake(mb);
                else
                {
                    if (mb._enabled && mb._awoken) Messages.Invoke(mb, "OnDisable");
                    foreach (Coroutine co in mb._coroutines.ToArray()) co.Stop();
                }
            }
            foreach (Transform child in go.transform._children.ToArray())
                if (child.gameObject._activeSelf) ActiveChanged(child.gameObject, active);
        }

        internal static void EnabledChanged(Behaviour b, bool enabled)
        {
            if (!(b is MonoBehaviour mb)) return;
            if (enabled) Wake(mb);
            else if (mb._awoken) Messages.Invoke(mb, "OnDisable");
        }

        internal static void ComponentDestroyed(Component c)
        {
            if (!(c is MonoBehaviour mb)) return;
            if (mb._awoken && mb.isActiveAndEnabled) Messages.Invoke(mb, "OnDisable");
            if (mb._awoken) Messages.Invoke(mb, "OnDestroy");
            foreach (Coroutine co in mb._coroutines.ToArray()) co.Stop();
            _invokes.RemoveAll(i => i.Target == mb);
            _behaviours.Remove(mb);
        }

        // ---- invokes ---------------------------------------------------------------------------------

        private class Invocation
        {
            public MonoBehaviour Target;
            public string Method;
            public float Next, Rate;
        }

        internal static void AddInvoke(MonoBehaviour mb, string method, float time, float rate)
        {
            _invokes.Add(new Invocation { Target = mb, Method = method, Next = Time.time + time, Rate = rate });
        }

        internal static void CancelInvoke(MonoBehaviour mb, string method)
        {
            _invokes.RemoveAll(i => i.Target == mb && (method == null || i.Method == method));
        }

        private static void RunInvokes()
        {
            foreach (Invocation inv in _invokes.ToArray())
            {
                if (inv.Next > Time.time || !_invokes.Contains(inv)) continue;
                if (Object.IsNull(inv.Target)) { _invokes.Remove(inv); continue; }
                if (inv.Rate > 0) inv.Next += inv.Rate; else _invokes.Remove(inv);
                if (inv.Target.gameObject.activeInHierarchy) Messages.Invoke(inv.Target, inv.Method);
            }
        }

        // ---- input -----------------------------------------------------------------------------------

        /// <summary>A key pressed: Input.GetKeyDown and GetKey answer true during the next frame.</summary>
        public static void PressKey(KeyCode key) { Input.Press(key); }

        /// <summary>A mouse click on an object: mouse messages to a scene object, pointer handlers, button and event triggers to UI.</summary>
        public static void Click(GameObject go)
        {
            if (Object.IsNull(go) || !go.activeInHierarchy) throw new InvalidOperationException("Cannot click an inactive or destroyed object");
            Camera cam = Camera.main;
            Input.mousePosition = cam != null ? cam.WorldToScreenPoint(go.transform.position) : go.transform.position;
            Input.PressMouse();
            var data = new PointerEventData(EventSystem.current) { position = Input.mousePosition, pointerPress = go };
            if (!IsUi(go))
            {
                if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(null);
                // Mouse messages go straight to the object here, with no collider needed and
                // nothing in front able to block the click; Unity sends OnMouseDown and the rest
                // only to the object whose collider the mouse ray hits.
                go.SendMessage("OnMouseDown", SendMessageOptions.DontRequireReceiver);
                if (!Object.IsNull(go)) go.SendMessage("OnMouseUp", SendMessageOptions.DontRequireReceiver);
                if (!Object.IsNull(go)) go.SendMessage("OnMouseUpAsButton", SendMessageOptions.DontRequireReceiver);
                return;
            }
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(go);
            // Handlers are sought only on the clicked object's own components, unlike Unity's
            // input module, which passes a press up the parents to the first object that handles
            // it. A click on a button's child text reaches the button in Unity, but not here.
            Pointer<IPointerDownHandler>(go, h => h.OnPointerDown(data));
            Trigger(go, EventTriggerType.PointerDown, data);
            Pointer<IPointerUpHandler>(go, h => h.OnPointerUp(data));
            Trigger(go, EventTriggerType.PointerUp, data);
            Pointer<IPointerClickHandler>(go, h => h.OnPointerClick(data));
            Trigger(go, EventTriggerType.PointerClick, data);
        }

        /// <summary>The pointer moves onto an object (true) or off it (false).</summary>
        public static void Hover(GameObject go, bool enter)
        {
            var data = new PointerEventData(EventSystem.current) { position = Input.mousePosition };
            if (!IsUi(go)) { go.SendMessage(enter ? "OnMouseEnter" : "OnMouseExit", SendMessageOptions.DontRequireReceiver); return; }
            if (enter) { Pointer<IPointerEnterHandler>(go, h => h.OnPointerEnter(data)); Trigger(go, EventTriggerType.PointerEnter, data); }
            else { Pointer<IPointerExitHandler>(go, h => h.OnPointerExit(data)); Trigger(go, EventTriggerType.PointerExit, data); }
        }

        /// <summary>Sets the touches that Input reports during the next frame.</summary>
        public static void SetTouches(params Touch[] touches) { Input.SetTouches(touches); }

        private static bool IsUi(GameObject go) { return go.transform is RectTransform; }

        private static void Pointer<T>(GameObject go, Action<T> send)
        {
            foreach (Component c in go.GetComponents<Component>())
                if (c is T h && (!(c is Behaviour b) || b.isActiveAndEnabled) && !Object.IsNull(c))
                {
                    // As Unity's event system: a handler's exception is logged, the input goes on
                    try { send(h); } catch (Exception e) { Debug.LogException(e); }
                }
        }

        private static void Trigger(GameObject go, EventTriggerType type, BaseEventData data)
        {
            foreach (EventTrigger t in go.GetComponents<EventTrigger>())
                if (t.isActiveAndEnabled)
                    foreach (EventTrigger.Entry e in t.triggers.ToArray())
                        if (e.eventID == type)
                        {
                            try { e.callback.Invoke(data); } catch (Exception ex) { Debug.LogException(ex); }
                        }
        }
    }

    internal static class Cloner
    {
        internal static GameObject CloneGameObject(GameObject original, Transform parent)
        {
            var map = new Dictionary<Object, Object>();
            var order = new List<GameObject>();
            bool was = Loop.BuildingAsset;
            Loop.BuildingAsset = true;
            GameObject root;
            try
            {
                root = Copy(original, map, order);
                foreach (var pair in map.ToArray())
                    if (pair.Key is Component)
                        CopyFields(pair.Key, pair.Value, map);
            }
            finally { Loop.BuildingAsset = was; }
            root.name = original.name + "(Clone)";
            if (was) return root;
            Loop.Deferred(() =>
            {
                foreach (GameObject go in order)
                {
                    go._asset = false;
                    go._scene = Loop.CurrentScene;
                    Loop.World.Add(go);
                }
                if (parent != null) root.transform.SetParent(parent, false);
                foreach (GameObject go in order)
                    foreach (Component c in go._components)
                        Loop.ComponentAdded(c);
            });
            return root;
        }

        private static GameObject Copy(GameObject src, Dictionary<Object, Object> map, List<GameObject> order)
        {
            var go = new GameObject(src.name);
            order.Add(go);
            go._activeSelf = src._activeSelf;
            go.tag = src.tag;
            go.layer = src.layer;
            map[src] = go;
            if (src.transform is RectTransform) go.AddComponent<RectTransform>();
            map[src.transform] = go.transform;
            foreach (Component c in src._components)
            {
                if (c is Transform || Object.IsNull(c)) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(copy);
                map[c] = copy;
            }
            foreach (Transform child in src.transform._children)
            {
                GameObject cc = Copy(child.gameObject, map, order);
                cc.transform._parent = go.transform;
                go.transform._children.Add(cc.transform);
            }
            return go;
        }

        internal static Object CloneAsset(Object original)
        {
            var copy = (Object)Activator.CreateInstance(original.GetType(), true);
            CopyFields(original, copy, new Dictionary<Object, Object>());
            copy.name = original.name + "(Clone)";
            return copy;
        }

        private static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            for (Type t = src.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                bool engine = t.Assembly == typeof(Object).Assembly;
                foreach (var f in t.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsInitOnly && !engine) continue;
                    if (!engine && !f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
                    if (!engine && !Serialized(f.FieldType)) continue;
                    f.SetValue(dst, Map(f.GetValue(src), map, 0));
                }
            }
        }

        /// <summary>As Unity's serializer leaves a component of a scene or prefab (built by the host as the inspector would):
        /// null serialized strings, arrays, lists and serializable classes of the game's own fields become empty ones.
        /// A component the game adds at run time keeps its C# defaults.</summary>
        internal static void SerializedDefaults(object o, int depth = 0)
        {
            for (Type t = o.GetType(); t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
                foreach (var f in t.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsInitOnly || !f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
                    Type ft = f.FieldType;
                    if (f.GetValue(o) != null || !Serialized(ft) || typeof(Object).IsAssignableFrom(ft)) continue;
                    if (ft == typeof(string)) f.SetValue(o, string.Empty);
                    else if (ft.IsArray) f.SetValue(o, Array.CreateInstance(ft.GetElementType(), 0));
                    else if (!ft.IsValueType && depth < 7 && ft.GetConstructor(Type.EmptyTypes) != null)
                    {
                        object v = Activator.CreateInstance(ft);
                        if (!(v is IList)) SerializedDefaults(v, depth + 1);
                        f.SetValue(o, v);
                    }
                }
        }

        private static bool Serialized(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return Serialized(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serialized(t.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(t)) return false;
            return t.IsSerializable || t.IsValueType && t.Assembly == typeof(Object).Assembly;
        }

        private static object Map(object value, Dictionary<Object, Object> map, int depth)
        {
            if (value == null) return null;
            if (value is Object o) return map.TryGetValue(o, out Object m) ? m : o;
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string || value is Delegate) return value;
            if (value is Array a)
            {
                Array copy = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(Map(a.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (value is IList list && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(t);
                foreach (object item in list) copy.Add(Map(item, map, depth + 1));
                return copy;
            }
            if (t.IsValueType || depth > 7 || !t.IsSerializable || t.GetConstructor(Type.EmptyTypes) == null) return value;
            object obj = Activator.CreateInstance(t);
            CopyFields(value, obj, map);
            return obj;
        }
    }
}

// Stand-in for the iTween plug-in: each call adds an iTween component to its target that moves, scales, fades audio
// or runs a value over frames (after "delay", for "time" or at "speed", in scaled or unscaled time), sends
// "onstart", "onupdate" and "oncomplete" to their targets, and then removes itself. Hash keys are case-insensitive.
using System;
using System.Collections;
using System.Reflection;
using UnityEngine;

public class iTween : MonoBehaviour
{
    public enum EaseType { linear, easeOutCubic, easeInOutCubic, easeInOutCirc, easeInBack, easeOutBack }

    private enum Kind { Move, Scale, Value, Audio }

    [NonSerialized] private Kind _kind;
    [NonSerialized] private Hashtable _args;
    [NonSerialized] private Vector3[] _points;
    [NonSerialized] private float _elapsed, _delay, _duration;
    [NonSerialized] private bool _realtime, _begun, _done;
    [NonSerialized] private EaseType _ease;

    /// <summary>A table from pairs of key and value.</summary>
    public static Hashtable Hash(params object[] args)
    {
        if (args.Length % 2 != 0) { Debug.LogError("Tween Error: Hash requires an even number of arguments!"); return null; }
        var table = new Hashtable(args.Length / 2);
        for (int i = 0; i < args.Length; i += 2) table[args[i]] = args[i + 1];
        return table;
    }

    /// <summary>Moves to "position" (a Vector3) or along "path" (Vector3[]), in world space or local when "islocal".</summary>
    public static void MoveTo(GameObject target, Hashtable args) { Launch(target, args, Kind.Move); }

    public static void ScaleTo(GameObject target, Vector3 scale, float time) { ScaleTo(target, Hash("scale", scale, "time", time)); }

    /// <summary>Scales to "scale" (a Vector3).</summary>
    public static void ScaleTo(GameObject target, Hashtable args) { Launch(target, args, Kind.Scale); }

    public static void ScaleFrom(GameObject target, Vector3 scale, float time) { ScaleFrom(target, Hash("scale", scale, "time", time)); }

    /// <summary>Sets the scale to "scale" at once, then scales back to the scale it had.</summary>
    public static void ScaleFrom(GameObject target, Hashtable args)
    {
        iTween tween = Launch(target, args, Kind.Scale);
        Vector3 original = target.transform.localScale;
        target.transform.localScale = (Vector3)tween._args["scale"];
        tween._args["scale"] = original;
    }

    /// <summary>Runs a number from "from" to "to", sending each value to "onupdate" (a method name or a delegate).</summary>
    public static void ValueTo(GameObject target, Hashtable args) { Launch(target, args, Kind.Value); }

    public static void AudioTo(GameObject target, float volume, float pitch, float time) { AudioTo(target, Hash("volume", volume, "pitch", pitch, "time", time)); }

    /// <summary>Fades "volume" and "pitch" of the target's AudioSource (each stays if not given).</summary>
    public static void AudioTo(GameObject target, Hashtable args) { Launch(target, args, Kind.Audio); }

    /// <summary>Stops every tween.</summary>
    public static void Stop()
    {
        foreach (iTween tween in FindObjectsOfType<iTween>()) tween.Kill();
    }

    /// <summary>Stops the tweens on the target.</summary>
    public static void Stop(GameObject target)
    {
        foreach (iTween tween in target.GetComponents<iTween>()) tween.Kill();
    }

    private static iTween Launch(GameObject target, Hashtable args, Kind kind)
    {
        var table = new Hashtable();
        foreach (DictionaryEntry e in args) table[e.Key.ToString().ToLowerInvariant()] = e.Value;
        // A new move, scale or audio tween takes over from one of its kind on the target; value tweens run side by side.
        if (kind != Kind.Value)
            foreach (iTween old in target.GetComponents<iTween>())
                if (old._kind == kind) old.Kill();
        iTween tween = target.AddComponent<iTween>();
        tween._kind = kind;
        tween._args = table;
        tween._delay = Number(table, "delay", 0f);
        tween._realtime = table["ignoretimescale"] is bool b && b;
        object ease = table["easetype"];
        tween._ease = ease is EaseType et ? et : ease is string s && Enum.TryParse(s, true, out EaseType parsed) ? parsed : EaseType.linear;
        return tween;
    }

    private static float Number(Hashtable args, string key, float otherwise)
    {
        object v = args[key];
        return v == null ? otherwise : Convert.ToSingle(v);
    }

    private void Kill()
    {
        _done = true;
        Destroy(this);
    }

    private void Update()
    {
        if (_done) return;
        if (_args == null) { Kill(); return; }
        _elapsed += _realtime ? Time.unscaledDeltaTime : Time.deltaTime;
        if (_elapsed < _delay) return;
        if (!_begun && !Begin()) return;
        float t = _duration <= 0f ? 1f : (_elapsed - _delay) / _duration;
        Vector3 v = t >= 1f ? _points[_points.Length - 1] : Along(_points, Ease(_ease, t));
        Apply(v);
        if (_done) return;
        Call("onupdate", _kind == Kind.Value ? v.x : _args["onupdateparams"]);
        if (t < 1f || _done) return;
        Kill();
        Call("oncomplete", _args["oncompleteparams"]);
    }

    /// <summary>Reads the values it starts from when the delay is over; false (and gone) if the target cannot be tweened.</summary>
    private bool Begin()
    {
        _begun = true;
        bool local = _args["islocal"] is bool b && b;
        Vector3 from;
        switch (_kind)
        {
            case Kind.Move:
                from = local ? transform.localPosition : transform.position;
                if (_args["path"] is Vector3[] path)
                    _points = _args["movetopath"] is bool m && !m ? (Vector3[])path.Clone() : Prepend(from, path);
                else
                    _points = new[] { from, (Vector3)_args["position"] };
                break;
            case Kind.Scale:
                _points = new[] { transform.localScale, (Vector3)_args["scale"] };
                break;
            case Kind.Value:
                _points = new[] { new Vector3(Number(_args, "from", 0f), 0, 0), new Vector3(Number(_args, "to", 0f), 0, 0) };
                break;
            case Kind.Audio:
                AudioSource source = GetComponent<AudioSource>();
                if (source == null) { Debug.LogError("iTween Error: AudioTo requires an AudioSource on " + name); Kill(); return false; }
                _points = new[] { new Vector3(source.volume, source.pitch, 0), new Vector3(Number(_args, "volume", source.volume), Number(_args, "pitch", source.pitch), 0) };
                break;
        }
        _duration = _args.ContainsKey("speed") && !_args.ContainsKey("time")
            ? Length(_points) / Math.Max(Number(_args, "speed", 1f), 1e-6f)
            : Number(_args, "time", 1f);
        Call("onstart", _args["onstartparams"]);
        return !_done;
    }

    private void Apply(Vector3 v)
    {
        switch (_kind)
        {
            case Kind.Move:
                if (_args["islocal"] is bool b && b) transform.localPosition = v; else transform.position = v;
                break;
            case Kind.Scale:
                transform.localScale = v;
                break;
            case Kind.Audio:
                AudioSource source = GetComponent<AudioSource>();
                if (source != null) { source.volume = v.x; source.pitch = v.y; }
                break;
        }
    }

    /// <summary>Calls a callback: a delegate, or a method by name on "...target" (default this target) as SendMessage does.</summary>
    private void Call(string key, object arg)
    {
        object callback = _args[key];
        if (callback == null) return;
        if (callback is Delegate d)
        {
            try { d.DynamicInvoke(d.Method.GetParameters().Length == 0 ? null : new[] { arg }); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            return;
        }
        GameObject to = _args[key + "target"] as GameObject ?? gameObject;
        string method = callback.ToString();
        foreach (MonoBehaviour mb in to.GetComponents<MonoBehaviour>())
        {
            MethodInfo m = mb is iTween ? null : Messages.Find(mb.GetType(), method);
            if (m == null) continue;
            ParameterInfo[] ps = m.GetParameters();
            object value = arg;
            // As SendMessage: a value the parameter cannot take is not converted, the call fails (ValueTo sends floats).
            if (ps.Length == 1 && value != null && !ps[0].ParameterType.IsInstanceOfType(value))
            {
                Debug.LogError("Failed to call function " + method + " of class " + mb.GetType().Name + ": it takes " + ps[0].ParameterType.Name + ", not " + value.GetType().Name);
                continue;
            }
            Messages.Invoke(mb, method, value);
        }
    }

    private static Vector3[] Prepend(Vector3 first, Vector3[] rest)
    {
        var all = new Vector3[rest.Length + 1];
        all[0] = first;
        rest.CopyTo(all, 1);
        return all;
    }

    private static float Length(Vector3[] points)
    {
        float total = 0f;
        for (int i = 0; i < points.Length - 1; i++) total += Vector3.Distance(points[i], points[i + 1]);
        return total;
    }

    /// <summary>The point at fraction <paramref name="t"/> of the way along the polyline (beyond its ends when t is outside 0..1).</summary>
    private static Vector3 Along(Vector3[] points, float t)
    {
        float d = t * Length(points);
        for (int i = 0; i < points.Length - 1; i++)
        {
            float segment = Vector3.Distance(points[i], points[i + 1]);
            if ((d <= segment || i == points.Length - 2) && segment > 0f) return points[i] + (points[i + 1] - points[i]) * (d / segment);
            d -= segment;
        }
        return points[points.Length - 1];
    }

    private static float Ease(EaseType ease, float t)
    {
        const float c = 1.70158f;
        switch (ease)
        {
            case EaseType.easeOutCubic: return 1f - (1f - t) * (1f - t) * (1f - t);
            case EaseType.easeInOutCubic: return t < 0.5f ? 4f * t * t * t : 1f - (float)Math.Pow(2f - 2f * t, 3) / 2f;
            case EaseType.easeInOutCirc: return t < 0.5f ? (1f - (float)Math.Sqrt(1f - 4f * t * t)) / 2f : ((float)Math.Sqrt(1f - (2f - 2f * t) * (2f - 2f * t)) + 1f) / 2f;
            case EaseType.easeInBack: return (c + 1f) * t * t * t - c * t * t;
            case EaseType.easeOutBack: return 1f + (c + 1f) * (t - 1f) * (t - 1f) * (t - 1f) + c * (t - 1f) * (t - 1f);
            default: return t;
        }
    }
}

// Stand-in for the PlayMaker plug-in: PlayMakerFSM holds a start state and transitions (state, event, next state;
// a transition from no state is global), set by the host's scene-building code or read from a small text asset.
// SendEvent follows them and ActiveStateName answers; states run no actions.
using System;
using System.Collections.Generic;
using UnityEngine;

public class PlayMakerFSM : MonoBehaviour
{
    /// <summary>In state <see cref="from"/>, <see cref="@event"/> leads to <see cref="to"/>; from empty, null or "*" means any state.</summary>
    [Serializable]
    public class Transition
    {
        public string from;
        public string @event;
        public string to;

        public Transition() { }

        public Transition(string from, string @event, string to) { this.from = from; this.@event = @event; this.to = to; }

        public bool IsGlobal { get { return string.IsNullOrEmpty(from) || from == "*"; } }

        public override string ToString() { return (IsGlobal ? "*" : from) + " " + @event + " " + to; }
    }

    /// <summary>The state the FSM is in until its first transition (and in every clone that Instantiate makes).</summary>
    public string startState = string.Empty;
    public List<Transition> transitions = new List<Transition>();
    [NonSerialized] private string _active;

    /// <summary>The current state: the start state until an event has led elsewhere; empty when there is none.</summary>
    public string ActiveStateName { get { return _active ?? startState ?? string.Empty; } }

    /// <summary>Follows the transition of the current state for the event, else a global one for it; an unknown event does nothing.</summary>
    public void SendEvent(string eventName)
    {
        string current = ActiveStateName;
        Transition global = null;
        foreach (Transition t in transitions.ToArray())
        {
            if (t == null || t.@event != eventName) continue;
            if (t.IsGlobal) { global = global ?? t; continue; }
            if (t.from == current) { _active = t.to ?? string.Empty; return; }
        }
        if (global != null) _active = global.to ?? string.Empty;
    }

    /// <summary>Host side: puts the FSM in a state without an event.</summary>
    public void SetState(string state) { _active = state ?? string.Empty; }

    /// <summary>Host side: adds a transition; a null, empty or "*" <paramref name="from"/> makes it global.</summary>
    public PlayMakerFSM AddTransition(string from, string @event, string to)
    {
        transitions.Add(new Transition(from, @event, to));
        return this;
    }

    /// <summary>Host side: reads a text asset, see <see cref="Load(string)"/>.</summary>
    public PlayMakerFSM Load(TextAsset asset) { return Load(asset.text); }

    /// <summary>
    /// Host side: reads lines "start STATE" (sets the start state) and "FROM EVENT TO" (adds a transition; FROM "*" for a
    /// global one). Fields are split on tabs when the line has one (so names may hold spaces), else on white space.
    /// Empty lines and lines starting with '#' are skipped.
    /// </summary>
    public PlayMakerFSM Load(string text)
    {
        int number = 0;
        foreach (string raw in (text ?? string.Empty).Split('\n'))
        {
            number++;
            string line = raw.Trim();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            string[] parts = line.Contains("\t")
                ? Array.ConvertAll(line.Split(new[] { '\t' }, StringSplitOptions.RemoveEmptyEntries), p => p.Trim())
                : line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 2 && parts[0] == "start") startState = parts[1];
            else if (parts.Length == 3) AddTransition(parts[0], parts[1], parts[2]);
            else throw new FormatException("PlayMakerFSM line " + number + ": expected 'start STATE' or 'FROM EVENT TO': " + line);
        }
        return this;
    }
}

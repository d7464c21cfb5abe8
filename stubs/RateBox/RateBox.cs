// Stand-in for the PaperPlaneTools Rate Box plug-in: RateBox counts sessions and custom events and checks its
// conditions; Alert keeps its title, message and buttons, and the host answers the last one shown.
using System;
using StandIn;
using UnityEngine;

namespace PaperPlaneTools
{
    /// <summary>When the rate box may show: at least so many sessions (Init calls) and custom events; never once rated or declined.</summary>
    public class RateBoxConditions
    {
        public int MinSessionCount;
        public int MinCustomEventsCount;
    }

    public class RateBox
    {
        static RateBox() { Loop.ResetHooks += () => _instance = null; }

        private static RateBox _instance;
        public static RateBox Instance { get { return _instance ?? (_instance = new RateBox()); } }

        public RateBoxConditions Conditions { get; set; } = new RateBoxConditions();
        public string RateUrl { get; private set; }
        public int SessionCount { get; private set; }
        public int CustomEventCount { get; private set; }
        public bool IsRated { get; private set; }
        public bool IsDeclined { get; private set; }

        /// <summary>Starts a session with the store page to rate on and the conditions to check.</summary>
        public void Init(string rateUrl, RateBoxConditions conditions = null)
        {
            RateUrl = rateUrl;
            if (conditions != null) Conditions = conditions;
            SessionCount++;
        }

        public void IncrementCustomCounter(int value = 1) { CustomEventCount += value; }

        public bool CheckConditionsAreMet()
        {
            return !IsRated && !IsDeclined && SessionCount >= Conditions.MinSessionCount && CustomEventCount >= Conditions.MinCustomEventsCount;
        }

        public void ForceShow()
        {
            new Alert("Rate this app", "If you enjoy playing, would you mind taking a moment to rate it?")
                .SetPositiveButton("Rate", () => { IsRated = true; if (!string.IsNullOrEmpty(RateUrl)) Application.OpenURL(RateUrl); })
                .SetNegativeButton("No, thanks", () => IsDeclined = true)
                .Show();
        }
    }

    public class Alert
    {
        static Alert() { Loop.ResetHooks += () => LastShown = null; }

        /// <summary>Stand-in only: the alert shown last (answered or not).</summary>
        public static Alert LastShown { get; private set; }

        private Action _positive, _negative;

        public Alert(string title, string message) { Title = title; Message = message; }

        public string Title { get; }
        public string Message { get; }
        public string PositiveText { get; private set; }
        public string NegativeText { get; private set; }
        public bool IsShowing { get; private set; }

        public Alert SetPositiveButton(string text, Action action = null) { PositiveText = text; _positive = action; return this; }
        public Alert SetNegativeButton(string text, Action action = null) { NegativeText = text; _negative = action; return this; }

        public Alert Show()
        {
            IsShowing = true;
            LastShown = this;
            Debug.Log("Alert: " + Title + " | " + Message + " [" + PositiveText + "] [" + NegativeText + "]");
            return this;
        }

        /// <summary>Stand-in only: the player presses the positive button; the alert closes and its action runs.</summary>
        public void PressPositive() { Press(PositiveText, _positive); }

        /// <summary>Stand-in only: the player presses the negative button; the alert closes and its action runs.</summary>
        public void PressNegative() { Press(NegativeText, _negative); }

        private void Press(string text, Action action)
        {
            if (!IsShowing) throw new InvalidOperationException("The alert is not showing");
            if (text == null) throw new InvalidOperationException("The alert has no such button");
            IsShowing = false;
            action?.Invoke();
        }
    }
}

/*
 * A button whose label switches between an on text and an off text each time it is selected,
 * reporting the new state to an optional callback.
 */
using System;

namespace CircuitCracker.UI
{
    public class ToggleButton : Button
    {
        private Action<bool> callback;
        private readonly string on;
        private readonly string off;
        private bool state;

        /// <summary>
        /// The label is chosen from the arguments because the base constructor runs before the
        /// fields are set.
        /// </summary>
        public ToggleButton(string on, string off, bool initialValue, Action<bool> callback) : base(initialValue ? on : off)
        {
            this.off = off;
            this.on = on;
            state = initialValue;
            SetCallback(callback);
        }

        public ToggleButton(string on, string off, Action<bool> callback) : this(on, off, false, callback) { }

        public void SetCallback(Action<bool> callback)
        {
            this.callback = callback;
        }

        public override void Select()
        {
            // Base selection behaviour runs first; then the state flips and the label and callback
            // follow the new state.
            base.Select();
            state = !state;
            SetText(state ? on : off);
            if (callback != null)
                callback(state);
        }
    }
}

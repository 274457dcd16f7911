using System;
using Android.Views;
using Android.Widget;

namespace A1207AndroidApp.Fragments
{
    /// <summary>
    /// Represents the state of the A-Scan plot interaction type.
    /// </summary>
    public class AscanInteractionState
    {
        protected AscanInteractionType _interactionType;

        /// <summary>
        /// The event that occurs when plot interaction type changes.
        /// </summary>
        public event Action InteractionChangedByPlotEvent;

        /// <summary>
        /// The event that occurs when keypad interaction type changes.
        /// </summary>
        public event Action InteractionChangedByKeypadEvent;

        /// <summary>
        /// Read-only here; the mode changes only through the setters or Reset.
        /// </summary>
        public AscanInteractionType InteractionType
        {
            get => _interactionType;
        }

        public AscanInteractionState()
        {
            Reset();
        }

        /// <summary>
        /// Returns to Zoom without raising either event, so listeners are not told about a reset.
        /// </summary>
        public void Reset()
        {
            _interactionType = AscanInteractionType.Zoom;
        }

        public void SetInteractionByPlot(AscanInteractionType type)
        {
            // Setting the mode already in effect returns early and raises no event, so handlers
            // fire only on an actual change.
            if (_interactionType == type)
            {
                return;
            }
            // The new mode is stored before the event is raised, so handlers reading
            // InteractionType see the new value.
            _interactionType = type;
            InteractionChangedByPlotEvent?.Invoke();
        }

        /// <summary>
        /// Same rules as SetInteractionByPlot, but only the keypad event is raised.
        /// </summary>
        public void SetInteractionByKeypad(AscanInteractionType type)
        {
            if (_interactionType == type)
            {
                return;
            }

            _interactionType = type;
            InteractionChangedByKeypadEvent?.Invoke();
        }
    }
}

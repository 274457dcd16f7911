/*
 * Holds the current B-scan interaction mode, which starts as Zoom, and raises one of two events
 * depending on whether the plot or the keypad changed it, so that each side can update the other
 * without reacting to its own change.
 */
using System;

namespace A1207AndroidApp.Fragments
{
    public class BscanInteractionState
    {
        public event Action InteractionChangedByPlotEvent;
        public event Action InteractionChangedByKeypadEvent;

        protected BscanInterractionType _interactionType;
        public BscanInterractionType InteractionType
        {
            get { return _interactionType; }
        }

        public BscanInteractionState()
        {
            _interactionType = BscanInterractionType.Zoom;
        }

        public void SetInteractionByPlot(BscanInterractionType type)
        {
            _interactionType = type;
            InteractionChangedByPlotEvent?.Invoke();
        }

        public void SetInteractionByKeypad(BscanInterractionType type)
        {
            _interactionType = type;
            InteractionChangedByKeypadEvent?.Invoke();
        }
    }
}

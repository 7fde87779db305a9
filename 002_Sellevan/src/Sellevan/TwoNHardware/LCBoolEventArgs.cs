/*
 * Event data carrying one boolean, set only through the constructor because the state setter is
 * private.
 */
using System;

namespace Sellevan.TwoNHardware
{
    public class LCBoolEventArgs : EventArgs
    {
        // Private backing field for state
        private bool stateValue;

        public LCBoolEventArgs(bool state)
        {
            this.state = state;
        }

        public bool state
        {
            get => stateValue;
            private set => stateValue = value;
        }
    }
}

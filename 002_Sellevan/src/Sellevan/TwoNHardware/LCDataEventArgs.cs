/*
 * Event data carrying one string; the constructor stores its argument in data, whose setter is
 * private.
 */
using System;

namespace Sellevan.TwoNHardware
{
    public class LCDataEventArgs : EventArgs
    {
        // Private backing field for data
        private string dataValue;

        public LCDataEventArgs(string state)
        {
            this.data = state;
        }

        public string data
        {
            get => dataValue;
            private set => dataValue = value;
        }
    }
}

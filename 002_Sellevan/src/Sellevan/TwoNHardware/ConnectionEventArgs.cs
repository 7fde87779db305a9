using System;

namespace Sellevan.TwoNHardware
{
    /// <summary>
    /// Event args for when the TCP Client connection state changed
    /// </summary>
    public class ConnectionEventArgs : EventArgs
    {
        bool _connectionState;

        /// <summary>
        /// Constructor for TCP connection state property
        /// </summary>
        public ConnectionEventArgs(bool state)
        {
            SetValues(state);
        }

        /// <summary>
        /// TCP connection state property (true = connected, false = disconnected)
        /// </summary>
        public bool connectionstate { get { return _connectionState; } }

        void SetValues(bool state)
        {
            _connectionState = state;
        }
    }

}

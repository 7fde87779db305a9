namespace Sellevan.TwoNLock.Engine.Troubleshooting
{
    /// <summary>What the 2N reports about the door-strike switch the driver is configured to drive.</summary>
    public sealed class SwitchSetupInfo
    {
        /// <summary>
        /// Values are stored as given; OnDurationSeconds is not range-checked, and Active may be
        /// null.
        /// </summary>
        public SwitchSetupInfo(int number, bool enabled, string mode, long onDurationSeconds, bool? active)
        {
            Number = number;
            Enabled = enabled;
            Mode = mode;
            OnDurationSeconds = onDurationSeconds;
            Active = active;
        }

        /// <summary>
        /// The switch number on the 2N, echoed into the report's detail and fix text.
        /// </summary>
        public int Number { get; }
        public bool Enabled { get; }

        /// <summary><c>monostable</c> (pulses open), <c>bistable</c> (toggles), or <c>disable</c>. A monostable strike that wants level-hold would be driven with the wrong verb.</summary>
        public string Mode { get; }

        /// <summary>How long the device lets the strike stay open after an <c>activate</c>.</summary>
        public long OnDurationSeconds { get; }

        /// <summary>The switch's current physical state as the 2N reports it, or null when the status response didn't say (or listed the switch in neither array).</summary>
        public bool? Active { get; }
    }
}

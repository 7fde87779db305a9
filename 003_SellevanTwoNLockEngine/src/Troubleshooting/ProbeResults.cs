namespace Sellevan.TwoNLock.Engine.Troubleshooting
{
    /// <summary>
    /// Everything the troubleshooter probed on the 2N. The flags describe what the <i>API</i> exposed —
    /// a feature can still be missing from the firmware or model even when the call is "enabled".
    /// </summary>
    public sealed class ProbeResults
    {
        /// <summary>
        /// Shown verbatim in report text and check details; null or empty falls back to "the 2N" in
        /// details and "(unknown)" in the report header.
        /// </summary>
        public string DeviceAddress { get; set; }
        /// <summary>
        /// Optional; when empty, the API pass line ends at "answered." and the report header omits
        /// the parenthesised description.
        /// </summary>
        public string DeviceDescription { get; set; }

        /// <summary>The processor has a route to the 2N at all.</summary>
        public bool NetworkReachable { get; set; }

        /// <summary>Something answered the <c>/api/system/status</c> poke — TCP connected and an HTTP exchange completed.</summary>
        public bool ApiResponded { get; set; }

        /// <summary>The configured login is accepted (a credential framing probe returned 200, not 401).</summary>
        public bool CredentialsAccepted { get; set; }

        /// <summary>The 2N has HTTP authentication disabled entirely — true isolation from anything else on the network is not possible on that unit.</summary>
        public bool AuthenticationDisabled { get; set; }

        /// <summary>The <c>system</c> service's <c>status</c> endpoint is authorised.</summary>
        public bool SystemAvailable { get; set; }

        /// <summary>The <c>switch</c> service's <c>caps</c> endpoint is authorised.</summary>
        public bool SwitchAvailable { get; set; }

        /// <summary>The <c>log</c> service's event-log endpoint is authorised.</summary>
        public bool EventLogAvailable { get; set; }

        /// <summary>The <c>directory</c> service's <c>listing</c> endpoint is authorised.</summary>
        public bool DirectoryAvailable { get; set; }

        /// <summary>False when the Automation licence is reported as missing. The one permanent answer a 403 can be: the call genuinely cannot succeed on this device.</summary>
        public bool AutomationLicensed { get; set; }

        /// <summary>How many switches the status response reported as enabled.</summary>
        public int EnabledSwitchCount { get; set; }

        /// <summary>A keypad is present.</summary>
        public bool KeypadCapable { get; set; }

        /// <summary>A card reader is present.</summary>
        public bool CardReaderCapable { get; set; }

        /// <summary>The door-strike switch that was read, or <c>null</c> when it couldn't be (the Switch service is blocked, or the configured number doesn't exist).</summary>
        public SwitchSetupInfo ConfiguredSwitch { get; set; }
    }
}

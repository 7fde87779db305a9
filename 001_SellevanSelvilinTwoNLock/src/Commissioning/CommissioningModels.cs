namespace Sellevan.Selvilin.TwoNLock.Commissioning
{
    /// <summary>Current lock state, summarised for the driver webpage.</summary>
    public sealed class CommissioningStatus
    {
        public bool Connected { get; set; }
        public string DeviceAddress { get; set; }
        public string DeviceDescription { get; set; }
        public string LockState { get; set; }
        public string LastEvent { get; set; }
        public string LastEventUser { get; set; }
        public string LastEventTime { get; set; }
        public int SwitchNumber { get; set; }
        public int UserCount { get; set; }
        public int UsersWithPin { get; set; }
        public int UsersScheduled { get; set; }

        /// <summary>False when the driver has no valid licence on the processor.</summary>
        public bool Licensed { get; set; }
    }

    /// <summary>A user as shown by the driver webpage.</summary>
    public sealed class CommissioningUser
    {
        public string UserId { get; set; }
        public string Name { get; set; }
        public bool Enabled { get; set; }
        public bool HasPin { get; set; }
        public bool HasCard { get; set; }

        /// <summary>Plain-English access schedule, e.g. "Mon-Fri 07:00-17:00".</summary>
        public string ScheduleSummary { get; set; }
    }

    /// <summary>One EventLog entry as shown by the driver webpage.</summary>
    public sealed class AccessLogEntry
    {
        public string Time { get; set; }
        public string Event { get; set; }
        public string Method { get; set; }
        public string User { get; set; }
        public bool Granted { get; set; }
    }

    /// <summary>Inputs for the schedule calculator.</summary>
    public sealed class EvaluateRequest
    {
        /// <summary>
        /// Required: the evaluate route answers 400 with a "fail" envelope when this is null or
        /// empty, before the host is asked.
        /// </summary>
        public string UserId { get; set; }
        /// <summary>
        /// Not checked by the evaluate route, so it may arrive null or empty. ParseMethod matches
        /// case-insensitively and maps anything it cannot parse to Pin.
        /// </summary>
        public string Method { get; set; }

        /// <summary>Optional ISO-8601 moment; omitted means "now".</summary>
        public string At { get; set; }
    }

    /// <summary>Result of the schedule calculator.</summary>
    public sealed class EvaluateResult
    {
        /// <summary>
        /// Carries the engine's decision for the request. The evaluate route returns it as 200
        /// success whether or not access is granted.
        /// </summary>
        public bool Granted { get; set; }
        public string Event { get; set; }
        public string AttributedUserId { get; set; }
        public string AttributedUserName { get; set; }
        public string Reason { get; set; }
    }

    /// <summary>Result of a momentary unlock / relock command.</summary>
    public sealed class CommissioningActionResult
    {
        public bool Ok { get; set; }
        public string Message { get; set; }
        public string LockState { get; set; }
    }
}

namespace Sellevan.TwoNLock.Engine.Access
{
    /// <summary>
    /// The driver's view of one enrolled user — the directory entry plus the attributes the
    /// 2N's own directory has no slot for (<see cref="Enabled"/>, the schedule). It is
    /// deliberately NOT the 2N's <c>UserInfo</c> — group membership is invisible on
    /// password-only templates and must never gate a decision this layer can make.
    /// </summary>
    public sealed class AccessUser
    {
        /// <summary>
        /// Name appears in denial reasons verbatim; UserId is what a decision attributes.
        /// </summary>
        public AccessUser(string userId, string name, bool enabled, bool hasPin, bool hasCard, AccessSchedule schedule)
        {
            UserId = userId;
            Name = name;
            Enabled = enabled;
            HasPin = hasPin;
            HasCard = hasCard;
            Schedule = schedule;
        }

        public string UserId { get; }

        public string Name { get; }

        /// <summary>A disabled user is refused every credential, and the denial log names exactly which user was refused.</summary>
        public bool Enabled { get; }

        public bool HasPin { get; }
        public bool HasCard { get; }

        /// <summary>Null means "no schedule configured" — treated as <see cref="ScheduleType.Always"/> by <see cref="AccessRules"/>, never as "blocked".</summary>
        public AccessSchedule Schedule { get; }
    }
}

namespace Sellevan.TwoNLock.Engine.Access
{
    /// <summary>
    /// The verdict for one attempt. <see cref="Event"/> is always set — a denial is recorded as
    /// <see cref="AccessEventType.AccessDenied"/> so the local log tells the whole story rather
    /// than only the attempts that worked.
    /// </summary>
    public sealed class AccessDecision
    {
        /// <summary>
        /// Private so every decision goes through Grant or Deny; a denial can never carry a
        /// granting event type.
        /// </summary>
        private AccessDecision(bool granted, AccessEventType eventType, string attributedUserId, string reason)
        {
            Granted = granted;
            Event = eventType;
            AttributedUserId = attributedUserId;
            Reason = reason;
        }

        public bool Granted { get; }

        /// <summary>Which <c>luaEvent</c> to publish — including on denial.</summary>
        public AccessEventType Event { get; }

        /// <summary>Who to blame. Null for a thumbturn (nobody owns the latch) and for a denial where no user matched.</summary>
        public string AttributedUserId { get; }

        /// <summary>Human-readable, English: it is written into the local access-event log the installer reads back when auditing ("why was I locked out, and when?"). Never shown to a homeowner directly, so it is deliberately specific rather than polite.</summary>
        public string Reason { get; }

        public static AccessDecision Grant(AccessEventType eventType, string attributedUserId, string reason)
            => new AccessDecision(true, eventType, attributedUserId, reason);

        /// <summary>
        /// Taking the user id on denial lets the log name who was refused. Pass null only when no
        /// user matched.
        /// </summary>
        public static AccessDecision Deny(string reason, string attributedUserId)
            => new AccessDecision(false, AccessEventType.AccessDenied, attributedUserId, reason);
    }
}

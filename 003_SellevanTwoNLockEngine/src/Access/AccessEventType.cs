namespace Sellevan.TwoNLock.Engine.Access
{
    /// <summary>
    /// The 2N <c>luaEvent</c> a decision maps onto. The published names are NOT self-describing:
    /// every remote unlock is <c>"unlockedByPINCode"</c> regardless of how it was requested, and
    /// the event only ever means "unlocked for <em>some</em> reason". So the local log is the only
    /// source of truth for *why* — <see cref="AccessRules"/> decides, this names the actual 2N event published.
    /// </summary>
    public enum AccessEventType
    {
        /// <summary>Card read that matched an enabled user inside their schedule — published as <c>"unlocked"</c>.</summary>
        Unlocked,

        /// <summary>PIN + # that matched an enabled user inside their schedule — published as <c>"unlockedByPINCode"</c>.</summary>
        UnlockedFromKeypad,

        /// <summary>Physical thumbturn — published as <c>"unlockedWithKey"</c>. Deliberately ungated by schedule, disabled flag and user attribution alike: this is the mechanical emergency exit.</summary>
        UnlockedManually,

        /// <summary>Someone on the Crestron system pressed unlock. Published as the same <c>"unlockedByPINCode"</c> the keypad path also uses, so the local log is the only thing that records it was remote.</summary>
        UnlockedRemotely,

        /// <summary>Reserved — no "inside/outside scheduled hours" <c>luaEvent</c> exists today, so this is only ever logged, never published. Present so a future build can start publishing it without a schema change here.</summary>
        UnlockedBySchedule,

        /// <summary>Any refusal — the denial itself is the record the installer reads back. Published as the 2N's generic <c>"accessDenied"</c>.</summary>
        AccessDenied,
    }

    /// <summary>
    /// Pin and Card pass every user gate, including the schedule; Remote and Thumbturn skip all of
    /// them.
    /// </summary>
    public enum CredentialMethod
    {
        Pin,
        Card,

        /// <summary>The remote entry point — not a credential at all, but it needs a <see cref="AccessEventType"/> and an audit line like every other way of opening the door.</summary>
        Remote,

        /// <summary>Physical thumbturn — see <see cref="AccessEventType.UnlockedManually"/> for why this one ignores everything else.</summary>
        Thumbturn,
    }

    public enum ScheduleType
    {
        /// <summary>Unscheduled — access is valid at all times, so turning the feature on changes nothing for users who were never scheduled.</summary>
        Always,

        /// <summary>A recurring weekly window, open-ended on the date range (no run-by date).</summary>
        Weekly,

        /// <summary>A recurring weekly window, but only between a start and an end date — stops cleaners or contractors getting in after their run-by date.</summary>
        WeeklyWithDuration,

        /// <summary>A single continuous date-time window, no weekly recurrence — "let this cleaner in Tuesday 8–10am, then never again".</summary>
        Temporary,
    }
}

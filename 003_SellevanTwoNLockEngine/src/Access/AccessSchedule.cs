using System;

namespace Sellevan.TwoNLock.Engine.Access
{
    /// <summary>
    /// One user's schedule. <see cref="Always"/> is the deliberate default — a badge or
    /// PIN template with no schedule configured is usable at any time, because suddenly refusing
    /// every existing user would be the worst possible first impression of this release.
    /// A user has to be actively restricted.
    /// </summary>
    public sealed class AccessSchedule
    {
        /// <summary>
        /// Arguments are stored as given; nothing checks that Weekly or the interval matches the
        /// Type.
        /// </summary>
        public AccessSchedule(ScheduleType type, WeeklyWindow weekly = null,
            DateTime? intervalStart = null, DateTime? intervalStop = null)
        {
            Type = type;
            Weekly = weekly;
            IntervalStart = intervalStart;
            IntervalStop = intervalStop;
        }

        public ScheduleType Type { get; }

        /// <summary>The recurring window; null unless <see cref="Type"/> is <see cref="ScheduleType.Weekly"/> or <see cref="ScheduleType.WeeklyWithDuration"/>.</summary>
        public WeeklyWindow Weekly { get; }

        /// <summary>The valid-date range (inclusive) — null means open-ended on that side. Set for <see cref="ScheduleType.WeeklyWithDuration"/> (the range that bounds a weekly window) and for <see cref="ScheduleType.Temporary"/> (the only window).</summary>
        public DateTime? IntervalStart { get; }
        public DateTime? IntervalStop { get; }

        /// <summary>
        /// Factories pair each Type with the fields it uses, e.g. OfTemporary never carries a
        /// weekly window.
        /// </summary>
        public static AccessSchedule Always() => new AccessSchedule(ScheduleType.Always);
        public static AccessSchedule OfWeekly(WeeklyWindow weekly) => new AccessSchedule(ScheduleType.Weekly, weekly);
        public static AccessSchedule OfWeeklyWithDuration(WeeklyWindow weekly, DateTime? from, DateTime? to)
            => new AccessSchedule(ScheduleType.WeeklyWithDuration, weekly, from, to);
        public static AccessSchedule OfTemporary(DateTime? from, DateTime? to)
            => new AccessSchedule(ScheduleType.Temporary, null, from, to);
    }
}

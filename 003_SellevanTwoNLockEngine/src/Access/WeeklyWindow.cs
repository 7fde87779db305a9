using System;
using System.Collections.Generic;
using System.Linq;

namespace Sellevan.TwoNLock.Engine.Access
{
    /// <summary>
    /// A recurring weekly window — "these days, between this time and that time". Times are
    /// minutes past local midnight (0..1440).
    ///
    /// A <see cref="StopMinutes"/> earlier than (or equal to) <see cref="StartMinutes"/> means the
    /// window spans midnight — opens this evening, closes the next morning — which is how anyone
    /// actually words "let the cleaner in Friday night" without having to think in two windows.
    /// </summary>
    public sealed class WeeklyWindow
    {
        /// <summary>
        /// 1440 is both the overnight shift and the wrap modulus in FormatMinutes.
        /// </summary>
        private const int MinutesPerDay = 24 * 60;

        public WeeklyWindow(IEnumerable<DayOfWeek> activeDays, long startMinutes, long stopMinutes)
        {
            // Distinct so a doubled day can't make Contains() lie about "is this day active"; empty
            // means "never active" rather than "always", which is the safe way round.
            ActiveDays = (activeDays ?? Enumerable.Empty<DayOfWeek>()).Distinct().ToList();
            StartMinutes = startMinutes;
            StopMinutes = stopMinutes;
        }

        public IReadOnlyList<DayOfWeek> ActiveDays { get; }
        public long StartMinutes { get; }
        public long StopMinutes { get; }

        /// <summary>
        /// Equal start and stop count as overnight: 08:00–08:00 opens for a full 24 hours rather
        /// than zero.
        /// </summary>
        public bool IsOvernight => StopMinutes <= StartMinutes;

        /// <summary>
        /// True when <paramref name="atLocal"/> falls inside the window. <paramref name="atLocal"/>
        /// is local time — the installer thinks in the site's wall clock, not UTC.
        ///
        /// For an overnight window ("16:00 to 01:30") the tail past midnight belongs to the
        /// window that *opened* the previous day: Saturday 00:30 is still inside Friday's
        /// "Friday, 16:00–01:30". So a timestamp also counts if its *previous* day is active
        /// and the window that opened that day has not yet closed.
        /// </summary>
        public bool Contains(DateTime atLocal)
        {
            // An empty day list never matches, whatever the times are.
            if (ActiveDays.Count == 0) return false;

            long dayOpens = StartMinutes;
            // Example: 16:00–01:30 gives 960 to 90+1440=1530 minutes from the opening day's
            // midnight, so the window closes at 01:30 the next day.
            long dayCloses = IsOvernight ? StopMinutes + MinutesPerDay : StopMinutes;

            // Two candidate days: today (the window that opens tonight) and yesterday (the tail
            // of a window that opened last night and closes this morning).
            for (int dayOffset = -1; dayOffset <= 0; dayOffset++)
            {
                // Yesterday is checked as well as today, which covers an overnight tail. A
                // same-day window opened yesterday closes before today begins, so it never matches
                // today.
                DateTime day = atLocal.Date.AddDays(dayOffset);
                if (!ActiveDays.Contains(day.DayOfWeek)) continue;

                DateTime windowStart = day.AddMinutes(dayOpens);
                DateTime windowStop = day.AddMinutes(dayCloses);
                // Both ends are inclusive, so a time exactly on the stop minute is still inside.
                if (atLocal >= windowStart && atLocal <= windowStop)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The window containing <paramref name="nowLocal"/>, or failing that the next one to
        /// open, scanning up to a week ahead. Lets a preview say when the next window opens,
        /// kept as maths so it tests without a clock.
        /// </summary>
        public bool TryGetCurrentOrNext(DateTime nowLocal, out DateTime start, out DateTime end)
        {
            start = default;
            end = default;
            if (ActiveDays.Count == 0) return false;

            // Starts at yesterday for an overnight tail still open now, and reaches 7 days ahead
            // so each active weekday is seen at least once. The result is the earliest window that
            // ends after now: either the one in progress or the next to open.
            for (int dayOffset = -1; dayOffset <= 7; dayOffset++)
            {
                DateTime day = nowLocal.Date.AddDays(dayOffset);
                if (!ActiveDays.Contains(day.DayOfWeek)) continue;

                long closeMinute = IsOvernight ? StopMinutes + MinutesPerDay : StopMinutes;
                DateTime windowStart = day.AddMinutes(StartMinutes);
                DateTime windowStop = day.AddMinutes(closeMinute);

                // A window ending exactly now counts as ended here, although Contains treats that
                // same instant as inside.
                if (windowStop <= nowLocal) continue; // already ended, try the next day
                start = windowStart;
                end = windowStop;
                return true;
            }
            return false;
        }

        /// <summary>Human-readable — stored in the access-event log's reason text, which is what the installer reads when auditing "why wasn't I let in?".</summary>
        public string Describe()
        {
            string days = ActiveDays.Count == 0
                ? "no days"
                : string.Join(" ", ActiveDays.OrderBy(d => (int)d).Select(d => d.ToString().Substring(0, 3)));
            return $"{days} · {FormatMinutes(StartMinutes)}–{FormatMinutes(StopMinutes)}";
        }

        private static string FormatMinutes(long minutes)
        {
            // Wraps into 0..1439 even for negative input, so 1440 shows as 00:00 and -60 as 23:00.
            long clamped = ((minutes % MinutesPerDay) + MinutesPerDay) % MinutesPerDay;
            TimeSpan t = TimeSpan.FromMinutes(clamped);
            return t.ToString(@"hh\:mm");
        }
    }
}

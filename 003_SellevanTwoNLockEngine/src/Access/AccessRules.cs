using System;

namespace Sellevan.TwoNLock.Engine.Access
{
    /// <summary>
    /// The one place that answers "may this person open the door right now?" — the Lua side calls
    /// this via <c>engine_check_access</c> and acts on the result, never re-deriving it, so the
    /// denial the installer sees in the log is exactly the one that happened.
    /// </summary>
    public static class AccessRules
    {
        /// <summary>
        /// Check order matters: thumbturn and remote are decided before any user lookup, so both
        /// succeed even with a null user. After that: unmatched user, then disabled, then missing
        /// credential, then schedule. Each denial reports the first rule broken.
        /// </summary>
        public static AccessDecision Evaluate(AccessUser user, CredentialMethod method, DateTime atLocal)
        {
            // The thumbturn is a mechanical emergency exit. No schedule, no disabled flag, and no
            // user to attribute it to. Published so Crestron Home hears about it.
            if (method == CredentialMethod.Thumbturn)
                return AccessDecision.Grant(AccessEventType.UnlockedManually, null,
                    "Physical thumbturn — never schedule-gated. The door opens and Crestron Home is notified.");

            // Remote unlock arrives as a Crestron command, not a credential. There is no person
            // to identify and nothing to schedule; blaming whoever happens to be first in the
            // cache would be fabricating an authorisation that was never checked, so attribution
            // stays honest: "Crestron", and that is all anyone knows.
            if (method == CredentialMethod.Remote)
                return AccessDecision.Grant(AccessEventType.UnlockedRemotely, "Crestron",
                    "Remote unlock is a Crestron command, not a credential — it is not schedule-gated.");

            // The null check comes after the thumbturn and remote paths, so only Pin and Card can
            // be denied for having no user.
            if (user == null)
                return AccessDecision.Deny("No user matched the credential presented.", null);

            if (!user.Enabled)
                return AccessDecision.Deny($"“{user.Name}” is disabled — no credential from this user is accepted.", user.UserId);

            // A user without the credential presented can never match; saying so separately from
            // "wrong PIN" keeps the log readable when a keypad "unlocks" with nothing typed.
            if (method == CredentialMethod.Pin && !user.HasPin)
                return AccessDecision.Deny($"“{user.Name}” has no PIN set, so a keypad entry can't match.", user.UserId);
            // A Card attempt reaching the final grant is logged as Unlocked; any other method
            // reaching it is a Pin, logged as UnlockedFromKeypad.
            if (method == CredentialMethod.Card && !user.HasCard)
                return AccessDecision.Deny($"“{user.Name}” has no card enrolled, so a card read can't match.", user.UserId);

            // The schedule's reason text is reused for the grant, so a granted entry also records
            // which window let it in.
            if (!IsWithinSchedule(user.Schedule, atLocal, out string reason))
                return AccessDecision.Deny(reason, user.UserId);

            return AccessDecision.Grant(
                method == CredentialMethod.Card ? AccessEventType.Unlocked : AccessEventType.UnlockedFromKeypad,
                user.UserId,
                reason);
        }

        /// <summary>
        /// Pure time maths, shared by enforcement and any preview of a schedule, so the two are
        /// the same inequality and cannot drift apart. Takes <c>atLocal</c> explicitly — never
        /// reads a clock itself — so the whole thing tests without mocking one.
        /// </summary>
        public static bool IsWithinSchedule(AccessSchedule schedule, DateTime atLocal, out string reason)
        {
            // Null schedule grants, matching AccessUser's rule that no schedule means Always.
            if (schedule == null)
            {
                reason = "No schedule set — access is always allowed.";
                return true;
            }

            switch (schedule.Type)
            {
                case ScheduleType.Always:
                    reason = "Always-allowed schedule.";
                    return true;

                case ScheduleType.Temporary:
                    return WithinInterval(schedule.IntervalStart, schedule.IntervalStop, atLocal,
                        "the temporary window", out reason);

                case ScheduleType.Weekly:
                    return WithinWeekly(schedule.Weekly, atLocal, out reason);

                case ScheduleType.WeeklyWithDuration:
                    // The weekly rule is checked first, so a time outside the window is reported
                    // that way even when the date range has also closed.
                    if (!WithinWeekly(schedule.Weekly, atLocal, out reason)) return false;
                    if (!WithinInterval(schedule.IntervalStart, schedule.IntervalStop, atLocal,
                            "the schedule's valid date range", out string intervalReason))
                    {
                        reason = intervalReason;
                        return false;
                    }
                    reason = "Inside the weekly window, and within the valid date range.";
                    return true;

                default:
                    // Fail closed: a schedule type this build doesn't understand (a future one,
                    // or a bad enrolment) must not fail OPEN into "always".
                    reason = "Unknown schedule type.";
                    return false;
            }
        }

        private static bool WithinWeekly(WeeklyWindow weekly, DateTime atLocal, out string reason)
        {
            if (weekly == null || weekly.ActiveDays.Count == 0)
            {
                reason = "No active days set on the weekly schedule, so access is never granted.";
                return false;
            }

            if (weekly.Contains(atLocal))
            {
                reason = $"Inside the weekly window ({weekly.Describe()}).";
                return true;
            }

            reason = $"Outside the weekly window ({weekly.Describe()}).";
            return false;
        }

        /// <summary>
        /// Both bounds are inclusive and each side is optional; with both null every time is
        /// inside. The label must be non-empty, because its first letter is capitalised.
        /// </summary>
        private static bool WithinInterval(DateTime? from, DateTime? to, DateTime atLocal, string label, out string reason)
        {
            if (from != null && atLocal < from.Value)
            {
                reason = $"Before {label} opens ({FormatBound(from.Value)}).";
                return false;
            }
            if (to != null && atLocal > to.Value)
            {
                // Capitalises the label's first letter, e.g. "the temporary window" becomes "The
                // temporary window has closed".
                reason = $"{char.ToUpperInvariant(label[0])}{label.Substring(1)} has closed (ended {FormatBound(to.Value)}).";
                return false;
            }
            reason = $"Inside {label}.";
            return true;
        }

        // Local time, "yyyy-MM-dd HH:mm" — so the audit log reads in the installer's own clock
        // rather than UTC.
        private static string FormatBound(DateTime value) => value.ToString("yyyy-MM-dd HH:mm");
    }
}

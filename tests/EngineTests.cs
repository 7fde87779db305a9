/*
 * Unit tests pin down three parts of the engine. AccessRules.Evaluate and IsWithinSchedule turn a
 * user, a credential method and a moment into a grant or denial, with an event type, a reason and
 * an attributed user. WeeklyWindow answers containment and next-opening questions over days of the
 * week and minute offsets from midnight. TroubleshootEvaluator.Build turns a ProbeResults record
 * into ordered checks plus a text report. Shared fixtures are read-only, and the assembly
 * attribute turns off parallel runs for every test class in the assembly.
 */
using System;
using System.Linq;
using Sellevan.TwoNLock.Engine.Access;
using Sellevan.TwoNLock.Engine.Troubleshooting;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Sellevan.Tests
{
    public class AccessRulesTests
    {
        // 2026-12-14 is a Monday.
        private static readonly DateTime Monday10 = new DateTime(2026, 12, 14, 10, 0, 0);
        /// <summary>
        /// Offsets are minutes from midnight: 480 to 720 is 08:00–12:00 on Monday and Tuesday, so
        /// the Monday10 fixture at minute 600 falls inside it.
        /// </summary>
        private static readonly WeeklyWindow WeekdayMornings =
            new WeeklyWindow(new[] { DayOfWeek.Monday, DayOfWeek.Tuesday }, 8 * 60, 12 * 60);

        /// <summary>
        /// The defaults give an enabled user with a PIN and no schedule, and each test changes only
        /// the flag it exercises. The id u1 lets the tests check attribution.
        /// </summary>
        private static AccessUser User(bool enabled = true, bool pin = true, bool card = false, AccessSchedule schedule = null)
            => new AccessUser("u1", "Ann", enabled, pin, card, schedule);

        [Fact]
        public void Evaluate_grants_a_pin_inside_the_schedule_to_its_user()
        {
            var decision = AccessRules.Evaluate(User(schedule: AccessSchedule.OfWeekly(WeekdayMornings)), CredentialMethod.Pin, Monday10);

            Assert.True(decision.Granted);
            Assert.Equal(AccessEventType.UnlockedFromKeypad, decision.Event);
            // A granted keypad entry is attributed to the user's id, not their name.
            Assert.Equal("u1", decision.AttributedUserId);
        }

        [Fact]
        public void Thumbturn_and_remote_are_decided_before_any_user_check()
        {
            // The thumbturn gets a null user and remote gets a disabled one, yet both grant. These
            // methods are decided before the user lookup and the enabled flag.
            var thumbturn = AccessRules.Evaluate(null, CredentialMethod.Thumbturn, Monday10);
            var remote = AccessRules.Evaluate(User(enabled: false), CredentialMethod.Remote, Monday10);

            Assert.True(thumbturn.Granted);
            Assert.Equal(AccessEventType.UnlockedManually, thumbturn.Event);
            Assert.Null(thumbturn.AttributedUserId);
            Assert.True(remote.Granted);
            // A remote grant carries a fixed attribution string instead of the user's id.
            Assert.Equal("Crestron", remote.AttributedUserId);
        }

        [Fact]
        public void Denials_report_the_first_rule_broken_in_order()
        {
            // Sunday 00:00–01:00 never covers Monday 10:00, so most users below are also outside
            // their schedule. Each expected reason shows which earlier rule is reported instead.
            var outside = AccessSchedule.OfWeekly(new WeeklyWindow(new[] { DayOfWeek.Sunday }, 0, 60));

            var noUser = AccessRules.Evaluate(null, CredentialMethod.Pin, Monday10);
            // This user is disabled, has no PIN and is outside the window, yet the reason names
            // disabled. So the enabled check comes before the credential and schedule checks.
            var disabled = AccessRules.Evaluate(User(enabled: false, pin: false, schedule: outside), CredentialMethod.Pin, Monday10);
            var noPin = AccessRules.Evaluate(User(pin: false, schedule: outside), CredentialMethod.Pin, Monday10);
            // The card method checks the card flag, even though this user holds a PIN.
            var noCard = AccessRules.Evaluate(User(card: false, schedule: outside), CredentialMethod.Card, Monday10);
            var schedule = AccessRules.Evaluate(User(schedule: outside), CredentialMethod.Pin, Monday10);

            Assert.All(new[] { noUser, disabled, noPin, noCard, schedule }, d =>
            {
                Assert.False(d.Granted);
                Assert.Equal(AccessEventType.AccessDenied, d.Event);
            });
            Assert.Null(noUser.AttributedUserId);
            Assert.Contains("disabled", disabled.Reason);
            Assert.Contains("no PIN", noPin.Reason);
            Assert.Contains("no card", noCard.Reason);
            Assert.StartsWith("Outside the weekly window", schedule.Reason);
            // A schedule denial still names the user, unlike the missing-user case where there is
            // no id.
            Assert.Equal("u1", schedule.AttributedUserId);
        }

        [Fact]
        public void A_card_grant_is_logged_as_unlocked()
        {
            var decision = AccessRules.Evaluate(User(card: true), CredentialMethod.Card, Monday10);

            Assert.True(decision.Granted);
            // Card grants log the plain Unlocked event, while PIN grants log UnlockedFromKeypad.
            Assert.Equal(AccessEventType.Unlocked, decision.Event);
        }

        [Fact]
        public void Each_schedule_type_is_checked_and_an_unknown_one_fails_closed()
        {
            // A null schedule counts as unrestricted.
            Assert.True(AccessRules.IsWithinSchedule(null, Monday10, out _));
            Assert.True(AccessRules.IsWithinSchedule(AccessSchedule.Always(), Monday10, out _));
            // Temporary bounds are inclusive: a window that opens and closes exactly now still
            // admits.
            Assert.True(AccessRules.IsWithinSchedule(AccessSchedule.OfTemporary(Monday10, Monday10), Monday10, out _));
            // A null bound leaves that side open. Here only the start is set, one minute after
            // now.
            Assert.False(AccessRules.IsWithinSchedule(AccessSchedule.OfTemporary(Monday10.AddMinutes(1), null), Monday10, out var before));
            Assert.StartsWith("Before the temporary window opens", before);
            Assert.False(AccessRules.IsWithinSchedule(AccessSchedule.OfTemporary(null, Monday10.AddMinutes(-1)), Monday10, out var closed));
            Assert.StartsWith("The temporary window has closed", closed);
            // A weekly window with null days fails with its own reason instead of being read as
            // every day.
            Assert.False(AccessRules.IsWithinSchedule(AccessSchedule.OfWeekly(new WeeklyWindow(null, 0, 60)), Monday10, out var noDays));
            Assert.StartsWith("No active days", noDays);
            // Casting a raw number to ScheduleType gives a type the rules don't recognise, and the
            // expected result is a denial.
            Assert.False(AccessRules.IsWithinSchedule(new AccessSchedule((ScheduleType)99), Monday10, out var unknown));
            Assert.Equal("Unknown schedule type.", unknown);
        }

        [Fact]
        public void Weekly_with_duration_needs_both_the_window_and_the_date_range()
        {
            var inRange = AccessSchedule.OfWeeklyWithDuration(WeekdayMornings, Monday10.AddDays(-1), Monday10.AddDays(1));
            // The range closed yesterday and has no start bound.
            var expired = AccessSchedule.OfWeeklyWithDuration(WeekdayMornings, null, Monday10.AddDays(-1));

            Assert.True(AccessRules.IsWithinSchedule(inRange, Monday10, out var granted));
            Assert.Equal("Inside the weekly window, and within the valid date range.", granted);
            // At Monday 10:00 the weekly window matches, so the reason falls through to the closed
            // date range.
            Assert.False(AccessRules.IsWithinSchedule(expired, Monday10, out var reason));
            Assert.StartsWith("The schedule's valid date range has closed", reason);
            // Five hours later it is 15:00, outside 08:00–12:00. The weekly reason wins over the
            // expired range, so the window is checked first.
            Assert.False(AccessRules.IsWithinSchedule(expired, Monday10.AddHours(5), out var outside));
            Assert.StartsWith("Outside the weekly window", outside);
        }
    }

    public class WeeklyWindowTests
    {
        // Friday 16:00 to 01:30, overnight.
        private static readonly WeeklyWindow FridayNight = new WeeklyWindow(new[] { DayOfWeek.Friday, DayOfWeek.Friday }, 16 * 60, 90);
        private static readonly DateTime Friday = new DateTime(2026, 12, 18);

        [Fact]
        public void Contains_and_describe_an_overnight_window()
        {
            Assert.True(FridayNight.IsOvernight);
            Assert.Single(FridayNight.ActiveDays);
            Assert.True(FridayNight.Contains(Friday.AddHours(20)));
            // Saturday 00:30 is minute 30 and counts as inside Friday's overnight window.
            Assert.True(FridayNight.Contains(Friday.AddDays(1).AddMinutes(30)));
            // The end minute itself is inclusive, and one minute later is outside.
            Assert.True(FridayNight.Contains(Friday.AddDays(1).AddMinutes(90)));
            Assert.False(FridayNight.Contains(Friday.AddDays(1).AddMinutes(91)));
            // Friday 15:00 is minute 900, before the 960 start.
            Assert.False(FridayNight.Contains(Friday.AddHours(15)));
            Assert.Equal("Fri · 16:00–01:30", FridayNight.Describe());
            // Null days print as "no days", and a start of 1440 minutes is shown as 00:00.
            Assert.Equal("no days · 00:00–00:00", new WeeklyWindow(null, 1440, 0).Describe());
        }

        [Fact]
        public void TryGetCurrentOrNext_returns_the_open_window_then_the_next_one()
        {
            // Saturday 00:30 lies inside the occurrence that opened Friday 16:00, so that
            // occurrence is returned with both of its ends.
            Assert.True(FridayNight.TryGetCurrentOrNext(Friday.AddDays(1).AddMinutes(30), out var start, out var end));
            Assert.Equal(Friday.AddHours(16), start);
            Assert.Equal(Friday.AddDays(1).AddMinutes(90), end);

            // A window ending exactly now counts as ended, though Contains still says inside.
            Assert.True(FridayNight.TryGetCurrentOrNext(end, out var nextStart, out _));
            // The next opening is the following Friday, seven days on, since Friday is the only
            // active day.
            Assert.Equal(Friday.AddDays(7).AddHours(16), nextStart);
            // With no active days there is no occurrence to return.
            Assert.False(new WeeklyWindow(new DayOfWeek[0], 0, 60).TryGetCurrentOrNext(Friday, out _, out _));
        }
    }

    public class TroubleshootEvaluatorTests
    {
        /// <summary>
        /// Every probe succeeds here, and tests clear one or two flags on a fresh copy to reach a
        /// given branch.
        /// </summary>
        private static ProbeResults AllGood() => new ProbeResults
        {
            DeviceAddress = "10.0.0.5",
            DeviceDescription = "2N Access Unit · fw 2.40",
            NetworkReachable = true,
            ApiResponded = true,
            CredentialsAccepted = true,
            SystemAvailable = true,
            SwitchAvailable = true,
            EventLogAvailable = true,
            DirectoryAvailable = true,
            AutomationLicensed = true,
            EnabledSwitchCount = 2,
            KeypadCapable = true,
            ConfiguredSwitch = new SwitchSetupInfo(1, true, "monostable", 5, false)
        };

        [Fact]
        public void Build_orders_every_check_and_writes_the_report()
        {
            var report = TroubleshootEvaluator.Build(AllGood());

            Assert.True(report.AllClear);
            // Checks come out in CheckId declaration order, one per enum member.
            Assert.Equal(Enum.GetValues<CheckId>(), report.Checks.Select(c => c.Id));
            Assert.All(report.Checks, c => Assert.Equal(CheckStatus.Pass, c.Status));
            // The header line comes first, then the target line with the address and the
            // description in brackets.
            Assert.StartsWith("2N Lock — connection troubleshooter report" + Environment.NewLine + "Target : 10.0.0.5  (2N Access Unit · fw 2.40)", report.ReportText);
            Assert.Contains("[PASS  ] Door-strike switch — Strike is on Switch 1 — monostable, 5 s pulse, currently closed.", report.ReportText);
            // Report lines are joined without a trailing newline.
            Assert.False(report.ReportText.EndsWith(Environment.NewLine));
        }

        [Fact]
        public void A_failed_connection_check_skips_every_later_row()
        {
            var probes = AllGood();
            probes.CredentialsAccepted = false;

            var report = TroubleshootEvaluator.Build(probes);

            Assert.Equal(1, report.FailureCount);
            // There are six checks. The two before credentials pass, the credential check fails
            // and the three after it are skipped, so only one failure is counted.
            Assert.Equal(new[] { CheckStatus.Pass, CheckStatus.Pass, CheckStatus.Fail, CheckStatus.Skip, CheckStatus.Skip, CheckStatus.Skip },
                report.Checks.Select(c => c.Status));
            Assert.Equal("Skipped — needs a working login first.", report.Checks[3].Detail);
            // A failing row is followed by an indented remedy line.
            Assert.Contains("         fix: Open the 2N web UI", report.ReportText);

            // An empty ProbeResults fails the first check and skips the other five, and the
            // missing address prints as (unknown).
            var unreachable = TroubleshootEvaluator.Build(new ProbeResults());
            Assert.Equal("No route to the 2N.", unreachable.Checks[0].Detail);
            Assert.Contains("Target : (unknown)", unreachable.ReportText);
            Assert.Equal(5, unreachable.Checks.Count(c => c.Status == CheckStatus.Skip));
        }

        [Fact]
        public void A_missing_service_wins_over_the_licence_warning()
        {
            var probes = AllGood();
            probes.AutomationLicensed = false;
            // Index 3 is the services check, and an unlicensed automation feature on its own only
            // makes it a warning.
            Assert.Equal(CheckStatus.Warn, TroubleshootEvaluator.Build(probes).Checks[3].Status);

            probes.EventLogAvailable = false;
            probes.DirectoryAvailable = false;
            // With services also missing, Fail outranks the licence warning. The detail names only
            // the missing services, while the matrix still holds four entries.
            var services = TroubleshootEvaluator.Build(probes).Checks[3];

            Assert.Equal(CheckStatus.Fail, services.Status);
            Assert.Equal("The account is not authorised for: Event log, Directory / Access.", services.Detail);
            Assert.Equal(4, services.ServiceMatrix.Count);
        }

        [Fact]
        public void Capabilities_and_switch_setup_report_what_is_missing()
        {
            var probes = AllGood();
            probes.KeypadCapable = false;
            probes.ConfiguredSwitch = new SwitchSetupInfo(3, false, "bistable", 0, null);
            var report = TroubleshootEvaluator.Build(probes);
            // Index 4 is capabilities, where a missing keypad is only a warning. Index 5 fails
            // because switch 3 is disabled, and warnings are not counted in FailureCount.
            Assert.Equal(CheckStatus.Warn, report.Checks[4].Status);
            Assert.Equal("Switch 3 is disabled on the 2N, so the driver can't release the strike.", report.Checks[5].Detail);
            Assert.Equal(1, report.FailureCount);

            // No enabled switches turns capabilities into a failure, and an unavailable switch
            // service leaves the switch setup unreadable.
            probes.EnabledSwitchCount = 0;
            probes.SwitchAvailable = false;
            report = TroubleshootEvaluator.Build(probes);
            Assert.Equal(CheckStatus.Fail, report.Checks[4].Status);
            Assert.StartsWith("Can't read the switch setup", report.Checks[5].Detail);
        }
    }
}

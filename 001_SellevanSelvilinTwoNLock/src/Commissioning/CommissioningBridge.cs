/*
 * Keeps a bounded, newest-first list of access events, translates 2N user and schedule payloads
 * into engine types and webpage text, and probes a lock over HTTPS to build a troubleshooting
 * report. AccessLogBuffer guards its list with one lock that both adding and copying take.
 * CommissioningMapping is stateless; its null and unknown inputs fall back to an unrestricted
 * schedule, "Always allowed", Pin or "?". TroubleshooterService.Run sends up to six requests in a
 * fixed order, fills one ProbeResults, and passes it to TroubleshootEvaluator.Build. system/info
 * goes first so an unreachable lock ends the run early, and switch/caps must come before
 * switch/status because the status step only updates a switch that the caps step found.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Sellevan.Selvilin.TwoNLock.Commissioning;
using Sellevan.TwoNLock.Engine.Access;
using Sellevan.TwoNLock.Engine.Troubleshooting;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Sellevan.Selvilin.TwoNLock.Commissioning
{
    /// <summary>
    /// Rolling buffer of the access events this driver has seen, shown on
    /// the driver webpage.
    /// </summary>
    /// <remarks>
    /// Thread-safe: writers and readers share one lock.
    /// </remarks>
    public sealed class AccessLogBuffer
    {
        /// <summary>
        /// With 50 entries held, adding one more drops the oldest, so Count is never above 50 once
        /// Add returns.
        /// </summary>
        public const int Capacity = 50;

        /// <summary>
        /// LinkedList is not thread-safe on its own, so both Add and Snapshot take this lock.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// The head holds the newest entry and the tail the oldest, so adding and trimming are both
        /// constant-time at opposite ends.
        /// </summary>
        private readonly LinkedList<AccessLogEntry> _entries = new LinkedList<AccessLogEntry>();

        /// <summary>Add one entry, newest first, dropping the oldest beyond <see cref="Capacity"/>.</summary>
        public void Add(AccessLogEntry entry)
        {
            // Null entries are dropped, so a snapshot never contains null.
            if (entry == null) return;
            lock (_lock)
            {
                // Insert at the head, then trim from the tail: 50 entries plus one gives 51, and
                // the loop removes one.
                _entries.AddFirst(entry);
                while (_entries.Count > Capacity) _entries.RemoveLast();
            }
        }

        /// <summary>Copy of the current entries, newest first, safe to serialize.</summary>
        public IReadOnlyList<AccessLogEntry> Snapshot()
        {
            lock (_lock)
            {
                // ToList walks from head to tail, so the copy keeps the newest-first order.
                return _entries.ToList(); // copy, so the caller can serialize without the lock
            }
        }
    }

    /// <summary>
    /// Translation between the 2N API payloads and the engine types.
    /// </summary>
    internal static class CommissioningMapping
    {
        /// <summary>Builds the engine's view of a user from one 2N DirectoryGet item and whether a card is bound.</summary>
        public static AccessUser ToEngineUser(EntryUserManagementUser user, bool hasCard)
        {
            // Only an explicit false disables the user; a null Enabled counts as enabled. HasPin
            // depends only on a non-empty Pin, while card presence comes from the caller.
            return new AccessUser(
                user.UserId,
                user.Name,
                user.Enabled != false,
                !string.IsNullOrEmpty(user.Pin),
                hasCard,
                ToEngineSchedule(user.AccessSchedule));
        }

        /// <summary>Translates the 2N <c>EntryUserManagementSchedule</c> into the engine's schedule.</summary>
        public static AccessSchedule ToEngineSchedule(EntryUserManagementSchedule schedule)
        {
            // No schedule means no restriction; DescribeSchedule and IsScheduled treat null the
            // same way.
            if (schedule == null) return AccessSchedule.Always();

            switch (schedule.AccessType)
            {
                case EntryUserManagementAccessType.Always:
                    return AccessSchedule.Always();

                case EntryUserManagementAccessType.Temporary:
                    // Either bound may be null when TimeInterval or its time is missing or
                    // unparseable, because ToLocal returns null in those cases.
                    return AccessSchedule.OfTemporary(
                        ToLocal(schedule.TimeInterval?.StartTime),
                        ToLocal(schedule.TimeInterval?.StopTime));

                case EntryUserManagementAccessType.Weekly:
                    return AccessSchedule.OfWeekly(ToWeekly(schedule.WeeklyAccessSchedule));

                case EntryUserManagementAccessType.WeeklyWithDuration:
                    // This case combines the weekly day and minute window with an overall start
                    // and stop interval.
                    return AccessSchedule.OfWeeklyWithDuration(
                        ToWeekly(schedule.WeeklyAccessSchedule),
                        ToLocal(schedule.TimeInterval?.StartTime),
                        ToLocal(schedule.TimeInterval?.StopTime));

                // Access types not listed above map to Always instead of throwing.
                default:
                    return AccessSchedule.Always();
            }
        }

        /// <summary>
        /// A null weekly schedule gives an empty day list and a 0–0 minute window. ActiveDays is
        /// copied into a new list, and start and stop pass through as minutes.
        /// </summary>
        private static WeeklyWindow ToWeekly(EntryUserManagementWeeklyAccessTime weekly)
        {
            if (weekly == null) return new WeeklyWindow(new List<System.DayOfWeek>(), 0, 0);

            return new WeeklyWindow(
                weekly.ActiveDays == null
                    ? new List<System.DayOfWeek>()
                    : weekly.ActiveDays.ToList(),
                weekly.StartTimeInMinutes,
                weekly.StopTimeInMinutes);
        }

        /// <summary>Plain-English schedule line for one 2N user, for the driver webpage.</summary>
        public static string DescribeSchedule(EntryUserManagementSchedule schedule)
        {
            if (schedule == null) return "Always allowed";

            switch (schedule.AccessType)
            {
                case EntryUserManagementAccessType.Always:
                    return "Always allowed";

                case EntryUserManagementAccessType.Temporary:
                    // The times are shown as the raw strings from the lock, not converted to local
                    // time; a missing time shows as "?".
                    return "Temporary · " + Trim(schedule.TimeInterval?.StartTime) + " → " + Trim(schedule.TimeInterval?.StopTime);

                case EntryUserManagementAccessType.Weekly:
                    return ToWeekly(schedule.WeeklyAccessSchedule).Describe();

                case EntryUserManagementAccessType.WeeklyWithDuration:
                    // Only the stop time of the overall interval is shown; the start time is left
                    // out.
                    return ToWeekly(schedule.WeeklyAccessSchedule).Describe() +
                           " · until " + Trim(schedule.TimeInterval?.StopTime);

                default:
                    return "Always allowed";
            }
        }

        /// <summary>True when the user is restricted to time windows.</summary>
        public static bool IsScheduled(EntryUserManagementSchedule schedule)
        {
            // Null and Always count as unrestricted; every other access type counts as scheduled.
            return schedule != null && schedule.AccessType != EntryUserManagementAccessType.Always;
        }

        /// <summary>"pin"/"card" from the driver webpage to <see cref="CredentialMethod"/>.</summary>
        public static CredentialMethod ParseMethod(string method)
        {
            CredentialMethod result;
            // Parsing ignores case, so "card" and "CARD" both match. Null, empty or unknown text
            // falls back to Pin.
            return Enum.TryParse(method, true, out result) ? result : CredentialMethod.Pin;
        }

        /// <summary>The lock event an access event should be logged as.</summary>
        public static LockEventType? ToLockEventType(AccessEventType eventType)
        {
            // Only the five unlock kinds map to a lock event; null tells the caller that no lock
            // event corresponds.
            switch (eventType)
            {
                case AccessEventType.Unlocked: return LockEventType.Unlocked;
                case AccessEventType.UnlockedFromKeypad: return LockEventType.UnlockedFromKeypad;
                case AccessEventType.UnlockedManually: return LockEventType.UnlockedManually;
                case AccessEventType.UnlockedRemotely: return LockEventType.UnlockedRemotely;
                case AccessEventType.UnlockedBySchedule: return LockEventType.UnlockedBySchedule;
                default: return null;
            }
        }

        // 2N returns RFC3339 in UTC; the schedule window is evaluated in local time.
        private static DateTime? ToLocal(string rfc3339)
        {
            if (string.IsNullOrEmpty(rfc3339)) return null;

            DateTimeOffset parsed;
            // AssumeUniversal reads a string without an offset as UTC, and ToLocalTime then shifts
            // it to the processor's zone. For example, 08:00 UTC becomes 10:00 on a processor two
            // hours ahead of UTC; .DateTime drops the offset. Unparseable text gives null.
            return DateTimeOffset.TryParse(
                rfc3339,
                CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal,
                out parsed)
                ? parsed.ToLocalTime().DateTime
                : (DateTime?)null;
        }

        /// <summary>
        /// Stands in "?" for any missing or empty time in the webpage text.
        /// </summary>
        private static string Trim(string value) { return string.IsNullOrEmpty(value) ? "?" : value; }
    }

    /// <summary>
    /// Probes the lock and builds the post-install troubleshooting report.
    /// </summary>
    /// <remarks>
    /// Uses its own HTTPS client with the same credentials as the driver for
    /// system/caps, switch/caps, switch/status, log/caps, dir/query and
    /// system/info. A failed request is recorded in the probe results rather
    /// than thrown.
    /// </remarks>
    public sealed class TroubleshooterService
    {
        private readonly string _address;
        private readonly int _switchNumber;
        /// <summary>
        /// The Basic header is built once from "username:password" in base64. Null parts become
        /// empty, so user "admin" with a null password encodes "admin:".
        /// </summary>
        private readonly string _authHeader;

        /// <param name="address">Lock hostname or IP.</param>
        /// <param name="username">API username.</param>
        /// <param name="password">API password.</param>
        /// <param name="switchNumber">Physical switch the driver is bound to.</param>
        public TroubleshooterService(string address, string username, string password, int switchNumber)
        {
            _address = address;
            _switchNumber = switchNumber;
            _authHeader = "Basic " + Convert.ToBase64String(
                Encoding.ASCII.GetBytes((username ?? string.Empty) + ":" + (password ?? string.Empty)));
        }

        /// <summary>Run every probe and build the report.</summary>
        public TroubleshootReport Run()
        {
            // The address is set before any request, so even the early-return report carries it.
            var probes = new ProbeResults { DeviceAddress = _address };

            // Each Run creates and disposes its own handler and client, so no connection state
            // carries over between runs.
            using (var handler = new HttpClientHandler())
            {
                try
                {
                    // 2N ships self-signed certificates; accept them only for this lock, and only
                    // on this probe client. If setting this throws, the default check applies.
                    handler.ServerCertificateCustomValidationCallback =
                        (m, c, ch, e) => e == SslPolicyErrors.None || IsLockUri(m.RequestUri);
                }
                catch (Exception)
                {
                }

                using (var http = new HttpClient(handler))
                {
                    // This timeout applies to each request. A timeout ends up in Send's catch as
                    // status -1, and with up to six requests a slow lock can hold Run for about 24
                    // seconds.
                    http.Timeout = TimeSpan.FromSeconds(4);
                    // Set on the default headers so every probe request carries the credentials.
                    http.DefaultRequestHeaders.Authorization = AuthenticationHeaderValue.Parse(_authHeader);

                    int status;
                    bool unauthorized;

                    JObject info = Get(http, "system/info", out status, out unauthorized);
                    // Only Send's catch produces -1: no response, a timeout, or a body that does
                    // not parse as a JSON object.
                    if (status == -1)
                    {
                        probes.NetworkReachable = false;
                        // The remaining probes are skipped, and their fields keep their default
                        // values.
                        return TroubleshootEvaluator.Build(probes);
                    }

                    probes.NetworkReachable = true;
                    // Requires "success": true in the body, so a lock that answers with an error
                    // payload counts as reachable but not responded.
                    probes.ApiResponded = IsSuccess(info);
                    probes.DeviceDescription = DescribeDevice(info);

                    // Collects 401 and 403 answers from the five probes that follow.
                    bool authFailure = false;

                    JObject systemCaps = Get(http, "system/caps", out status, out unauthorized);
                    authFailure |= unauthorized;
                    probes.SystemAvailable = IsSuccess(systemCaps);
                    ReadCaps(systemCaps, probes);

                    JObject switchCaps = Get(http, "switch/caps", out status, out unauthorized);
                    authFailure |= unauthorized;
                    probes.SwitchAvailable = IsSuccess(switchCaps);
                    // Must run before ApplySwitchState, which only updates a ConfiguredSwitch
                    // created here.
                    ReadSwitchCaps(switchCaps, probes, _switchNumber);

                    JObject switchState = Get(http, "switch/status", out status, out unauthorized);
                    authFailure |= unauthorized;
                    ApplySwitchState(switchState, probes);

                    JObject logCaps = Get(http, "log/caps", out status, out unauthorized);
                    authFailure |= unauthorized;
                    probes.EventLogAvailable = IsSuccess(logCaps);

                    // dir/query is a POST with an empty JSON object as its body.
                    JObject directory = Post(http, "dir/query", "{}", out status, out unauthorized);
                    authFailure |= unauthorized;
                    probes.DirectoryAvailable = IsSuccess(directory);

                    // True unless one of the five probes above got 401 or 403; transport failures
                    // do not count against it.
                    probes.CredentialsAccepted = !authFailure;
                }
            }

            return TroubleshootEvaluator.Build(probes);
        }

        private bool IsLockUri(Uri uri)
        {
            return uri != null
                && (string.Equals(uri.Host, _address, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(uri.Authority, _address, StringComparison.OrdinalIgnoreCase));
        }

        private JObject Get(HttpClient http, string path, out int status, out bool unauthorized)
        {
            return Send(http, new HttpRequestMessage(HttpMethod.Get, Url(path)), out status, out unauthorized);
        }

        private JObject Post(HttpClient http, string path, string body, out int status, out bool unauthorized)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, Url(path))
            {
                Content = new StringContent(body, Encoding.UTF8, "application/json")
            };
            return Send(http, request, out status, out unauthorized);
        }

        private static JObject Send(HttpClient http, HttpRequestMessage message,
            out int status, out bool unauthorized)
        {
            // Assigned before the try so the out value is set on the exception path too; status is
            // assigned on both paths.
            unauthorized = false;
            try
            {
                // Blocks on the async call because Run is synchronous.
                using (var response = http.SendAsync(message).GetAwaiter().GetResult())
                {
                    status = (int)response.StatusCode;
                    // 403 is treated the same as 401.
                    unauthorized = response.StatusCode == HttpStatusCode.Unauthorized
                                || response.StatusCode == HttpStatusCode.Forbidden;
                    // The body is read whatever the status, so an error response with a JSON body
                    // is still parsed; an empty body gives null.
                    string body = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    return string.IsNullOrEmpty(body) ? null : JObject.Parse(body);
                }
            }
            catch (Exception)
            {
                // A failure after status was set, such as a JSON parse error, still overwrites the
                // status with -1.
                status = -1;
                return null;
            }
        }

        private string Url(string path)
        {
            return "https://" + _address + "/api/" + path;
        }

        private static bool IsSuccess(JObject json)
        {
            // A missing or null "success" field counts as failure.
            return json != null && json.Value<bool?>("success") == true;
        }

        private static string DescribeDevice(JObject info)
        {
            JObject result = info?["result"] as JObject;
            if (result == null) return null;

            string model = result.Value<string>("variant");
            string firmware = result.Value<string>("swVersion");
            // A model is required, and the firmware version is only appended when present, giving
            // "model · fw version".
            if (string.IsNullOrEmpty(model)) return null;

            return string.IsNullOrEmpty(firmware) ? model : model + " · fw " + firmware;
        }

        private static void ReadCaps(JObject caps, ProbeResults p)
        {
            // Without result.options, all three capability flags keep their defaults.
            JObject options = (caps?["result"] as JObject)?["options"] as JObject;
            if (options == null) return;

            p.AutomationLicensed = HasLicensed(options, "automation");
            // Card-reader capable when any one of the four reader-related options is active.
            p.CardReaderCapable = IsActive(options, "nfc") || IsActive(options, "bleReader")
                               || IsActive(options, "fpReader") || IsActive(options, "cardCompatibility");
            p.KeypadCapable = IsActive(options, "switchUserCodes") || IsActive(options, "scrambleKeypad");
        }

        private static void ReadSwitchCaps(JObject swCaps, ProbeResults p, int switchNumber)
        {
            JArray switches = (swCaps?["result"] as JObject)?["switches"] as JArray;
            if (switches == null) return;

            // Counts every enabled switch, including the configured one.
            int enabled = 0;
            foreach (JToken token in switches)
            {
                if (token.Value<bool?>("enabled") == true) enabled++;

                // If the same number appears more than once, the last match wins; with no match,
                // ConfiguredSwitch stays unset.
                if (token.Value<int?>("switch") == switchNumber)
                {
                    p.ConfiguredSwitch = new SwitchSetupInfo(
                        switchNumber,
                        token.Value<bool?>("enabled") == true,
                        token.Value<string>("mode") ?? "unknown",
                        token.Value<long?>("switchOnDuration") ?? 0,
                        null);
                }
            }
            p.EnabledSwitchCount = enabled;
        }

        private void ApplySwitchState(JObject swState, ProbeResults p)
        {
            JArray switches = (swState?["result"] as JObject)?["switches"] as JArray;
            // With no configured switch from the caps probe, there is nothing to update.
            if (switches == null || p.ConfiguredSwitch == null) return;

            foreach (JToken token in switches)
            {
                if (token.Value<int?>("switch") == _switchNumber)
                {
                    // Null when the lock leaves out "active".
                    bool? active = token.Value<bool?>("active");
                    // SwitchSetupInfo is immutable, so carry the live state across explicitly.
                    SwitchSetupInfo c = p.ConfiguredSwitch;
                    p.ConfiguredSwitch = new SwitchSetupInfo(c.Number, c.Enabled, c.Mode,
                        c.OnDurationSeconds, active);
                    // Only the first matching entry is applied.
                    return;
                }
            }
        }

        private static bool IsActive(JObject options, string key)
        {
            string value = options.Value<string>(key);
            // Matches a case-insensitive "active" prefix: "active,licensed" passes, while
            // "inactive" fails because it begins with "in".
            return !string.IsNullOrEmpty(value) && value.StartsWith("active", StringComparison.OrdinalIgnoreCase);
        }

        private static bool HasLicensed(JObject options, string key)
        {
            string value = options.Value<string>(key);
            // Needs both the "active" prefix and "licensed" somewhere in the value: "active" alone
            // fails, while "active,licensed" passes.
            return !string.IsNullOrEmpty(value)
                && value.IndexOf("licensed", StringComparison.OrdinalIgnoreCase) >= 0
                && value.StartsWith("active", StringComparison.OrdinalIgnoreCase);
        }
    }
}

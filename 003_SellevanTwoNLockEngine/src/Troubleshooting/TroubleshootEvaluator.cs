using System;
using System.Collections.Generic;
using System.Linq;

namespace Sellevan.TwoNLock.Engine.Troubleshooting
{
    /// <summary>
    /// Turns <see cref="ProbeResults"/> into the ordered checklist a homeowner reads top to bottom.
    /// Ordering is the whole point: each check only makes sense once the ones above it pass, so a
    /// failed connection check (network, API, credentials) stops the run and marks everything after
    /// it <see cref="CheckStatus.Skip"/> rather than guessing — "port scan says closed" ≠ "network is down" ≠ "router blocks our VLAN"
    /// are three different problems and the fix for each starts with knowing which one you have.
    /// </summary>
    public static class TroubleshootEvaluator
    {
        /// <summary>Walk order — and the only order the list is ever rendered in.</summary>
        private static readonly CheckId[] Order =
        {
            CheckId.Network, CheckId.HttpApi, CheckId.Credentials, CheckId.Services, CheckId.Capabilities, CheckId.SwitchSetup
        };

        /// <summary>
        /// Returns one row per CheckId in walk order on every path: rows that ran, then Skip rows
        /// for the rest. Throws on a null probe.
        /// </summary>
        public static TroubleshootReport Build(ProbeResults p)
        {
            if (p == null) throw new ArgumentNullException(nameof(p));

            var results = new List<CheckResult>();
            // Fallback keeps the sentence readable when no address was configured, e.g. "No route
            // to the 2N."
            string host = string.IsNullOrEmpty(p.DeviceAddress) ? "the 2N" : p.DeviceAddress;

            // --- 1. Network ------------------------------------------------------------
            // Must precede the API check: with no route there is no 401 to be told about,
            // and the fix is addressing/VLAN routing rather than the 2N's web UI.
            if (!p.NetworkReachable)
            {
                results.Add(new CheckResult(CheckId.Network, Name(CheckId.Network), CheckStatus.Fail,
                    "No route to " + host + ".",
                    "Check the 2N's IP address, and that the processor and the 2N share a subnet / VLAN."));
                // Stops here so later checks never report on data that a dead route makes
                // meaningless; Finish appends Skip rows for HttpApi through SwitchSetup.
                return Finish(results, p, failedAfter: CheckId.Network, because: "needs the 2N to be reachable");
            }
            results.Add(new CheckResult(CheckId.Network, Name(CheckId.Network), CheckStatus.Pass,
                "Reachable — " + host + " answered."));

            // --- 2. HTTP API -----------------------------------------------------------
            // /api/system/status is deliberately pre-authentication: a firmware without its HTTP API
            // enabled produces connection-refused, a firmware without the Enhanced Integration
            // (Automation) licence produces a reason-coded 403. So a response on this endpoint with
            // EITHER answer proves the API is up — only a response that fails to come at all leaves
            // the licence question open.
            if (!p.ApiResponded)
            {
                results.Add(new CheckResult(CheckId.HttpApi, Name(CheckId.HttpApi), CheckStatus.Fail,
                    "The 2N is on the network but its HTTP API did not answer.",
                    "Enable Services ▸ HTTP API in the 2N web interface (it needs the Enhanced Integration licence), then check the API is reachable over HTTPS."));
                return Finish(results, p, failedAfter: CheckId.HttpApi, because: "needs the HTTP API to answer");
            }
            results.Add(new CheckResult(CheckId.HttpApi, Name(CheckId.HttpApi), CheckStatus.Pass,
                "HTTP API answered" + (string.IsNullOrEmpty(p.DeviceDescription) ? "." : " — " + p.DeviceDescription + ".")));

            // --- 3. Credentials --------------------------------------------------------
            if (!p.CredentialsAccepted)
            {
                results.Add(new CheckResult(CheckId.Credentials, Name(CheckId.Credentials), CheckStatus.Fail,
                    "The 2N rejected the configured username or password.",
                    "Open the 2N web UI ▸ Services ▸ HTTP API ▸ Account and confirm the username and password match the driver's settings. If the account is disabled, enable it and grant the services below."));
                return Finish(results, p, failedAfter: CheckId.Credentials, because: "needs a working login first");
            }
            // Disabled authentication still passes, because the login works, but the detail
            // records it so the report shows the unit accepts any credential.
            results.Add(new CheckResult(CheckId.Credentials, Name(CheckId.Credentials), CheckStatus.Pass,
                p.AuthenticationDisabled
                    ? "Accepted — but note this 2N's HTTP API has authentication disabled (any credential works)."
                    : "Authenticated with the configured account."));

            // --- 4. Services matrix ----------------------------------------------------
            results.Add(BuildServices(p));

            // --- 5. Capabilities -------------------------------------------------------
            results.Add(BuildCapabilities(p));

            // --- 6. Switch setup -------------------------------------------------------
            results.Add(BuildSwitchSetup(p));

            return Finish(results, p, failedAfter: null, because: null);
        }

        private static CheckResult BuildServices(ProbeResults p)
        {
            // Every entry is currently required, so any single false flag fails the whole check. A
            // non-required entry would be listed in the matrix but never counted as missing.
            var matrix = new List<ServiceGrant>
            {
                new ServiceGrant(TwoNService.System,   required: true, available: p.SystemAvailable),
                new ServiceGrant(TwoNService.Switch,   required: true, available: p.SwitchAvailable),
                new ServiceGrant(TwoNService.EventLog, required: true, available: p.EventLogAvailable),
                // The unlock path itself doesn't call it, but every badge/PIN grant sits behind it,
                // and the answer to a 403 here is "grant the account the Directory service in the
                // 2N web UI".
                new ServiceGrant(TwoNService.Directory, required: true, available: p.DirectoryAvailable),
            };

            // Order follows the matrix, so the message lists services in the order System, Switch,
            // Event log, Directory.
            var missing = matrix.Where(m => m.Required && !m.Available).Select(m => m.Service).ToList();
            // A missing service takes precedence over the licence warning: the licence is reported
            // only once every service is authorised.
            if (missing.Count > 0)
            {
                string names = string.Join(", ", missing.Select(ServiceLabel));
                return new CheckResult(CheckId.Services, Name(CheckId.Services), CheckStatus.Fail,
                    "The account is not authorised for: " + names + ".",
                    "In Services ▸ HTTP API ▸ Account, grant this account the missing service(s), then run again.",
                    serviceMatrix: matrix);
            }

            // Licence: only a *confirmed* licence gap is reported here. A 403 that carried no
            // reason code is consistent with EVERY service being denied at once, so it must not
            // be narrated as a licence problem — it is the services check's job, and saying it
            // twice (once per service) would make the list read as contradictory.
            if (!p.AutomationLicensed)
            {
                return new CheckResult(CheckId.Services, Name(CheckId.Services), CheckStatus.Warn,
                    "All required services are authorised, but the 2N's Automation / Enhanced Integration licence is not active — some control calls may be refused.",
                    "Install the Enhanced Integration licence on the 2N (My2N / licence key).",
                    serviceMatrix: matrix);
            }

            return new CheckResult(CheckId.Services, Name(CheckId.Services), CheckStatus.Pass,
                "Every service the driver uses is enabled and authorised for this account.",
                serviceMatrix: matrix);
        }

        private static CheckResult BuildCapabilities(ProbeResults p)
        {
            string cardReader = p.CardReaderCapable ? "card reader supported" : "no card reader detected";
            string keypad = p.KeypadCapable ? "keypad present" : "no keypad detected";
            // Pluralises on exactly 1, e.g. 0 gives "0 switches", 2 gives "2 switches".
            string summary = p.EnabledSwitchCount + (p.EnabledSwitchCount == 1 ? " switch" : " switches")
                + "; " + keypad + "; " + cardReader + (p.EventLogAvailable ? "; event log available." : "; event log unavailable.");

            // A count of zero or below fails outright and drops the summary, since no strike can
            // be driven.
            if (p.EnabledSwitchCount < 1)
            {
                return new CheckResult(CheckId.Capabilities, Name(CheckId.Capabilities), CheckStatus.Fail,
                    "No enabled switch on the 2N — there is nothing to drive the door strike with.",
                    "Enable a switch under Hardware ▸ Switches in the 2N web interface and wire the strike to it.");
            }
            // Only a warning: the door can still be opened remotely through a switch even with no
            // keypad or reader.
            if (!p.CardReaderCapable && !p.KeypadCapable)
            {
                return new CheckResult(CheckId.Capabilities, Name(CheckId.Capabilities), CheckStatus.Warn,
                    summary + " (neither a keypad nor a reader is reported, so PIN/card entry may be unavailable).");
            }
            return new CheckResult(CheckId.Capabilities, Name(CheckId.Capabilities), CheckStatus.Pass, summary);
        }

        /// <summary>
        /// Reports what the 2N itself thinks the strike switch is and does.
        /// </summary>
        private static CheckResult BuildSwitchSetup(ProbeResults p)
        {
            // Checked before ConfiguredSwitch so a blocked service is blamed on the services row
            // rather than on a wrong switch number.
            if (!p.SwitchAvailable)
            {
                return new CheckResult(CheckId.SwitchSetup, Name(CheckId.SwitchSetup), CheckStatus.Fail,
                    "Can't read the switch setup — the Switch service is blocked (see the services check above).");
            }

            var info = p.ConfiguredSwitch;
            if (info == null)
            {
                return new CheckResult(CheckId.SwitchSetup, Name(CheckId.SwitchSetup), CheckStatus.Fail,
                    "The configured door-strike switch could not be read from the 2N.",
                    "Confirm the Switch number in the driver settings matches an enabled switch on the 2N.");
            }
            if (!info.Enabled)
            {
                return new CheckResult(CheckId.SwitchSetup, Name(CheckId.SwitchSetup), CheckStatus.Fail,
                    "Switch " + info.Number + " is disabled on the 2N, so the driver can't release the strike.",
                    "Enable Switch " + info.Number + " under Hardware ▸ Switches, or point the driver at an enabled switch.",
                    switchInfo: info);
            }

            // Null Active is shown as "state unknown" rather than guessed as closed.
            string state = info.Active == null ? "state unknown" : (info.Active.Value ? "currently open" : "currently closed");
            return new CheckResult(CheckId.SwitchSetup, Name(CheckId.SwitchSetup), CheckStatus.Pass,
                "Strike is on Switch " + info.Number + " — " + info.Mode + ", " + info.OnDurationSeconds + " s pulse, " + state + ".",
                switchInfo: info);
        }

        /// <summary>
        /// Appends the <see cref="CheckStatus.Skip"/> tail and fills in the plain-text report.
        /// Everything after a failure is marked skipped rather than presented as a (falsely)
        /// passing check — a blank screen would read as "all clear" to someone who only looks at
        /// the pass marks.
        /// </summary>
        private static TroubleshootReport Finish(List<CheckResult> results, ProbeResults p, CheckId? failedAfter, string because)
        {
            if (failedAfter != null)
            {
                // Skips every id after the failed one in Order, e.g. a failure at Credentials adds
                // Skip rows for Services, Capabilities and SwitchSetup. Every Skip row carries the
                // same reason text.
                foreach (var later in Order.Skip(Array.IndexOf(Order, failedAfter.Value) + 1))
                {
                    results.Add(new CheckResult(later, Name(later), CheckStatus.Skip,
                        "Skipped — " + because + "."));
                }
            }

            // Only Fail counts; Warn and Skip rows leave AllClear true.
            int failures = results.Count(r => r.Status == CheckStatus.Fail);
            return new TroubleshootReport(results, failures, BuildReportText(results, p));
        }

        /// <summary>
        /// Plain-text copy of the list, in walk order — what "Copy report" places on the
        /// clipboard to paste into a support request. No styling, no markup: this has to survive
        /// being pasted into a plain-text support email.
        /// </summary>
        private static string BuildReportText(IReadOnlyList<CheckResult> results, ProbeResults p)
        {
            var sb = new System.Text.StringBuilder();
            sb.AppendLine("2N Lock — connection troubleshooter report");
            sb.AppendLine("Target : " + (string.IsNullOrEmpty(p.DeviceAddress) ? "(unknown)" : p.DeviceAddress)
                          + (string.IsNullOrEmpty(p.DeviceDescription) ? "" : "  (" + p.DeviceDescription + ")"));
            sb.AppendLine(new string('-', 60));
            foreach (var r in results)
            {
                // PadRight(6) lines up the names after the status tag, e.g. "[PASS  ]" and "[SKIP
                // ]"; the longest status name is four letters.
                sb.AppendLine("[" + r.Status.ToString().ToUpperInvariant().PadRight(6) + "] " + r.Name + " — " + r.Detail);
                if (!string.IsNullOrEmpty(r.Fix))
                {
                    sb.AppendLine("         fix: " + r.Fix);
                }
            }
            // TrimEnd drops the final newline so the pasted text does not end with a blank line.
            return sb.ToString().TrimEnd();
        }

        private static string Name(CheckId id)
        {
            switch (id)
            {
                case CheckId.Network: return "Network reachability";
                case CheckId.HttpApi: return "2N HTTP API enabled";
                case CheckId.Credentials: return "API credentials";
                case CheckId.Services: return "API services & privileges";
                case CheckId.Capabilities: return "Device capabilities";
                case CheckId.SwitchSetup: return "Door-strike switch";
                // Fallback keeps an unlisted enum value readable rather than throwing.
                default: return id.ToString();
            }
        }

        private static string ServiceLabel(TwoNService service)
        {
            switch (service)
            {
                case TwoNService.System: return "System";
                case TwoNService.Switch: return "Switch";
                case TwoNService.EventLog: return "Event log";
                case TwoNService.Directory: return "Directory / Access";
                default: return service.ToString();
            }
        }
    }
}

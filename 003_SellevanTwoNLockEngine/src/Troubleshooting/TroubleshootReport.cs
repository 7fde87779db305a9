using System.Collections.Generic;

namespace Sellevan.TwoNLock.Engine.Troubleshooting
{
    /// <summary>The ordered checklist plus a ready-to-paste plain-text version of it.</summary>
    public sealed class TroubleshootReport
    {
        /// <summary>
        /// Stores the list as passed, so the evaluator's row order is the order callers see.
        /// </summary>
        public TroubleshootReport(IReadOnlyList<CheckResult> checks, int failureCount, string reportText)
        {
            Checks = checks;
            FailureCount = failureCount;
            ReportText = reportText;
        }

        public IReadOnlyList<CheckResult> Checks { get; }

        /// <summary>Number of checks that failed. Warnings and skips are not failures.</summary>
        public int FailureCount { get; }

        /// <summary>True when no check failed — warnings do not count against it.</summary>
        public bool AllClear => FailureCount == 0;

        /// <summary>The whole list as plain text, in walk order — what the diagnostics screen's "Copy" places on the clipboard.</summary>
        public string ReportText { get; }
    }
}

using System.Collections.Generic;

namespace Sellevan.TwoNLock.Engine.Troubleshooting
{
    /// <summary>
    /// One row of the report. <see cref="Name"/> and <see cref="Fix"/> are English on purpose:
    /// the driver tier compares nothing against them and logs them; localised display strings
    /// belong to the .NET caller.
    /// </summary>
    public sealed class CheckResult
    {
        /// <summary>
        /// Only detail is needed for a passing or skipped row; fix, serviceMatrix and switchInfo
        /// default to null.
        /// </summary>
        public CheckResult(CheckId id, string name, CheckStatus status, string detail, string fix = null,
            IReadOnlyList<ServiceGrant> serviceMatrix = null, SwitchSetupInfo switchInfo = null)
        {
            Id = id;
            Name = name;
            Status = status;
            Detail = detail;
            Fix = fix;
            ServiceMatrix = serviceMatrix;
            Switch = switchInfo;
        }

        /// <summary>
        /// Identity used to order and skip rows; Name is display text only.
        /// </summary>
        public CheckId Id { get; }

        public string Name { get; }

        public CheckStatus Status { get; }

        /// <summary>What was observed — present for every status, including pass ("Reachable — … answered.").</summary>
        public string Detail { get; }

        /// <summary>The 2N web-UI action that resolves a Fail or Warn. Null for passes and skips.</summary>
        public string Fix { get; }

        /// <summary>Filled only for the services check; null everywhere else.</summary>
        public IReadOnlyList<ServiceGrant> ServiceMatrix { get; }

        /// <summary>Filled only for the switch-setup check; null everywhere else.</summary>
        public SwitchSetupInfo Switch { get; }
    }
}

using System.Collections.Generic;
using Sellevan.Selvilin.TwoNLock.Commissioning;
using Sellevan.TwoNLock.Engine.Troubleshooting;

namespace Sellevan.Selvilin.TwoNLock.Cws
{
    /// <summary>
    /// The contract the TwoNLock CWS component binds to for live device data and operator actions.
    /// </summary>
    public interface ICommissioningHost
    {
        /// <summary>The driver's version.</summary>
        string DriverVersion { get; }

        /// <summary>The device's identity, connection state, and licensing state.</summary>
        CommissioningStatus GetStatus();

        /// <summary>The users on the device.</summary>
        IReadOnlyList<CommissioningUser> GetUsers();

        /// <summary>Recent access events.</summary>
        IReadOnlyList<AccessLogEntry> GetAccessLog();

        /// <summary>Evaluate the given request.</summary>
        EvaluateResult Evaluate(EvaluateRequest request);

        /// <summary>Run the troubleshooter and return its findings.</summary>
        TroubleshootReport RunTroubleshooter();

        /// <summary>Remotely unlock and report whether the device accepted it.</summary>
        CommissioningActionResult TestUnlock();

        /// <summary>Remotely lock and report whether the device accepted it.</summary>
        CommissioningActionResult TestLock();
    }
}

using System;
using Sellevan.Licencing.Common;
using Sellevan.LicencingServer.Client;
using Sellevan.Logging.Abstractions;

namespace Sellevan.Selvilin.TwoNLock.Licensing
{
    /// <summary>
    /// Holds the driver's licence state: a key is checked with the licence server, no key leaves
    /// the licence unverified.
    /// </summary>
    public sealed class LicenceManager : IDisposable
    {
        private readonly string _productId;
        private readonly ILog _log;

        public LicenceManager(string productId, ILog log)
        {
            _productId = productId;
            _log = log;
            Client = new LicenceClient();
            State = LicenceState.Unverified;
        }

        /// <summary>Raised when <see cref="State"/> changes.</summary>
        public event EventHandler LicensingChanged;

        public LicenceClient Client { get; }

        public LicenceState State { get; private set; }

        public bool IsLicensed => State == LicenceState.Licensed;

        /// <summary>Why the licence is not active; null while licensed.</summary>
        public string FailureReason { get; private set; }

        /// <summary>The key the licence server accepted; null otherwise.</summary>
        public string ActiveLicenceKey { get; private set; }

        public void Initialize(string key)
        {
            LicenceState previous = State;
            if (string.IsNullOrEmpty(key))
            {
                State = LicenceState.Unverified;
                FailureReason = "No licence key was entered.";
                ActiveLicenceKey = null;
            }
            else
            {
                LicenceCheckResult result = Client.Check(_productId, key);
                State = result.Accepted ? LicenceState.Licensed : LicenceState.Rejected;
                FailureReason = result.Accepted ? null : result.Reason;
                ActiveLicenceKey = result.Accepted ? key : null;
            }

            _log.Event(LogEventLevel.Information, "Licence " + State + (FailureReason == null ? "." : ": " + FailureReason));
            if (State != previous)
            {
                LicensingChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public void Dispose()
        {
            LicensingChanged = null;
        }
    }
}

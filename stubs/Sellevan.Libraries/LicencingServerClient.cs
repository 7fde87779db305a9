// Stand-in for the maker's licence server client. The licence server cannot be reached from here,
// so this client refuses every key; nothing makes it accept one.
using Sellevan.Licencing.Common;

namespace Sellevan.Licencing.Common
{
    /// <summary>The licence server's answer to one key.</summary>
    public sealed class LicenceCheckResult
    {
        public LicenceCheckResult(bool accepted, string reason)
        {
            Accepted = accepted;
            Reason = reason;
        }

        public bool Accepted { get; }

        public string Reason { get; }
    }
}

namespace Sellevan.LicencingServer.Client
{
    public sealed class LicenceClient
    {
        public LicenceCheckResult Check(string productId, string licenceKey)
        {
            return new LicenceCheckResult(false, "The licence server refused key '" + licenceKey + "' for " + productId + ".");
        }
    }
}

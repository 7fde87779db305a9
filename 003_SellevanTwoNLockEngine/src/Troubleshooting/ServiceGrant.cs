namespace Sellevan.TwoNLock.Engine.Troubleshooting
{
    /// <summary>One HTTP-API service and whether this account is authorised to call it.</summary>
    public sealed class ServiceGrant
    {
        /// <summary>
        /// Plain value holder; the evaluator sets all three from probe flags.
        /// </summary>
        public ServiceGrant(TwoNService service, bool required, bool available)
        {
            Service = service;
            Required = required;
            Available = available;
        }

        public TwoNService Service { get; }

        /// <summary>
        /// Required for the driver to work at all — the matrix is still built when this is false,
        /// so an account that is fine for its everyday job isn't failed for a service it never calls.
        /// </summary>
        public bool Required { get; }

        /// <summary>
        /// Whether the account is authorised for this service, as the probe found it.
        /// </summary>
        public bool Available { get; }
    }
}

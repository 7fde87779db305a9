namespace Sellevan.TwoNLock.Engine.Troubleshooting
{
    /// <summary>The checks the troubleshooter runs, in walk order.</summary>
    public enum CheckId
    {
        /// <summary>
        /// Declaration order matches the evaluator's Order array; both must change together.
        /// </summary>
        Network,
        HttpApi,
        Credentials,
        Services,
        Capabilities,
        SwitchSetup,
    }

    /// <summary>The outcome of one check.</summary>
    public enum CheckStatus
    {
        /// <summary>
        /// Only Fail is counted in FailureCount.
        /// </summary>
        Pass,
        Warn,
        Fail,

        /// <summary>Not run because an earlier check failed.</summary>
        Skip,
    }

    /// <summary>The 2N HTTP-API services the driver calls.</summary>
    public enum TwoNService
    {
        /// <summary>
        /// The order here is independent of the service matrix order.
        /// </summary>
        System,
        Switch,
        EventLog,
        Directory,
    }
}

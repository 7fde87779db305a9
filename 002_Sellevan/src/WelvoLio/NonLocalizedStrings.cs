/*
 * Query-string and address pieces joined into 2N HTTP API requests.
 */
namespace WelvoLio
{
    /// <summary>
    /// Pieces of the 2N HTTP API the query builders and the HTTP client put together.
    /// </summary>
    internal static class NonLocalizedStrings
    {
        internal const string EMPTY = "";
        /// <summary>
        /// Pieces beginning with "&amp;" add a further parameter, so the query must already hold a
        /// "?" piece such as PORT, INCLUDE or ID_SESSION in front of them.
        /// </summary>
        internal const string ACTION = "&action=";
        internal const string RESPONSE = "&response=";
        internal const string PORT = "?port=";
        internal const string INCLUDE = "?include=";
        internal const string EVENTS = "&filter=";
        /// <summary>
        /// Joins several values inside one parameter, as in a list of event names.
        /// </summary>
        internal const string ARG_SEPARATOR = ",";
        internal const string DURATION = "&duration=";
        internal const string ID_SESSION = "?id=";
        internal const string TIMEOUT = "&timeout=";
        /// <summary>
        /// The host goes into {0} through string.Format; the two templates differ only in scheme.
        /// </summary>
        internal const string HTTP_HOST_BASE_ADDRESS = "http://{0}/api/";
        internal const string HTTPS_HOST_BASE_ADDRESS = "https://{0}/api/";
        internal const string Json_Type = "application/json";
        internal const string Application_Type = "application/octet-stream";
        internal const string HTTP_CLIENT_CONFIGURATION_IS_NULL = "clientConfiguration";
        internal const string NOT_AVAILABLE = "N/A";
    }
}

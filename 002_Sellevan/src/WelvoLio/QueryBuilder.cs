/*
 * Builds port-related query fragments by joining NonLocalizedStrings prefixes with values.
 * BuildQuery and BuildOptionalQuery produce identical output.
 */
namespace WelvoLio
{
    internal sealed class QueryBuilder
    {
        public static string BuildQuery(string port)
        {
            var uri = NonLocalizedStrings.EMPTY;

            // A null or empty port yields the empty start string, so no PORT prefix is written.
            if (!string.IsNullOrEmpty(port))
            {
                uri = uri + NonLocalizedStrings.PORT + port;
            }

            return uri;
        }

        internal static string BuildOptionalQuery(string port)
        {
            var uri = NonLocalizedStrings.EMPTY;

            if (!string.IsNullOrEmpty(port))
            {
                uri = uri + NonLocalizedStrings.PORT + port;
            }

            return uri;
        }

        internal static string BuildIoPortQuery(string port, Sellevan.TwoNHardware.IO.Common.IoPortAction portAction,
            string parameterString)
        {
            var uri = NonLocalizedStrings.EMPTY;
            // This port is appended without a check, so a null port leaves only the PORT prefix.
            uri = uri + NonLocalizedStrings.PORT + port;
            // The action's enum name is lower-cased before it is appended.
            uri = uri + NonLocalizedStrings.ACTION + portAction.ToString().ToLower();
            // A null or empty parameterString skips RESPONSE. IntQueryBuilder.BuildSwitchQuery
            // differs here, because it checks only for null.
            if (!string.IsNullOrEmpty(parameterString))
            {
                uri = uri + NonLocalizedStrings.RESPONSE + parameterString;
            }

            return uri;
        }
    }
}

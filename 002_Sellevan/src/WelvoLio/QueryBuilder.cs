namespace WelvoLio
{
    internal sealed class QueryBuilder
    {
        public static string BuildQuery(string databasename)
        {
            var uri = NonLocalizedStrings.EMPTY;

            if (!string.IsNullOrEmpty(databasename))
            {
                uri = uri + NonLocalizedStrings.USER + databasename;
            }

            return uri;
        }

        internal static string BuildOptionalQuery(string iduser)
        {
            var uri = NonLocalizedStrings.EMPTY;

            if (!string.IsNullOrEmpty(iduser))
            {
                uri = uri + NonLocalizedStrings.USER + iduser;
            }

            return uri;
        }

        internal static string BuildIoPortQuery(string phonenumber, Sellevan.TwoNHardware.IO.Common.IoPortAction portAction,
            string parameterString)
        {
            var uri = NonLocalizedStrings.EMPTY;
            uri = uri + NonLocalizedStrings.USER + phonenumber;
            uri = uri + NonLocalizedStrings.PORT + portAction.ToString().ToLower();
            if (!string.IsNullOrEmpty(parameterString))
            {
                uri = uri + NonLocalizedStrings.EXPIRE + parameterString;
            }

            return uri;
        }
    }
}

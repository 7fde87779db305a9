using System.Collections.Generic;
using System.Linq;
using Sellevan.TwoNHardware.Logging.Common;

namespace WelvoLio
{
    internal sealed class LoggingQueryBuilder
    {
        public static string BuildEmptyQuery()
        {
            return NonLocalizedStrings.EMPTY;
        }

        public static string BuildSubscribeQuery(LoggingSubscribeParamInclude include, IEnumerable<LoggingEventName> events,
            uint timeout, int time)
        {
            var uri = NonLocalizedStrings.EMPTY;

            if (include == LoggingSubscribeParamInclude.Time)
            {
                uri += NonLocalizedStrings.INCLUDE + time;
            }
            else
            {
                uri = uri + NonLocalizedStrings.INCLUDE + include.ToString().ToLower();
            }

            if (events != null)
            {
                uri = uri + NonLocalizedStrings.EVENTS + string.Join(NonLocalizedStrings.ARG_SEPARATOR, events.Select(each_event => each_event.ToString()));
            }

            if (timeout > 0)
            {
                uri = uri + NonLocalizedStrings.TIMEOUT + timeout;
            }

            return uri;
        }

        public static string BuildIdQuery(uint idsession)
        {
            return NonLocalizedStrings.ID_SESSION + idsession;
        }

        public static string BuildPagedQuery(uint idsession, uint idrecord)
        {
            var uri = NonLocalizedStrings.EMPTY;
            uri = uri + NonLocalizedStrings.ID_SESSION + idsession;
            if (idrecord > 0)
            {
                uri = uri + NonLocalizedStrings.ID_RECORD + idrecord;
            }

            return uri;
        }
    }
}

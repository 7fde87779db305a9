/*
 * Builds query-string fragments for log subscriptions and paged reads. Each method joins
 * NonLocalizedStrings parameter prefixes with values, and optional parts are added only when
 * present or nonzero.
 */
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
            uint duration, int includeTimeOffset)
        {
            var uri = NonLocalizedStrings.EMPTY;

            // For Time, the numeric includeTimeOffset is sent in place of the enum name; any other
            // include value is sent as its lower-cased name.
            if (include == LoggingSubscribeParamInclude.Time)
            {
                uri += NonLocalizedStrings.INCLUDE + includeTimeOffset;
            }
            else
            {
                uri = uri + NonLocalizedStrings.INCLUDE + include.ToString().ToLower();
            }

            // A null events sequence leaves out the parameter, but an empty one still appends
            // NonLocalizedStrings.EVENTS followed by an empty list.
            if (events != null)
            {
                // Each event's enum name is joined in sequence order, with
                // NonLocalizedStrings.ARG_SEPARATOR between names.
                uri = uri + NonLocalizedStrings.EVENTS + string.Join(NonLocalizedStrings.ARG_SEPARATOR, events.Select(eventName => eventName.ToString()));
            }

            // A duration of 0 leaves the parameter out.
            if (duration > 0)
            {
                uri = uri + NonLocalizedStrings.DURATION + duration;
            }

            return uri;
        }

        public static string BuildIdQuery(uint id)
        {
            return NonLocalizedStrings.ID_SESSION + id;
        }

        /// <summary>
        /// The session id is always added, while a timeout of 0 leaves the timeout parameter out.
        /// </summary>
        public static string BuildPagedQuery(uint id, uint timeout)
        {
            var uri = NonLocalizedStrings.EMPTY;
            uri = uri + NonLocalizedStrings.ID_SESSION + id;
            if (timeout > 0)
            {
                uri = uri + NonLocalizedStrings.TIMEOUT + timeout;
            }

            return uri;
        }
    }
}

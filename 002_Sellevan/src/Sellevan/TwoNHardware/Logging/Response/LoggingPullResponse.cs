/*
 * Wraps the events of a log pull as a successful response.
 */
using System.Collections.Generic;
using Sellevan.TwoNHardware.Common.Interfaces;
using Sellevan.TwoNHardware.Logging.Response.Entity;

namespace Sellevan.TwoNHardware.Logging.Response
{
    public class LoggingPullResponse : IResponse
    {
        private readonly IEnumerable<LoggingEventEntity> _events;

        public LoggingPullResponse(IEnumerable<LoggingEventEntity> events)
        {
            // The sequence is stored as passed, not copied.
            _events = events;
        }

        public IEnumerable<LoggingEventEntity> Events => _events;

        /// <summary>
        /// Always true; a failed pull has to come back as a different IResponse.
        /// </summary>
        public bool Success => true;
    }
}

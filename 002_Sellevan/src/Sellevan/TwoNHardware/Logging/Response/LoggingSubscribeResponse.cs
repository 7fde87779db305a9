/*
 * Successful result carrying a log subscription id; Unsubscribe also returns it, holding the id it
 * ended.
 */
using Sellevan.TwoNHardware.Common.Interfaces;

namespace Sellevan.TwoNHardware.Logging.Response
{
    public class LoggingSubscribeResponse : IResponse
    {
        private readonly uint _id;

        public LoggingSubscribeResponse(uint id)
        {
            _id = id;
        }

        /// <summary>
        /// Subscription id the pulls name
        /// </summary>
        public uint Id => _id;

        public bool Success => true;
    }
}

/*
 * Reply to a log pull: a success flag plus the Result holding the event list.
 */
using Sellevan.TwoNHardware.Logging.Json.EventType;
using Newtonsoft.Json;

namespace Sellevan.TwoNHardware.Logging.Json
{
    internal class PullResponseJson
    {
        public bool Success { get; set; }

        public Result Result { get; set; }
    }
}

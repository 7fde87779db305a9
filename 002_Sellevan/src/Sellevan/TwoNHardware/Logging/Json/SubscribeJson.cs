/*
 * Reply to a log subscribe request: a success flag plus a Result carrying the Id.
 */
using Sellevan.TwoNHardware.Logging.Json.Subscribe;
using Newtonsoft.Json;

namespace Sellevan.TwoNHardware.Logging.Json
{
    internal class SubscribeJson
    {
        public bool Success { get; set; }

        public Result Result { get; set; }
    }
}

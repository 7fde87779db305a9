/*
 * Top-level JSON shape of the I/O status reply: a success flag plus the result body.
 */
using Newtonsoft.Json;

namespace Sellevan.TwoNHardware.IO.Json
{
    internal class IoStatusResponseJson
    {
        public bool Success { get; set; }

        public Result Result { get; set; }

    }
}

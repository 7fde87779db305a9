/*
 * One port entry in the status reply; the JSON key "port" fills Name.
 */
using Newtonsoft.Json;

namespace Sellevan.TwoNHardware.IO.Json
{
    internal class Port
    {
        [JsonProperty("port")]
        public string Name { get; set; }

        public int State { get; set; }
    }
}

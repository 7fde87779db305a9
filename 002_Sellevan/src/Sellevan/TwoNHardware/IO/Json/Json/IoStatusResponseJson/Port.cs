using Newtonsoft.Json;

namespace Sellevan.TwoNHardware.IO.Json.Json.IoStatusResponseJson
{
    internal class Port
    {
        [JsonProperty("port")]
        public string Name { get; set; }

        public int State { get; set; }
    }
}

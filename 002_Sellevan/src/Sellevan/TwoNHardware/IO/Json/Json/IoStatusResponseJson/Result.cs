using Newtonsoft.Json;
using System.Collections.Generic;

namespace Sellevan.TwoNHardware.IO.Json.Json.IoStatusResponseJson
{
    internal class Result
    {
        public List<Port> Ports { get; set; }
    }
}

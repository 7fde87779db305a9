using Newtonsoft.Json;

namespace Sellevan.TwoNHardware.Switch.Json;

internal class SwitchStatusResponseJson
{
    public bool Success { get; set; }
    public Json.Result Result { get; set; }
        
}

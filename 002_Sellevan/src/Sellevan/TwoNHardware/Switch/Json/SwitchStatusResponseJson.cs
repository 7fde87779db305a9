/*
 * Maps a switch status reply's success flag and its result.
 */
using Newtonsoft.Json;

namespace Sellevan.TwoNHardware.Switch.Json;

internal class SwitchStatusResponseJson
{
    public bool Success { get; set; }
    public Result Result { get; set; }
        
}

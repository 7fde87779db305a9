/*
 * Maps only the success flag of a switch control reply.
 */
using Newtonsoft.Json;

namespace Sellevan.TwoNHardware.Switch.Json;

internal class SwitchCtrlResponseJson
{
    public bool Success { set; get; }
}

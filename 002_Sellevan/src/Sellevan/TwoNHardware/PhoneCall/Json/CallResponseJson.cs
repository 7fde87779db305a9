/*
 * JSON shapes of the call API's replies: a success flag plus an optional result with a dialed
 * session or a list of sessions.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Sellevan.TwoNHardware.PhoneCall.Json;

internal class CallDialResponseJson
{
    public bool Success { get; set; }

    public CallDialResult Result { get; set; }
}

internal class CallDialResult
{
    public uint Session { get; set; }
}

internal class CallHangupResponseJson
{
    public bool Success { get; set; }
}

internal class CallStatusResponseJson
{
    public bool Success { get; set; }

    public CallStatusResult Result { get; set; }
}

internal class CallStatusResult
{
    public List<CallStatusSession> Sessions { get; set; }
}

internal class CallStatusSession
{
    /// <summary>
    /// Maps the JSON "session" field onto Id; the other properties rely on Newtonsoft's
    /// case-insensitive name matching.
    /// </summary>
    [JsonProperty(propertyName: "session")]
    public uint Id { get; set; }
}

/*
 * JSON shapes for the device's log event reply. LoggingEventJson holds one event: its numeric id,
 * time values, time-zone shift, and the name read from the "Event" key into Name. Params is left
 * untyped. The Params classes describe the parameter layout of each event kind.
 * LoggingService.Pull passes the parsed event name together with the raw Params object to
 * GetParams. Result holds the event list that PullResponseJson carries.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Sellevan.TwoNHardware.Logging.Json.EventType
{
    internal class LoggingEventJson
    {
        public uint Id { get; set; }

        public uint UtcTime { get; set; }

        public uint UpTime { get; set; }

        /// <summary>
        /// Signed, so a shift west of UTC can be negative, unlike the unsigned time fields.
        /// </summary>
        public int TzShift { get; set; }

        [JsonProperty("Event")]
        public string Name { get; set; }

        /// <summary>
        /// Declared as object because its shape varies by event kind; Newtonsoft fills an object
        /// target with a JToken, such as a JObject for a JSON object.
        /// </summary>
        public object Params { get; set; }
    }

    internal class ParamsAudioLoopTest
    {
        public string Result { get; set; }
    }

    internal class ParamsCallStateChanged
    {
        public string Direction { get; set; }

        public string State { get; set; }

        public string Peer { get; set; }

        public string Reason { get; set; }

        public uint Session { get; set; }

        public uint Call { get; set; }
    }

    internal class ParamsCardEntered
    {
        public string Direction { get; set; }

        public string Reader { get; set; }

        public string Uid { get; set; }

        public bool Valid { get; set; }
    }

    internal class ParamsCodeEntered
    {
        public string Code { get; set; }

        public bool Valid { get; set; }
    }

    internal class ParamsDeviceState
    {
        public string State { get; set; }
    }

    internal class ParamsDoorOpenTooLong
    {
        public string State { get; set; }
    }

    internal class ParamsInputChanged
    {
        /// <summary>
        /// The port is identified by name here, while ParamsSwitchStateChanged uses a numeric
        /// switch index.
        /// </summary>
        public string Port { get; set; }

        public bool State { get; set; }
    }

    internal class ParamsKeyPressed
    {
        public string Key { get; set; }
    }

    internal class ParamsKeyReleased
    {
        public string Key { get; set; }
    }

    internal class ParamsLoginBlocked
    {
        public string Address { get; set; }
    }

    internal class ParamsMotionDetected
    {
        public string State { get; set; }
    }

    internal class ParamsNoiseDetected
    {
        public string State { get; set; }
    }

    internal class ParamsOutputChanged
    {
        public string Port { get; set; }

        public bool State { get; set; }
    }

    internal class ParamsRegistrationStateChanged
    {
        /// <summary>
        /// Numeric account index; the accompanying State is text.
        /// </summary>
        public uint SipAccount { get; set; }

        public string State { get; set; }
    }

    internal class ParamsSwitchStateChanged
    {
        public int Switch { get; set; }

        public bool State { get; set; }
    }

    internal class ParamsTamperSwitchActivated
    {
        public string State { get; set; }
    }

    internal class ParamsUnauthorizedDoorOpen
    {
        public string State { get; set; }
    }

    /// <summary>
    /// Kept separate from IO.Json.Result and Subscribe.Result by namespace; PullResponseJson
    /// imports this one.
    /// </summary>
    internal class Result
    {
        public List<LoggingEventJson> Events { get; set; }
    }
}

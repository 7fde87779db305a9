/*
 * Models one entry of the device's log: id, time fields, the event name and params typed by that
 * name. GetParams picks which nested class fills Params.
 */
using Sellevan.TwoNHardware.Logging.Common;

namespace Sellevan.TwoNHardware.Logging.Response.Entity
{
    /// <summary>
    /// One event of the device's log
    /// </summary>
    public class LoggingEventEntity
    {
        public uint Id { get; set; }

        public int TzShift { get; set; }

        public uint UtcTime { get; set; }

        public uint UpTime { get; set; }

        public LoggingEventName Event { get; set; }

        /// <summary>
        /// Typed parameters of the event, null for an event without a params class
        /// </summary>
        public ILoggingEventEntityParams Params { get; set; }

        /// <summary>
        /// An empty marker; callers type-test Params against the nested classes to read its values.
        /// </summary>
        public interface ILoggingEventEntityParams
        {
        }

        public class SwitchStateChanged : ILoggingEventEntityParams
        {
            public int Switch { get; set; }

            public bool State { get; set; }
        }

        public class CodeEntered : ILoggingEventEntityParams
        {
            public string Code { get; set; }

            public bool Valid { get; set; }
        }

        public class CardEntered : ILoggingEventEntityParams
        {
            public string Uid { get; set; }

            public bool Valid { get; set; }
        }

        /// <summary>
        /// State is held as text here, unlike the bool State of SwitchStateChanged.
        /// </summary>
        public class DoorOpenTooLong : ILoggingEventEntityParams
        {
            public string State { get; set; }
        }

        public class UnauthorizedDoorOpen : ILoggingEventEntityParams
        {
            public string State { get; set; }
        }
    }
}

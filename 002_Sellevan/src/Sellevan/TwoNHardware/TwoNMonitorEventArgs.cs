/*
 * Event arguments for one logged device event, carrying a string Id and its parameter data. The
 * constructor assigns nothing, so both stay null until set.
 */
using Sellevan.TwoNHardware.Logging.Response.Entity;
using System;

namespace Sellevan.TwoNHardware
{
    public class TwoNMonitorEventArgs : EventArgs
    {
        private String _id;
        private LoggingEventEntity.ILoggingEventEntityParams _data;

        public TwoNMonitorEventArgs()
        {
        }

        /// <summary>
        /// 2N indentification string
        /// </summary>
        public String Id { get => _id; set => _id = value; }
        public LoggingEventEntity.ILoggingEventEntityParams Data { get => _data; set => _data = value; }
    }
}

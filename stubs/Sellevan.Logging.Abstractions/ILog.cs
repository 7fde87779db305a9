// Stand-in for the maker's logging abstractions (Sellevan.Logging.Abstractions): only the
// members the driver and the 2N library use.
using System;

namespace Sellevan.Logging.Abstractions
{
    /// <summary>Severity of a log line; a level admits itself and every level after it.</summary>
    public enum LogEventLevel
    {
        Verbose,
        Debug,
        Information,
        Warning,
        Error
    }

    /// <summary>Conditions a sink can be switched on; no value is used by the callers.</summary>
    public enum SinkConditionType
    {
    }

    public interface ILog : IDisposable
    {
        LogEventLevel LogLevel { get; set; }

        ILog ForContext(string context);

        ILog ForContext(string context, string value);

        bool IsEnabledForLevel(LogEventLevel level);

        object GetUnderlyingLogger();

        void SetCondition(SinkConditionType condition, bool enabled);

        void Activity(string message);

        void Activity(string message, string context, params object[] args);

        void Event(LogEventLevel level, string message);

        void Event(LogEventLevel level, string message, params object[] args);

        void Exception(Exception exception, string message);

        void Exception(Exception exception, string message, params object[] args);
    }
}

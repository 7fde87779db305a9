using System;
using System.Text.RegularExpressions;
using Sellevan.Logging.Abstractions;

namespace Sellevan.Selvilin.TwoNLock.Licensing
{
    /// <summary>
    /// Minimal in-process <see cref="ILog"/> writing to the Crestron console.
    /// </summary>
    public class CrestronConsoleLog : ILog
    {
        /// <summary>
        /// Not read by IsEnabledForLevel, which always admits Debug and above.
        /// </summary>
        public LogEventLevel LogLevel { get; set; }

        // Matches message-template tokens such as {Port} or {0}.
        private static readonly Regex TemplateToken = new Regex(@"\{[^{}]+\}", RegexOptions.Compiled);

        /// <summary>
        /// Context is dropped: the same instance is returned and the prefix stays "[2NLock]".
        /// </summary>
        public ILog ForContext(string context) { return this; }
        public ILog ForContext(string context, string value) { return this; }
        public bool IsEnabledForLevel(LogEventLevel level) { return level >= LogEventLevel.Debug; }
        public object GetUnderlyingLogger() { return null; }
        public void SetCondition(SinkConditionType condition, bool enabled) { }

        public void Activity(string message) { }
        public void Activity(string message, string context, params object[] args) { }

        public void Event(LogEventLevel level, string message)
        {
            if (IsEnabledForLevel(level))
            {
                global::Crestron.SimplSharp.CrestronConsole.PrintLine("[2NLock] " + message);
            }
        }

        public void Event(LogEventLevel level, string message, params object[] args)
        {
            Event(level, SafeFormat(message, args));
        }

        public void Exception(Exception exception, string message)
        {
            // Written whatever the level, unlike Event.
            global::Crestron.SimplSharp.CrestronConsole.PrintLine("[2NLock] " + message + " : " + exception);
        }

        public void Exception(Exception exception, string message, params object[] args)
        {
            Exception(exception, SafeFormat(message, args));
        }

        public void Dispose() { }

        /// <summary>
        /// Fills message-template tokens positionally, without throwing when a
        /// caller's template has more tokens than it supplied arguments.
        /// </summary>
        private static string SafeFormat(string message, object[] args)
        {
            // With no arguments the message is printed as written, braces included.
            if (args == null || args.Length == 0)
            {
                return message;
            }

            int index = 0;
            string formatted = TemplateToken.Replace(message, m =>
            {
                // Tokens beyond the supplied arguments stay as written, e.g. "{A} {B}" with ("x")
                // gives "x {B}".
                if (index >= args.Length) return m.Value;
                // Arguments are consumed in order, whatever the token names. Extra arguments are
                // dropped once at least one token matched, e.g. "{A}" with ("x", "y") gives "x".
                object arg = args[index++];
                return arg == null ? "(null)" : arg.ToString();
            });

            // Template had no tokens: fall back to the original message with
            // the arguments appended so nothing the driver logged is lost.
            if (index == 0)
            {
                string extra = string.Join(", ", Array.ConvertAll(args, a => a == null ? "(null)" : a.ToString()));
                return message + " [" + extra + "]";
            }

            return formatted;
        }
    }
}

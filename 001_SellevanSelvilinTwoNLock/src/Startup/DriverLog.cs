/*
 * Writes each log line to the console and appends it, with a local timestamp in front, to one file
 * per root context inside a folder for the product. Create builds the root logger and logs the
 * driver version. ForContext derives child loggers that share the product id, the file and the
 * current level but add to the context path. Event filters by LogLevel before calling Write, while
 * Exception always writes at Error. File appends go through one lock shared by every instance, and
 * a failed write leaves only the console line.
 */
using System;
using Crestron.SimplSharp;
using Sellevan.Logging.Abstractions;
using Sellevan.Selvilin.TwoNLock.Licensing;

namespace Sellevan.Selvilin.TwoNLock.Startup
{
    /// <summary>
    /// The driver's log: every line carries the product id and the context (the instance id, plus
    /// any context added with ForContext), and goes to the console and to the instance's log file.
    /// </summary>
    public sealed class DriverLog : ILog
    {
        /// <summary>
        /// Static, so loggers derived from any root share it and no two of them append to a file at
        /// the same moment within this process.
        /// </summary>
        private static readonly object FileLock = new object();
        private readonly string _productId;
        private readonly string _context;
        private readonly string _file;

        private DriverLog(string productId, string context, string file)
        {
            _productId = productId;
            _context = context;
            _file = file;
        }

        public static ILog Create(string productId, string version, string rootContext)
        {
            // The template is filled with the product id, which gives each product its own folder;
            // the file is named after the root context, so a root context of "door1" writes
            // door1.log.
            string folder = string.Format(CrestronFileHelperClass.BaseLogPathTemplate, productId);
            var log = new DriverLog(productId, rootContext, System.IO.Path.Combine(folder, rootContext + ".log"));
            try
            {
                System.IO.Directory.CreateDirectory(folder);
            }
            catch (Exception ex)
            {
                // A folder that cannot be created is only reported here; the logger is still
                // returned, and its later file writes fail quietly inside Write.
                CrestronConsole.PrintLine("[2NLock] Log folder unavailable: " + ex.Message);
            }
            log.Event(LogEventLevel.Information, "Driver version " + version + ".");
            return log;
        }

        public LogEventLevel LogLevel { get; set; } = LogEventLevel.Debug;

        /// <summary>
        /// The level is copied when the child is created, so a later change to the parent's
        /// LogLevel does not reach it. Contexts chain: "door1" then ForContext("users") gives
        /// "door1/users", and ForContext("id", "7") on that gives "door1/users/id=7".
        /// </summary>
        public ILog ForContext(string context) => new DriverLog(_productId, _context + "/" + context, _file) { LogLevel = LogLevel };

        public ILog ForContext(string context, string value) => ForContext(context + "=" + value);

        public bool IsEnabledForLevel(LogEventLevel level) => level >= LogLevel;

        public object GetUnderlyingLogger() => null;

        public void SetCondition(SinkConditionType condition, bool enabled) { }

        public void Activity(string message) => Event(LogEventLevel.Verbose, message);

        public void Activity(string message, string context, params object[] args) => ForContext(context).Event(LogEventLevel.Verbose, message, args);

        public void Event(LogEventLevel level, string message)
        {
            if (IsEnabledForLevel(level))
            {
                Write(level, message);
            }
        }

        public void Event(LogEventLevel level, string message, params object[] args)
        {
            // Args are appended rather than formatted into the message: ("Started", 1, "x") logs
            // "Started [1, x]".
            Event(level, args == null || args.Length == 0 ? message : message + " [" + string.Join(", ", args) + "]");
        }

        /// <summary>
        /// No level check is made, so exceptions are written whatever LogLevel is set to.
        /// </summary>
        public void Exception(Exception exception, string message) => Write(LogEventLevel.Error, message + " : " + exception);

        public void Exception(Exception exception, string message, params object[] args)
        {
            Exception(exception, args == null || args.Length == 0 ? message : message + " [" + string.Join(", ", args) + "]");
        }

        public void Dispose() { }

        private void Write(LogEventLevel level, string message)
        {
            string line = "[" + _productId + "] [" + _context + "] " + level + ": " + message;
            CrestronConsole.PrintLine(line);
            try
            {
                lock (FileLock)
                {
                    System.IO.File.AppendAllText(_file, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + line + Environment.NewLine);
                }
            }
            catch (Exception)
            {
                // The console line stands when the file cannot be written.
            }
        }
    }
}

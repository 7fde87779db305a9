// Stand-in for the Crestron Home processor's SimplSharp runtime: only what the driver calls. It runs
// as the Server platform, with the current folder as the application root.
using System;
using System.Threading;

namespace Crestron.SimplSharp
{
    public enum eDevicePlatform
    {
        Appliance,
        Server
    }

    public enum eRuntimeEnvironment
    {
        SimplSharpPro
    }

    public static class CrestronConsole
    {
        public static void PrintLine(string message)
        {
            Console.WriteLine(message);
        }
    }

    public static class CrestronEnvironment
    {
        public static eDevicePlatform DevicePlatform => eDevicePlatform.Server;

        public static eRuntimeEnvironment RuntimeEnvironment => eRuntimeEnvironment.SimplSharpPro;
    }

    public static class InitialParametersClass
    {
        /// <summary>The room (program) the driver runs in.</summary>
        public static string RoomId { get; set; } = "ROOM1";
    }

    /// <summary>Calls back once after the due time, then every repeat period.</summary>
    public sealed class CTimer : IDisposable
    {
        private readonly Timer _timer;

        public CTimer(Action<object> callback, object state, long dueTime, long repeatPeriod)
        {
            _timer = new Timer(s => callback(s), state, dueTime, repeatPeriod);
        }

        public void Stop()
        {
            _timer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        public void Dispose()
        {
            _timer.Dispose();
        }
    }
}

namespace Crestron.SimplSharp.CrestronIO
{
    public static class Directory
    {
        public static string GetApplicationRootDirectory() => Environment.CurrentDirectory;

        public static bool Exists(string path) => System.IO.Directory.Exists(path);

        public static void CreateDirectory(string path) => System.IO.Directory.CreateDirectory(path);
    }

    public static class Path
    {
        public static string Combine(string first, string second) => System.IO.Path.Combine(first, second);
    }

    public static class File
    {
        public static bool Exists(string path) => System.IO.File.Exists(path);
    }
}

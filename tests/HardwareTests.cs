/*
 * Integration tests drive the Hardware class against a local Device seeded from seed.json,
 * covering switches, directory users, event monitoring, IO state, connection reporting and calls.
 * xUnit builds a new class instance per test, so each test gets its own device on its own loopback
 * address, and Dispose tears down the Hardware and then the device. Connect builds Hardware with
 * fixed credentials and the event names to subscribe to, and keeps it so Dispose can release it.
 * Assertions compare the library's results with direct reads of device state.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Threading;
using Sellevan.Selvilin.TwoNLock.Licensing;
using Sellevan.TwoNHardware;
using Sellevan.TwoNHardware.Common.Enums;
using Sellevan.TwoNHardware.Common.Implementation;
using Sellevan.TwoNHardware.IO.Response;
using Sellevan.TwoNHardware.Logging;
using Sellevan.TwoNHardware.Logging.Common;
using Sellevan.TwoNHardware.Logging.Response.Entity;
using TwoNDevice;
using Xunit;

namespace Sellevan.Tests
{
    /// <summary>The 2N library against the device stand-in, built the way the driver builds it.</summary>
    public sealed class HardwareTests : IDisposable
    {
        /// <summary>
        /// The device is started per test instance, so no device state carries from one test to the
        /// next.
        /// </summary>
        private readonly Device _device = DeviceUnderTest.Start();
        private Hardware _hardware;

        /// <summary>
        /// The event names decide which monitoring events reach MonitorUpdate, as the monitoring
        /// test shows.
        /// </summary>
        private Hardware Connect(params LoggingEventName[] events)
        {
            _hardware = new Hardware(new HardwareConfiguration { Ip = _device.Address, Username = "admin", Password = "2n-secret" },
                events, new CrestronConsoleLog(), true);
            return _hardware;
        }

        public void Dispose()
        {
            // _hardware stays null when a test never calls Connect.
            _hardware?.Dispose();
            _device.Dispose();
        }

        [Fact]
        public void Switch_open_and_close_change_the_switch_state()
        {
            Hardware hardware = Connect();

            hardware.SwitchOpen(2).Wait();
            Assert.True(_device.SwitchActive(2));
            // After an open, the device's own state and the library's switch query must agree.
            Assert.True(hardware.GetSwitchState(2).Result.Switches.Single(s => s.Id == 2).Active);

            hardware.SwitchClose(2).Wait();
            Assert.False(hardware.GetSwitchState(2).Result.Switches.Single(s => s.Id == 2).Active);

            // Reapplying the configuration mid-session must leave switch commands working.
            hardware.SetHardwareConfiguration(new HardwareConfiguration { Ip = _device.Address, Username = "admin", Password = "2n-secret" });
            hardware.SwitchOpen(2).Wait();
            Assert.True(_device.SwitchActive(2));
        }

        [Fact]
        public void Directory_creates_updates_deletes_and_queries_users()
        {
            Hardware hardware = Connect();

            var created = hardware.CreateUser(new UserDirectoryEntry { Name = "Dave", Access = new Access { Pin = "2468" } }).Result;
            // The created user's uuid comes back in the response and keys the later update and
            // delete.
            string uuid = created.Result.Users.Single().Uuid;
            Assert.False(created.HasErrors);
            Assert.Equal("2468", hardware.QueryUsers().Users.Single(u => u.Uuid == uuid).Access.Pin);
            // The seed holds Alice, Bob and Carol ahead of any new user.
            Assert.Equal(new[] { "Alice", "Bob", "Carol" }, hardware.QueryUsers().Users.Take(3).Select(u => u.Name));

            // The update carries only the uuid and a new PIN, and the same user is expected back
            // with the PIN changed.
            Assert.False(hardware.UpdateUser(new UserDirectoryEntry { Uuid = uuid, Access = new Access { Pin = "1357" } }).HasErrors);
            Assert.Equal("1357", hardware.QueryUsers().Users.Single(u => u.Uuid == uuid).Access.Pin);

            Assert.False(hardware.DeleteUser(new UserDirectoryEntry { Uuid = uuid }).HasErrors);
            Assert.DoesNotContain(hardware.QueryUsers().Users, u => u.Uuid == uuid);
            // Deleting brings the directory back to the three seeded users.
            Assert.Equal(3, _device.Users.Count);

            // A PIN containing letters is rejected with one error naming the access.pin field, and
            // nothing is stored.
            var refused = hardware.CreateUser(new UserDirectoryEntry { Name = "Eve", Access = new Access { Pin = "12ab" } }).Result;
            Assert.Contains("access.pin", Assert.Single(refused.Errors));
            Assert.Equal(3, _device.Users.Count);
        }

        [Fact]
        public void Monitoring_reports_the_subscribed_events_with_their_params()
        {
            var received = new BlockingCollection<LoggingEventEntity.ILoggingEventEntityParams>();
            // Only CodeEntered is subscribed, so the injected door event must not arrive.
            Hardware hardware = Connect(LoggingEventName.CodeEntered);
            hardware.MonitorUpdate += (sender, e) => received.Add(e.Data);
            DeviceUnderTest.WaitFor(() => _device.Subscriptions > 0);

            _device.Inject("door-open-too-long");
            _device.Inject("code 1234");
            _device.Inject("code 9999");

            // Two code events are expected in injection order: 1234 is valid and 9999 is invalid.
            Assert.True(received.TryTake(out var first, 10000));
            Assert.True(received.TryTake(out var second, 10000));
            var valid = Assert.IsType<LoggingEventEntity.CodeEntered>(first);
            Assert.Equal("1234", valid.Code);
            Assert.True(valid.Valid);
            Assert.False(Assert.IsType<LoggingEventEntity.CodeEntered>(second).Valid);
            // Three quiet seconds confirm that the door event was filtered out.
            Assert.False(received.TryTake(out _, 3000));

            // A separate logging client with the same credentials unsubscribes subscription 1, and
            // that call is expected to succeed.
            var logging = new LoggingService(new Sellevan.TwoNHardware.Common.Implementation.HttpClient(new HttpClientConfiguration
            {
                Address = IPAddress.Parse(_device.Address), Schema = Schema.Https, Timeout = 15, NetworkCredential = new NetworkCredential("admin", "2n-secret")
            }), new CrestronConsoleLog());
            Assert.True(logging.Unsubscribe(1).Result.Success);
        }

        [Fact]
        public void Monitoring_cancelled_and_begun_again_runs_a_single_fetch_loop()
        {
            Hardware hardware = Connect(LoggingEventName.CodeEntered);
            DeviceUnderTest.WaitFor(() => _device.Pulls > 0);

            // The test cancels and begins again, lets three seconds pass, then counts pulls over
            // ten seconds. An upper bound of five fails the test if a second fetch loop runs
            // alongside the first.
            hardware.CancelMonitoring();
            hardware.BeginMonitoring();
            Thread.Sleep(3000);
            int before = _device.Pulls;
            Thread.Sleep(10000);

            Assert.InRange(_device.Pulls - before, 1, 5);
        }

        [Fact]
        public void Io_states_are_read_and_the_connection_is_reported()
        {
            var connected = new ManualResetEventSlim();
            Hardware hardware = Connect();
            // The handler is attached after Connect, so the test relies on a connected report
            // arriving after that point, within ten seconds.
            hardware.ConnectedEvent += (sender, e) => { if (e.connectionstate) connected.Set(); };

            var io = Assert.IsType<IoStatusResponse>(hardware.GetIoStates().Result);

            Assert.Contains(io.Ports, p => p.Name == "input1" && !p.State);
            Assert.True(connected.Wait(10000));
        }

        [Fact]
        public void Calls_are_dialled_and_hung_up()
        {
            Hardware hardware = Connect();

            hardware.Call("1001").Wait();
            // Dialling creates exactly one device session, and its id is used to hang up.
            uint session = Assert.Single(_device.Sessions);
            hardware.Hangup(session).Wait();
            Assert.Empty(_device.Sessions);

            hardware.Call("1001").Wait();
            hardware.Call("1002").Wait();
            Assert.Equal(2, _device.Sessions.Count);
            // EndAllCalls clears both sessions in one call.
            hardware.EndAllCalls().Wait();
            Assert.Empty(_device.Sessions);
        }
    }

    /// <summary>Starts the device stand-in from its seed file on an address of its own.</summary>
    internal static class DeviceUnderTest
    {
        /// <summary>
        /// The counter is incremented before use, so the first device gets host number 11 and the
        /// next 12. Interlocked keeps the numbers distinct if calls overlap.
        /// </summary>
        private static int _next = 10;

        public static Device Start()
        {
            var device = new Device("seed.json", "127.0.0." + Interlocked.Increment(ref _next));
            device.Start();
            return device;
        }

        public static void WaitFor(Func<bool> condition, int milliseconds = 10000)
        {
            // WaitFor polls every 50 ms until the condition holds or the deadline passes, then
            // asserts once more. A timeout therefore fails the test instead of returning quietly.
            var deadline = DateTime.UtcNow.AddMilliseconds(milliseconds);
            while (!condition() && DateTime.UtcNow < deadline) Thread.Sleep(50);
            Assert.True(condition());
        }
    }
}

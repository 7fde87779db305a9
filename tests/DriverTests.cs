/*
 * xUnit tests that load the driver through DriverHost and run it against a Device started by
 * DeviceUnderTest. xUnit builds a new instance of the class for each test, so each test gets its
 * own device, stopped in Dispose. Tests configure the driver through the DeviceInfo step, drive
 * the device with Inject, and use DeviceUnderTest.WaitFor where an outcome arrives later. Device
 * queues a logged event only for subscriptions that already exist, so tests that inject events
 * first wait for the driver to subscribe. Users and ErrorCodes read the arrays the host recorded.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using Newtonsoft.Json.Linq;
using Sellevan.Crestron.Cws;
using Sellevan.LicencingServer.Client;
using Sellevan.Selvilin.TwoNLock;
using Sellevan.Selvilin.TwoNLock.Cws;
using Sellevan.Selvilin.TwoNLock.Licensing;
using Sellevan.Selvilin.TwoNLock.Startup;
using Sellevan.TwoNLock.Engine.Troubleshooting;
using TwoNDevice;
using Xunit;
using Action = Crestron.DeviceDrivers.SDK.EntityModel.DataDrivenConfigurationController.ApplyConfigurationAction;

namespace Sellevan.Tests
{
    /// <summary>The driver loaded through its entry point, against the device stand-in.</summary>
    public sealed class DriverTests : IDisposable
    {
        /// <summary>
        /// User id that the tests compare with the driver's user list and with event attribution
        /// for the user named Alice.
        /// </summary>
        private const string Alice = "1d9a3c5e-0001-4b7a-9c11-5a6f0e2b7d01";
        private readonly Device _device = DeviceUnderTest.Start();

        public void Dispose() => _device.Dispose();

        /// <summary>
        /// Throws from Cast if the users array has not been reported yet, because Value then
        /// returns null.
        /// </summary>
        private static EntryUserManagementUser[] Users(DriverHost host)
            => host.Value<object[]>("entryUserManagement:users").Cast<EntryUserManagementUser>().ToArray();

        /// <summary>
        /// A missing array counts as empty, so this can be polled before the driver reports any
        /// error.
        /// </summary>
        private static string[] ErrorCodes(DriverHost host)
            => (host.Value<object[]>("errorIndicator:errorCodes") ?? new object[0]).Cast<ErrorIndicatorDeviceErrorCode>().Select(e => e.Code).ToArray();

        /// <summary>
        /// Both hosts are built inside the capture, so their construction lines are in log. The
        /// second host asking for the same id is expected to log a name with a _2 suffix.
        /// </summary>
        [Fact]
        public void Each_instance_claims_its_own_id_until_it_is_disposed()
        {
            DriverHost first = null, second = null;
            string log = DriverHost.Console(() => { first = new DriverHost("dup"); second = new DriverHost("dup"); });
            first.Connect(_device);
            // Waits until the first host has subscribed, so it was pulling events before it is
            // disposed.
            DeviceUnderTest.WaitFor(() => _device.Subscriptions > 0);

            Assert.Contains("[LCDCHOME2NLOCK] [ROOM1_LCDCHOME2NLOCK_dup] Information: Entity constructing.", log);
            Assert.Contains("[LCDCHOME2NLOCK] [ROOM1_LCDCHOME2NLOCK_dup_2] Information: Entity constructing.", log);

            first.Dispose();
            second.Dispose();
            _device.Inject("code 1234");
            // A fixed wait, because the expected outcome is that nothing arrives, and there is
            // nothing to wait for.
            System.Threading.Thread.Sleep(3000);
            Assert.Null(first.Value<LockEvent>("lock:lastLockEvent"));
            // A fresh host with the same id must report the base name claimed by one instance. The
            // test reads this as both disposed hosts having given up their claims.
            Assert.Contains("claimed='ROOM1_LCDCHOME2NLOCK_dup' (1 instance(s)", DriverHost.Console(() => new DriverHost("dup").Dispose()));
        }

        [Fact]
        public void A_refused_or_missing_licence_blocks_setup_and_every_gated_command()
        {
            using var host = new DriverHost();

            // With a key the refusal text is passed through. With no key the message differs.
            Assert.StartsWith("Licensing failed - a valid licence is required to proceed. The licence server refused key 'ABC-123'",
                host.Apply(Action.ValidateCurrentStep, "Licence", ("LicenceKey", "ABC-123"))["LicenceKey"]);
            Assert.StartsWith("Licensing could not be verified",
                host.Apply(Action.ValidateCurrentStep, "Licence")["LicenceKey"]);
            // Cancel returns no errors and leaves no values behind.
            Assert.Null(host.Apply(Action.Cancel, null));
            Assert.Empty(host.Values);
            // Finish with every item still fails on LicenceKey, and no ready value is reported.
            Assert.True(host.Apply(Action.Finish, null, ("LicenceKey", "ABC-123"), ("IPAddress", _device.Address),
                ("Username", "admin"), ("Password", "2n-secret"), ("Switch", "Switch1")).ContainsKey("LicenceKey"));
            Assert.False(host.Values.ContainsKey("readyIndicator:isReady"));

            // The DeviceInfo step alone still connects, but every gated command is expected to do
            // nothing on the device. Lock and unlock report None, yet switch 1 stays off and the
            // three users stay unchanged.
            host.Connect(_device);
            Assert.Equal(LockErrorCode.None, host.Entity.InvokeCommand("lock:unlock"));
            Assert.Equal(LockErrorCode.None, host.Entity.InvokeCommand("lock:lock"));
            var added = (EntryUserManagementAddUserResult)host.Entity.InvokeCommand("entryUserManagement:addUser", "Dave", "2468", null, null);

            Assert.Equal(EntryUserManagementErrorCode.Other, added.ErrorCode);
            Assert.Equal(EntryUserManagementErrorCode.Other, host.Entity.InvokeCommand("entryUserManagement:removeUser", Alice));
            Assert.Contains("licence", ErrorCodes(host));
            Assert.False(_device.SwitchActive(1));
            Assert.Equal(3, _device.Users.Count);
        }

        /// <summary>
        /// A switch name outside Switch1 to Switch4 fails validation without reporting any value. A
        /// valid connection loads the three users and then reaches Locked.
        /// </summary>
        [Fact]
        public void The_device_step_rejects_a_bad_switch_then_loads_users_and_seeds_the_lock()
        {
            using var host = new DriverHost();

            Assert.Equal("Invalid switch. Use Switch1 - Switch4.", host.Connect(_device.Address, switchName: "Switch9")["Switch"]);
            Assert.Empty(host.Values);
            Assert.Null(host.Connect(_device));

            Assert.Equal(new[] { "Alice", "Bob", "Carol" }, Users(host).Select(u => u.Name).OrderBy(n => n));
            Assert.False(Users(host).Single(u => u.Name == "Carol").Enabled);
            Assert.True(host.Value<bool>("readyIndicator:isReady"));
            // The lock state is reported after the step returns, so it is polled.
            DeviceUnderTest.WaitFor(() => Equals(host.Value<object>("lock:state"), LockState.Locked));
        }

        /// <summary>
        /// Refused input must not move the lock, a valid PIN must unlock it with attribution, and
        /// door alarms must become error codes.
        /// </summary>
        [Fact]
        public void Device_events_move_the_lock_and_raise_warnings()
        {
            using var host = new DriverHost();
            host.Connect(_device);
            DeviceUnderTest.WaitFor(() => _device.Subscriptions > 0);

            // Inject logs the refused code before the door event. Waiting for the door warning
            // therefore gives the refused code time to reach the driver before the check that it
            // produced no lock event.
            _device.Inject("code 9999");
            _device.Inject("door-open-too-long");
            DeviceUnderTest.WaitFor(() => ErrorCodes(host).Contains("door_open_too_long"));
            Assert.DoesNotContain(host.Notified, n => n.Id == "lock:lastLockEvent");

            // A valid PIN makes Device turn switch 1 on and log SwitchStateChanged, which is
            // expected to show as Unlocked from the keypad and be attributed to Alice.
            _device.Inject("code 1234");
            DeviceUnderTest.WaitFor(() => Equals(host.Value<object>("lock:state"), LockState.Unlocked));
            var keypad = host.Notified.Where(n => n.Id == "lock:lastLockEvent").Select(n => (LockEvent)n.Value).First();
            Assert.Equal(LockEventType.UnlockedFromKeypad, keypad.EventType);
            Assert.Equal(Alice, keypad.AssociatedUserId);
            Assert.Contains(host.Entity.GetAccessLog(), e => e.Event == "UnlockedFromKeypad" && e.User == "Alice" && e.Method == "PIN" && e.Granted);

            _device.Inject("unauthorized-open");
            DeviceUnderTest.WaitFor(() => ErrorCodes(host).Contains("unauthorized_door_open"));
        }

        [Fact]
        public void The_online_indicator_follows_the_device()
        {
            using var host = new DriverHost();
            host.Connect(_device);

            DeviceUnderTest.WaitFor(() => host.Value<bool>("onlineIndicator:isOnline"));
            _device.Dispose();
            // After the device stops, going offline may take longer, so the wait is stretched to
            // 60000 ms.
            DeviceUnderTest.WaitFor(() => !host.Value<bool>("onlineIndicator:isOnline"), 60000);
        }

        [Fact]
        public void The_commissioning_api_answers_for_the_entity()
        {
            using var host = new DriverHost();
            host.Connect(_device);
            // Port 0 makes CwsController take a free port. The test output folder serves as its
            // web root.
            using var cws = new CwsController(AppContext.BaseDirectory, 0);
            new CommissioningApi(cws, host.Entity, TwoNLockEntity.CommissioningRoutePrefix);
            // Relative routes resolve against this address by the usual Uri rules, replacing
            // whatever follows its last slash.
            using var http = new HttpClient { BaseAddress = new Uri(cws.BaseUrl + "cws/" + TwoNLockEntity.CommissioningRoutePrefix) };
            // Sends GET when there is no body and POST otherwise. It checks the status and parses
            // the JSON. An unmatched route gets an empty 404 body, which makes the parse throw.
            JObject Call(string route, string body = null, HttpStatusCode expected = HttpStatusCode.OK)
            {
                var response = body == null ? http.GetAsync(route).Result : http.PostAsync(route, new StringContent(body, Encoding.UTF8)).Result;
                Assert.Equal(expected, response.StatusCode);
                return JObject.Parse(response.Content.ReadAsStringAsync().Result);
            }

            Assert.Equal("1.0.63", (string)Call("version")["data"]["version"]);
            JObject status = Call("status");
            Assert.Equal("success", (string)status["status"]);
            Assert.Equal(3, (int)status["data"]["UserCount"]);
            Assert.False((bool)status["data"]["Licensed"]);
            Assert.Equal(3, Call("users")["data"].Count());
            Assert.Empty(Call("access-log")["data"]);
            // An empty evaluate body is expected to be refused with 400 and status fail.
            Assert.Equal("fail", (string)Call("evaluate", "{}", HttpStatusCode.BadRequest)["status"]);
            JObject evaluated = Call("evaluate", "{\"UserId\":\"" + Alice + "\",\"Method\":\"pin\"}");
            Assert.True((bool)evaluated["data"]["Granted"]);
            Assert.Equal("Alice", (string)evaluated["data"]["AttributedUserName"]);
            // The troubleshooter is expected to report six checks, matching the report in the
            // troubleshooter test.
            Assert.Equal(6, Call("troubleshoot")["data"]["Checks"].Count());
            // Test unlock and test lock are gated, so they fail while unlicensed.
            Assert.Equal("The driver is not licensed.", (string)Call("test-unlock", "{}")["data"]["Message"]);
            Assert.False((bool)Call("test-lock")["data"]["Ok"]);
        }

        [Fact]
        public void Deploy_puts_the_page_where_the_app_url_points_and_hands_over_the_controller()
        {
            using var host = new DriverHost();
            using var wrapper = new ProductWrapperManager(new CrestronConsoleLog(), "LCDCHOME2NLOCK", "ROOM1_deploy");
            // The value 0 parses to port 0, so a CwsController built from this setting takes a
            // free port instead of DefaultPort.
            Environment.SetEnvironmentVariable(CwsController.PortSetting, "0");
            string deployed = null;
            CwsController handed = null;
            // No URL exists before Deploy.
            Assert.Null(wrapper.BuildAppUrl());

            // Deploy hands back the app URL and the controller. The commissioning API is
            // registered on that controller, so its version route can be fetched below.
            wrapper.Deploy(new LicenceClient(), url => deployed = url, controller =>
            {
                handed = controller;
                new CommissioningApi(controller, host.Entity, TwoNLockEntity.CommissioningRoutePrefix);
            });

            using var http = new HttpClient();
            Assert.Equal(wrapper.BuildAppUrl(), deployed);
            Assert.Equal(deployed + "#setup", wrapper.BuildSetupAppUrl());
            // The deployed page must point at the commissioning routes, and it must sit in the web
            // folder under the instance name.
            Assert.Contains("/cws/SELLEVAN.2NLock/2/", http.GetStringAsync(deployed).Result);
            Assert.True(System.IO.File.Exists(System.IO.Path.Combine(CrestronFileHelperClass.BaseWebPath, "ROOM1_deploy", "index.html")));
            Assert.Contains("\"status\":\"success\"", http.GetStringAsync(handed.BaseUrl + "cws/SELLEVAN.2NLock/2/version").Result);
        }

        /// <summary>
        /// The same host is reconfigured three times: with good credentials, a wrong password, and
        /// an address where nothing listens.
        /// </summary>
        [Fact]
        public void The_troubleshooter_reports_the_device_as_it_finds_it()
        {
            using var host = new DriverHost();

            host.Connect(_device);
            TroubleshootReport clear = host.Entity.RunTroubleshooter();
            host.Connect(_device.Address, password: "wrong");
            TroubleshootReport rejected = host.Entity.RunTroubleshooter();
            host.Connect("127.0.0.250");
            TroubleshootReport unreachable = host.Entity.RunTroubleshooter();

            Assert.True(clear.AllClear, clear.ReportText);
            Assert.All(clear.Checks, c => Assert.Equal(CheckStatus.Pass, c.Status));
            Assert.Contains("HTTP API answered — 2N Access Unit 2.0 · fw 2.40.1.", clear.ReportText);
            Assert.Contains("Strike is on Switch 1 — monostable, 5 s pulse, currently closed.", clear.ReportText);
            // With a wrong password the first two checks pass, the third fails, and the last three
            // are skipped.
            Assert.Equal(new[] { CheckStatus.Pass, CheckStatus.Pass, CheckStatus.Fail, CheckStatus.Skip, CheckStatus.Skip, CheckStatus.Skip },
                rejected.Checks.Select(c => c.Status));
            Assert.Equal(CheckStatus.Fail, unreachable.Checks[0].Status);
            Assert.Equal(5, unreachable.Checks.Count(c => c.Status == CheckStatus.Skip));
            // Talking to the self-signed device must leave no process-wide certificate callback
            // set.
            Assert.Null(ServicePointManager.ServerCertificateValidationCallback);
        }

        /// <summary>
        /// The weekly slot is 540 to 600 minutes, 09:00 to 10:00, on every day, inside an interval
        /// that opens three days from now and lasts seven days.
        /// </summary>
        [Fact]
        public void A_weekly_window_is_pushed_from_an_interval_that_opens_days_later()
        {
            using var host = new DriverHost();
            DateTimeOffset opens = DateTimeOffset.UtcNow.AddDays(3);
            var schedule = new EntryUserManagementSchedule(EntryUserManagementAccessType.WeeklyWithDuration,
                new EntryUserManagementWeeklyAccessTime(Enum.GetValues<DayOfWeek>(), 540, 600),
                new EntryUserManagementTimeInterval(opens.ToString("yyyy-MM-ddTHH:mm:ssZ"), opens.AddDays(7).ToString("yyyy-MM-ddTHH:mm:ssZ")));

            // What add, modify and the weekly roll push, run from behind the licence check.
            var access = (Access)typeof(TwoNLockEntity).GetMethod("BuildAccess", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(host.Entity, new object[] { "2468", null, schedule });

            // BuildAccess is reached by reflection because the public commands are licence-gated.
            // A renamed method would make GetMethod return null and the call throw. The window
            // must start within the first day of the interval.
            Assert.InRange(access.ValidFrom.Value, opens.ToUnixTimeSeconds(), opens.AddDays(1).ToUnixTimeSeconds());
            // The slot is 600 − 540 = 60 minutes, so the pushed window may last at most 3600
            // seconds.
            Assert.InRange(access.ValidTo.Value - access.ValidFrom.Value, 1, 3600);
        }

        [Fact]
        public void A_stored_schedule_is_what_the_users_list_shows_after_the_device_step()
        {
            // The schedule is stored before the host exists, so the host can load it when the
            // DeviceInfo step fetches users.
            var store = new ScheduleStore("LCDCHOME2NLOCK");
            store.Set(Alice, new EntryUserManagementSchedule(EntryUserManagementAccessType.Weekly,
                new EntryUserManagementWeeklyAccessTime(new[] { DayOfWeek.Monday, DayOfWeek.Friday }, 480, 1020), null));
            try
            {
                using var host = new DriverHost();
                host.Connect(_device);

                EntryUserManagementSchedule schedule = Users(host).Single(u => u.UserId == Alice).AccessSchedule;
                Assert.Equal(EntryUserManagementAccessType.Weekly, schedule.AccessType);
                Assert.Equal(new[] { DayOfWeek.Monday, DayOfWeek.Friday }, schedule.WeeklyAccessSchedule.ActiveDays);
                // Minutes 480 and 1020 are 480 / 60 = 8 and 1020 / 60 = 17, hence 08:00–17:00.
                Assert.Equal("Mon Fri · 08:00–17:00", host.Entity.GetUsers().Single(u => u.UserId == Alice).ScheduleSummary);
            }
            finally
            {
                // Removed even when an assertion fails.
                store.Remove(Alice);
            }
        }
    }
}

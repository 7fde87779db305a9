/*
 * Turns driver creation arguments into a running controller for a 2N lock, and defines the entity
 * data types it exchanges for users, schedules, add-user results, device errors and lock events.
 * The entry point builds a TwoNLockEntity, wraps it in a ConfigurableDriverEntity under the
 * entity's own controller id, and hands that to a DispatchingDeviceController. ScheduleStore holds
 * one schedule per user id in a dictionary guarded by a single lock. It reads a JSON file once at
 * construction and rewrites the whole file after each change that reaches Save. PersistedSchedule
 * converts between the nested schedule objects and the flat form that is serialized.
 */
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.SDK.EntityModel.Attributes;
using Crestron.SimplSharp;
using Crestron.SimplSharp.CrestronIO;
using System;
using System.Collections.Generic;
using System.Linq;
using Sellevan.Selvilin.TwoNLock;
using Sellevan.LicencingServer.Client;
using Sellevan.TwoNLock;
using Sellevan.TwoNLock.Engine;
using Newtonsoft.Json;

namespace Sellevan.Selvilin.TwoNLock
{

    public class TwoNLockEntryPoint : DriverAssemblyEntryPoint
    {
        /// <summary>
        /// Resources are resolved from the creation arguments and this entry point's type, then
        /// passed to the entity. The entity supplies both the controller id and the configuration
        /// controller for the wrapper. The third constructor argument is passed as null.
        /// </summary>
        public override DriverController CreateDriverControllerInstance(DriverControllerCreationArgs args)
        {
            var driverImplementationResources = DriverImplementationResources.FromCreationArgs(args, typeof(TwoNLockEntryPoint));
            var deviceDefinition = new TwoNLockEntity(args, driverImplementationResources);
            return new DispatchingDeviceController(new ConfigurableDriverEntity(deviceDefinition.ControllerId, deviceDefinition, deviceDefinition.ConfigurationController), args, null);
        }
    }

    [EntityDataType(Id = "entryUserManagement:User")]
    public class EntryUserManagementUser
    {
        /// <summary>
        /// Pin is not a constructor parameter, so a new user has a null Pin until something assigns
        /// it. Enabled is nullable, so it can also be left unset.
        /// </summary>
        public EntryUserManagementUser(string userId, string name, bool? enabled, EntryUserManagementSchedule accessSchedule)
        {
            UserId = userId;
            Name = name;
            Enabled = enabled;
            AccessSchedule = accessSchedule;
        }

        [EntityProperty]
        public string UserId { get; set; }

        [EntityProperty]
        public string Name { get; set; }

        [EntityProperty]
        public bool? Enabled { get; set; }

        [EntityProperty]
        public EntryUserManagementSchedule AccessSchedule { get; set; }

        /// <summary>
        /// PIN is stored but not exposed as an entity property.
        /// </summary>
        internal string Pin { get; set; }
    }


    [EntityDataType(Id = "entryUserManagement:Schedule")]
    public class EntryUserManagementSchedule
    {
        /// <summary>
        /// Either WeeklyAccessSchedule or TimeInterval may be null. ScheduleStore's conversions
        /// accept that in both directions.
        /// </summary>
        public EntryUserManagementSchedule(EntryUserManagementAccessType accessType, EntryUserManagementWeeklyAccessTime weeklyAccessSchedule, EntryUserManagementTimeInterval timeInterval)
        {
            AccessType = accessType;
            WeeklyAccessSchedule = weeklyAccessSchedule;
            TimeInterval = timeInterval;
        }

        [EntityProperty]
        public EntryUserManagementAccessType AccessType { get; private set; }
        [EntityProperty]
        public EntryUserManagementWeeklyAccessTime WeeklyAccessSchedule { get; private set; }
        [EntityProperty]
        public EntryUserManagementTimeInterval TimeInterval { get; private set; }
    }


    [EntityDataType(Id = "entryUserManagement:WeeklyAccessTime")]
    public class EntryUserManagementWeeklyAccessTime
    {
        /// <summary>
        /// The collection is kept by reference and not copied. The minute values are stored without
        /// any range check.
        /// </summary>
        public EntryUserManagementWeeklyAccessTime(ICollection<DayOfWeek> activeDays, long startTimeInMinutes, long stopTimeInMinutes)
        {
            ActiveDays = activeDays;
            StartTimeInMinutes = startTimeInMinutes;
            StopTimeInMinutes = stopTimeInMinutes;
        }

        [EntityProperty]
        public ICollection<DayOfWeek> ActiveDays { get; private set; }
        [EntityProperty]
        public long StartTimeInMinutes { get; private set; }
        [EntityProperty]
        public long StopTimeInMinutes { get; private set; }
    }


    [EntityDataType(Id = "entryUserManagement:TimeInterval")]
    public class EntryUserManagementTimeInterval
    {
        /// <summary>
        /// Both times are kept as strings and are never parsed here.
        /// </summary>
        public EntryUserManagementTimeInterval(string startTime, string stopTime)
        {
            StartTime = startTime;
            StopTime = stopTime;
        }

        [EntityProperty]
        public string StartTime { get; private set; }
        [EntityProperty]
        public string StopTime { get; private set; }
    }


    [EntityDataType(Id = "entryUserManagement:AddUserResult")]
    public class EntryUserManagementAddUserResult
    {
        public EntryUserManagementAddUserResult(string userId, EntryUserManagementErrorCode errorCode)
        {
            UserId = userId;
            ErrorCode = errorCode;
        }

        [EntityProperty]
        public string UserId { get; private set; }
        [EntityProperty]
        public EntryUserManagementErrorCode ErrorCode { get; private set; }
    }


    [EntityDataType(Id = "errorIndicator:DeviceErrorCode")]
    public class ErrorIndicatorDeviceErrorCode
    {
        public ErrorIndicatorDeviceErrorCode(string code, string message, ErrorIndicatorDeviceErrorCodeSeverity severity)
        {
            Code = code;
            Message = message;
            Severity = severity;
        }

        [EntityProperty]
        public string Code { get; private set; }
        [EntityProperty]
        public string Message { get; private set; }
        [EntityProperty]
        public ErrorIndicatorDeviceErrorCodeSeverity Severity { get; private set; }
    }


    [EntityDataType(Id = "lock:Event")]
    public class LockEvent
    {
        public LockEvent(LockEventType eventType, string associatedUserId)
        {
            EventType = eventType;
            AssociatedUserId = associatedUserId;
        }

        [EntityProperty]
        public LockEventType EventType { get; private set; }
        [EntityProperty]
        public string AssociatedUserId { get; private set; }
    }

    /// <summary>
    /// Persists user schedules on the Crestron processor, keyed by userId.
    ///
    /// One schedule per user with AccessType and optional WeeklyAccessTime
    /// (DayOfWeek set + Start/Stop minutes) and a TimeInterval.
    ///
    /// File lives at /user/Data/ThirdParty/SELLEVAN/&lt;productId&gt;/schedules.json so
    /// it survives reboots.
    /// </summary>
    internal class ScheduleStore
    {
        /// <summary>
        /// Set once in the constructor, so every save goes to the same schedules.json path.
        /// </summary>
        private readonly string _filePath;
        /// <summary>
        /// Guards both _schedules and the file write in Save, so two concurrent Set calls cannot
        /// interleave their writes.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Load replaces this whole dictionary when the file holds a non-null JSON object.
        /// </summary>
        private Dictionary<string, PersistedSchedule> _schedules = new Dictionary<string, PersistedSchedule>();
        /// <summary>
        /// Set only when construction throws. It then makes every later Save return without
        /// writing.
        /// </summary>
        private bool _loadFailed;

        public ScheduleStore(string productId)
        {
            // On an appliance the path is built under the application root directory; on other
            // platforms it is absolute. For productId "X", the file ends up at
            // <dir>/schedules.json, where dir ends in user/Data/ThirdParty/SELLEVAN/X.
            string dir = CrestronEnvironment.DevicePlatform == eDevicePlatform.Appliance
                ? Path.Combine(Directory.GetApplicationRootDirectory(), "user/Data/ThirdParty/SELLEVAN/" + productId)
                : "/user/Data/ThirdParty/SELLEVAN/" + productId;

            _filePath = Path.Combine(dir, "schedules.json");
            // Any failure here, including malformed JSON in Load, is logged. The store then starts
            // empty and keeps its changes in memory only, so the unread file is not overwritten.
            try
            {
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                Load();
            }
            catch (Exception ex)
            {
                CrestronConsole.PrintLine("[2NLock] Schedule store init failed: " + ex.Message);
                _loadFailed = true;
            }
        }

        /// <summary>
        /// Return the schedule for the given userId, or null if none is stored.
        /// </summary>
        public EntryUserManagementSchedule Get(string userId)
        {
            // A null or empty id returns null before taking the lock.
            if (string.IsNullOrEmpty(userId))
            {
                return null;
            }
            lock (_lock)
            {
                PersistedSchedule p;
                if (_schedules.TryGetValue(userId, out p))
                {
                    // A new schedule object is built on each call, so changing the returned object
                    // does not change what is stored.
                    return p.ToSchedule();
                }
                return null;
            }
        }

        /// <summary>
        /// A null schedule deletes the entry. Save runs even when the id had no entry, so the file
        /// is rewritten anyway. A null or empty id is ignored.
        /// </summary>
        public void Set(string userId, EntryUserManagementSchedule schedule)
        {
            if (string.IsNullOrEmpty(userId))
            {
                return;
            }
            lock (_lock)
            {
                if (schedule == null)
                {
                    _schedules.Remove(userId);
                }
                else
                {
                    // Replaces any earlier schedule for this id.
                    _schedules[userId] = PersistedSchedule.FromSchedule(schedule);
                }
                Save();
            }
        }

        public void Remove(string userId)
        {
            if (string.IsNullOrEmpty(userId))
            {
                return;
            }
            lock (_lock)
            {
                // Unlike Set, the file is only rewritten when an entry was actually removed.
                if (_schedules.Remove(userId))
                {
                    Save();
                }
            }
        }

        /// <summary>
        /// Exceptions thrown here, such as read or parse errors, reach the constructor's catch. A
        /// missing file or empty text leaves the dictionary empty.
        /// </summary>
        private void Load()
        {
            if (!File.Exists(_filePath))
            {
                return;
            }
            string json = System.IO.File.ReadAllText(_filePath);
            if (string.IsNullOrEmpty(json))
            {
                return;
            }
            var loaded = JsonConvert.DeserializeObject<Dictionary<string, PersistedSchedule>>(json);
            // JSON whose content is the literal null deserializes to null, and the empty
            // dictionary is then kept.
            if (loaded != null)
            {
                _schedules = loaded;
            }
        }

        /// <summary>
        /// Callers already hold _lock. Write failures are only logged, so after a failed write the
        /// in-memory data and the file differ until the next successful Save.
        /// </summary>
        private void Save()
        {
            if (_loadFailed)
            {
                return;
            }
            try
            {
                System.IO.File.WriteAllText(_filePath, JsonConvert.SerializeObject(_schedules));
            }
            catch (Exception ex)
            {
                CrestronConsole.PrintLine("[2NLock] Schedule store save failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Flat JSON-friendly shape of EntryUserManagementSchedule.
        /// </summary>
        internal class PersistedSchedule
        {
            /// <summary>
            /// Enums are stored as their integer values. ActiveDays uses DayOfWeek numbering,
            /// Sunday = 0 through Saturday = 6.
            /// </summary>
            public int AccessType { get; set; }
            public int[] ActiveDays { get; set; }
            public long StartMinutes { get; set; }
            public long StopMinutes { get; set; }
            public string IntervalStart { get; set; }
            public string IntervalStop { get; set; }

            /// <summary>
            /// The schedule argument must be non-null, which Set ensures. With no weekly schedule,
            /// ActiveDays stays null and both minute fields stay 0.
            /// </summary>
            public static PersistedSchedule FromSchedule(EntryUserManagementSchedule schedule)
            {
                var p = new PersistedSchedule { AccessType = (int)schedule.AccessType };
                var w = schedule.WeeklyAccessSchedule;
                if (w != null)
                {
                    // A weekly schedule whose day collection is null is stored as an empty array.
                    p.ActiveDays = w.ActiveDays == null ? new int[0] : w.ActiveDays.Select(d => (int)d).ToArray();
                    p.StartMinutes = w.StartTimeInMinutes;
                    p.StopMinutes = w.StopTimeInMinutes;
                }
                if (schedule.TimeInterval != null)
                {
                    p.IntervalStart = schedule.TimeInterval.StartTime;
                    p.IntervalStop = schedule.TimeInterval.StopTime;
                }
                return p;
            }

            public EntryUserManagementSchedule ToSchedule()
            {
                EntryUserManagementWeeklyAccessTime weekly = null;
                // A weekly schedule is only rebuilt when at least one day is stored. For example,
                // weekly days [] with start 60 and stop 120 is saved as ActiveDays [], and reads
                // back with a null WeeklyAccessSchedule, so both minute values are lost.
                if (ActiveDays != null && ActiveDays.Length > 0)
                {
                    weekly = new EntryUserManagementWeeklyAccessTime(
                        ActiveDays.Select(d => (DayOfWeek)d).ToList(),
                        StartMinutes,
                        StopMinutes);
                }
                EntryUserManagementTimeInterval interval = null;
                // An interval is rebuilt if either end is non-empty. An interval whose start and
                // stop are both null or empty reads back as null.
                if (!string.IsNullOrEmpty(IntervalStart) || !string.IsNullOrEmpty(IntervalStop))
                {
                    interval = new EntryUserManagementTimeInterval(IntervalStart, IntervalStop);
                }
                // The stored integer is cast back to the enum without checking that it is a
                // defined value.
                return new EntryUserManagementSchedule((EntryUserManagementAccessType)AccessType, weekly, interval);
            }
        }
    }
}

/*
 * Presents a door lock as a driver entity with lock and unlock commands, lock-state and last-event
 * properties, and user management backed by the device's user directory. Setup runs in two
 * configuration steps, licence and then device connection, both handled by
 * ApplyConfigurationItems. That path validates the licence, builds a Hardware connection whose
 * connection and monitor events update the lock properties, and calls InitializeEntity once to
 * publish initial values. Users are cached in _users under _userLock, and their schedules go to a
 * shared ScheduleStore because the device keeps only one validity window per user. A one-minute
 * timer re-pushes the next concrete window for weekly schedules, and the commissioning web API
 * reads status, users and recent events through the ICommissioningHost members.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.SDK.EntityModel.Attributes;
using Crestron.SimplSharp;
using Sellevan.Selvilin.TwoNLock.Commissioning;
using Sellevan.Selvilin.TwoNLock.Cws;
using Sellevan.Selvilin.TwoNLock.Licensing;
using Sellevan.Selvilin.TwoNLock.Startup;
using Sellevan.Crestron.Cws;
using Sellevan.Licencing.Common;
using Sellevan.Logging.Abstractions;
using Sellevan.TwoNHardware;
using Sellevan.TwoNLock.Engine.Access;
using Sellevan.TwoNLock.Engine.Troubleshooting;

namespace Sellevan.Selvilin.TwoNLock
{
    /// <summary>
    /// Properties and commands are bound through their EntityProperty and EntityCommand attributes
    /// by ReflectedAttributeDriverEntity under the root id "$root". The commissioning API calls
    /// back into this class for status, users, tests and troubleshooting.
    /// </summary>
    public class TwoNLockEntity : ReflectedAttributeDriverEntity, ICommissioningHost
    {
        // Product identifier used for licensing, logging and the deployed app paths.
        private const string ProductId = "LCDCHOME2NLOCK";

        // True for production: the instance-scoped product wrapper is deployed and a morph
        // button lands on the CWS product page.
        private const bool DeployProductWrapper = true;

        /// <summary>
        /// Set by InitializeEntity and checked on both the DeviceInfo step and Finish. Property
        /// seeding and the roll-timer start therefore happen once per entity, while device settings
        /// are re-applied on every such call.
        /// </summary>
        private bool _initialized = false;

        /// <summary>
        /// Connection details applied most recently. GetStatus reads the address from here, and
        /// RunTroubleshooter builds its own probe service from these values instead of reusing
        /// _twoNDevice.
        /// </summary>
        private HardwareConfiguration _currentConfig;
        /// <summary>
        /// Null until UpdateDeviceSettings succeeds, and null again after TearDownDevice. Callers
        /// null-check it or copy it to a local before use because configuration can replace it at
        /// any time.
        /// </summary>
        private Hardware _twoNDevice;
        /// <summary>
        /// Holds the enum's default until UpdateDeviceSettings parses a value. GetSwitchNumber
        /// throws for anything outside Switch1 to Switch4, which is why status and troubleshooting
        /// go through SafeSwitchNumber.
        /// </summary>
        private TwoNSwitch _switch;
        private readonly LicenceManager _licence;
        private readonly ProductWrapperManager _productWrapper;

        // Per-instance logger: every line carries ProductId and this synchroniser's InstanceId.
        private readonly ILog _log;
        /// <summary>
        /// Claimed once in the constructor from the process-wide set and handed back in Dispose.
        /// The product wrapper manager also receives it so each instance's deployed pages stay
        /// apart.
        /// </summary>
        private readonly string _instanceId;

        // The licence key that last validated successfully. A controller Refresh re-applies the
        // persisted configuration with the key value set, and re-running validation then would
        // re-fire a remote licence check, so the step is skipped when the key is unchanged.
        private string _validatedLicenceKey;

        // Crestron schedules per device-side uuid, shared across instances, and the last
        // weekly validity window pushed to the device per user.
        private readonly ScheduleStore _scheduleStore = new ScheduleStore(ProductId);
        /// <summary>
        /// Maps a user id to the "ValidFrom-ValidTo" fingerprint last sent by RollWeeklyWindows. An
        /// unchanged fingerprint skips the device call, and removing an entry forces the next roll
        /// to push. It is guarded by _userLock.
        /// </summary>
        private readonly Dictionary<string, string> _pushedWindows = new Dictionary<string, string>();

        /// <summary>
        /// Advertised as entryUserManagement:pinRange, with a minimum of 4 and a maximum of 10. The
        /// addUser and modifyUser pin parameters point at it through RangeProperty.
        /// </summary>
        private readonly DriverEntityValueRange _pinRange = new DriverEntityValueRange(4, 10, null);
        /// <summary>
        /// Guards _users and _pushedWindows. Device calls are kept outside it so a slow request
        /// does not block property reads or event handlers.
        /// </summary>
        private readonly object _userLock = new object();

        // Cache of currently-known users, keyed by device-side uuid. Populated from
        // QueryUsers on initialization and mutated by Add/Remove/Modify. Surfaced as the
        // entryUserManagement:users read-only array property.
        private readonly Dictionary<string, EntryUserManagementUser> _users = new Dictionary<string, EntryUserManagementUser>();

        /// <summary>
        /// Advertised schedule types. ApplySchedule handles Temporary and the two weekly types
        /// explicitly; any other type falls to its default branch and leaves validity unset.
        /// </summary>
        private readonly List<EntryUserManagementAccessType> _supportedScheduleTypes = new List<EntryUserManagementAccessType>
        {
            EntryUserManagementAccessType.Always,
            EntryUserManagementAccessType.Weekly,
            EntryUserManagementAccessType.WeeklyWithDuration,
            EntryUserManagementAccessType.Temporary
        };

        /// <summary>
        /// The event types reported as supported for lock:lastLockEvent, returned as a copy by
        /// LockSupportedLastLockEventTypes.
        /// </summary>
        private readonly List<LockEventType> _supportedLockEventTypes = new List<LockEventType>
        {
            LockEventType.Locked,
            LockEventType.LockedRemotely,
            LockEventType.LockedManually,
            LockEventType.Unlocked,
            LockEventType.UnlockedRemotely,
            LockEventType.UnlockedManually,
            LockEventType.UnlockedFromKeypad
        };

        // Maximum-capacity cap (not vendor-enforced).
        private const long MaximumSupportedDeviceUsers = 1000L;

        // Bounded recent-access buffer surfaced to the commissioning UI.
        private readonly AccessLogBuffer _accessLog = new AccessLogBuffer();

        /// <summary>
        /// Route prefix handed to CommissioningApi when the commissioning endpoints are registered.
        /// </summary>
        internal const string CommissioningRoutePrefix = "SELLEVAN.2NLock/2/";
        /// <summary>
        /// Assigned only when product-wrapper deployment hands back a CwsController; stays null
        /// otherwise.
        /// </summary>
        private CommissioningApi _commissioningApi;

        /// <summary>
        /// The order is fixed. The configuration controller comes first so ApplyConfigurationItems
        /// is wired. The instance id comes before the logger that embeds it, and the logger before
        /// the licence and product-wrapper managers that take it.
        /// </summary>
        public TwoNLockEntity(DriverControllerCreationArgs args, DriverImplementationResources resources) : base("$root")
        {
            // "$root" matches the id passed to the base constructor, so configuration applies to
            // this root entity.
            DataDrivenConfigurationControllerArgs dataDrivenConfigurationControllerArgs = DataDrivenConfigurationControllerArgs.FromResources(args, resources, "$root");
            ConfigurationController = new DelegateDataDrivenConfigurationController(
                dataDrivenConfigurationControllerArgs,
                ApplyConfigurationItems,
                null,
                null);

            // Claim a unique instance identifier BEFORE constructing the logger: a multi-instance
            // driver reuses one assembly-level instance, so without it every instance's log lines
            // would be indistinguishable.
            _instanceId = ClaimInstanceId(args, out string claimDiagnostics);

            // The logger is instance-scoped: the synchroniser id is its RootContext, so every
            // line identifies which instance wrote it.
            _log = DriverLog.Create(ProductId, DriverVersion, _instanceId);

            // Write a breadcrumb first so construction is visible in the log.
            Log("Entity constructing. " + claimDiagnostics);

            // The LicensingChanged subscription is removed in Dispose before the manager is
            // disposed.
            _licence = new LicenceManager(ProductId, _log);
            _licence.LicensingChanged += OnLicensingChanged;

            // The product wrapper logs under its own "ProductWrapper" context and gets the
            // instance id so each instance deploys separately.
            _productWrapper = new ProductWrapperManager(_log.ForContext("ProductWrapper"), ProductId, _instanceId);
        }

        /// <summary>
        /// Event-level log line. Every line carries this instance's ProductId and
        /// RootContext.
        /// </summary>
        private void Log(string message)
        {
            // Every breadcrumb is written at Information level through the instance-scoped logger.
            _log.Event(LogEventLevel.Information, message);
        }

        // ---------------------------------------------------------------
        // Multi-instance support: claim a unique RootContext per entity.
        // ---------------------------------------------------------------

        /// <summary>
        /// Process-wide set of claimed instance identifiers. A multi-instance driver reuses one
        /// assembly-level instance, so every entity in the process searches the SAME set; that is
        /// what lets two instances pick different identifiers.
        /// </summary>
        private static readonly HashSet<string> ClaimedInstanceIds = new HashSet<string>(StringComparer.Ordinal);

        /// <summary>
        /// Derives and claims this instance's unique identifier from the room-qualified
        /// "ROOMID_LCDCHOME2NLOCK" plus, when available, the sanitised controller-assigned
        /// DriverId. A numeric suffix is appended while the identifier is already taken.
        /// </summary>
        private static string ClaimInstanceId(DriverControllerCreationArgs args, out string diagnostics)
        {
            // Any failure here, including reading the room id, lands in the catch below so
            // construction never throws from this step.
            try
            {
                // For room "R1" the base is "R1_LCDCHOME2NLOCK". With DriverId "ab.12" the suffix
                // is "ab12", giving "R1_LCDCHOME2NLOCK_ab12".
                string legacy = InitialParametersClass.RoomId + "_" + ProductId;
                string suffix = SanitiseForRoute(args?.DriverId);
                string baseId = suffix == null ? legacy : legacy + "_" + suffix;

                // The static set is locked so two entities constructed at once cannot both see the
                // same candidate as free.
                lock (ClaimedInstanceIds)
                {
                    string candidate = baseId;
                    int n = 2;
                    // HashSet.Add returns false when the value is present, so suffixes are tried
                    // in turn. If the base and "_2" are taken, this claims "_3".
                    while (!ClaimedInstanceIds.Add(candidate))
                    {
                        candidate = baseId + "_" + n;
                        n++;
                    }
                    // The count is read after the claim, so it includes this instance.
                    diagnostics = "driverId='" + (args?.DriverId ?? "(null)") + "' legacy='" + legacy
                                + "' claimed='" + candidate + "' (" + ClaimedInstanceIds.Count + " instance(s) in this process)";
                    return candidate;
                }
            }
            catch (Exception ex)
            {
                // The driver must load regardless: fall back to a per-entity unique GUID.
                string fallback = ProductId + "_" + Guid.NewGuid().ToString("N").Substring(0, 8);
                diagnostics = "instance id claim FAILED (" + ex.GetBaseException().Message + "), using fallback '" + fallback + "'";
                // The fallback is added to the set too, so ReleaseInstanceId removes it like any
                // other id.
                lock (ClaimedInstanceIds) { ClaimedInstanceIds.Add(fallback); }
                return fallback;
            }
        }

        /// <summary>Releases this entity's identifier so a replacement instance can re-claim it (hot-swap).</summary>
        private void ReleaseInstanceId()
        {
            // Dispose calls this first, so a replacement entity built afterwards can claim the
            // same base id without a numeric suffix.
            lock (ClaimedInstanceIds)
            {
                ClaimedInstanceIds.Remove(_instanceId);
            }
        }

        /// <summary>Keeps only letters, digits and '-', capped at 16 characters.</summary>
        private static string SanitiseForRoute(string value)
        {
            // Null or empty input yields null, which makes ClaimInstanceId leave out the suffix.
            if (string.IsNullOrEmpty(value)) return null;
            var sb = new StringBuilder(value.Length);
            foreach (char ch in value)
            {
                // Only ASCII letters, digits and '-' are kept; any other character, including
                // non-ASCII letters, is dropped.
                if ((ch >= 'a' && ch <= 'z') || (ch >= 'A' && ch <= 'Z') || (ch >= '0' && ch <= '9') || ch == '-')
                {
                    sb.Append(ch);
                }
                // The cap counts kept characters, not input characters. A 40-character id full of
                // dots can still yield a 16-character result.
                if (sb.Length == 16) break;
            }
            // Input with no allowed characters returns null, exactly as empty input does.
            return sb.Length == 0 ? null : sb.ToString();
        }

        /// <summary>
        /// Teardown runs in order: release the id, stop the roll timer so no tick reaches a
        /// disposed connection, close the device, detach and dispose licensing, then dispose the
        /// wrapper and the base.
        /// </summary>
        public override void Dispose()
        {
            CrestronConsole.PrintLine("[2NLock] Entity Dispose called (unload / hot-swap teardown).");
            ReleaseInstanceId();
            // The timer stays null when InitializeEntity never ran.
            if (_weeklyRollTimer != null)
            {
                _weeklyRollTimer.Stop();
                _weeklyRollTimer.Dispose();
                _weeklyRollTimer = null;
            }
            TearDownDevice();
            if (_licence != null)
            {
                _licence.LicensingChanged -= OnLicensingChanged;
                _licence.Dispose();
            }
            if (_productWrapper != null) _productWrapper.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// Handlers are detached before Dispose so the entity receives no further events from this
        /// connection. UpdateDeviceSettings calls this before building each replacement.
        /// </summary>
        private void TearDownDevice()
        {
            if (_twoNDevice == null)
            {
                return;
            }

            _twoNDevice.MonitorUpdate -= TwoNDeviceOnMonitorUpdate;
            _twoNDevice.ConnectedEvent -= TwoNDeviceOnConnected;
            _twoNDevice.Dispose();
            _twoNDevice = null;
        }

        /// <summary>
        /// Built in the constructor. ValidateLicence and OnLicensingChanged push values to the
        /// setup UI through it.
        /// </summary>
        internal DataDrivenConfigurationController ConfigurationController { get; private set; }

        /// <summary>
        /// Set from ConnectedEvent and reset to false by InitializeEntity. The setter does not
        /// notify, so each change is paired with its Trigger method.
        /// </summary>
        [EntityPropertyAttribute(Id = "onlineIndicator:isOnline")]
        public bool OnlineIndicatorIsOnline { get; set; }

        private void TriggerOnlineIndicatorIsOnlineChangedEvent()
        {
            NotifyPropertyChanged("onlineIndicator:isOnline", new DriverEntityValue(OnlineIndicatorIsOnline));
        }

        [EntityPropertyAttribute(Id = "readyIndicator:isReady")]
        public bool ReadyIndicatorIsReady { get; set; }

        private void TriggerReadyIndicatorIsReadyChangedEvent()
        {
            NotifyPropertyChanged("readyIndicator:isReady", new DriverEntityValue(ReadyIndicatorIsReady));
        }

        [EntityPropertyAttribute(Id = "errorIndicator:errorCodes")]
        public ICollection<ErrorIndicatorDeviceErrorCode> ErrorIndicatorErrorCodes { get; set; }

        private void TriggerErrorIndicatorErrorCodesChangedEvent()
        {
            NotifyPropertyChanged("errorIndicator:errorCodes",
                CreateValueForObjects(ErrorIndicatorErrorCodes));
        }

        /// <summary>
        /// Codes are unique: a code already present is neither added again nor re-notified, so the
        /// first message stays. No method here removes a single code; InitializeEntity clears the
        /// whole list.
        /// </summary>
        private void RaiseError(string code, string message, ErrorIndicatorDeviceErrorCodeSeverity severity)
        {
            // Created lazily because this can run before InitializeEntity, for example when
            // EnsureLicensed fails during an early command.
            if (ErrorIndicatorErrorCodes == null)
            {
                ErrorIndicatorErrorCodes = new List<ErrorIndicatorDeviceErrorCode>();
            }

            if (ErrorIndicatorErrorCodes.Any(e => e.Code == code))
            {
                return;
            }

            ErrorIndicatorErrorCodes.Add(new ErrorIndicatorDeviceErrorCode(code, message, severity));
            TriggerErrorIndicatorErrorCodesChangedEvent();
        }

        // ---------------------------------------------------------------
        // Lock capability (attribute-routed)
        // ---------------------------------------------------------------

        [EntityProperty(Id = "lock:state")]
        public LockState? State { get; private set; }

        /// <summary>
        /// Replaced as a whole object on each switch, keypad or card event.
        /// </summary>
        [EntityProperty(Id = "lock:lastLockEvent")]
        public LockEvent LockLastLockEvent { get; private set; }

        /// <summary>
        /// Returns a fresh array, so callers cannot change the supported list.
        /// </summary>
        [EntityProperty(Id = "lock:supportedLastLockEventTypes")]
        public ICollection<LockEventType> LockSupportedLastLockEventTypes
        {
            get { return _supportedLockEventTypes.ToArray(); }
        }

        /// <summary>
        /// Reports Locking at once and sends the close. Locked itself arrives later from a
        /// SwitchStateChanged monitor event. When unlicensed it raises the "licence" error and
        /// still returns None.
        /// </summary>
        [EntityCommand(Id = "lock:lock")]
        public LockErrorCode Lock()
        {
            if (!EnsureLicensed()) return LockErrorCode.None;

            // No repeat notification while already Locking or Locked, but the close is still sent,
            // so repeated commands reach the device.
            if (State != LockState.Locking && State != LockState.Locked)
            {
                State = LockState.Locking;
                TriggerLockStateChangedEvent();
            }

            // With no device configured this returns silently and State stays Locking until a
            // monitor event or reinitialization.
            CloseSwitch();
            return LockErrorCode.None;
        }

        /// <summary>
        /// Mirrors Lock: reports Unlocking, sends the open, and waits for the monitor event to
        /// report Unlocked.
        /// </summary>
        [EntityCommand(Id = "lock:unlock")]
        public LockErrorCode LockUnlock()
        {
            if (!EnsureLicensed()) return LockErrorCode.None;

            if (State != LockState.Unlocking && State != LockState.Unlocked)
            {
                State = LockState.Unlocking;
                TriggerLockStateChangedEvent();
            }

            OpenSwitch();
            return LockErrorCode.None;
        }

        private void TriggerLockStateChangedEvent()
        {
            // State is nullable, and null publishes the unknown state set by InitializeEntity.
            NotifyPropertyChanged("lock:state", CreateValueForObject(State));
        }

        private void TriggerLockLastLockEventChangedEvent()
        {
            NotifyPropertyChanged("lock:lastLockEvent", CreateValueForObject(LockLastLockEvent));
        }

        private void TriggerLockSupportedLastLockEventTypesChangedEvent()
        {
            NotifyPropertyChanged("lock:supportedLastLockEventTypes",
                CreateValueForObjects(LockSupportedLastLockEventTypes));
        }

        // ---------------------------------------------------------------
        // UserManagement capability (attribute-routed)
        // ---------------------------------------------------------------

        [EntityProperty(Id = "entryUserManagement:pinRange")]
        public DriverEntityValueRange EntryUserManagementPinRange => _pinRange;

        /// <summary>
        /// A fixed cap taken from MaximumSupportedDeviceUsers.
        /// </summary>
        [EntityProperty(Id = "entryUserManagement:maxNumberOfUsers")]
        public long EntryUserManagementMaxNumberOfUsers => MaximumSupportedDeviceUsers;

        /// <summary>
        /// Returns an array copied under the lock, so callers can enumerate it while commands
        /// change the cache.
        /// </summary>
        [EntityProperty(Id = "entryUserManagement:users")]
        public ICollection<EntryUserManagementUser> EntryUserManagementUsers
        {
            get
            {
                lock (_userLock)
                {
                    return _users.Values.ToArray();
                }
            }
        }

        [EntityProperty(Id = "entryUserManagement:supportedScheduleAccessTypes")]
        public ICollection<EntryUserManagementAccessType> EntryUserManagementSupportedScheduleAccessTypes
        {
            get { return _supportedScheduleTypes.ToArray(); }
        }

        /// <summary>
        /// Builds the device access record, waits for CreateUser, maps any directory error, and
        /// takes the new user's uuid from the response. It then caches the user, stores the
        /// schedule and publishes the user list. Without a licence or device it returns Other and
        /// touches nothing.
        /// </summary>
        [EntityCommand(Id = "entryUserManagement:addUser")]
        public EntryUserManagementAddUserResult EntryUserManagementAddUser(
            [EntityParameter(OptionalFeature = true)] string name,
            [EntityParameter(RangeProperty = "entryUserManagement:pinRange")] string pin,
            [EntityParameter(OptionalFeature = true, OptionalParameter = true)] EntryUserManagementSchedule schedule,
            [EntityParameter(OptionalFeature = true)] bool? enabled)
        {
            if (!EnsureLicensed() || _twoNDevice == null)
            {
                return new EntryUserManagementAddUserResult(null, EntryUserManagementErrorCode.Other);
            }

            var entry = new UserDirectoryEntry
            {
                Name = name,
                Access = BuildAccess(pin, enabled, schedule)
            };

            // GetAwaiter().GetResult() blocks until the device answers and rethrows the task's own
            // exception rather than an AggregateException.
            var response = _twoNDevice.CreateUser(entry).GetAwaiter().GetResult();
            var mapped = MapDirectoryError(response);
            if (mapped != EntryUserManagementErrorCode.None)
            {
                return new EntryUserManagementAddUserResult(null, mapped);
            }

            // The new user's id is the uuid of the first returned user. A reply with no users
            // counts as Other even when the device reported no error.
            string deviceUuid = response != null && response.Result != null && response.Result.Users != null && response.Result.Users.Count > 0
                ? response.Result.Users[0].Uuid
                : null;
            if (string.IsNullOrEmpty(deviceUuid))
            {
                return new EntryUserManagementAddUserResult(null, EntryUserManagementErrorCode.Other);
            }

            // The PIN is kept in the cache because MatchUserByPin and RollWeeklyWindows read it
            // from here.
            var user = new EntryUserManagementUser(deviceUuid, name, enabled, schedule) { Pin = pin };
            lock (_userLock)
            {
                _users[deviceUuid] = user;
            }
            // Cache the Crestron schedule under the 2N uuid cluster-wide (all instances read the same file).
            _scheduleStore.Set(deviceUuid, schedule);
            // Notified after the lock is released so subscribers read the updated snapshot.
            TriggerEntryUserManagementUsersChangedEvent();

            return new EntryUserManagementAddUserResult(deviceUuid, EntryUserManagementErrorCode.None);
        }

        /// <summary>
        /// Checks the cache first, so a user that exists on the device but is not cached gets
        /// UserNotFound until RefreshUsersFromDevice reloads it.
        /// </summary>
        [EntityCommand(Id = "entryUserManagement:removeUser")]
        public EntryUserManagementErrorCode EntryUserManagementRemoveUser(string userId)
        {
            if (!EnsureLicensed() || _twoNDevice == null)
            {
                return EntryUserManagementErrorCode.Other;
            }

            lock (_userLock)
            {
                if (!_users.ContainsKey(userId))
                {
                    return EntryUserManagementErrorCode.UserNotFound;
                }
            }

            // The cache, push fingerprint and stored schedule are removed only after the device
            // reports no error.
            var response = _twoNDevice.DeleteUser(new UserDirectoryEntry { Uuid = userId });
            var mapped = MapDirectoryError(response);
            if (mapped != EntryUserManagementErrorCode.None)
            {
                return mapped;
            }

            lock (_userLock)
            {
                _users.Remove(userId);
                // The fingerprint goes with the user so no stale entry stays in _pushedWindows.
                _pushedWindows.Remove(userId);
            }
            _scheduleStore.Remove(userId);
            TriggerEntryUserManagementUsersChangedEvent();
            return EntryUserManagementErrorCode.None;
        }

        /// <summary>
        /// Empty strings count as "not supplied", so only a non-empty name or PIN is changed. The
        /// cache is updated only after the device accepts the change.
        /// </summary>
        [EntityCommand(Id = "entryUserManagement:modifyUser")]
        public EntryUserManagementErrorCode EntryUserManagementModifyUser(
            string userId,
            [EntityParameter(OptionalFeature = true, OptionalParameter = true)] string name,
            [EntityParameter(RangeProperty = "entryUserManagement:pinRange", OptionalParameter = true)] string pin,
            [EntityParameter(OptionalFeature = true, OptionalParameter = true)] EntryUserManagementSchedule schedule,
            [EntityParameter(OptionalFeature = true, OptionalParameter = true)] bool? enabled)
        {
            if (!EnsureLicensed() || _twoNDevice == null)
            {
                return EntryUserManagementErrorCode.Other;
            }

            EntryUserManagementUser existing;
            lock (_userLock)
            {
                if (!_users.TryGetValue(userId, out existing))
                {
                    return EntryUserManagementErrorCode.UserNotFound;
                }
            }

            var entry = new UserDirectoryEntry { Uuid = userId };
            if (!string.IsNullOrEmpty(name))
            {
                entry.Name = name;
            }
            // The access record is rebuilt from the supplied arguments alone, without merging the
            // cached PIN or schedule. Sending enabled=true alone gives one access point and no
            // validity window.
            if (!string.IsNullOrEmpty(pin) || schedule != null || enabled.HasValue)
            {
                entry.Access = BuildAccess(
                    !string.IsNullOrEmpty(pin) ? pin : null,
                    enabled,
                    schedule);
            }

            var response = _twoNDevice.UpdateUser(entry);
            var mapped = MapDirectoryError(response);
            if (mapped != EntryUserManagementErrorCode.None)
            {
                return mapped;
            }

            // The cached user is changed in place, so the next users snapshot carries the new
            // values.
            if (!string.IsNullOrEmpty(name)) existing.Name = name;
            if (!string.IsNullOrEmpty(pin)) existing.Pin = pin;
            if (enabled.HasValue) existing.Enabled = enabled;
            if (schedule != null)
            {
                existing.AccessSchedule = schedule;
                // Kept in the shared store so other instances and later refreshes report the same
                // schedule type.
                _scheduleStore.Set(userId, schedule);
                // Invalidate the weekly push cache so the next roll rewrites immediately.
                lock (_userLock) _pushedWindows.Remove(userId);
            }

            TriggerEntryUserManagementUsersChangedEvent();
            return EntryUserManagementErrorCode.None;
        }

        /// <summary>
        /// Publishes the capability metadata first, then loads users from the device. Called once
        /// from InitializeEntity.
        /// </summary>
        private void InitializeUserManagementCapability()
        {
            // Capability-level metadata.
            TriggerEntryUserManagementPinRangeChangedEvent();
            TriggerEntryUserManagementMaxNumberOfUsersChangedEvent();
            TriggerEntryUserManagementSupportedScheduleAccessTypesChangedEvent();

            // Runs only when a device is present; otherwise the cache stays as it was.
            RefreshUsersFromDevice();
        }

        /// <summary>
        /// Refreshes the cached users from QueryUsers. The cached list is replaced under
        /// the lock; the FB updates outside the lock so subscribers see a consistent snapshot.
        /// </summary>
        private void RefreshUsersFromDevice()
        {
            if (_twoNDevice == null)
            {
                return;
            }

            // A null response or user list leaves the cache and its subscribers unchanged.
            var response = _twoNDevice.QueryUsers();
            if (response == null || response.Users == null)
            {
                return;
            }

            lock (_userLock)
            {
                // The cache is replaced as a whole, so a cached user missing from the response
                // disappears. Entries without a uuid or access record are skipped.
                _users.Clear();
                foreach (var entry in response.Users)
                {
                    if (entry == null || string.IsNullOrEmpty(entry.Uuid) || entry.Access == null)
                    {
                        continue;
                    }

                    // The 2N store owns validity, but the Crestron schedule TYPE does not live on
                    // the device. Prefer the cluster-wide cache (written by whichever instance added
                    // the user) so all instances report and push the same schedule; fall back to the
                    // heuristic reverse-map for users this cluster has never seen.
                    var schedule = _scheduleStore.Get(entry.Uuid) ?? ReverseMapSchedule(entry.Access);
                    // Derived from IsDisabled, so a user whose temporary window has already ended
                    // is also reported as disabled.
                    bool enabled = !IsDisabled(entry.Access);
                    _users[entry.Uuid] = new EntryUserManagementUser(
                        entry.Uuid,
                        entry.Name,
                        enabled,
                        schedule)
                    {
                        // Surface the PIN so UI re-entry on reload is pre-filled.
                        Pin = entry.Access.Pin
                    };
                }
            }

            TriggerEntryUserManagementUsersChangedEvent();
        }

        // ---------------------------------------------------------------
        // Crestron UserManagement <-> 2N access mapping helpers
        // ---------------------------------------------------------------

        /// <summary>
        /// Builds the 2N Access payload for the given Crestron inputs. Every 2N user gets a
        /// single enabled AccessPoint with no profile. The schedule, if present, then adjusts
        /// the user's validity via ValidFrom/ValidTo.
        /// </summary>
        private Access BuildAccess(string pin, bool? enabled, EntryUserManagementSchedule schedule)
        {
            // Each call starts from one enabled access point with an empty profile string. Pin and
            // validity are then set only when supplied.
            var access = new Access
            {
                AccessPoints = new List<AccessPoint>
                {
                    new AccessPoint { Enabled = true, Profiles = string.Empty }
                }
            };

            // An empty or null PIN leaves Pin unset, so the request carries no PIN value.
            if (!string.IsNullOrEmpty(pin))
            {
                access.Pin = pin;
            }

            if (schedule != null)
            {
                ApplySchedule(access, schedule);
            }

            // Applied after the schedule, so it overrides any schedule ValidTo while ValidFrom may
            // remain. For example, a Temporary schedule with enabled=false sends the interval
            // start with ValidTo 1.
            if (enabled == false)
            {
                // 2N has no per-user Disabled flag; ValidTo = 1 expires in the past,
                // suppressing the credential without deleting the user / PIN.
                access.ValidTo = 1;
            }

            return access;
        }

        /// <summary>
        /// A Temporary schedule without TimeInterval, or with times ToUnix cannot parse, leaves the
        /// matching fields null, which the device treats like Always.
        /// </summary>
        private void ApplySchedule(Access access, EntryUserManagementSchedule schedule)
        {
            // The device stores one concrete window per user, so each access type is turned into
            // at most one ValidFrom and ValidTo pair here.
            switch (schedule.AccessType)
            {
                case EntryUserManagementAccessType.Temporary:
                    if (schedule.TimeInterval != null)
                    {
                        access.ValidFrom = ToUnix(schedule.TimeInterval.StartTime);
                        access.ValidTo = ToUnix(schedule.TimeInterval.StopTime);
                    }
                    break;

                case EntryUserManagementAccessType.Weekly:
                case EntryUserManagementAccessType.WeeklyWithDuration:
                    // 2N store-level validity is a SINGLE concrete window. A recurring weekly
                    // schedule can't be expressed there, so push the next concrete instance of the
                    // weekly window; a periodic timer (RollWeeklyWindows) re-pushes it as it lapses.
                    ApplyWeeklyWindow(access, schedule);
                    break;

                default:
                    // EntryUserManagementAccessType.Always: leave Valid fields unset -> always valid.
                    break;
            }
        }

        /// <summary>
        /// Pushes the next concrete validity window of a weekly (recurring) schedule. If we're
        /// inside a covered day's daily window, that window; otherwise, the next upcoming
        /// daily window up to 7 days ahead. For WeeklyWithDuration the window is first
        /// intersected with the [IntervalStart, IntervalStop] validity range. A schedule with
        /// no upcoming window gets an expired validity.
        /// </summary>
        private void ApplyWeeklyWindow(Access access, EntryUserManagementSchedule schedule)
        {
            // The window is resolved against the controller's local clock at call time, so each
            // roll tick can produce a later window.
            DateTime start, end;
            if (!TryGetWeeklyWindow(schedule.WeeklyAccessSchedule, DateTime.Now, out start, out end))
            {
                // Uses the same ValidTo 1 sentinel as a disabled user, so RefreshUsersFromDevice
                // reports such a user as disabled.
                access.ValidTo = 1; // no covered days: expired
                return;
            }

            long startUnix = ToUnixSeconds(start);
            long endUnix = ToUnixSeconds(end);

            // Example: weekly Monday 09:00 to 17:00 with an interval from Monday 12:00 to 15:00.
            // The window ends after 12:00, so it is kept; start is raised to 12:00 and end cut to
            // 15:00, pushing 12:00 to 15:00.
            if (schedule.AccessType == EntryUserManagementAccessType.WeeklyWithDuration &&
                schedule.TimeInterval != null)
            {
                long? validFrom = ToUnix(schedule.TimeInterval.StartTime);
                long? validTo = ToUnix(schedule.TimeInterval.StopTime);
                // An interval that opens after this window has ended starts with the first window
                // still open when the interval opens.
                if (validFrom.HasValue && endUnix <= validFrom.Value &&
                    TryGetWeeklyWindow(schedule.WeeklyAccessSchedule, DateTimeOffset.FromUnixTimeSeconds(validFrom.Value).LocalDateTime, out start, out end))
                {
                    startUnix = ToUnixSeconds(start);
                    endUnix = ToUnixSeconds(end);
                }
                // The window may begin before the interval opens; the start is raised to the
                // interval start.
                if (validFrom.HasValue && startUnix < validFrom.Value)
                {
                    startUnix = validFrom.Value;
                }
                if (validTo.HasValue)
                {
                    // A window that would open at or after the interval end cannot be used, so the
                    // user gets the expired sentinel instead.
                    if (startUnix >= validTo.Value)
                    {
                        access.ValidTo = 1;
                        return;
                    }
                    if (endUnix > validTo.Value)
                    {
                        endUnix = validTo.Value;
                    }
                }
            }

            // Both ends are Unix seconds in UTC, converted from local times by ToUnixSeconds.
            access.ValidFrom = startUnix;
            access.ValidTo = endUnix;
        }

        /// <summary>
        /// Resolves the concrete [start,end] of the first enabled daily window that ends
        /// after now, for a weekly schedule. Returns false when no day in range has one.
        /// </summary>
        private static bool TryGetWeeklyWindow(EntryUserManagementWeeklyAccessTime weekly, DateTime nowLocal, out DateTime start, out DateTime end)
        {
            // The out values are defaults whenever false is returned.
            start = default(DateTime);
            end = default(DateTime);
            if (weekly == null || weekly.ActiveDays == null || weekly.ActiveDays.Count == 0)
            {
                return false;
            }
            // The search starts yesterday so an overnight window begun yesterday is still found.
            // With 22:00 to 06:00 (1320 and 360 minutes) and yesterday active, at 02:00 this
            // returns yesterday 22:00 to today 06:00.
            for (int i = -1; i <= 7; i++)
            {
                DateTime day = nowLocal.Date.AddDays(i);
                if (!weekly.ActiveDays.Contains(day.DayOfWeek))
                {
                    continue;
                }
                long stop = weekly.StopTimeInMinutes;
                // Equal start and stop give a full day. For 480 and 480 the window runs 08:00 to
                // 08:00 the next day.
                if (stop <= weekly.StartTimeInMinutes)
                {
                    stop += MinutesPerDay; // wraps past midnight
                }
                DateTime s = day.AddMinutes(weekly.StartTimeInMinutes);
                DateTime e = day.AddMinutes(stop);
                // Only the end is compared, so a window that has not started yet is returned as
                // well. Days are tried in date order, so the earliest window that has not ended
                // wins.
                if (e > nowLocal)
                {
                    start = s;
                    end = e;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Rebuilds a schedule type from device data alone, for users the shared store does not
        /// know. A non-empty access-point profile means weekly, upgraded to WeeklyWithDuration when
        /// validity is set. Validity alone means Temporary, and neither means Always.
        /// </summary>
        private EntryUserManagementSchedule ReverseMapSchedule(Access access)
        {
            // Values of zero or below count as unset. The disabled sentinel 1 therefore counts as
            // a time window, so a disabled Always user maps back as Temporary with a stop time of
            // minute 0 of the epoch.
            bool hasTimeWindow = (access.ValidFrom.HasValue && access.ValidFrom.Value > 0) ||
                                 (access.ValidTo.HasValue && access.ValidTo.Value > 0);
            bool hasWeeklyProfile = access.AccessPoints != null &&
                                    access.AccessPoints.Any(ap => !string.IsNullOrEmpty(ap.Profiles));

            if (hasWeeklyProfile)
            {
                return new EntryUserManagementSchedule(
                    hasTimeWindow ? EntryUserManagementAccessType.WeeklyWithDuration : EntryUserManagementAccessType.Weekly,
                    null,
                    hasTimeWindow
                        ? new EntryUserManagementTimeInterval(FromUnix(access.ValidFrom), FromUnix(access.ValidTo))
                        : null);
            }

            if (hasTimeWindow)
            {
                return new EntryUserManagementSchedule(
                    EntryUserManagementAccessType.Temporary,
                    null,
                    new EntryUserManagementTimeInterval(FromUnix(access.ValidFrom), FromUnix(access.ValidTo)));
            }

            return new EntryUserManagementSchedule(EntryUserManagementAccessType.Always, null, null);
        }

        /// <summary>
        /// Any positive ValidTo earlier than the current UTC second counts as disabled, whether it
        /// is the sentinel or an ended window.
        /// </summary>
        private static bool IsDisabled(Access access)
        {
            // ValidTo = 1 second is the disabled sentinel used by BuildAccess. Treat anything
            // strictly in the past as disabled.
            return access.ValidTo.HasValue &&
                   access.ValidTo.Value > 0 &&
                   access.ValidTo.Value < DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        /// <summary>
        /// The input is parsed with the invariant culture. Text without an offset is read as UTC,
        /// and text with "+02:00" is moved two hours back. Unparseable or empty input yields null,
        /// which callers treat as absent.
        /// </summary>
        private static long? ToUnix(string rfc3339)
        {
            if (string.IsNullOrEmpty(rfc3339))
            {
                return null;
            }

            DateTimeOffset parsed;
            if (DateTimeOffset.TryParse(
                    rfc3339,
                    CultureInfo.InvariantCulture,
                    DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal,
                    out parsed))
            {
                return parsed.ToUnixTimeSeconds();
            }
            return null;
        }

        /// <summary>
        /// Zero, negative and null values give null. Seconds are dropped, so a time 30 seconds past
        /// a minute prints as that minute.
        /// </summary>
        private static string FromUnix(long? unixSeconds)
        {
            if (!unixSeconds.HasValue || unixSeconds.Value <= 0)
            {
                return null;
            }
            // ISO-8601 UTC, no seconds.
            return DateTimeOffset.FromUnixTimeSeconds(unixSeconds.Value)
                .UtcDateTime.ToString("yyyy-MM-ddTHH:mmZ");
        }

        /// <summary>
        /// The value is marked Local before conversion, so it is read as controller local time
        /// whatever Kind it carried.
        /// </summary>
        private static long ToUnixSeconds(DateTime localTime)
        {
            return new DateTimeOffset(DateTime.SpecifyKind(localTime, DateTimeKind.Local)).ToUnixTimeSeconds();
        }

        // ---------------------------------------------------------------
        // Weekly window rollover (host-side, periodic)
        // ---------------------------------------------------------------

        private const int MinutesPerDay = 24 * 60;
        /// <summary>
        /// Ticks come once a minute, so a lapsed window can wait up to a minute before its
        /// successor is pushed.
        /// </summary>
        private const long WeeklyRollIntervalMs = 60 * 1000;
        /// <summary>
        /// Created in InitializeEntity and stopped and disposed in Dispose.
        /// </summary>
        private CTimer _weeklyRollTimer;

        /// <summary>
        /// Walks every cached user holding a Weekly / WeeklyWithDuration schedule and
        /// re-pushes the next concrete validity window. A user whose window is unchanged
        /// since the last push is skipped. Thread-safe against concurrent Add/Remove/Modify
        /// by snapshotting under _userLock before the device calls (which can block).
        /// </summary>
        private void RollWeeklyWindows()
        {
            // The device reference is read once, so the whole pass uses one connection even if
            // UpdateDeviceSettings swaps it meanwhile.
            Hardware dev = _twoNDevice;
            // When unlicensed, each tick raises the "licence" error, which RaiseError keeps to a
            // single entry.
            if (dev == null || !EnsureLicensed()) return;
            List<EntryUserManagementUser> snapshot;
            lock (_userLock)
            {
                // Only weekly users are re-pushed. Temporary and Always windows are fixed, so they
                // are sent once by add or modify.
                snapshot = _users.Values
                    .Where(u => u.AccessSchedule != null &&
                                (u.AccessSchedule.AccessType == EntryUserManagementAccessType.Weekly ||
                                 u.AccessSchedule.AccessType == EntryUserManagementAccessType.WeeklyWithDuration))
                    .ToList();
            }
            foreach (var u in snapshot)
            {
                try
                {
                    // The access record is rebuilt from cached values each tick. An unset value
                    // prints as an empty string, so a disabled weekly user fingerprints as
                    // "start-1".
                    var access = BuildAccess(u.Pin, u.Enabled, u.AccessSchedule);
                    // Example: for a 09:00 to 17:00 window the fingerprint repeats every tick
                    // until 17:00 passes. The next window then gives new numbers and is pushed.
                    string fingerprint = access.ValidFrom.ToString() + "-" + access.ValidTo.ToString();
                    lock (_userLock)
                    {
                        string prev;
                        // continue inside the lock releases it and moves straight to the next
                        // user.
                        if (_pushedWindows.TryGetValue(u.UserId, out prev) && prev == fingerprint)
                        {
                            continue; // same window already pushed; skip the device round-trip
                        }
                    }
                    var entry = new UserDirectoryEntry
                    {
                        Uuid = u.UserId,
                        Name = u.Name,
                        Access = access
                    };
                    // The response is not inspected; the fingerprint is recorded whenever the call
                    // returns without throwing.
                    dev.UpdateUser(entry);
                    lock (_userLock)
                    {
                        _pushedWindows[u.UserId] = fingerprint;
                    }
                    CrestronConsole.PrintLine("[2NLock] Rolled weekly window for '" + u.Name + "' -> " + FromUnix(access.ValidFrom) + " .. " + FromUnix(access.ValidTo));
                }
                catch (Exception ex)
                {
                    CrestronConsole.PrintLine("[2NLock] Failed to roll weekly window for '" + u.Name + "': " + ex.GetBaseException().Message);
                }
            }
        }

        /// <summary>
        /// Takes object because the add, remove and modify responses have different types. Only a
        /// DirectoryStatusResponse with errors is examined, and any other non-null response maps to
        /// None.
        /// </summary>
        private EntryUserManagementErrorCode MapDirectoryError(object response)
        {
            // A null response means transport / timeout failure.
            if (response == null)
            {
                return EntryUserManagementErrorCode.TimedOut;
            }

            var status = response as Sellevan.TwoNHardware.Directory.Response.DirectoryStatusResponse;
            if (status != null && status.HasErrors)
            {
                // Error texts are joined, and any mention of "pin" in any letter case becomes
                // InvalidPin. All other errors become Other.
                var joined = string.Join("; ", status.Errors ?? new List<string>());
                if (joined.IndexOf("PIN", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return EntryUserManagementErrorCode.InvalidPin;
                }
                return EntryUserManagementErrorCode.Other;
            }
            return EntryUserManagementErrorCode.None;
        }

        private void TriggerEntryUserManagementUsersChangedEvent()
        {
            NotifyPropertyChanged("entryUserManagement:users",
                CreateValueForObjects(EntryUserManagementUsers));
        }

        private void TriggerEntryUserManagementPinRangeChangedEvent()
        {
            NotifyPropertyChanged("entryUserManagement:pinRange",
                new DriverEntityValue(EntryUserManagementPinRange));
        }

        private void TriggerEntryUserManagementMaxNumberOfUsersChangedEvent()
        {
            NotifyPropertyChanged("entryUserManagement:maxNumberOfUsers",
                new DriverEntityValue(EntryUserManagementMaxNumberOfUsers));
        }

        private void TriggerEntryUserManagementSupportedScheduleAccessTypesChangedEvent()
        {
            NotifyPropertyChanged("entryUserManagement:supportedScheduleAccessTypes",
                CreateValueForObjects(EntryUserManagementSupportedScheduleAccessTypes));
        }

        private void OpenSwitch()
        {
            if (_twoNDevice == null)
            {
                return;
            }

            try
            {
                _twoNDevice.SwitchOpen(GetSwitchNumber());
            }
            catch (Exception ex)
            {
                RaiseError("switch_ctrl",
                    "Failed to send unlock to the 2N device: " + ex.Message,
                    ErrorIndicatorDeviceErrorCodeSeverity.Error);
            }
        }

        private void CloseSwitch()
        {
            if (_twoNDevice == null)
            {
                return;
            }

            try
            {
                _twoNDevice.SwitchClose(GetSwitchNumber());
            }
            catch (Exception ex)
            {
                RaiseError("switch_ctrl",
                    "Failed to send lock to the 2N device: " + ex.Message,
                    ErrorIndicatorDeviceErrorCodeSeverity.Error);
            }
        }

        /// <summary>
        /// Converts the configured enum to the device's switch number, 1 to 4. Callers that must
        /// not throw use SafeSwitchNumber.
        /// </summary>
        private int GetSwitchNumber()
        {
            switch (_switch)
            {
                case TwoNSwitch.Switch1:
                    return 1;
                case TwoNSwitch.Switch2:
                    return 2;
                case TwoNSwitch.Switch3:
                    return 3;
                case TwoNSwitch.Switch4:
                    return 4;
                default:
                    throw new ArgumentException("Unsupported switch: " + _switch);
            }
        }

        private void TwoNDeviceOnConnected(object sender, Sellevan.TwoNHardware.ConnectionEventArgs e)
        {
            // Only a real change is published, so repeated connection events with the same state
            // do not notify.
            if (OnlineIndicatorIsOnline == e.connectionstate)
            {
                return;
            }

            OnlineIndicatorIsOnline = e.connectionstate;
            TriggerOnlineIndicatorIsOnlineChangedEvent();
        }

        private void TwoNDeviceOnMonitorUpdate(object sender, Sellevan.TwoNHardware.TwoNMonitorEventArgs e)
        {
            // The event payload is matched by runtime type; event types not listed here are
            // ignored.
            switch (e.Data)
            {
                case Sellevan.TwoNHardware.Logging.Response.Entity.LoggingEventEntity.SwitchStateChanged switchStateChanged:
                    // Events for other switches on the same device are ignored, since several
                    // instances can drive different switches.
                    if (switchStateChanged.Switch != GetSwitchNumber())
                    {
                        return;
                    }

                    // An active switch means unlocked. This confirms the Locking or Unlocking
                    // state set by the commands.
                    State = switchStateChanged.State ? LockState.Unlocked : LockState.Locked;
                    TriggerLockStateChangedEvent();

                    // Switch changes are recorded without a user, so keypad and card events below
                    // carry the user when one is known.
                    var evtType = switchStateChanged.State ? LockEventType.Unlocked : LockEventType.Locked;
                    LockLastLockEvent = new LockEvent(evtType, null);
                    TriggerLockLastLockEventChangedEvent();
                    LogAccessEvent(evtType, null);
                    break;

                case Sellevan.TwoNHardware.Logging.Response.Entity.LoggingEventEntity.DoorOpenTooLong _:
                    // Warning codes are stored once until InitializeEntity clears the list, so
                    // repeated door events add nothing new.
                    RaiseError("door_open_too_long",
                        "The door has been held open too long.",
                        ErrorIndicatorDeviceErrorCodeSeverity.Warning);
                    break;

                case Sellevan.TwoNHardware.Logging.Response.Entity.LoggingEventEntity.UnauthorizedDoorOpen _:
                    RaiseError("unauthorized_door_open",
                        "The door was opened without authorization.",
                        ErrorIndicatorDeviceErrorCodeSeverity.Warning);
                    break;

                case Sellevan.TwoNHardware.Logging.Response.Entity.LoggingEventEntity.CodeEntered code:
                    // Invalid codes and cards are ignored, so denied attempts never reach the
                    // last-event property or the access log.
                    if (!code.Valid) break;
                    RaiseAccessEvent(MatchUserByPin(code.Code), LockEventType.UnlockedFromKeypad);
                    break;

                case Sellevan.TwoNHardware.Logging.Response.Entity.LoggingEventEntity.CardEntered card:
                    if (!card.Valid) break;
                    RaiseAccessEvent(MatchUserByCard(card.Uid), LockEventType.Unlocked);
                    break;
            }
        }

        /// <summary>
        /// Updates the last-event property and the access log together, so both show the same
        /// attributed event.
        /// </summary>
        private void RaiseAccessEvent(string userId, LockEventType eventType)
        {
            LockLastLockEvent = new LockEvent(eventType, userId);
            TriggerLockLastLockEventChangedEvent();
            LogAccessEvent(eventType, userId);
        }

        private string MatchUserByPin(string code)
        {
            if (string.IsNullOrEmpty(code))
            {
                return null;
            }

            lock (_userLock)
            {
                // Returns the first cached user with that exact PIN. If two users share a PIN, the
                // dictionary's enumeration order decides.
                var match = _users.Values.FirstOrDefault(u => u.Pin == code);
                return match?.UserId;
            }
        }

        private string MatchUserByCard(string uid)
        {
            // Card numbers aren't kept on EntryUserManagementUser, so there is nothing to
            // match against; the event stays unattributed.
            return null;
        }

        /// <summary>
        /// One-time activation: starts the roll timer, resets the online, error and lock properties
        /// to a known baseline, loads users, and finally reports ready.
        /// </summary>
        private void InitializeEntity()
        {
            // Set first, so a nested call from configuration cannot start a second run.
            _initialized = true;

            if (_weeklyRollTimer == null)
            {
                // A due time of zero makes the first roll run at once on the timer thread,
                // alongside the rest of this method.
                _weeklyRollTimer = new CTimer(_ => RollWeeklyWindows(), null, 0L, WeeklyRollIntervalMs);
            }

            // Starts offline; the next connection event from the device sets the real value.
            OnlineIndicatorIsOnline = false;
            TriggerOnlineIndicatorIsOnlineChangedEvent();

            // The error list is emptied in place rather than replaced, so references already
            // handed out stay valid.
            if (ErrorIndicatorErrorCodes != null)
            {
                ErrorIndicatorErrorCodes.Clear();
            }
            else
            {
                ErrorIndicatorErrorCodes = new List<ErrorIndicatorDeviceErrorCode>();
            }
            TriggerErrorIndicatorErrorCodesChangedEvent();

            // State returns to unknown here. The asynchronous seed started in
            // UpdateDeviceSettings, or a later switch event, fills it in.
            State = null;
            TriggerLockStateChangedEvent();

            TriggerLockSupportedLastLockEventTypesChangedEvent();

            InitializeUserManagementCapability();

            // Ready is published last, after every other property has its initial value.
            ReadyIndicatorIsReady = true;
            TriggerReadyIndicatorIsReadyChangedEvent();
        }

        // Setup wizard steps:
        //   Licence    - licensing
        //   DeviceInfo - device connection details
        private ConfigurationItemErrors ApplyConfigurationItems(
            DataDrivenConfigurationController.ApplyConfigurationAction action,
            string stepId,
            IDictionary<string, DriverEntityValue?> values)
        {
            // A missing step id is logged as "(none)".
            string step = string.IsNullOrEmpty(stepId) ? "(none)" : stepId;
            try
            {
                Log("Applying configuration. action=" + action + " step=" + step + ".");
                ConfigurationItemErrors errors = ApplyConfigurationItemsCore(action, stepId, values);
                Log("Configuration applied. action=" + action + " step=" + step + " result=" + (errors == null ? "ok" : "rejected") + ".");
                return errors;
            }
            catch (Exception ex)
            {
                // Last-resort guard: without it the controller swallows the exception and
                // setup just hangs on "In progress, please wait...".
                _log.Exception(ex, "Applying the configuration FAILED. action=" + action + " step=" + step);
                // The message is set on every field, so it shows whichever setup step is on
                // screen.
                return ErrorOnEveryStep("Setup could not be completed: " + ex.GetBaseException().Message +
                    " Check the driver log (console, /user/Data/ThirdParty/SELLEVAN/LCDCHOME2NLOCK/Logs, or Seq).");
            }
        }

        private ConfigurationItemErrors ApplyConfigurationItemsCore(
            DataDrivenConfigurationController.ApplyConfigurationAction action,
            string stepId,
            IDictionary<string, DriverEntityValue?> values)
        {
            // ValidateCurrentStep checks one step at a time, Finish re-applies everything, and any
            // other action returns no errors.
            switch (action)
            {
                case DataDrivenConfigurationController.ApplyConfigurationAction.ValidateCurrentStep:
                    // Per-step validation.
                    if (stepId == "Licence")
                    {
                        // Licence validation runs each time this step is validated, even when the
                        // key has not changed.
                        return ValidateLicence(values);
                    }
                    if (stepId == "DeviceInfo")
                    {
                        // Rebuilds the device connection from this step's values; a bad switch
                        // value stops the step before initialization.
                        var deviceValidationErrors = UpdateDeviceSettings(values);
                        if (deviceValidationErrors != null)
                        {
                            return deviceValidationErrors;
                        }

                        // Initializing here makes the entity live once the device step passes,
                        // before Finish.
                        if (!_initialized)
                        {
                            InitializeEntity();
                        }
                    }
                    break;

                case DataDrivenConfigurationController.ApplyConfigurationAction.Finish:
                {
                    // Licence validation is normally skipped when the key is unchanged: the
                    // controller also re-applies the whole persisted configuration on a Refresh,
                    // and re-running the remote validation on every refresh is wasted load. But a
                    // controller restart restores a persisted key WITHOUT ever validating it, so the
                    // key must also have been validated by THIS process.
                    string submittedKey = ReadLicenceKey(values);
                    // Example: after a restart IsLicensed is false, so validation runs. On a
                    // refresh with the key this process already validated, both tests pass and the
                    // remote check is skipped.
                    if (!_licence.IsLicensed
                        || !string.Equals(submittedKey, _validatedLicenceKey, StringComparison.Ordinal))
                    {
                        var licenceValidationErrors = ValidateLicence(values);
                        if (licenceValidationErrors != null)
                        {
                            return licenceValidationErrors;
                        }
                    }

                    // Finish always rebuilds the device connection, including on a controller
                    // refresh.
                    var finishDeviceErrors = UpdateDeviceSettings(values);
                    if (finishDeviceErrors != null)
                    {
                        return finishDeviceErrors;
                    }

                    if (!_initialized)
                    {
                        InitializeEntity();
                    }
                    break;
                }

                // A device connection built during step validation stays in place after Cancel.
                case DataDrivenConfigurationController.ApplyConfigurationAction.Cancel:
                    // Nothing to undo on Cancel.
                    break;
            }

            // Null tells the controller the action succeeded.
            return null;
        }

        /// <summary>
        /// Reads the connection fields, parses the switch, then swaps in a new Hardware connection
        /// wired to this entity's handlers and starts reading the initial switch state. Returns
        /// null on success.
        /// </summary>
        private ConfigurationItemErrors UpdateDeviceSettings(IDictionary<string, DriverEntityValue?> values)
        {
            // A missing key gives null. A key present with a null value makes .Value throw, which
            // ApplyConfigurationItems catches and reports on every field.
            string ip = values.ContainsKey("IPAddress") ? values["IPAddress"].Value.GetValue<string>() : null;
            string username = values.ContainsKey("Username") ? values["Username"].Value.GetValue<string>() : null;
            string password = values.ContainsKey("Password") ? values["Password"].Value.GetValue<string>() : null;
            string switchString = values.ContainsKey("Switch") ? values["Switch"].Value.GetValue<string>() : null;

            // Enum.TryParse is case-sensitive here: "Switch2" parses and "switch2" fails. A
            // missing value also fails, so a switch is required.
            if (!Enum.TryParse(switchString, out TwoNSwitch switchEnum))
            {
                var dict = new Dictionary<string, string>
                {
                    { "Switch", "Invalid switch. Use Switch1 - Switch4." }
                };
                return new ConfigurationItemErrors(dict, null);
            }

            // Assigned only after parsing succeeds, so a rejected value leaves the current switch
            // and connection in place.
            _switch = switchEnum;

            // The old connection is closed and unhooked before the new one is built, so events
            // come from one connection at a time.
            TearDownDevice();

            _currentConfig = new HardwareConfiguration
            {
                Ip = ip,
                Username = username,
                Password = password
            };

            // Device log events the driver subscribes to.
            var desiredLoggingEvents = new List<Sellevan.TwoNHardware.Logging.Common.LoggingEventName>
            {
                Sellevan.TwoNHardware.Logging.Common.LoggingEventName.CodeEntered,
                Sellevan.TwoNHardware.Logging.Common.LoggingEventName.CardEntered,
                Sellevan.TwoNHardware.Logging.Common.LoggingEventName.UnauthorizedDoorOpen,
                Sellevan.TwoNHardware.Logging.Common.LoggingEventName.DoorOpenTooLong,
                Sellevan.TwoNHardware.Logging.Common.LoggingEventName.InputChanged,
                Sellevan.TwoNHardware.Logging.Common.LoggingEventName.OutputChanged,
                Sellevan.TwoNHardware.Logging.Common.LoggingEventName.SwitchStateChanged
            };

            _twoNDevice = new Hardware(
                _currentConfig,
                desiredLoggingEvents,
                // Console-only transport traces.
                new Licensing.CrestronConsoleLog(),
                true);

            // Handlers are attached after construction and detached again in TearDownDevice.
            _twoNDevice.MonitorUpdate += TwoNDeviceOnMonitorUpdate;
            _twoNDevice.ConnectedEvent += TwoNDeviceOnConnected;

            // Runs before InitializeEntity on the first pass, so its result can arrive before or
            // after that method resets State.
            SeedInitialSwitchState();

            return null;
        }

        /// <summary>
        /// Reads the configured switch once in the background and sets lock:state from it, so State
        /// is known before any switch event arrives.
        /// </summary>
        private void SeedInitialSwitchState()
        {
            // The device and switch number are captured now, so the continuation uses the
            // configuration that was current at this call.
            Hardware dev = _twoNDevice;
            if (dev == null)
            {
                return;
            }
            int switchNumber = GetSwitchNumber();
            dev.GetSwitchState(switchNumber).ContinueWith(task =>
            {
                // A failed request, unsuccessful reply or missing switch list leaves State
                // unchanged; nothing is raised.
                if (task.IsFaulted || task.Result == null || !task.Result.Success || task.Result.Switches == null)
                {
                    return;
                }

                var match = task.Result.Switches
                    .FirstOrDefault(s => (int)s.Id == switchNumber);
                if (match == null)
                {
                    return;
                }

                // Uses the same mapping as the monitor handler: an active switch means unlocked.
                State = match.Active ? LockState.Unlocked : LockState.Locked;
                TriggerLockStateChangedEvent();
            });
        }

        /// <summary>Reads the licence key from the submitted config values, or null if absent.</summary>
        private static string ReadLicenceKey(IDictionary<string, DriverEntityValue?> values)
        {
            // A null dictionary, a missing key or a null value all give null.
            return values != null && values.ContainsKey("LicenceKey") && values["LicenceKey"] != null
                ? values["LicenceKey"].Value.GetValue<string>()
                : null;
        }

        /// <summary>
        /// Builds a result that flags one field with a message for the setup UI.
        /// </summary>
        private static ConfigurationItemErrors Error(string itemId, string message)
        {
            var dict = new Dictionary<string, string> { { itemId, message } };
            return new ConfigurationItemErrors(dict, null);
        }

        /// <summary>
        /// Covers every field of both setup steps, so the message shows on whichever step is
        /// displayed.
        /// </summary>
        private static ConfigurationItemErrors ErrorOnEveryStep(string message)
        {
            return new ConfigurationItemErrors(new Dictionary<string, string>
            {
                { "LicenceKey", message },
                { "IPAddress", message },
                { "Username", message },
                { "Password", message },
                { "Switch", message }
            }, null);
        }

        private ConfigurationItemErrors ValidateLicence(IDictionary<string, DriverEntityValue?> values)
        {
            string key = ReadLicenceKey(values);

            // A null key is passed through as well. The validated key is cleared on failure, so
            // the next Finish validates again.
            _licence.Initialize(key);
            _validatedLicenceKey = _licence.IsLicensed ? key : null;

            if (!_licence.IsLicensed)
            {
                string why = _licence.FailureReason;
                // A Rejected state gets a "failed" message; any other unlicensed state gets a
                // "could not be verified" message. Both end with the manager's failure reason.
                string msg = _licence.State == LicenceState.Rejected
                    ? "Licensing failed - a valid licence is required to proceed. " + why
                    : "Licensing could not be verified - a valid licence is required to proceed. " + why;
                CrestronConsole.PrintLine("[2NLock] Licence step BLOCKED: " + msg);
                return Error("LicenceKey", msg);
            }

            // Publish the product-page launch URL only AFTER successful, confirmed
            // licensing so the morph button doesn't lead anywhere unlicensed.
            PublishAppUrls();

            // The first callback republishes the app URLs when deployment reports back. The second
            // receives the CWS controller and registers the commissioning API on it.
            _productWrapper.Deploy(_licence.Client, _ =>
            {
                PublishAppUrls();
            }, RegisterCommissioningApi);

            return null;
        }

        /// <summary>
        /// Pushes the product and setup page URLs to the configuration UI as values.
        /// </summary>
        private void PublishAppUrls()
        {
            if (_productWrapper == null)
            {
                return;
            }

            try
            {
                // Null URLs are published as empty strings. Any exception is only written to the
                // console, so licensing still succeeds.
                ConfigurationController.NotifyValuesChanged(new Dictionary<string, DriverEntityValue?>
                {
                    {
                        "ProductAppUrl", new DriverEntityValue(
                            _productWrapper.BuildAppUrl() ?? string.Empty)
                    },
                    {
                        "SetupAppUrl", new DriverEntityValue(
                            _productWrapper.BuildSetupAppUrl() ?? string.Empty)
                    }
                });
            }
            catch (Exception ex)
            {
                CrestronConsole.PrintLine("[2NLock] Failed to publish app URLs: " + ex.Message);
            }
        }

        /// <summary>
        /// Defense-in-depth: configuration apply should already reject before touching
        /// 2N, but any activity that reaches the device layer must short-circuit here.
        /// </summary>
        private bool EnsureLicensed()
        {
            // When unlicensed it raises the "licence" error, kept to one entry by RaiseError, and
            // returns false so the caller stops before touching the device.
            if (_licence != null && _licence.IsLicensed)
            {
                return true;
            }

            RaiseError("licence", "The driver is not licensed. Enter a valid licence key.",
                ErrorIndicatorDeviceErrorCodeSeverity.Error);
            return false;
        }

        private void OnLicensingChanged(object sender, EventArgs e)
        {
            // Push the active licence key to the UI.
            string token = _licence.ActiveLicenceKey;
            if (!string.IsNullOrEmpty(token))
            {
                ConfigurationController.NotifyValuesChanged(new Dictionary<string, DriverEntityValue?>
                {
                    { "LicenceKey", new DriverEntityValue(token) }
                });
            }
        }

        // ---------------------------------------------------------------
        // Commissioning CWS API - on-site web UI backend (SELLEVAN.2NLock/2/)
        // ---------------------------------------------------------------

        private void RegisterCommissioningApi(CwsController controller)
        {
            try
            {
                // A null controller leaves _commissioningApi unset. Registration failures are only
                // logged, so deployment goes on.
                if (controller == null)
                {
                    return;
                }
                _commissioningApi = new CommissioningApi(controller, this, CommissioningRoutePrefix);
                CrestronConsole.PrintLine("[2NLock] Commissioning API registered under " + CommissioningRoutePrefix);
            }
            catch (Exception ex)
            {
                CrestronConsole.PrintLine("[2NLock] Commissioning API registration failed: " + ex.GetBaseException().Message);
            }
        }

        /// <summary>
        /// The driver version, for display in the commissioning UI.
        /// </summary>
        public string DriverVersion
        {
            // Read on every access, but ReadDriverVersion returns its cached value after the first
            // read.
            get { return ReadDriverVersion(); }
        }

        /// <summary>Snapshot of live lock/connection state.</summary>
        public CommissioningStatus GetStatus()
        {
            // Counts are taken under the lock so all three come from the same cache state.
            int userCount = 0, usersWithPin = 0, usersScheduled = 0;
            lock (_userLock)
            {
                userCount = _users.Count;
                foreach (var u in _users.Values)
                {
                    if (!string.IsNullOrEmpty(u.Pin)) usersWithPin++;
                    if (CommissioningMapping.IsScheduled(u.AccessSchedule)) usersScheduled++;
                }
            }

            var last = LockLastLockEvent;
            // The access-log snapshot is newest first, so its first entry supplies LastEventTime
            // as an "HH:mm:ss" local time.
            var recent = _accessLog.Snapshot();
            return new CommissioningStatus
            {
                Connected = _twoNDevice != null && _twoNDevice.IsConnected,
                DeviceAddress = _currentConfig == null ? null : _currentConfig.Ip,
                // Model/firmware not surfaced by the driver.
                DeviceDescription = null,
                LockState = State.HasValue ? State.ToString() : null,
                LastEvent = last == null ? null : last.EventType.ToString(),
                LastEventUser = last == null || string.IsNullOrEmpty(last.AssociatedUserId) ? null : UserName(last.AssociatedUserId),
                LastEventTime = recent.Count > 0 ? recent[0].Time : null,
                SwitchNumber = SafeSwitchNumber(),
                UserCount = userCount,
                UsersWithPin = usersWithPin,
                UsersScheduled = usersScheduled,
                Licensed = _licence != null && _licence.IsLicensed
            };
        }

        /// <summary>Cached user summaries for the Users grid.</summary>
        public IReadOnlyList<CommissioningUser> GetUsers()
        {
            lock (_userLock)
            {
                // A null Enabled counts as enabled, matching user.Enabled != false.
                return _users.Values.Select(user => new CommissioningUser
                {
                    UserId = user.UserId,
                    Name = user.Name,
                    Enabled = user.Enabled != false,
                    HasPin = !string.IsNullOrEmpty(user.Pin),
                    // Cards are not read back from the device.
                    HasCard = false,
                    ScheduleSummary = CommissioningMapping.DescribeSchedule(user.AccessSchedule)
                }).ToList();
            }
        }

        /// <summary>
        /// Recent access events (newest first). Only events observed while the driver is
        /// running are captured.
        /// </summary>
        public IReadOnlyList<AccessLogEntry> GetAccessLog()
        {
            return _accessLog.Snapshot();
        }

        /// <summary>Runs a credential presentation through the deterministic decision core to explain the outcome.</summary>
        public EvaluateResult Evaluate(EvaluateRequest request)
        {
            EntryUserManagementUser subject;
            lock (_userLock)
            {
                // An unknown user id leaves subject null, and null is passed to the rules engine
                // as the user.
                subject = _users.Values.FirstOrDefault(u => u.UserId == request.UserId);
            }

            var method = CommissioningMapping.ParseMethod(request.Method);

            DateTime at;
            // An unparseable or missing time falls back to the controller's local clock.
            if (!DateTime.TryParse(request.At, CultureInfo.InvariantCulture, DateTimeStyles.None, out at))
            {
                at = DateTime.Now;
            }

            // Only the cached user and the request are read; no device call is made.
            var decision = AccessRules.Evaluate(
                subject == null ? null : CommissioningMapping.ToEngineUser(subject, false),
                method,
                at);

            return new EvaluateResult
            {
                Granted = decision.Granted,
                Event = decision.Event.ToString(),
                AttributedUserId = decision.AttributedUserId,
                AttributedUserName = decision.AttributedUserId == "Crestron"
                    ? "Crestron"
                    : (subject == null ? null : subject.Name),
                Reason = decision.Reason
            };
        }

        /// <summary>
        /// Runs the troubleshooter probes and feeds them through the shared decision core.
        /// Read-only; no lock actuation.
        /// </summary>
        public TroubleshootReport RunTroubleshooter()
        {
            var cfg = _currentConfig;
            // With no address configured, the report is built from a probe result marked
            // unreachable, without any network call.
            if (cfg == null || string.IsNullOrEmpty(cfg.Ip))
            {
                return TroubleshootEvaluator.Build(new ProbeResults
                {
                    DeviceAddress = cfg == null ? null : cfg.Ip,
                    NetworkReachable = false
                });
            }

            // Runs a separate probe service with the stored credentials; an unset switch is passed
            // as 0 through SafeSwitchNumber.
            return new TroubleshooterService(
                    cfg.Ip, cfg.Username, cfg.Password, SafeSwitchNumber())
                .Run();
        }

        /// <summary>Unlock test: sends an unlock to the 2N switch and reports the current lock state.</summary>
        public CommissioningActionResult TestUnlock()
        {
            return RunTestAction(unlock: true);
        }

        /// <summary>Lock test: sends a lock to the 2N switch and reports the current lock state.</summary>
        public CommissioningActionResult TestLock()
        {
            return RunTestAction(unlock: false);
        }

        private CommissioningActionResult RunTestAction(bool unlock)
        {
            // Licence and device are checked here so the caller gets a readable message instead of
            // the silent None from Lock and LockUnlock.
            if (_licence == null || !_licence.IsLicensed)
            {
                return TestResult(false, "The driver is not licensed.");
            }
            if (_twoNDevice == null)
            {
                return TestResult(false, "No 2N device is configured yet.");
            }

            // Goes through the normal command path, so State changes to Locking or Unlocking and
            // the command is sent.
            if (unlock) LockUnlock(); else Lock();

            // Success means the command was issued; the device has not confirmed the new state at
            // this point.
            return TestResult(true, (unlock ? "Unlock" : "Lock") + " sent to the 2N.");
        }

        private CommissioningActionResult TestResult(bool ok, string message)
        {
            // LockState reports the state right after the command, for example "Unlocking", not
            // the device-confirmed state.
            return new CommissioningActionResult
            {
                Ok = ok,
                Message = message,
                LockState = State.HasValue ? State.ToString() : null
            };
        }

        /// <summary>
        /// Records a received device event into the access log, resolving the user's display
        /// name and tagging outcome + method. Best-effort: never affects control flow.
        /// </summary>
        internal void LogAccessEvent(LockEventType eventType, string userId)
        {
            try
            {
                // Only the local time of day is stored, not the date.
                _accessLog.Add(new AccessLogEntry
                {
                    Time = DateTime.Now.ToString("HH:mm:ss"),
                    Event = eventType.ToString(),
                    User = !string.IsNullOrEmpty(userId) ? (UserName(userId) ?? "—") : "—",
                    Method = MethodOf(eventType),
                    Granted = IsGrant(eventType)
                });
            }
            catch (Exception ex)
            {
                // Failures are only printed, so a logging problem never stops a device event from
                // being handled.
                CrestronConsole.PrintLine("[2NLock] Access-log record failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns null for an empty id or a user no longer cached.
        /// </summary>
        private string UserName(string userId)
        {
            if (string.IsNullOrEmpty(userId)) return null;
            lock (_userLock)
            {
                var u = _users.Values.FirstOrDefault(x => x.UserId == userId);
                return u == null ? null : u.Name;
            }
        }

        private int SafeSwitchNumber()
        {
            // Any exception from GetSwitchNumber becomes 0, so status and troubleshooting work
            // before a switch is configured.
            try { return GetSwitchNumber(); } catch { return 0; }
        }

        /// <summary>
        /// Maps an event type to the access-log method label. Types not listed, such as plain
        /// Locked, get an empty string.
        /// </summary>
        private static string MethodOf(LockEventType eventType)
        {
            switch (eventType)
            {
                case LockEventType.LockedFromKeypad:
                case LockEventType.UnlockedFromKeypad:
                    return "PIN";
                // Plain Unlocked is labelled "Card", the type that card events are raised with.
                case LockEventType.Unlocked:
                    return "Card";
                case LockEventType.LockedManually:
                case LockEventType.UnlockedManually:
                    return "Thumbturn";
                case LockEventType.LockedRemotely:
                case LockEventType.UnlockedRemotely:
                    return "Crestron";
                case LockEventType.LockedBySchedule:
                case LockEventType.UnlockedBySchedule:
                    return "Schedule";
                default:
                    return "";
            }
        }

        private static bool IsGrant(LockEventType eventType)
        {
            // Unlock event types count as granted; every lock type and any other value counts as
            // not granted.
            return eventType == LockEventType.Unlocked
                || eventType == LockEventType.UnlockedFromKeypad
                || eventType == LockEventType.UnlockedRemotely
                || eventType == LockEventType.UnlockedManually
                || eventType == LockEventType.UnlockedBySchedule;
        }

        // ---------------------------------------------------------------
        // Driver version (from the embedded JSON)
        // ---------------------------------------------------------------

        private static string _cachedDriverVersion;

        /// <summary>
        /// The driver version, parsed from the first embedded .json resource. Cached; falls
        /// back to the assembly version on any failure.
        /// </summary>
        private static string ReadDriverVersion()
        {
            // Returns the cached value once it is set; it is stored in a static field, so all
            // instances share it.
            if (_cachedDriverVersion != null) return _cachedDriverVersion;
            try
            {
                Assembly asm = typeof(TwoNLockEntity).Assembly;
                string resource = null;
                // The first embedded resource whose name ends in ".json", in manifest order, is
                // used.
                foreach (string name in asm.GetManifestResourceNames())
                {
                    if (name.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
                    {
                        resource = name;
                        break;
                    }
                }
                if (resource != null)
                {
                    using (Stream stream = asm.GetManifestResourceStream(resource))
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        // Takes the first "DriverVersion" string value. For "DriverVersion":
                        // "1.2.3" this caches "1.2.3".
                        var m = Regex.Match(reader.ReadToEnd(), "\"DriverVersion\"\\s*:\\s*\"([^\"]*)\"");
                        if (m.Success) _cachedDriverVersion = m.Groups[1].Value;
                    }
                }
            }
            catch
            {
                // fall through to the assembly version.
            }
            // A missing resource, a missing field or an empty value all fall back to the assembly
            // version.
            if (string.IsNullOrEmpty(_cachedDriverVersion))
            {
                _cachedDriverVersion = typeof(TwoNLockEntity).Assembly.GetName().Version.ToString();
            }
            return _cachedDriverVersion;
        }
    }
}

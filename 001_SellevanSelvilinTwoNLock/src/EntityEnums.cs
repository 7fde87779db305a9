/*
 * Enumerations shared by the lock driver: how a user's access is scheduled, user-management and
 * lock error codes, how severe a device error is, what caused a lock change, and the lock's
 * current or in-progress state.
 */
namespace Sellevan.Selvilin.TwoNLock
{
    /// <summary>
    /// Values follow declaration order from zero; ScheduleStore persists them as integers.
    /// </summary>
    public enum EntryUserManagementAccessType
    {
        /// <summary>
        /// Inserting or reordering members shifts every later integer, so schedules that are
        /// already stored would read back as a different access type.
        /// </summary>
        Always,
        Weekly,
        WeeklyWithDuration,
        Temporary
    }

    public enum EntryUserManagementErrorCode
    {
        None,
        Other,
        UserNotFound,
        TimedOut,
        InvalidPin
    }

    public enum ErrorIndicatorDeviceErrorCodeSeverity
    {
        Warning,
        Error
    }

    public enum LockEventType
    {
        Locked,
        LockedRemotely,
        LockedManually,
        LockedFromKeypad,
        LockedBySchedule,
        Unlocked,
        UnlockedRemotely,
        UnlockedManually,
        UnlockedFromKeypad,
        UnlockedBySchedule
    }

    public enum LockState
    {
        Locked,
        Unlocked,
        /// <summary>
        /// Locking and Unlocking are in-progress states between the two settled ones.
        /// </summary>
        Locking,
        Unlocking
    }

    public enum LockErrorCode
    {
        None
    }
}

/*
 * Event kinds a device log can report, from key, code and card input to door, tamper, switch and
 * call-state changes; Unknown is the zero default.
 */
namespace Sellevan.TwoNHardware.Logging.Common
{
    public enum LoggingEventName
    {
        Unknown,
        DeviceState,
        AudioLoopTest,
        MotionDetected,
        NoiseDetected,
        KeyPressed,
        KeyReleased,
        CodeEntered,
        CardEntered,
        InputChanged,
        OutputChanged,
        SwitchStateChanged,
        CallStateChanged,
        RegistrationStateChanged,
        TamperSwitchActivated,
        UnauthorizedDoorOpen,
        DoorOpenTooLong,
        LoginBlocked
    }
}

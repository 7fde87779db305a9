/*
 * Switch modes, monostable or bistable; Unknown is the zero default value.
 */
namespace Sellevan.TwoNHardware.Switch.Common
{
    public enum SwitchMode
    {
        Unknown,
        Monostable,
        Bistable
    }
}

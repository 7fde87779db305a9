/*
 * Commands Ctrl can send to a switch: on, off or trigger.
 */
namespace Sellevan.TwoNHardware.Switch.Common
{
    public enum SwitchAction
    {
        On,
        Off,
        Trigger
    }
}

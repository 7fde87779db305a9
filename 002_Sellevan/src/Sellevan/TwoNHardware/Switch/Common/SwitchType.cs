/*
 * Switch kinds, normal or security; Unknown is the zero default value.
 */
namespace Sellevan.TwoNHardware.Switch.Common
{
    public enum SwitchType
    {
        Unknown,
        Normal,
        Security
    }
}

/*
 * Two states an I/O port control call can request: on or off.
 */
namespace Sellevan.TwoNHardware.IO.Common
{
    public enum IoPortAction
    {
        On,
        Off
    }
}

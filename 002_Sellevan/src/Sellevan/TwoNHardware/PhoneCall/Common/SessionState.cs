/*
 * Call session states: connecting, ringing or connected; Unknown is the zero default.
 */
namespace Sellevan.TwoNHardware.PhoneCall.Common
{
    public enum SessionState
    {
        Unknown,
        Connecting,
        Ringing,
        Connected
    }
}

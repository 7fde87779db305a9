/*
 * Reasons a call can end with: normal, rejected or busy.
 */
namespace Sellevan.TwoNHardware.PhoneCall.Common
{
    public enum HangupReason
    {
        Normal,
        Rejected,
        Busy
    }
}

/*
 * Call direction, incoming or outgoing; Unknown is the zero default value.
 */
namespace Sellevan.TwoNHardware.PhoneCall.Common
{
    public enum SessionDirection
    {
        Unknown,
        Incoming,
        Outgoing
    }
}

/*
 * Successful hangup result. Failures come from ResponseParser instead.
 */
using Sellevan.TwoNHardware.Common.Interfaces;

namespace Sellevan.TwoNHardware.PhoneCall.Response;

public class CallHangupResponse : IResponse
{
    public bool Success => true;
}

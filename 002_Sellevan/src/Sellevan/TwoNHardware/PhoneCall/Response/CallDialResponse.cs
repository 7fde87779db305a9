/*
 * Successful dial result that carries the device's session id for later hangup calls.
 */
using Sellevan.TwoNHardware.Common.Interfaces;

namespace Sellevan.TwoNHardware.PhoneCall.Response;

public class CallDialResponse : IResponse
{
    private readonly uint _session;

    public CallDialResponse(uint session)
    {
        _session = session;
    }

    public uint Session => _session;

    public bool Success => true;
}

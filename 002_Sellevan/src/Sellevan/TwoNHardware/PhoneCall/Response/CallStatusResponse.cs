/*
 * Wraps the sessions of a call status reply. The enumerable is stored as given, so a lazy sequence
 * is enumerated again on each read.
 */
using System.Collections.Generic;
using Sellevan.TwoNHardware.Common.Interfaces;
using Sellevan.TwoNHardware.PhoneCall.Response.Entity;

namespace Sellevan.TwoNHardware.PhoneCall.Response;

public class CallStatusResponse : IResponse
{
    private readonly IEnumerable<SessionEntity> _sessions;

    public CallStatusResponse(IEnumerable<SessionEntity> sessions)
    {
        _sessions = sessions;
    }

    public IEnumerable<SessionEntity> Sessions => _sessions;

    public bool Success => true;
}

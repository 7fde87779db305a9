/*
 * Wraps the per-switch status entries of a reply. The enumerable is stored as given, so a lazy
 * sequence is enumerated again on each read.
 */
using System.Collections.Generic;
using Sellevan.TwoNHardware.Common.Interfaces;
using Sellevan.TwoNHardware.Switch.Response.Entity;

namespace Sellevan.TwoNHardware.Switch.Response;

public class SwitchStatusResponse : IResponse
{
    private readonly IEnumerable<SwitchStatusEntity> _switches;

    public SwitchStatusResponse(IEnumerable<SwitchStatusEntity> switches)
    {
        _switches = switches;
    }

    public IEnumerable<SwitchStatusEntity> Switches => _switches;

    public bool Success => true;
}

/*
 * Keeps the raw reply text of a switch control command. Success is fixed at true.
 */
using Sellevan.TwoNHardware.Common.Interfaces;

namespace Sellevan.TwoNHardware.Switch.Response;

public class SwitchCtrlResponse : IResponse
{
    private readonly string _response;

    public SwitchCtrlResponse(string response)
    {
        _response = response;
    }

    public string Response => _response;

    public bool Success => true;
}

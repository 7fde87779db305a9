/*
 * Call control for a 2N device: phone and call status, dialing, answering and hanging up, each
 * returning an IResponse asynchronously.
 */
using System.Threading.Tasks;
using Sellevan.TwoNHardware.Common.Interfaces;
using Sellevan.TwoNHardware.PhoneCall.Common;

namespace Sellevan.TwoNHardware.PhoneCall.Interface;

public interface IPhoneCallService : IService
{
    Task<IResponse> PhoneStatus(uint? account = null);

    Task<IResponse> CallStatus(uint? session = null);

    Task<IResponse> CallDial(string number);

    Task<IResponse> CallAnswer(uint session);

    /// <summary>
    /// Both hangup methods default the reason to Normal.
    /// </summary>
    Task<IResponse> CallHangup(uint session, HangupReason reason = HangupReason.Normal);

    Task<IResponse> CallsEndAllActive(HangupReason reason = HangupReason.Normal);
}

/*
 * Result of answering a call. Success is fixed at true.
 */
using Sellevan.TwoNHardware.Common.Interfaces;

namespace Sellevan.TwoNHardware.PhoneCall.Response;

public class CallAnswerResponse : IResponse
{
    public bool Success => true;
}

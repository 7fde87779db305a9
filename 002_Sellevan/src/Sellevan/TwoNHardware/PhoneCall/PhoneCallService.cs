/*
 * Sends phone-call commands to a device through an injected IHttpClient and turns its JSON replies
 * into IResponse objects. Each command builds a query string with UintQueryBuilder, sends it as a
 * GET to a relative Uri, and deserializes the reply with Newtonsoft.Json. When the reply's Success
 * flag is false, the raw text goes to ResponseParser.ParseError instead of a typed result.
 * CallsEndAllActive reads the active sessions and then calls CallHangup once per session, so any
 * change to CallHangup also changes how ending all calls behaves.
 */
using System;
using System.Threading.Tasks;
using Sellevan.Logging.Abstractions;
using Sellevan.TwoNHardware.Common.Interfaces;
using Sellevan.TwoNHardware.PhoneCall.Common;
using Sellevan.TwoNHardware.PhoneCall.Interface;
using Sellevan.TwoNHardware.PhoneCall.Json;
using Newtonsoft.Json;
using WelvoLio;

namespace Sellevan.TwoNHardware.PhoneCall;

public class PhoneCallService : IPhoneCallService, IService
{
    private readonly ILog _logger;
    /// <summary>
    /// Both the constructor and the HttpClient setter write this field, and every request reads it
    /// at call time.
    /// </summary>
    private IHttpClient _client;

    public PhoneCallService(IHttpClient client, ILog log)
    {
        _logger = log;
        HttpClient = client;
    }

    /// <summary>
    /// A client set here after construction is used by all later requests.
    /// </summary>
    public IHttpClient HttpClient
    {
        get => _client;
        set => _client = value;
    }

    public Task<IResponse> PhoneStatus(uint? account = null)
    {
        throw new NotImplementedException();
    }

    public Task<IResponse> CallStatus(uint? session = null)
    {
        throw new NotImplementedException();
    }

    public async Task<IResponse> CallDial(string number)
    {
        try
        {
            // A Uri built with UriKind.Relative throws UriFormatException if the query is an
            // absolute URI. The catch below logs that and rethrows it.
            string query = UintQueryBuilder.AppendText(number);
            // Выполняем запрос
            string response = await HttpClient.GetAsync(
                    new Uri(query, UriKind.Relative))
                .ConfigureAwait(false);
            // Десериализуем
            var callDialResponse =
                JsonConvert.DeserializeObject<CallDialResponseJson>(response);

            // On failure the whole raw reply is parsed for error details, not the deserialized
            // object.
            if (!callDialResponse.Success)
            {
                return ResponseParser.ParseError(response);
            }

            return new Response.CallDialResponse(session: callDialResponse.Result.Session);
        }
        catch (Exception e)
        {
            _logger.Exception(e, StringDecryptor.Decrypt(""));
            // A bare throw keeps the original stack trace for the caller.
            throw;
        }
    }

    public Task<IResponse> CallAnswer(uint session)
    {
        throw new NotImplementedException();
    }

    public async Task<IResponse> CallHangup(uint session,
        HangupReason reason = HangupReason.Normal)
    {
        try
        {
            string query = UintQueryBuilder.AppendHangupReason(session, reason);
            // Выполняем запрос
            string response = await HttpClient.GetAsync(
                    new Uri(query, UriKind.Relative))
                .ConfigureAwait(false);
            // Десериализуем
            var callHangupResponse =
                JsonConvert.DeserializeObject<CallHangupResponseJson>(response);

            if (!callHangupResponse.Success)
            {
                return ResponseParser.ParseError(response);
            }

            return new Response.CallHangupResponse();
        }
        catch (Exception e)
        {
            _logger.Exception(e, StringDecryptor.Decrypt(""));
            throw;
        }
    }

    public async Task<IResponse> CallsEndAllActive(HangupReason reason = HangupReason.Normal)
    {
        try
        {
            // This request carries no session or reason, so its reply is read as a call status
            // list.
            string query = UintQueryBuilder.BuildEmptyQuery();
            // Выполняем запрос
            string response = await HttpClient.GetAsync(new Uri(query, UriKind.Relative))
                .ConfigureAwait(false);

            // Десериализуем
            var callStatusResponse =
                JsonConvert.DeserializeObject<CallStatusResponseJson>(response);
            if (!callStatusResponse.Success)
            {
                return ResponseParser.ParseError(response);
            }
            // i counts successful hangups. failedHangup keeps only the last failure, so earlier
            // failures are overwritten.
            var i = 0;
            IResponse failedHangup = null;
            foreach (var session in callStatusResponse.Result.Sessions)
            {
                // Hangups run one at a time. An exception from CallHangup aborts the loop, and any
                // remaining sessions stay up.
                IResponse hangupResponse = await CallHangup(session.Id, reason).ConfigureAwait(false);
                if (hangupResponse.Success)
                {
                    i++;
                }
                else
                {
                    failedHangup = hangupResponse;
                }
            }


            // With 3 sessions and 2 successful hangups, 3 != 2, so the last failed response is
            // returned. With no sessions, 0 == 0, so the result is success.
            if (callStatusResponse.Result.Sessions.Count != i)
            {
                return failedHangup;
            }

            return new Response.CallHangupResponse();
        }
        catch (Exception e)
        {
            // Unlike the other commands, this one writes the exception to the console instead of
            // the logger, then rethrows it.
            Console.WriteLine(e);
            throw;
        }
    }
}

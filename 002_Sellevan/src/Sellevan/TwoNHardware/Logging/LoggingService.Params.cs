/*
 * Part of LoggingService that ends a device log subscription and turns the raw params of a log
 * event into typed params. Unsubscribe sends a GET for the subscription id and answers either with
 * a response carrying that same id or with the parsed error. GetParams picks a params class by
 * event name and fills it from the JSON object.
 */
using System;
using System.Threading.Tasks;
using WelvoLio;
using Sellevan.TwoNHardware.Common.Interfaces;
using Sellevan.TwoNHardware.Logging.Common;
using Sellevan.TwoNHardware.Logging.Json;
using Sellevan.TwoNHardware.Logging.Json.EventType;
using Sellevan.TwoNHardware.Logging.Response;
using Sellevan.TwoNHardware.Logging.Response.Entity;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Sellevan.TwoNHardware.Logging
{
    public partial class LoggingService
    {
        public Task<IResponse> Caps()
        {
            // The method is not async, so this exception is thrown at the call itself rather than
            // being stored in a returned task.
            throw new NotSupportedException();
        }

        public async Task<IResponse> Unsubscribe(uint id)
        {
            var response = await HttpClient.GetAsync(new Uri(LoggingQueryBuilder.BuildIdQuery(id), UriKind.Relative));

            // The reply arrives as raw text; it is deserialized here only to read the success
            // flag, and the same text goes to ParseError on failure.
            var httpResponse = JsonConvert.DeserializeObject<UnsubscribeJson>(response);

            return httpResponse.Success ? new LoggingSubscribeResponse(id) : ResponseParser.ParseError(response);
        }

        /// <summary>
        /// Maps the raw params of one event to its typed params, null for the events the driver does not read
        /// </summary>
        private static LoggingEventEntity.ILoggingEventEntityParams GetParams(LoggingEventName evt, object source)
        {
            // Params that are missing or not a JSON object become an empty object, so the mapped
            // events still return an entity holding default values, for example Switch 0 and State
            // false, or a null Code.
            var raw = source as JObject ?? new JObject();

            switch (evt)
            {
                case LoggingEventName.SwitchStateChanged:
                    var switchState = raw.ToObject<ParamsSwitchStateChanged>();
                    return new LoggingEventEntity.SwitchStateChanged { Switch = switchState.Switch, State = switchState.State };
                case LoggingEventName.CodeEntered:
                    var code = raw.ToObject<ParamsCodeEntered>();
                    return new LoggingEventEntity.CodeEntered { Code = code.Code, Valid = code.Valid };
                case LoggingEventName.CardEntered:
                    var card = raw.ToObject<ParamsCardEntered>();
                    return new LoggingEventEntity.CardEntered { Uid = card.Uid, Valid = card.Valid };
                case LoggingEventName.DoorOpenTooLong:
                    return new LoggingEventEntity.DoorOpenTooLong { State = raw.ToObject<ParamsDoorOpenTooLong>().State };
                case LoggingEventName.UnauthorizedDoorOpen:
                    return new LoggingEventEntity.UnauthorizedDoorOpen { State = raw.ToObject<ParamsUnauthorizedDoorOpen>().State };
                // Only the five event names above get params; every other event gets null.
                default:
                    return null;
            }
        }
    }
}

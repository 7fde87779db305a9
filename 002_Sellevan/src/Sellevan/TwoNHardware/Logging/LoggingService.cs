/*
 * Subscribes to and pulls event records from the device log through a relative-URI HTTP client.
 * Subscribe builds a query from the include mode, an optional event-name filter, a duration and a
 * time offset, and returns the Id from the reply. Pull sends an id of that kind with an optional
 * timeout. It turns each returned event into a LoggingEventEntity: the name is parsed to
 * LoggingEventName and the parameters come from GetParams. An unsuccessful reply in either method
 * is converted from the raw body by ResponseParser.ParseError. The HttpClient property can be
 * swapped at any time, and later calls use the current value.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using WelvoLio;
using Sellevan.Logging.Abstractions;
using Sellevan.TwoNHardware.Common.Interfaces;
using Sellevan.TwoNHardware.Logging.Common;
using Sellevan.TwoNHardware.Logging.Interface;
using Sellevan.TwoNHardware.Logging.Json;
using Sellevan.TwoNHardware.Logging.Json.EventType;
using Sellevan.TwoNHardware.Logging.Response;
using Sellevan.TwoNHardware.Logging.Response.Entity;
using Newtonsoft.Json;

namespace Sellevan.TwoNHardware.Logging
{
    public partial class LoggingService : ILoggingService
    {
        private readonly ILog log;
        private IHttpClient httpClient;

        public LoggingService(IHttpClient httpClient, ILog log)
        {
            this.log = log;
            HttpClient = httpClient;
        }

        public IHttpClient HttpClient
        {
            get => httpClient;
            set => httpClient = value;
        }

        public async Task<IResponse> Pull(uint id, uint timeout = 0)
        {
            try
            {
                // Both id and timeout go into the query unchanged; a timeout of 0 is forwarded as
                // given, and LoggingQueryBuilder decides its meaning.
                var query = LoggingQueryBuilder.BuildPagedQuery(id, timeout);

                var response = await HttpClient.GetAsync(new Uri(query, UriKind.Relative));

                var httpResponse = JsonConvert.DeserializeObject<PullResponseJson>(response);

                if (httpResponse.Success)
                {
                    var events = new List<LoggingEventEntity>();

                    // Events are converted in reply order. The name is parsed first because
                    // GetParams needs the event kind to interpret the untyped Params object.
                    httpResponse.Result.Events.ForEach(source =>
                    {
                        var evt = ResponseParser.ParseEnum<LoggingEventName>(source.Name);

                        events.Add(new LoggingEventEntity()
                        {
                            Id = source.Id,
                            TzShift = source.TzShift,
                            UtcTime = source.UtcTime,
                            UpTime = source.UpTime,
                            Event = evt,
                            Params = GetParams(evt, source.Params)
                        });

                    });

                    return new LoggingPullResponse(events);

                }
                else
                {
                    // The raw body, not the partly read object, is passed on, so ParseError reads
                    // the error fields itself.
                    return ResponseParser.ParseError(response);
                }
            }
            catch (System.Exception e)
            {
                // Logged and rethrown so the caller still receives the original exception.
                log.Exception(e, StringDecryptor.Decrypt("VRCXyw=="));
                throw;
            }
        }

        /// <summary>
        /// By default it subscribes with LoggingSubscribeParamInclude.New and no filter. The
        /// duration and includeTimeOffset values of 0 are forwarded unchanged to the query builder.
        /// </summary>
        public async Task<IResponse> Subscribe(LoggingSubscribeParamInclude include = LoggingSubscribeParamInclude.New,
            IEnumerable<LoggingEventName> filter = null, uint duration = 0, int includeTimeOffset = 0)
        {
            try
            {
                var query = LoggingQueryBuilder.BuildSubscribeQuery(include, filter, duration, includeTimeOffset);

                var response = await HttpClient.GetAsync(new Uri(query, UriKind.Relative));

                var httpResponse = JsonConvert.DeserializeObject<SubscribeJson>(response);
                

                // Result is read only after success is confirmed; a failed reply goes straight to
                // ParseError.
                if (!httpResponse.Success)
                {
                    return ResponseParser.ParseError(response);
                }

                return new LoggingSubscribeResponse(httpResponse.Result.Id);

            }
            catch (System.Exception exception)
            {
                // Unlike Pull, this method writes failures to the console rather than the ILog,
                // then rethrows them.
                Console.WriteLine(exception);
                throw;
            }
        }
    }
}

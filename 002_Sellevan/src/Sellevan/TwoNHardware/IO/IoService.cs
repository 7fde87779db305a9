/*
 * Reads and drives the device's I/O ports through a relative-URI HTTP client. Each call builds a
 * query string with QueryBuilder, sends a GET, and deserializes the JSON body with
 * Newtonsoft.Json. A successful body becomes a typed response; otherwise the raw body goes to
 * ResponseParser.ParseError. Status turns the raw port list into IoPortStatusEntity objects inside
 * an IoStatusResponse. Ctrl reuses the switch control JSON and response types, and Caps is not
 * supported. The HttpClient property can be replaced after construction, and later calls use
 * whichever client it holds at that moment.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using WelvoLio;
using Sellevan.Logging.Abstractions;
using Sellevan.TwoNHardware.Common.Interfaces;
using Sellevan.TwoNHardware.IO.Common;
using Sellevan.TwoNHardware.IO.Interface;
using Sellevan.TwoNHardware.IO.Json;
using Sellevan.TwoNHardware.IO.Response;
using Sellevan.TwoNHardware.IO.Response.Entity;
using Newtonsoft.Json;

namespace Sellevan.TwoNHardware.IO
{
    public class IoService : IIoService
    {

        private readonly ILog log;
        private IHttpClient httpClient;

        public IoService(IHttpClient httpClient, ILog log)
        {
            this.log = log;
            HttpClient = httpClient;
        }

        public IHttpClient HttpClient
        {
            get => httpClient;
            set => httpClient = value;
        }

        /// <summary>
        /// A null port is passed to BuildOptionalQuery, so the query shape for "all ports" versus
        /// one port is decided there.
        /// </summary>
        public async Task<IResponse> Status(string port = null)
        {
            try
            {
                string query = QueryBuilder.BuildOptionalQuery(port);

                var httpResponse = await HttpClient.GetAsync(
                    new Uri(query, UriKind.Relative));

                var response = JsonConvert.DeserializeObject<IoStatusResponseJson>(httpResponse);

                if (response.Success)
                {
                    var ports = new List<IoPortStatusEntity>();

                    // A raw state of 1 becomes true; any other number, such as 0 or 2, becomes
                    // false.
                    response.Result.Ports.ForEach(a => ports.Add(new IoPortStatusEntity()
                    {
                        Name = a.Name,
                        State = a.State == 1
                    }));

                    return new IoStatusResponse(ports);

                }
                else
                {
                    return ResponseParser.ParseError(httpResponse);
                }
            }
            catch (System.Exception e)
            {
                // Every exception, including a failed request or a body that does not parse, is
                // logged and then rethrown so the caller still sees it.
                log.Exception(e, $"");
                throw;
            }
        }

        /// <summary>
        /// No request is sent, and callers always get NotSupportedException.
        /// </summary>
        public Task<IResponse> Caps(string port = null)
        {
            throw new NotSupportedException();
        }

        public async Task<IResponse> Ctrl(string port, IoPortAction action, string response)
        {
            var result = await HttpClient.GetAsync(
                new Uri(QueryBuilder.BuildIoPortQuery(port, action, response), UriKind.Relative));

            var payload = JsonConvert.DeserializeObject<Switch.Json.SwitchCtrlResponseJson>(result);

            // On success the caller's own response argument is wrapped and returned, not anything
            // read from the reply.
            return payload.Success ? new Switch.Response.SwitchCtrlResponse(response) : ResponseParser.ParseError(result);
        }
    }
}

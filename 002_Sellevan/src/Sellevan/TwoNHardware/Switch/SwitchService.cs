/*
 * Implements the switch service over the injected IHttpClient. Status and Ctrl send a GET to a
 * relative path built by WelvoLio.IntQueryBuilder and deserialize the JSON reply with Newtonsoft.
 * On success they build a switch-specific response; otherwise they return whatever
 * WelvoLio.ResponseParser.ParseError produces. Both log any exception through the injected ILog
 * and rethrow it, while Caps is not supported.
 */
using Sellevan.Logging.Abstractions;
using Sellevan.TwoNHardware.Common.Interfaces;
using Sellevan.TwoNHardware.Switch.Common;
using Sellevan.TwoNHardware.Switch.Interface;
using Sellevan.TwoNHardware.Switch.Json;
using Sellevan.TwoNHardware.Switch.Response;
using Sellevan.TwoNHardware.Switch.Response.Entity;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Sellevan.TwoNHardware.Switch
{
    public class SwitchService : ISwitchService
    {
        private ILog _logger;

        private IHttpClient _httpClient;

        /// <summary>
        /// The client is stored through the HttpClient setter, the same path IService callers use
        /// to replace it later.
        /// </summary>
        public SwitchService(IHttpClient httpClient, ILog log)
        {
            _logger = log;
            HttpClient = httpClient;
        }

        public IHttpClient HttpClient
        {
            get => _httpClient;
            set => _httpClient = value;
        }

        public async Task<IResponse> Status(int? switchId = null)
        {
            try
            {
                // The path is relative; nothing here adds a host or scheme, so the client has to
                // resolve it.
                var response = await this.HttpClient.GetAsync(
                    new Uri(WelvoLio.IntQueryBuilder.AppendOptionalIntTag(switchId), UriKind.Relative));

                var defaultResponse =
                    JsonConvert.DeserializeObject<SwitchStatusResponseJson>(response);

                if (defaultResponse.Success)
                {
                    var switches = new List<SwitchStatusEntity>();

                    // Copies only Id and Active from each reported switch, keeping the order the
                    // device sent.
                    defaultResponse.Result.Switches.ForEach(@switch =>
                    {
                        switches.Add(new SwitchStatusEntity()
                        {
                            Id = @switch.Id,
                            Active = @switch.Active
                        });
                    });

                    return new SwitchStatusResponse(switches);
                }

                return WelvoLio.ResponseParser.ParseError(response);
            }
            catch (Exception e)
            {
                _logger.Exception(e, WelvoLio.StringDecryptor.Decrypt(""));
                // A bare throw rethrows the original exception with its stack trace after it has
                // been logged.
                throw;
            }
        }

        public async Task<IResponse> Ctrl(int switchId, SwitchAction action, string response = null)
        {
            try
            {
                var result = await this.HttpClient.GetAsync(
                    new Uri(WelvoLio.IntQueryBuilder.BuildSwitchQuery(switchId, action, response), UriKind.Relative));

                // When response text is supplied, that text is wrapped and returned without the
                // device reply being deserialized or checked.
                if (response != null)
                {
                    return new SwitchCtrlResponse(response);
                }

                var payload = JsonConvert.DeserializeObject<SwitchCtrlResponseJson>(result);
                
                // A null text marks a plain success; a failed reply goes to ParseError, as in
                // Status.
                return payload.Success ? new SwitchCtrlResponse(null) : WelvoLio.ResponseParser.ParseError(result);
            }
            catch (Exception e)
            {
                _logger.Exception(e, WelvoLio.StringDecryptor.Decrypt("RhGJyw=="));
                throw;
            }
        }

        public async Task<IResponse> Caps(int? switchId = null)
        {
            // Because the method is async, the exception surfaces when the returned task is
            // awaited, not when Caps is called.
            throw new NotSupportedException();
        }
    }
}

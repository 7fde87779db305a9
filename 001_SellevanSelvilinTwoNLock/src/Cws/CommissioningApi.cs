/*
 * Registers eight CWS routes under the driver's prefix and answers each one from an
 * ICommissioningHost. Every handler runs inside Guard, so an exception becomes a 500 "error"
 * response instead of escaping to the controller. Results are written by Respond in a JSON
 * envelope whose status is "success", "fail" or "error". Only the evaluate route reads a request
 * body; the other routes ignore the request.
 */
using System;
using Sellevan.Selvilin.TwoNLock.Commissioning;
using Sellevan.Crestron.Cws;
using Sellevan.Cws;
using Sellevan.Cws.Interfaces;
using Newtonsoft.Json;

namespace Sellevan.Selvilin.TwoNLock.Cws
{
    /// <summary>
    /// Registers the additional CWS routes that power the driver's embedded
    /// commissioning page.
    /// </summary>
    /// <remarks>
    /// Responses use the envelope
    /// <c>{ "status": "success", "data": {...} }</c>.
    /// </remarks>
    public class CommissioningApi
    {
        /// <summary>
        /// The single source of the data returned by every route.
        /// </summary>
        private readonly ICommissioningHost _host;

        /// <param name="controller">The CWS controller to register the routes on.</param>
        /// <param name="host">The driver this page belongs to.</param>
        /// <param name="routePrefix">The driver's own CWS route prefix.</param>
        public CommissioningApi(CwsController controller, ICommissioningHost host, string routePrefix)
        {
            _host = host;

            // Route names are the prefix plus the suffix with nothing added, so the prefix must
            // carry its own trailing separator.
            controller.RegisterHandler(routePrefix + "version", HandleVersion);
            controller.RegisterHandler(routePrefix + "status", HandleStatus);
            controller.RegisterHandler(routePrefix + "users", HandleUsers);
            controller.RegisterHandler(routePrefix + "access-log", HandleAccessLog);
            controller.RegisterHandler(routePrefix + "evaluate", HandleEvaluate);
            controller.RegisterHandler(routePrefix + "troubleshoot", HandleTroubleshoot);
            controller.RegisterHandler(routePrefix + "test-unlock", HandleTestUnlock);
            controller.RegisterHandler(routePrefix + "test-lock", HandleTestLock);
        }

        #region Handlers

        private void HandleVersion(IHttpCwsRequest request, IHttpCwsResponse response)
        {
            // The anonymous object serializes as {"version": ...} inside data.
            Guard(response, () => Respond(response, 200, ApiStatus.Success, new { version = _host.DriverVersion }));
        }

        private void HandleStatus(IHttpCwsRequest request, IHttpCwsResponse response)
        {
            Guard(response, () => Respond(response, 200, ApiStatus.Success, _host.GetStatus()));
        }

        private void HandleUsers(IHttpCwsRequest request, IHttpCwsResponse response)
        {
            Guard(response, () => Respond(response, 200, ApiStatus.Success, _host.GetUsers()));
        }

        private void HandleAccessLog(IHttpCwsRequest request, IHttpCwsResponse response)
        {
            Guard(response, () => Respond(response, 200, ApiStatus.Success, _host.GetAccessLog()));
        }

        private void HandleEvaluate(IHttpCwsRequest request, IHttpCwsResponse response)
        {
            Guard(response, () =>
            {
                EvaluateRequest payload = Deserialize<EvaluateRequest>(request);
                // Only UserId is checked here; Method and At pass through to the host as received.
                if (payload == null || string.IsNullOrEmpty(payload.UserId))
                {
                    // A "fail" envelope whose data is this message string.
                    Respond(response, 400, ApiStatus.Fail, "The request needs a user and a method to check.");
                    return;
                }
                Respond(response, 200, ApiStatus.Success, _host.Evaluate(payload));
            });
        }

        private void HandleTroubleshoot(IHttpCwsRequest request, IHttpCwsResponse response)
        {
            Guard(response, () => Respond(response, 200, ApiStatus.Success, _host.RunTroubleshooter()));
        }

        private void HandleTestUnlock(IHttpCwsRequest request, IHttpCwsResponse response)
        {
            Guard(response, () => Respond(response, 200, ApiStatus.Success, _host.TestUnlock()));
        }

        private void HandleTestLock(IHttpCwsRequest request, IHttpCwsResponse response)
        {
            Guard(response, () => Respond(response, 200, ApiStatus.Success, _host.TestLock()));
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Any exception gives a 500 with the innermost exception's message; GetBaseException
        /// unwraps nested exceptions such as an AggregateException.
        /// </summary>
        private static void Guard(IHttpCwsResponse response, Action body)
        {
            try
            {
                body();
            }
            catch (Exception ex)
            {
                Respond(response, 500, ApiStatus.Error, ex.GetBaseException().Message);
            }
        }

        private static T Deserialize<T>(IHttpCwsRequest request) where T : class
        {
            string contents = request.GetContents();
            // An empty body gives null, which evaluate turns into a 400. Malformed JSON throws,
            // and Guard turns that into a 500.
            return string.IsNullOrEmpty(contents) ? null : JsonConvert.DeserializeObject<T>(contents);
        }

        private static void Respond(IHttpCwsResponse response, int status, ApiStatus apiStatus, object data)
        {
            response.SetStatusCode(status);
            response.SetContentType("application/json");
            // The envelope is serialized with status and data as its only two fields.
            response.SetContent(JsonConvert.SerializeObject(new
            {
                status = StatusName(apiStatus),
                data = data
            }));
        }

        private static string StatusName(ApiStatus status)
        {
            // Any ApiStatus value other than Success or Fail is reported as "error".
            switch (status)
            {
                case ApiStatus.Success: return "success";
                case ApiStatus.Fail: return "fail";
                default: return "error";
            }
        }

        #endregion
    }
}

using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Sellevan.Crestron.Cws;
using Sellevan.LicencingServer.Client;
using Sellevan.Logging.Abstractions;
using Sellevan.Selvilin.TwoNLock.Licensing;

namespace Sellevan.Selvilin.TwoNLock.Startup
{
    /// <summary>
    /// Deploys this instance's commissioning page to the processor's web folder and starts the CWS
    /// controller its routes are served on. Called once the licence has been confirmed.
    /// </summary>
    public sealed class ProductWrapperManager : IDisposable
    {
        private readonly ILog _log;
        private readonly string _productId;
        private readonly string _instanceId;
        private CwsController _controller;

        public ProductWrapperManager(ILog log, string productId, string instanceId)
        {
            _log = log;
            _productId = productId;
            _instanceId = instanceId;
        }

        /// <summary>
        /// Writes the page, starts the controller, hands it to <paramref name="onCwsReady"/> and then
        /// calls <paramref name="onDeployed"/> with the page's URL. Failures are logged.
        /// </summary>
        public void Deploy(LicenceClient licenceClient, Action<string> onDeployed, Action<CwsController> onCwsReady)
        {
            try
            {
                string folder = Path.Combine(CrestronFileHelperClass.BaseWebPath, _instanceId);
                Directory.CreateDirectory(folder);
                Assembly assembly = typeof(ProductWrapperManager).Assembly;
                string page = assembly.GetManifestResourceNames().First(n => n.EndsWith(".html", StringComparison.OrdinalIgnoreCase));
                using (Stream stream = assembly.GetManifestResourceStream(page))
                using (FileStream file = File.Create(Path.Combine(folder, "index.html")))
                {
                    stream.CopyTo(file);
                }

                _controller?.Dispose();
                _controller = new CwsController(CrestronFileHelperClass.BaseWebPath);
                onCwsReady(_controller);
                _log.Event(LogEventLevel.Information, _productId + " page deployed at " + BuildAppUrl());
                onDeployed(BuildAppUrl());
            }
            catch (Exception ex)
            {
                _log.Exception(ex, "Deploying the commissioning page failed");
            }
        }

        /// <summary>The deployed page, or null before a deploy.</summary>
        public string BuildAppUrl()
        {
            return _controller == null ? null : _controller.BaseUrl + _instanceId + "/index.html";
        }

        /// <summary>The deployed page opened on its setup view, or null before a deploy.</summary>
        public string BuildSetupAppUrl()
        {
            string url = BuildAppUrl();
            return url == null ? null : url + "#setup";
        }

        public void Dispose()
        {
            _controller?.Dispose();
            _controller = null;
        }
    }
}

// Stand-in for the maker's CWS library (the processor's web-service layer): a small HTTP server on
// loopback that dispatches /cws/<route> to the handlers registered on it and serves the files of
// its web folder as the processor's web server would.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Sellevan.Cws.Interfaces;

namespace Sellevan.Cws
{
    public enum ApiStatus
    {
        Success,
        Fail,
        Error
    }
}

namespace Sellevan.Cws.Interfaces
{
    public interface IHttpCwsRequest
    {
        string GetContents();
    }

    public interface IHttpCwsResponse
    {
        void SetStatusCode(int statusCode);

        void SetContentType(string contentType);

        void SetContent(string content);
    }
}

namespace Sellevan.Crestron.Cws
{
    public class CwsController : IDisposable
    {
        /// <summary>Environment setting naming the port; without it the port is DefaultPort.</summary>
        public const string PortSetting = "SELLEVAN_CWS_PORT";

        public const int DefaultPort = 8090;

        private readonly ConcurrentDictionary<string, Action<IHttpCwsRequest, IHttpCwsResponse>> _handlers =
            new ConcurrentDictionary<string, Action<IHttpCwsRequest, IHttpCwsResponse>>(StringComparer.OrdinalIgnoreCase);
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _webRoot;

        /// <param name="webRoot">Folder served as the web server's root.</param>
        /// <param name="port">Port on 127.0.0.1; 0 takes a free one.</param>
        public CwsController(string webRoot, int port)
        {
            _webRoot = webRoot;
            Port = port != 0 ? port : FreePort();
            _listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
            _listener.Start();
            Task.Run(Serve);
        }

        /// <summary>A controller on the port the setting names.</summary>
        public CwsController(string webRoot)
            : this(webRoot, int.TryParse(Environment.GetEnvironmentVariable(PortSetting), out int port) ? port : DefaultPort)
        {
        }

        public int Port { get; }

        public string BaseUrl => "http://127.0.0.1:" + Port + "/";

        public void RegisterHandler(string route, Action<IHttpCwsRequest, IHttpCwsResponse> handler)
        {
            _handlers[route] = handler;
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/');
            var response = new Response();
            if (path.StartsWith("cws/") && _handlers.TryGetValue(path.Substring(4), out var handler))
            {
                string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                handler(new Request(body), response);
            }
            else
            {
                string file = Path.GetFullPath(Path.Combine(_webRoot, path));
                bool served = file.StartsWith(Path.GetFullPath(_webRoot)) && File.Exists(file);
                response.SetStatusCode(served ? 200 : 404);
                response.SetContentType(file.EndsWith(".html") ? "text/html; charset=utf-8" : "application/octet-stream");
                response.SetContent(served ? File.ReadAllText(file) : "");
            }
            byte[] bytes = Encoding.UTF8.GetBytes(response.Content ?? "");
            context.Response.StatusCode = response.StatusCode;
            context.Response.ContentType = response.ContentType;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private sealed class Request : IHttpCwsRequest
        {
            private readonly string _contents;

            public Request(string contents)
            {
                _contents = contents;
            }

            public string GetContents() => _contents;
        }

        private sealed class Response : IHttpCwsResponse
        {
            public int StatusCode { get; private set; } = 200;

            public string ContentType { get; private set; }

            public string Content { get; private set; }

            public void SetStatusCode(int statusCode) => StatusCode = statusCode;

            public void SetContentType(string contentType) => ContentType = contentType;

            public void SetContent(string content) => Content = content;
        }
    }
}

using System;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Sellevan.TwoNHardware.Common.Interfaces;
using WelvoLio;

namespace Sellevan.TwoNHardware.Common.Implementation
{
    /// <inheritdoc />
    /// <summary>
    /// Handler class that implements IHttpClient interface 
    /// in order to create new HttpClient objects using serialized GET/POST/DELETE, PUT methods
    /// </summary>
    public class HttpClient : IHttpClient, IDisposable
    {
        private IHttpClientConfiguration _httpClientConfiguration;
        private System.Net.Http.HttpClient _client;
        private Uri _baseAddress;

        /// <inheritdoc />
        /// <summary>
        /// parametrized constructor
        /// we create a new Http client
        /// </summary>
        /// <param name="clientConfiguration"></param>
        public HttpClient(IHttpClientConfiguration clientConfiguration)
        {
            ClientConfigure(clientConfiguration);
        }

        /// <inheritdoc />
        /// <summary>
        /// gets response as string from HttpClient
        /// </summary>
        /// <param name="endpoint"></param>
        /// <returns></returns>
        public async Task<string> GetAsync(System.Uri endpoint)
        {
            var response = await _client.GetAsync(endpoint).ConfigureAwait(false);
            var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            return content;
        }

        /// <inheritdoc />
        /// <summary>
        /// configures HttpClient object, which is being sent in uri
        /// </summary>
        /// <param name="clientConfiguration"></param>
        public void ClientConfigure(IHttpClientConfiguration clientConfiguration)
        {
            _httpClientConfiguration = clientConfiguration ??
                                       throw new ArgumentNullException(NonLocalizedStrings.HTTP_CLIENT_CONFIGURATION_IS_NULL);
            Configure();
        }

        /// <inheritdoc />
        /// <summary>
        /// gets byte array from HttpClient
        /// </summary>
        /// <param name="endpoint"></param>
        /// <returns></returns>
        public byte[] GetBytes(Uri endpoint)
        {
            var response = _client.GetAsync(endpoint).GetAwaiter().GetResult();
            response.EnsureSuccessStatusCode();
            var result = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
            return result;
        }


        /// <inheritdoc />
        /// <summary>
        /// posts payload to HttpClient
        /// </summary>
        /// <param name="endpoint"></param>
        /// <param name="payload"></param>
        /// <returns></returns>
        public string Post(Uri endpoint, string payload)
        {
            var httpContent = new StringContent(payload, System.Text.Encoding.UTF8, NonLocalizedStrings.Json_Type);
            var response = _client.PostAsync(endpoint, httpContent).GetAwaiter().GetResult();
            response.EnsureSuccessStatusCode();
            var result = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            return result;
        }

        /// <inheritdoc />
        /// <summary>
        /// puts payload to HttpClient
        /// </summary>
        /// <param name="endpoint"></param>
        /// <param name="payload"></param>
        /// <returns></returns>
        public string Put(Uri endpoint, string payload)
        {
            var httpContent = new StringContent(payload, System.Text.Encoding.UTF8, NonLocalizedStrings.Json_Type);
            var response = _client.PutAsync(endpoint, httpContent).GetAwaiter().GetResult();
            response.EnsureSuccessStatusCode();
            var result = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            return result;
        }

        /// <inheritdoc />
        /// <summary>
        /// puts byte to HttpClient
        /// </summary>
        /// <param name="endpoint"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public string Put(Uri endpoint, byte[] data)
        {
            var httpContent = new ByteArrayContent(data);
            httpContent.Headers.ContentType = new MediaTypeHeaderValue(NonLocalizedStrings.Application_Type);
            var response = _client.PutAsync(endpoint, httpContent).GetAwaiter().GetResult();
            response.EnsureSuccessStatusCode();
            var result = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            return result;
        }

        /// <inheritdoc />
        /// <summary>
        /// deletes payload from HttpClient
        /// </summary>
        /// <param name="endpoint"></param>
        /// <param name="payload"></param>
        /// <returns></returns>
        public string Delete(System.Uri endpoint, string payload)
        {
            var httpRequestMessage = new HttpRequestMessage
            {
                Method = new HttpMethod(nameof(HttpMethod.Delete).ToUpper()),
                RequestUri = endpoint,
                Content = new StringContent(payload, System.Text.Encoding.UTF8, NonLocalizedStrings.Json_Type)
            };

            var response = _client.SendAsync(httpRequestMessage).GetAwaiter().GetResult();
            response.EnsureSuccessStatusCode();
            var result = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            return result;
        }

        private void Configure()
        {
            _client?.Dispose();

            // Port 0 leaves the schema's default port.
            string host = _httpClientConfiguration.Port == 0
                ? _httpClientConfiguration.Address.ToString()
                : _httpClientConfiguration.Address + ":" + _httpClientConfiguration.Port;
            _baseAddress = _httpClientConfiguration.Schema == Common.Enums.Schema.Http
                ? new Uri(string.Format(NonLocalizedStrings.HTTP_HOST_BASE_ADDRESS,
                    host))
                : new Uri(string.Format(NonLocalizedStrings.HTTPS_HOST_BASE_ADDRESS,
                    host));

            var httpClientHandler = new HttpClientHandler
            {
                Credentials = _httpClientConfiguration.NetworkCredential
            };
            _client = new System.Net.Http.HttpClient(httpClientHandler)
            {
                BaseAddress = _baseAddress,
                /*
                 * maximum amount of time to wait for HttpClient
                 */
                Timeout = TimeSpan.FromSeconds(_httpClientConfiguration.Timeout)
            };

            httpClientHandler.ServerCertificateCustomValidationCallback +=
                (HttpRequestMessage httpRequestMessage,
                    X509Certificate2 cert,
                    X509Chain x509Chain,
                    SslPolicyErrors sslPolicyErrors) => true;
        }

        public void Dispose()
        {
            _client?.Dispose();
        }
    }
}

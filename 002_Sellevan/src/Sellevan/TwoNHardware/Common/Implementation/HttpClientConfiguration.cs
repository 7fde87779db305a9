/*
 * Plain holder for the connection settings an HTTP client reads: IP address, port, timeout,
 * credentials and schema. Every property is settable, with no validation, and unset values stay
 * null or zero.
 */
using Sellevan.TwoNHardware.Common.Enums;
using Sellevan.TwoNHardware.Common.Interfaces;
using System.Net;

namespace Sellevan.TwoNHardware.Common.Implementation
{
    public class HttpClientConfiguration : IHttpClientConfiguration
    {
        public HttpClientConfiguration() { }
        public IPAddress Address{ get; set;}
        public ushort Port{ get; set;}
        public int Timeout{ get; set;}
        public NetworkCredential NetworkCredential{ get; set;}
        public Schema Schema{ get; set;}
    }
}

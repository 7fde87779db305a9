/*
 * Contracts for the HTTP transport the services depend on. The client offers an async text GET, a
 * byte GET, and POST, PUT and DELETE calls that return the reply as text. ClientConfigure takes an
 * address, port, timeout, credential and scheme.
 */
using System;
using System.Net;
using System.Threading.Tasks;

namespace Sellevan.TwoNHardware.Common.Interfaces
{
    public interface IHttpClient : IDisposable
    {
        Task<String> GetAsync(Uri endpoint);

        byte[] GetBytes(Uri endpoint);

        String Post(Uri endpoint, String payload);

        String Put(Uri endpoint, String payload);

        String Put(Uri endpoint, byte[] data);

        String Delete(Uri endpoint, String payload);

        void ClientConfigure(IHttpClientConfiguration clientConfiguration);
    }

    public interface IHttpClientConfiguration
    {
        IPAddress Address { get; set; }

        ushort Port { get; set; }

        int Timeout { get; set; }

        NetworkCredential NetworkCredential { get; set; }

        Common.Enums.Schema Schema { get; set; }
    }
}

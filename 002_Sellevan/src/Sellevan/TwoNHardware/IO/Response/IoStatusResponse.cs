/*
 * Successful I/O status result returned by IoService.Status, exposing the port list it was given.
 * Success is fixed to true, since error replies produce a different type from
 * ResponseParser.ParseError.
 */
using Sellevan.TwoNHardware.Common.Interfaces;
using Sellevan.TwoNHardware.IO.Response.Entity;
using System.Collections.Generic;

namespace Sellevan.TwoNHardware.IO.Response
{
    public class IoStatusResponse : IResponse
    {
        // Readonly field for Ports
        private readonly IEnumerable<IoPortStatusEntity> ports;

        public IoStatusResponse(IEnumerable<IoPortStatusEntity> ports)
        {
            this.ports = ports;
        }

        public IEnumerable<IoPortStatusEntity> Ports => this.ports;

        // Public boolean property Success
        public bool Success => true;
    }
}

/*
 * Result body of the I/O status reply, holding the list of ports.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Sellevan.TwoNHardware.IO.Json
{
    internal class Result
    {
        public List<Port> Ports { get; set; }
    }
}

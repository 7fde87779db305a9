// Stand-in for a 2N access unit: starts the unit on the address given and turns the lines typed on
// standard input into what the unit would log.
using System;

namespace TwoNDevice
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string seed = args.Length > 0 ? args[0] : "seed.json";
            using (var device = new Device(seed, args.Length > 1 ? args[1] : "127.0.0.1"))
            {
                device.Said += line => Console.WriteLine("[2N] " + line);
                device.Start();
                Console.WriteLine("[2N] type: code PIN | card UID | door-open-too-long | unauthorized-open | quit");
                string line;
                while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
                {
                    device.Inject(line);
                }
            }
        }
    }
}

/*
 * Subscribe reply body; its Id is handed to LoggingSubscribeResponse.
 */
namespace Sellevan.TwoNHardware.Logging.Json.Subscribe
{
    internal class Result
    {
        public uint Id { get; set; }
    }
}

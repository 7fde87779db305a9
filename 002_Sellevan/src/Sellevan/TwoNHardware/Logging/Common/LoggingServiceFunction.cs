/*
 * Names the four logging operations, one per ILoggingService method.
 */
namespace Sellevan.TwoNHardware.Logging.Common
{
    public enum LoggingServiceFunction
    {
        Caps,
        Subscribe,
        Unsubscribe,
        Pull
    }
}

/*
 * Choices for which events a subscription includes; New is Subscribe's default.
 */
namespace Sellevan.TwoNHardware.Logging.Common
{
    public enum LoggingSubscribeParamInclude
    {
        New,
        All,
        Time
    }
}

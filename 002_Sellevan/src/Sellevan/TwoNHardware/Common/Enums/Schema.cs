/*
 * URL schemes a client configuration can select: plain HTTP or HTTPS.
 */
namespace Sellevan.TwoNHardware.Common.Enums
{
    public enum Schema
    {
        Http,
        Https
    }
}

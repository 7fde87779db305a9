/*
 * Minimal result contract for service calls: it exposes only whether the call succeeded.
 */
namespace Sellevan.TwoNHardware.Common.Interfaces
{
    public interface IResponse
    {
        bool Success { get; }
    }
}

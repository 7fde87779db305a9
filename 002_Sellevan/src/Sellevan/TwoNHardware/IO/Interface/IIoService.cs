/*
 * I/O port contract: Caps and Status take an optional port that is null by default, while Ctrl
 * requires a port, an action and response text.
 */
using Sellevan.TwoNHardware.Common.Interfaces;
using Sellevan.TwoNHardware.IO.Common;
using System.Threading.Tasks;

namespace Sellevan.TwoNHardware.IO.Interface
{
    public interface IIoService : IService
    {
        Task<IResponse> Caps(string port = null);
        Task<IResponse> Status(string port = null);
        Task<IResponse> Ctrl(string port, IoPortAction action, string response);
    }
}

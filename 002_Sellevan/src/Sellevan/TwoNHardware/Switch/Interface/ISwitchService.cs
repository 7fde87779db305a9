using Sellevan.TwoNHardware.Common.Interfaces;
using Sellevan.TwoNHardware.Switch.Common;
using System.Threading.Tasks;

namespace Sellevan.TwoNHardware.Switch.Interface
{
    /// <summary>
    /// Switch public service for HTTP API
    /// </summary>
    public interface ISwitchService : IService
    {
        /// <summary>
        /// Switch Capabilities
        /// </summary>
        /// <param name="switchId">Switch ID</param>
        Task<IResponse> Caps(int? switchId = null);

        /// <summary>
        /// Switch Status
        /// </summary>
        /// <param name="switchId">Switch ID</param>
        Task<IResponse> Status(int? switchId = null);

        /// <summary>
        /// Switch Control
        /// </summary>
        /// <param name="switchId">Switch ID</param>
        /// <param name="action"><see cref="SwitchAction"/></param>
        /// <param name="response">Response text for any notification from intercom</param>
        Task<IResponse> Ctrl(int switchId, SwitchAction action, string response = null);
    }
}

/*
 * Event-log contract: Subscribe takes an include mode, an optional event filter, a duration and a
 * time offset, while Unsubscribe and Pull take a uint id. Defaults are New, no filter, and zero
 * duration, offset and pull timeout.
 */
using Sellevan.TwoNHardware.Common.Interfaces;
using Sellevan.TwoNHardware.Logging.Common;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Sellevan.TwoNHardware.Logging.Interface
{
    public interface ILoggingService : IService
    {
        Task<IResponse> Caps();

        Task<IResponse> Subscribe(
            LoggingSubscribeParamInclude include = LoggingSubscribeParamInclude.New,
            IEnumerable<LoggingEventName> filter = null,
            uint duration = 0,
            int includeTimeOffset = 0);

        Task<IResponse> Unsubscribe(uint id);

        Task<IResponse> Pull(uint id, uint timeout = 0);
    }
}

/*
 * Public, mutable per-port status built by IoService.Status; State is true only when the device
 * reported that port's raw state as 1.
 */
using Newtonsoft.Json;

namespace Sellevan.TwoNHardware.IO.Response.Entity
{
    public class IoPortStatusEntity
    {
        // Backing field for Name
        private string nameValue;
        
        // Backing field for State
        private bool stateValue;

        public IoPortStatusEntity()
        {
        }

        public string Name
        {
            get => nameValue;
            set => nameValue = value;
        }

        public bool State
        {
            get => stateValue;
            set => stateValue = value;
        }
    }
}

using Newtonsoft.Json;

namespace Sellevan.TwoNHardware.Logging.Json
{
    public class UnsubscribeJson
    {
        // Backing field for Success property
        private bool success;

        /// <summary>
        /// Gets or sets a value indicating whether the operation was successful.
        /// </summary>
        public bool Success
        {
            get => success;
            set => success = value;
        }
    }
}

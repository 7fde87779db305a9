namespace Sellevan.TwoNHardware
{
    public class HardwareConfiguration
    {
        // Private backing field for IP
        private string ipValue;

        public HardwareConfiguration()
        {
        }

        public string Ip
        {
            get => ipValue;
            set => ipValue = value;
        }

        // Auto-property for Port
        public string Port { get; set; }

        // Auto-property for Username
        public string Username { get; set; }

        // Auto-property for Password
        public string Password { get; set; }
    }
}

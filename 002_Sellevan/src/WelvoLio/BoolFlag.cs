using Sellevan.TwoNHardware.Common.Interfaces;
using Newtonsoft.Json;

namespace WelvoLio
{
    internal sealed class BoolFlag
    {
        private bool _ver6V2;

        public BoolFlag()
        {
        }

        public bool GetValue()
        {
            return _ver6V2;
        }

        public void SetValue(bool ver6V2)
        {
            _ver6V2 = ver6V2;
        }
    }
}

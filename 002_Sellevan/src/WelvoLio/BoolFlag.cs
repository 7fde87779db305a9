/*
 * Wraps one mutable bool, which stays false until SetValue is called and is read back with
 * GetValue.
 */
using Sellevan.TwoNHardware.Common.Interfaces;
using Newtonsoft.Json;

namespace WelvoLio
{
    internal sealed class BoolFlag
    {
        private bool _value;

        public BoolFlag()
        {
        }

        public bool GetValue()
        {
            return _value;
        }

        public void SetValue(bool value)
        {
            _value = value;
        }
    }
}

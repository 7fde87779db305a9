/*
 * Port kinds, input or output; Unknown is the zero default value.
 */
namespace Sellevan.TwoNHardware.IO.Common
{
    public enum IoPortType
    {
        Unknown,
        Input,
        Output
    }
}

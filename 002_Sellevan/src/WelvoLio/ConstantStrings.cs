/*
 * Returns fixed strings through static methods. GetDefaultLabel gives
 * NonLocalizedStrings.NOT_AVAILABLE, and the other two both return string.Empty.
 */
namespace WelvoLio
{
    internal sealed class ConstantStrings
    {
        public ConstantStrings()
        {
        }

        public static string GetDefaultLabel()
        {
            return NonLocalizedStrings.NOT_AVAILABLE;
        }

        internal static string GetEmptyText()
        {
            return string.Empty;
        }

        internal static string GetEmptyValue()
        {
            return string.Empty;
        }
    }
}

/*
 * Builds query-string fragments from integers and a switch action. Each method starts from
 * NonLocalizedStrings.EMPTY and appends prefix-and-value pairs, taking the prefixes from
 * StringDecryptor.Decrypt or NonLocalizedStrings.
 */
using Sellevan.TwoNHardware.Switch.Common;

namespace WelvoLio
{
    internal sealed class IntQueryBuilder
    {
        public static string AppendOptionalInt(int? value)
        {
            var uri = NonLocalizedStrings.EMPTY;

            // A null value yields only the empty start string, so callers can concatenate the
            // result without checking it.
            if (value.HasValue)
            {
                uri = uri + StringDecryptor.Decrypt("KlqI0OqWbNA4") + value;
            }

            return uri;
        }

        /// <summary>
        /// Gives the same output as AppendOptionalInt, because it uses the same prefix string.
        /// </summary>
        internal static string AppendOptionalIntTag(int? value)
        {
            var uri = NonLocalizedStrings.EMPTY;

            if (value.HasValue)
            {
                uri = uri + StringDecryptor.Decrypt("KlqI0OqWbNA4") + value;
            }

            return uri;
        }

        internal static string BuildSwitchQuery(int switchId, SwitchAction action, string parameterString)
        {
            var uri = NonLocalizedStrings.EMPTY;
            uri = uri + StringDecryptor.Decrypt("OhaMzveBZ4U=") + switchId;
            // The enum member name is lower-cased before it is appended.
            uri = uri + NonLocalizedStrings.ACTION + action.ToString().ToLower();
            // Only null skips this step; an empty string still appends
            // NonLocalizedStrings.RESPONSE with nothing after it.
            if (parameterString != null)
            {
                uri = uri + NonLocalizedStrings.RESPONSE + parameterString;
            }

            return uri;
        }
    }
}

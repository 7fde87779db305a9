/*
 * Builds phone-call query fragments from unsigned values, text and a hangup reason. Each method
 * starts from NonLocalizedStrings.EMPTY and appends a prefix from StringDecryptor.Decrypt before
 * the value.
 */
using Sellevan.TwoNHardware.PhoneCall.Common;

namespace WelvoLio
{
    internal sealed class UintQueryBuilder
    {
        public static string AppendOptionalUint(uint? value)
        {
            var uri = NonLocalizedStrings.EMPTY;

            // A null value yields the empty start string, so the result can always be
            // concatenated.
            if (value.HasValue)
            {
                uri = uri + StringDecryptor.Decrypt("OgSYxOyXYcw4") + value;
            }

            return uri;
        }

        /// <summary>
        /// Has the same shape as AppendOptionalUint but a different prefix, the one AppendUint and
        /// AppendHangupReason also use.
        /// </summary>
        internal static string AppendOptionalUintTag(uint? value)
        {
            var uri = NonLocalizedStrings.EMPTY;

            if (value.HasValue)
            {
                uri = uri + StringDecryptor.Decrypt("Ohae1PCLYNY4") + value;
            }

            return uri;
        }

        /// <summary>
        /// value is appended without a check, so null leaves only the prefix.
        /// </summary>
        internal static string AppendText(string value)
        {
            return NonLocalizedStrings.EMPTY + StringDecryptor.Decrypt("OguOyuGHfYU=") + value;
        }

        internal static string AppendUint(uint value)
        {
            return NonLocalizedStrings.EMPTY + StringDecryptor.Decrypt("Ohae1PCLYNY4") + value;
        }

        internal static string AppendHangupReason(uint value, HangupReason reason)
        {
            // Appends the uint under the AppendUint prefix, then a second prefix and the
            // lower-cased reason name.
            return NonLocalizedStrings.EMPTY + StringDecryptor.Decrypt("Ohae1PCLYNY4") + value
                   + StringDecryptor.Decrypt("IxeexvCNYYU=") + reason.ToString().ToLower();
        }

        internal static string BuildEmptyQuery()
        {
            return NonLocalizedStrings.EMPTY;
        }
    }
}

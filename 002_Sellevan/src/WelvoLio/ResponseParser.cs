/*
 * Turns raw reply text into typed values: ParseEnum handles enum names, and ParseError turns error
 * JSON into an ErrorResponse.
 */
using System;
using Sellevan.TwoNHardware.Common.Error;
using Sellevan.TwoNHardware.Common.Interfaces;
using Newtonsoft.Json;

namespace WelvoLio
{
    internal sealed class ResponseParser
    {
        internal static TEnum ParseEnum<TEnum>(string value) where TEnum : struct
        {
            // The match ignores case. On failure TryParse sets result to default(TEnum), so an
            // unknown name returns the enum's zero value instead of throwing.
            Enum.TryParse(value, true, out TEnum result);
            return result;
        }

        internal static IResponse ParseError(string content)
        {
            var responded = JsonConvert.DeserializeObject<ApiResponse>(content);
            return new ErrorResponse(responded.Error.Code, responded.Error.Param, responded.Error.Description);
        }
    }
}

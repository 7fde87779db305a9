/*
 * Newtonsoft.Json converter that reads a count of milliseconds since the Unix epoch into a UTC
 * DateTime. It only reads and cannot write.
 */
using System;
using Newtonsoft.Json;

namespace WelvoLio
{
    internal sealed class UnixMillisDateTimeConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(DateTime);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
            JsonSerializer serializer)
        {
            long millis;
            // Accepts both a JSON integer, read as long, and a numeric string, parsed with
            // long.Parse. For example, "1000" gives one second after the epoch.
            if (reader.Value.GetType() != typeof(long))
            {
                millis = long.Parse((string)reader.Value);
            }
            else
            {
                millis = (long)reader.Value;
            }

            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(millis);
        }

        /// <summary>
        /// Writing is not supported, so serializing a DateTime through this converter throws.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}

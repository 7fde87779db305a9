/*
 * Newtonsoft converter between booleans and JSON numbers. It writes true as 1 and false as 0. On
 * read, it yields true only when the token's text equals a fixed string from
 * StringDecryptor.Decrypt.
 */
using WelvoLio;
using Newtonsoft.Json;
using System;

namespace Sellevan.TwoNHardware.Logging.Json
{
    internal class IntToBoolJsonConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(((bool)value) ? 1 : 0);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            return reader.Value.ToString() == StringDecryptor.Decrypt("NA==");
        }

        public override bool CanConvert(Type objectType)
        {
            // Matches plain bool only; typeof(bool?) is a different type and is not handled.
            return (objectType == typeof(bool));
        }
    }
}

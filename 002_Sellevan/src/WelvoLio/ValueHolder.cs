using Newtonsoft.Json;

namespace WelvoLio
{
    /// <summary>Directory request body carrying the users list.</summary>
    internal sealed class ValueHolder<T>
    {
        public ValueHolder(T value)
        {
            Value = value;
        }

        [JsonProperty("users")]
        public T Value { get; }
    }

    /// <summary>Directory query body: the field list and the iterator.</summary>
    internal sealed class PairHolder<TFirst, TSecond>
    {
        public PairHolder(TFirst first, TSecond second)
        {
            First = first;
            Second = second;
        }

        [JsonProperty("fields")]
        public TFirst First { get; }

        [JsonProperty("iterator")]
        public TSecond Second { get; }
    }

    /// <summary>Directory query iterator: users changed after this timestamp.</summary>
    internal sealed class TimestampHolder<T>
    {
        public TimestampHolder(T timestamp)
        {
            Timestamp = timestamp;
        }

        [JsonProperty("timestamp")]
        public T Timestamp { get; }
    }
}

namespace Sellevan.TwoNHardware.Logging.Json.Subscribe
{
    // Result.cs
    internal class Result
    {
        public uint Id { get; set; }
    }
}

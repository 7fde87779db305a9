/*
 * Newtonsoft.Json target for a directory reply with "success" and "result" keys. A missing key
 * leaves Success false or Result null.
 */
using Newtonsoft.Json;

namespace WelvoLio
{
    internal sealed class DirectoryResponse
    {
        private bool _success;

        private Sellevan.TwoNHardware.Directory.Json.Result _result;

        [JsonProperty("success")]
        public bool Success
        {
            get => _success;
            set => _success = value;
        }

        [JsonProperty("result")]
        public Sellevan.TwoNHardware.Directory.Json.Result Result
        {
            get => _result;
            set => _result = value;
        }
    }
}

/*
 * JSON models for the status replies to Create, Update and Delete. A result holds a series string
 * and users, and each user has a uuid, a nullable timestamp and a list of errors. Each error has a
 * code and an optional field.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Sellevan.TwoNHardware.Directory.Json
{

    public class Result
    {
        public Result() { }

        [JsonProperty("series")]
        public string Series { get; set; }

        [JsonProperty("users")]
        public List<UserResult> Users { get; set; }
    }

    public class UserResult
    {
        public UserResult() { }

        [JsonProperty("uuid")]
        public string Uuid { get; set; }

        [JsonProperty("timestamp")]
        public int? Timestamp { get; set; }

        /// <summary>
        /// DirectoryService treats a null or empty list as no errors for that user.
        /// </summary>
        [JsonProperty("errors")]
        public List<UserError> Errors { get; set; }
    }

    public class UserError
    {
        public UserError() { }

        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("field")]
        public string Field { get; set; }
    }

}

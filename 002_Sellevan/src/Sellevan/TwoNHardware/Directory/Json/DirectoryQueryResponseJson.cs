/*
 * Newtonsoft.Json models for the directory query reply that DirectoryService.Query reads. The
 * reply holds a success flag and a result with a series string and a user list. Each user carries
 * identity fields, a deleted flag, a timestamp and optional access data. JsonProperty maps each
 * property to its camelCase JSON name. Missing fields keep their defaults: false, 0 or null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Sellevan.TwoNHardware.Directory.Json
{
    public class DirectoryQueryResponseJson
    {
        public DirectoryQueryResponseJson()
        {
        }

        [JsonProperty("success")]
        public bool Success { get; set; }

        [JsonProperty("result")]
        public QueryResult Result { get; set; }
    }

    public class QueryResult
    {
        public QueryResult()
        {
        }

        [JsonProperty("series")]
        public string Series { get; set; }

        [JsonProperty("users")]
        public List<QueriedUserJson> Users { get; set; }
    }

    public class QueriedUserJson
    {
        public QueriedUserJson()
        {
        }

        [JsonProperty("uuid")]
        public string Uuid { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        /// <summary>
        /// Query skips users marked deleted but still uses their timestamps to advance paging.
        /// </summary>
        [JsonProperty("deleted")]
        public bool Deleted { get; set; }

        [JsonProperty("access")]
        public QueriedAccessJson Access { get; set; }

        /// <summary>
        /// Query compares this value across a page to find the timestamp for its next request. A
        /// missing value reads as 0.
        /// </summary>
        [JsonProperty("timestamp")]
        public long Timestamp { get; set; }
    }

    public class QueriedAccessJson
    {
        public QueriedAccessJson()
        {
        }

        [JsonProperty("pin")]
        public string Pin { get; set; }

        /// <summary>
        /// Kept as a string, and DirectoryService.ParseTimestamp turns non-numeric values into
        /// null.
        /// </summary>
        [JsonProperty("validFrom")]
        public string ValidFrom { get; set; }

        [JsonProperty("validTo")]
        public string ValidTo { get; set; }

        [JsonProperty("accessPoints")]
        public List<AccessPoint> AccessPoints { get; set; }
    }
}

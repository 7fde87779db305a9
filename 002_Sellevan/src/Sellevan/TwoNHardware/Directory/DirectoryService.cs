/*
 * Sends user directory changes and queries as JSON through the injected IHttpClient. Create,
 * Update and Delete each wrap their payload in a ValueHolder and PUT it. They deserialize the
 * reply into a DirectoryResponse and turn per-user errors into messages inside a
 * DirectoryStatusResponse, or hand the raw reply to ResponseParser.ParseError when it is not a
 * successful result. Query POSTs page after page, feeding back the largest user timestamp seen,
 * and collects non-deleted users into a DirectoryQueryResponse. Every method logs an exception
 * through ILog and rethrows it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sellevan.TwoNHardware.Common.Interfaces;
using Sellevan.TwoNHardware.Directory.Interface;
using Sellevan.TwoNHardware.Directory.Json;
using Sellevan.TwoNHardware.Directory.Response;
using Sellevan.Logging.Abstractions;
using Newtonsoft.Json;
using WelvoLio;

namespace Sellevan.TwoNHardware.Directory
{
    public class DirectoryService : IDirectoryService, IService
    {
        /// <summary>
        /// Used for exception logging in all four methods and for per-user error lines in Update
        /// and Delete.
        /// </summary>
        private readonly ILog _log;

        public DirectoryService(IHttpClient httpClient, ILog log)
        {
            _log = log;
            HttpClient = httpClient;
        }

        /// <summary>
        /// Replacing the client after construction affects every later call. A null client makes
        /// each call throw inside its try block, and that exception is logged and rethrown.
        /// </summary>
        public IHttpClient HttpClient { get; set; }

        /// <summary>
        /// The force flag only picks which of two suffixes is appended to the relative path. A null
        /// entries sequence throws from Select, and the catch logs and rethrows that exception.
        /// </summary>
        public IResponse Create(IEnumerable<UserDirectoryEntry> entries, bool force = false)
        {
            try
            {
                // The URI is relative, so the HttpClient must combine it with its own base
                // address.
                var address = new Uri(StringDecryptor.Decrypt("") + (force ? StringDecryptor.Decrypt("NA==") : StringDecryptor.Decrypt("NQ==")), UriKind.Relative);
                // Each entry is converted with ToJsonObject and the whole list goes into one
                // ValueHolder. An empty sequence therefore sends an empty list.
                var request = JsonConvert.SerializeObject(new ValueHolder<List<object>>(entries.Select<UserDirectoryEntry, object>(entry => entry.ToJsonObject()).ToList()));
                var response = HttpClient.Put(address, request);

                // Deserialization can yield null for an empty reply, and the check below then
                // routes that case to ParseError.
                var json = JsonConvert.DeserializeObject<DirectoryResponse>(response);

                // Only a reply with Success true and a non-null Result is treated as a status. Any
                // other reply falls through to ParseError.
                if (json != null && json.Success && json.Result != null)
                {
                    var errors = new List<string>();

                    // Each error on each user becomes one message. For example, two users with one
                    // and two errors produce three messages.
                    foreach (var user in json.Result.Users)
                        if (user.Errors != null && user.Errors.Count > 0)
                        {
                            foreach(var error in user.Errors)
                            {
                                // The field part is appended only when Field is non-empty, so
                                // errors that carry no field give a shorter message.
                                var errMsg = StringDecryptor.Decrypt("UBae1aM=") + user.Uuid + StringDecryptor.Decrypt("P0U=") +  error.Code + (string.IsNullOrEmpty(error.Field) ? "" : StringDecryptor.Decrypt("JU29zuaOa4Il") + error.Field + StringDecryptor.Decrypt("LA=="));
                                errors.Add(errMsg);
                            }
                        }

                    // Per-user errors still come back as a DirectoryStatusResponse whose Success
                    // is true. Callers must check HasErrors to tell a clean result from one with
                    // errors.
                    if (errors.Count > 0)
                    {

                        // Create writes its error report to the console, unlike Update and Delete,
                        // which write to _log.
                        Console.WriteLine(StringDecryptor.Decrypt(""));
                        errors.ForEach(Console.WriteLine);

                        return new DirectoryStatusResponse(json.Result, errors);
                    }
                    else
                    {
                        return new DirectoryStatusResponse(json.Result);
                    }
                }

                // Reached when the reply could not be parsed, reported failure, or had no result.
                return ResponseParser.ParseError(response);

            }
            catch (Exception err)
            {
                // A bare throw rethrows after logging and keeps the original stack trace.
                _log.Exception(err, StringDecryptor.Decrypt("RheexveH"));
                throw;
            }
        }

        public IResponse Update(UserDirectoryEntry entry, bool force = false)
        {
            try
            {
                var address = new Uri(StringDecryptor.Decrypt(""), UriKind.Relative);
                // The single entry is wrapped in a one-element array, giving the same request
                // shape as Create's list.
                var request = JsonConvert.SerializeObject(new ValueHolder<object[]>(new object[] { entry.ToJsonObject()}));
                var response = HttpClient.Put(address, request);

                var json = JsonConvert.DeserializeObject<DirectoryResponse>(response);

                if (json != null && json.Success && json.Result != null)
                {
                    var errors = new List<string>();

                    foreach (var user in json.Result.Users)
                        if (user.Errors != null && user.Errors.Count > 0)
                        {
                            foreach(var error in user.Errors)
                            {
                                var errMsg = StringDecryptor.Decrypt("UBae1aM=") + user.Uuid + StringDecryptor.Decrypt("P0U=") +  error.Code + (string.IsNullOrEmpty(error.Field) ? "" : StringDecryptor.Decrypt("JU29zuaOa4Il") + error.Field + StringDecryptor.Decrypt("LA=="));
                                errors.Add(errMsg);
                            }
                        }

                    if (errors.Count > 0)
                    {

                        // Errors are logged at Error level, first a header line and then one line
                        // per message.
                        _log.Event(LogEventLevel.Error, StringDecryptor.Decrypt(""));
                        foreach (var err in errors)
                        {
                            _log.Event(LogEventLevel.Error, err);
                        }

                        return new DirectoryStatusResponse(json.Result, errors);
                    }
                    else
                    {
                        return new DirectoryStatusResponse(json.Result);
                    }
                }

                return ResponseParser.ParseError(response);
            }
            catch (Exception error)
            {
                _log.Exception(error, StringDecryptor.Decrypt("UBWfxveH"));
                throw;
            }
        }

        public IResponse Delete(UserDirectoryEntry entry, bool force = false)
        {
            try
            {
                var address = new Uri(StringDecryptor.Decrypt(""), UriKind.Relative);

                // A null, empty or whitespace Uuid throws ArgumentException before any request is
                // sent. The catch block logs it and rethrows it.
                if(string.IsNullOrWhiteSpace(entry.Uuid))
                {
                    throw new ArgumentException(StringDecryptor.Decrypt(""), StringDecryptor.Decrypt("YAuP1fo="));
                }

                // Only the entry's Uuid is sent, as the single value of a one-element dictionary
                // array.
                var request = JsonConvert.SerializeObject(new ValueHolder<Dictionary<string, object>[]>(new[] { new Dictionary<string, object> { { StringDecryptor.Decrypt(""), entry.Uuid } } }));

                var response = HttpClient.Put(address, request);

                var json = JsonConvert.DeserializeObject<DirectoryResponse>(response);

                if (json != null && json.Success && json.Result != null)
                {
                    var errors = new List<string>();

                    foreach (var user in json.Result.Users)
                        if (user.Errors != null && user.Errors.Count > 0)
                        {
                            foreach(var error in user.Errors)
                            {
                                var errMsg = StringDecryptor.Decrypt("UBae1aM=") + user.Uuid + StringDecryptor.Decrypt("P0U=") +  error.Code + (string.IsNullOrEmpty(error.Field) ? "" : StringDecryptor.Decrypt("JU29zuaOa4Il") + error.Field + StringDecryptor.Decrypt("LA=="));
                                errors.Add(errMsg);
                            }
                        }

                    if (errors.Count > 0)
                    {

                        _log.Event(LogEventLevel.Error, StringDecryptor.Decrypt(""));
                        foreach (var err in errors)
                        {
                            _log.Event(LogEventLevel.Error, err);
                        }

                        return new DirectoryStatusResponse(json.Result, errors);
                    }
                    else
                    {
                        return new DirectoryStatusResponse(json.Result);
                    }
                }

                return ResponseParser.ParseError(response);
            }
            catch (Exception err)
            {
                _log.Exception(err, StringDecryptor.Decrypt("QQCXwveH"));
                throw;
            }
        }


        public IResponse Query()
        {
            try
            {
                var address = new Uri(StringDecryptor.Decrypt(""), UriKind.Relative);

                var users = new List<UserDirectoryEntry>();
                // Holds the series from the most recent successful page and is returned alongside
                // the users.
                string series = null;
                // The first request sends 0. After that, this holds the largest user timestamp
                // seen so far, so each request continues past the previous page.
                long lastTimestamp = 0;

                // Limit the number of requests
                for (var req = 0; req < 1000; req++)
                {
                    // Each request pairs the same fixed string array with the current timestamp.
                    // The loop around it is capped at 1000 requests, so a server that keeps
                    // returning newer users cannot keep it running forever.
                    var request = new PairHolder<string[], TimestampHolder<long>>(
                        new[]
                        {
                            StringDecryptor.Decrypt(""),
                            StringDecryptor.Decrypt("YAiazu8="),
                            StringDecryptor.Decrypt("ZAaYwvCRIchsCw=="),
                            StringDecryptor.Decrypt(""),
                            StringDecryptor.Decrypt("ZAaYwvCRIc5kCZLD140="),
                            StringDecryptor.Decrypt("")
                        },
                        new TimestampHolder<long>(lastTimestamp)
                    );

                    var response = HttpClient.Post(address, JsonConvert.SerializeObject(request));
                    var json = JsonConvert.DeserializeObject<DirectoryQueryResponseJson>(response);

                    // If the first page fails, the parsed error is returned. If a later page
                    // fails, the users gathered so far are returned as a successful
                    // DirectoryQueryResponse, so callers cannot tell the result is partial.
                    if (json == null || !json.Success || json.Result == null)
                    {
                        return users.Count <= 0 ? ResponseParser.ParseError(response) : new DirectoryQueryResponse(users, series);
                    }

                    // The series is overwritten on every good page, so the last page's value wins.
                    series = json.Result.Series;

                    // A missing or empty user list ends paging normally.
                    if (json.Result.Users == null || json.Result.Users.Count == 0)
                    {
                        break;
                    }

                    // Deleted users also count toward the maximum, so paging moves past them even
                    // though they are not returned.
                    var maxTimestamp = lastTimestamp;

                    foreach (var user in json.Result.Users)
                    {
                        if (!user.Deleted)
                        {
                            users.Add(ConvertToUserDirectoryEntry(user));
                        }

                        if (user.Timestamp > maxTimestamp)
                        {
                            maxTimestamp = user.Timestamp;
                        }
                    }

                    // If no user was newer than lastTimestamp, the next request would repeat this
                    // page, so paging stops. For example, with lastTimestamp 500 and a page of
                    // timestamps 480 and 500, the maximum stays 500 and the loop breaks.
                    if (maxTimestamp == lastTimestamp)
                    {
                        break;
                    }

                    // For example, a page with timestamps 100, 250 and 180 makes the next request
                    // send 250.
                    lastTimestamp = maxTimestamp;
                }

                // Reached after an empty page, a page with no newer timestamp, or 1000 requests.
                return new DirectoryQueryResponse(users, series);
            }
            catch (Exception err)
            {
                _log.Exception(err, StringDecryptor.Decrypt("VBCe1fo="));
                throw;
            }
        }

        /// <summary>
        /// Copies Uuid, Name and Email. Access is built only when the queried user has one;
        /// otherwise it is left unset.
        /// </summary>
        private static UserDirectoryEntry ConvertToUserDirectoryEntry(QueriedUserJson json)
        {
            var entry = new UserDirectoryEntry
            {
                Uuid = json.Uuid,
                Name = json.Name,
                Email = json.Email
            };

            if (json.Access != null)
            {
                // The ValidFrom and ValidTo strings become nullable longs through ParseTimestamp.
                entry.Access = new Access
                {
                    Pin = json.Access.Pin,
                    ValidFrom = ParseTimestamp(json.Access.ValidFrom),
                    ValidTo = ParseTimestamp(json.Access.ValidTo),
                    AccessPoints = json.Access.AccessPoints
                };
            }

            return entry;
        }

        /// <summary>
        /// Returns null for null, empty, non-numeric or out-of-range input. For example,
        /// "1700000000" gives 1700000000 and "abc" gives null.
        /// </summary>
        private static long? ParseTimestamp(string value)
        {
            if (!long.TryParse(value, out var result))
            {
                return null;
            }

            return result;
        }
    }
}

// Stand-in for a 2N access unit (the device itself is not on this machine). It answers the HTTP API
// the driver, the 2N library and the troubleshooter use, over HTTPS with a self-signed certificate
// and HTTP Basic authentication, and keeps its users, switches, log and calls from what it is sent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TwoNDevice
{
    public sealed class Device : IDisposable
    {
        // Small, so that a directory query takes several pages.
        private const int PageSize = 2;

        private readonly object _lock = new object();
        private readonly JObject _seed;
        private readonly List<JObject> _users;
        private readonly List<JObject> _switches;
        private readonly List<JObject> _ports;
        private readonly Dictionary<uint, Subscription> _subscriptions = new Dictionary<uint, Subscription>();
        private readonly List<uint> _sessions = new List<uint>();
        private readonly string _series = Guid.NewGuid().ToString("N").Substring(0, 10);
        private readonly DateTime _started = DateTime.UtcNow;
        private WebApplication _app;
        private long _timestamp;
        private uint _nextEventId = 1, _nextSubscriptionId = 1, _nextSessionId = 1;
        private int _pulls;

        public Device(string seedFile, string address = "127.0.0.1")
        {
            _seed = JObject.Parse(File.ReadAllText(seedFile));
            _users = _seed["users"].Children<JObject>().ToList();
            _switches = _seed["switches"].Children<JObject>().ToList();
            _ports = _seed["ports"].Children<JObject>().ToList();
            _timestamp = _users.Select(u => (long?)u["timestamp"] ?? 0).DefaultIfEmpty(0).Max();
            Address = address;
        }

        public string Address { get; }

        /// <summary>Printed lines of what the unit did.</summary>
        public event Action<string> Said;

        public IReadOnlyList<JObject> Users { get { lock (_lock) return _users.Where(u => u.Value<bool?>("deleted") != true).Select(u => (JObject)u.DeepClone()).ToList(); } }

        public int Subscriptions { get { lock (_lock) return _subscriptions.Count; } }

        /// <summary>Log pulls answered so far.</summary>
        public int Pulls { get { lock (_lock) return _pulls; } }

        public IReadOnlyList<uint> Sessions { get { lock (_lock) return _sessions.ToList(); } }

        public bool SwitchActive(int number) { lock (_lock) return Switch(number).Value<bool>("active"); }

        public void Start()
        {
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Parse(Address), 443, l => l.UseHttps(Certificate())));
            _app = builder.Build();
            _app.Run(Handle);
            _app.StartAsync().GetAwaiter().GetResult();
            Say("listening on https://" + Address + ":443/api/");
        }

        public void Dispose()
        {
            _app?.StopAsync().GetAwaiter().GetResult();
            _app?.DisposeAsync().AsTask().GetAwaiter().GetResult();
        }

        /// <summary>
        /// A line typed at the unit: "code PIN", "card UID", "door-open-too-long" or "unauthorized-open".
        /// A code or card of an enrolled, currently valid user is valid and opens switch 1.
        /// </summary>
        public void Inject(string line)
        {
            string[] words = (line ?? "").Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return;
            lock (_lock)
            {
                bool valid;
                switch (words[0])
                {
                    case "code" when words.Length == 2:
                        valid = _users.Any(u => IsValidNow(u) && (string)u["access"]?["pin"] == words[1]);
                        Log("CodeEntered", new JObject { ["code"] = words[1], ["valid"] = valid });
                        break;
                    case "card" when words.Length == 2:
                        valid = _users.Any(u => IsValidNow(u) && (u["access"]?["card"] as JArray)?.Any(c => string.Equals((string)c, words[1], StringComparison.OrdinalIgnoreCase)) == true);
                        Log("CardEntered", new JObject { ["direction"] = "in", ["reader"] = "internal", ["uid"] = words[1], ["valid"] = valid });
                        break;
                    case "door-open-too-long":
                        Log("DoorOpenTooLong", new JObject { ["state"] = "in" });
                        return;
                    case "unauthorized-open":
                        Log("UnauthorizedDoorOpen", new JObject { ["state"] = "in" });
                        return;
                    default:
                        Say("unknown input: " + line);
                        return;
                }
                Say(words[0] + " " + words[1] + (valid ? " accepted" : " refused"));
                if (valid) SetSwitch(1, true);
            }
        }

        private async Task Handle(HttpContext context)
        {
            HttpRequest request = context.Request;
            string path = request.Path.Value ?? "";
            string body = await new StreamReader(request.Body).ReadToEndAsync();
            JObject answer;
            if (path == "/api/system/info")
            {
                // Answered before authentication, as the unit does.
                answer = Ok(new JObject { ["variant"] = _seed["variant"], ["swVersion"] = _seed["swVersion"], ["deviceName"] = "2N" });
            }
            else if (!Authorised(request))
            {
                context.Response.StatusCode = 401;
                context.Response.Headers["WWW-Authenticate"] = "Basic realm=\"2N\"";
                return;
            }
            else
            {
                lock (_lock) answer = Answer(request.Method, path, request.Query, body);
            }
            context.Response.ContentType = "application/json";
            await context.Response.WriteAsync(answer.ToString(Formatting.None));
        }

        private JObject Answer(string method, string path, IQueryCollection query, string body)
        {
            switch (path)
            {
                case "/api/system/caps":
                    return Ok(new JObject { ["options"] = _seed["options"] });
                case "/api/switch/caps":
                    return Ok(new JObject { ["switches"] = new JArray(_switches.Select(s => new JObject { ["switch"] = s["switch"], ["enabled"] = s["enabled"], ["mode"] = s["mode"], ["switchOnDuration"] = s["switchOnDuration"] })) });
                case "/api/log/caps":
                    return Ok(new JObject { ["events"] = new JArray("CodeEntered", "CardEntered", "SwitchStateChanged", "DoorOpenTooLong", "UnauthorizedDoorOpen") });
            }
            // The rest is told apart by its method, parameters and body, wherever it arrives.
            if (method == "PUT") return ChangeDirectory(JObject.Parse(body));
            if (method == "POST") return QueryDirectory(string.IsNullOrEmpty(body) ? new JObject() : JObject.Parse(body));
            // The real unit's log subscribe uses include to choose whether earlier events are
            // delivered, and duration to let an idle subscription expire. This stub ignores both,
            // so only events logged after subscribing are queued and no subscription ever expires.
            if (query.ContainsKey("include")) return Subscribe(query["filter"]);
            // The real unit's log pull takes a timeout and holds the request until an event
            // arrives or the time runs out. This stub ignores the timeout and answers at once,
            // often with an empty list.
            if (query.ContainsKey("id")) return Pull(uint.Parse(query["id"]));
            if (query.ContainsKey("action")) return ControlSwitch(int.Parse(query["switch"]), query["action"]);
            if (query.ContainsKey("session")) return Hangup(uint.Parse(query["session"]));
            if (query.ContainsKey("number")) return Dial(query["number"]);
            // The real unit reports switches, I/O ports and calls from separate status endpoints.
            // Here any request without another recognised parameter gets all three together, with
            // the switches filtered by the switch parameter when it is present.
            return Status(query.ContainsKey("switch") ? int.Parse(query["switch"]) : (int?)null);
        }

        private JObject Status(int? number)
        {
            return Ok(new JObject
            {
                ["switches"] = new JArray(_switches.Where(s => number == null || (int)s["switch"] == number).Select(s => new JObject { ["switch"] = s["switch"], ["active"] = s["active"] })),
                ["ports"] = new JArray(_ports.Select(p => p.DeepClone())),
                ["sessions"] = new JArray(_sessions.Select(id => new JObject { ["session"] = id, ["direction"] = "outgoing", ["state"] = "connecting" }))
            });
        }

        private JObject ControlSwitch(int number, string action)
        {
            JObject s = Switch(number);
            if (s == null || s.Value<bool>("enabled") != true) return Error(14, "switch", "switch not enabled");
            SetSwitch(number, action != "off");
            return new JObject { ["success"] = true };
        }

        private void SetSwitch(int number, bool active)
        {
            JObject s = Switch(number);
            if (s.Value<bool>("active") == active) return;
            s["active"] = active;
            Say("switch " + number + (active ? " on" : " off"));
            Log("SwitchStateChanged", new JObject { ["switch"] = number, ["state"] = active });
            long duration = s.Value<long?>("switchOnDuration") ?? 0;
            if (active && (string)s["mode"] == "monostable" && duration > 0)
            {
                Task.Delay(TimeSpan.FromSeconds(duration)).ContinueWith(_ => { lock (_lock) SetSwitch(number, false); });
            }
        }

        private JObject Subscribe(string filter)
        {
            var subscription = new Subscription(string.IsNullOrEmpty(filter) ? null : filter.Split(','));
            uint id = _nextSubscriptionId++;
            _subscriptions[id] = subscription;
            Say("log subscription " + id + (filter == null ? "" : " for " + filter));
            return Ok(new JObject { ["id"] = id });
        }

        private JObject Pull(uint id)
        {
            _pulls++;
            if (!_subscriptions.TryGetValue(id, out Subscription subscription)) return Error(12, "id", "invalid parameter value");
            var events = new JArray(subscription.Queue);
            subscription.Queue.Clear();
            return Ok(new JObject { ["events"] = events });
        }

        private void Log(string name, JObject parameters)
        {
            var entry = new JObject
            {
                ["id"] = _nextEventId++,
                ["tzShift"] = 0,
                ["utcTime"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                ["upTime"] = (long)(DateTime.UtcNow - _started).TotalSeconds,
                ["event"] = name,
                ["params"] = parameters
            };
            foreach (Subscription subscription in _subscriptions.Values.Where(s => s.Filter == null || s.Filter.Contains(name)))
            {
                subscription.Queue.Add(entry.DeepClone());
            }
        }

        private JObject Dial(string number)
        {
            uint session = _nextSessionId++;
            _sessions.Add(session);
            Say("calling " + number + ", session " + session);
            return Ok(new JObject { ["session"] = session });
        }

        private JObject Hangup(uint session)
        {
            if (!_sessions.Remove(session)) return Error(12, "session", "invalid parameter value");
            Say("session " + session + " hung up");
            return new JObject { ["success"] = true };
        }

        /// <summary>
        /// Creates, updates or deletes each user of the body's list. An entry naming an existing
        /// user's uuid changes that user, or deletes it when the uuid is all it holds; any other
        /// entry is a new user.
        /// </summary>
        private JObject ChangeDirectory(JObject body)
        {
            var results = new JArray();
            foreach (JObject entry in body["users"].Children<JObject>())
            {
                JProperty uuidProperty = entry.Properties().FirstOrDefault(p => p.Value.Type == JTokenType.String && FindUser((string)p.Value) != null);
                JProperty accessProperty = entry.Properties().FirstOrDefault(p => p.Value.Type == JTokenType.Object);
                string pin = (string)accessProperty?.Value["pin"];
                if (pin != null && !(pin.Length >= 2 && pin.Length <= 15 && pin.All(char.IsDigit)))
                {
                    results.Add(new JObject { ["uuid"] = (string)uuidProperty?.Value ?? "", ["errors"] = new JArray(new JObject { ["code"] = "invalidValue", ["field"] = "access.pin" }) });
                    continue;
                }
                JObject user = uuidProperty == null ? NewUser() : FindUser((string)uuidProperty.Value);
                if (uuidProperty != null && entry.Count == 1)
                {
                    user["deleted"] = true;
                    Say("user " + user["uuid"] + " deleted");
                }
                else
                {
                    foreach (JProperty property in entry.Properties().Where(p => p != uuidProperty && p != accessProperty))
                    {
                        user[property.Name] = property.Value.DeepClone();
                    }
                    if (accessProperty != null)
                    {
                        if (!(user["access"] is JObject access)) user["access"] = access = new JObject();
                        access.Merge(accessProperty.Value, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
                    }
                    Say("user " + user["uuid"] + (uuidProperty == null ? " created" : " updated"));
                }
                user["timestamp"] = ++_timestamp;
                results.Add(new JObject { ["uuid"] = user["uuid"], ["timestamp"] = user["timestamp"] });
            }
            return Ok(new JObject { ["series"] = _series, ["users"] = results });
        }

        private JObject NewUser()
        {
            var user = new JObject { ["uuid"] = Guid.NewGuid().ToString() };
            _users.Add(user);
            return user;
        }

        /// <summary>The users changed after the iterator's timestamp, deleted ones included, one page at a time.</summary>
        private JObject QueryDirectory(JObject body)
        {
            long after = body["iterator"]?.Value<long?>("timestamp") ?? 0;
            var page = _users.Where(u => (long)u["timestamp"] > after).OrderBy(u => (long)u["timestamp"]).Take(PageSize);
            return Ok(new JObject { ["series"] = _series, ["users"] = new JArray(page.Select(u => u.DeepClone())) });
        }

        private JObject FindUser(string uuid)
        {
            return _users.FirstOrDefault(u => (string)u["uuid"] == uuid && u.Value<bool?>("deleted") != true);
        }

        private static bool IsValidNow(JObject user)
        {
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            long from = user["access"]?.Value<long?>("validFrom") ?? 0;
            long to = user["access"]?.Value<long?>("validTo") ?? 0;
            return user.Value<bool?>("deleted") != true && (from <= 0 || from <= now) && (to <= 0 || to >= now);
        }

        private JObject Switch(int number)
        {
            return _switches.FirstOrDefault(s => (int)s["switch"] == number);
        }

        /// <summary>
        /// Only Basic authentication is accepted, as an exact header match. The real unit can also
        /// be set to use Digest.
        /// </summary>
        private bool Authorised(HttpRequest request)
        {
            string expected = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(_seed["username"] + ":" + _seed["password"]));
            return request.Headers.Authorization.ToString() == expected;
        }

        /// <summary>
        /// A new key and self-signed certificate are made on each Start, so the certificate changes
        /// between runs. A real unit keeps the certificate installed on it.
        /// </summary>
        private X509Certificate2 Certificate()
        {
            using (RSA key = RSA.Create(2048))
            {
                var certificateRequest = new CertificateRequest("CN=" + Address, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                using (X509Certificate2 certificate = certificateRequest.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1)))
                {
                    return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
                }
            }
        }

        private static JObject Ok(JObject result) => new JObject { ["success"] = true, ["result"] = result };

        private static JObject Error(int code, string param, string description)
            => new JObject { ["success"] = false, ["error"] = new JObject { ["code"] = code, ["param"] = param, ["description"] = description } };

        private void Say(string message) => Said?.Invoke(message);

        private sealed class Subscription
        {
            public Subscription(string[] filter) { Filter = filter; }

            public string[] Filter { get; }

            public List<JToken> Queue { get; } = new List<JToken>();
        }
    }
}

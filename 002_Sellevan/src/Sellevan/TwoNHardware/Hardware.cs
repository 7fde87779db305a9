// ReSharper disable BadDocCommentTagType
// ReSharper disable LoopVariableIsNeverChangedInsideLoop
// ReSharper disable BadDocComment
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Sellevan.Logging.Abstractions;
using Sellevan.TwoNHardware.Common.Enums;
using Sellevan.TwoNHardware.Common.Error;
using Sellevan.TwoNHardware.Common.Implementation;
using Sellevan.TwoNHardware.Common.Interfaces;
using Sellevan.TwoNHardware.Directory;
using Sellevan.TwoNHardware.Directory.Interface;
using Sellevan.TwoNHardware.Directory.Response;
using Sellevan.TwoNHardware.IO;
using Sellevan.TwoNHardware.IO.Common;
using Sellevan.TwoNHardware.IO.Interface;
using Sellevan.TwoNHardware.IO.Response;
using Sellevan.TwoNHardware.IO.Response.Entity;
using Sellevan.TwoNHardware.Logging;
using Sellevan.TwoNHardware.Logging.Common;
using Sellevan.TwoNHardware.Logging.Interface;
using Sellevan.TwoNHardware.Logging.Response;
using Sellevan.TwoNHardware.Logging.Response.Entity;
using Sellevan.TwoNHardware.PhoneCall;
using Sellevan.TwoNHardware.PhoneCall.Common;
using Sellevan.TwoNHardware.Switch;
using Sellevan.TwoNHardware.Switch.Common;
using Sellevan.TwoNHardware.Switch.Interface;
using Sellevan.TwoNHardware.Switch.Response;
using WelvoLio;
using Timer = System.Timers.Timer;

namespace Sellevan.TwoNHardware
{
    /// <summary>
    /// Wraps one intercom-style device reached over HTTP, sharing one HTTP client across switch,
    /// directory, I/O, logging and phone-call services. A 5-second timer polls the I/O status to
    /// derive IsConnected and SensorStatus. An optional background loop pulls device log events and
    /// raises them as MonitorUpdate.
    /// </summary>
    public class Hardware : IDisposable
    {
        private readonly ISwitchService _switchService;
        private readonly IDirectoryService _directoryService;
        private readonly IIoService _ioService;
        private readonly ILoggingService _loggingService;
        private readonly PhoneCallService _phoneCallService;
        private readonly IHttpClient _httpClient;
        /// <summary>
        /// Guards _connectionCounter, which the poll's reset and increment steps both write from
        /// thread-pool threads.
        /// </summary>
        private readonly object _lockObject = new object();
        private bool _connectionValue;
        private bool _sensorValue;
        /// <summary>
        /// Runs every 5 seconds from construction until Dispose. Its ticks call
        /// ConnectionLostMonitor on a thread-pool thread, so every event raised from there arrives
        /// off the caller's thread.
        /// </summary>
        private Timer _connectionLostTimer;
        /// <summary>
        /// Event-name filter passed to SubscribeLog by the monitoring loop. The log-only
        /// constructor leaves it null.
        /// </summary>
        private IEnumerable<LoggingEventName> _monitorRequired;
        /// <summary>
        /// Valid only while _logSubscribed is true. Both are reset together whenever a subscribe or
        /// pull fails, so the next loop cycle subscribes again.
        /// </summary>
        private uint _subscriptionId;
        private bool _logSubscribed;
        private CancellationTokenSource _monitorToken;
        /// <summary>
        /// Set by BeginMonitoring and cleared only by the cancellation callback
        /// MonitoringCancelled. It stops a second non-forced start from creating a parallel fetch
        /// loop.
        /// </summary>
        private bool _monitorRunning;
        private readonly ILog _log;
        /// <summary>
        /// Counts polls since the monitored I/O port was last seen. A successful poll leaves it at
        /// 1, not 0, because the finally block increments after the reset.
        /// </summary>
        private int _connectionCounter;
        /// <summary>
        /// Fixed at construction by the first constructor. Initialise and SetHardwareConfiguration
        /// reuse these two values, so later reconfiguration cannot change schema, and changes port
        /// only when a new one parses.
        /// </summary>
        private readonly Schema _schema;
        private readonly ushort _port;

        /// <summary>
        /// Raised only when IsConnected changes value, from the timer thread.
        /// </summary>
        public event EventHandler<ConnectionEventArgs> ConnectedEvent;

        public event EventHandler<LCBoolEventArgs> SensorEvent;

        /// <summary>
        /// Raised once per log event pulled, with the event id as text and its parameters as data.
        /// </summary>
        public event EventHandler<TwoNMonitorEventArgs> MonitorUpdate;

        /// <summary>
        /// Configures the client from the given settings and starts both the connection timer and,
        /// forced, the log monitoring loop. Network traffic therefore begins before the constructor
        /// returns. IPAddress.Parse throws on a malformed Ip.
        /// </summary>
        public Hardware(HardwareConfiguration configuration, IEnumerable<LoggingEventName> monitorRequired, ILog log, bool useHttps = false)
        {
            _log = log;
            _connectionLostTimer = new Timer
            {
                Interval = 5000.0
            };
            _connectionLostTimer.Elapsed += ConnectionLostMonitor;
            _connectionLostTimer.Start();
            _schema = useHttps ? Schema.Https : Schema.Http;
            HttpClientConfiguration clientConfiguration = new HttpClientConfiguration
            {
                Address = IPAddress.Parse(configuration.Ip),
                Schema = _schema,
                Timeout = 15,
                NetworkCredential = new NetworkCredential(configuration.Username, configuration.Password)
            };
            // If Port is missing or does not parse as 0–65535, the client keeps its own default
            // port and _port stays 0.
            if (ushort.TryParse(configuration.Port, out ushort port))
                clientConfiguration.Port = _port = port;
            _httpClient = new Common.Implementation.HttpClient(clientConfiguration);
            _switchService = new SwitchService(_httpClient, log);
            _directoryService = new DirectoryService(_httpClient, log);
            _ioService = new IoService(_httpClient, log);
            _loggingService = new LoggingService(_httpClient, log);
            _phoneCallService = new PhoneCallService(_httpClient, log);
            _monitorRequired = monitorRequired;
            // force is true so the loop starts even though _monitorRunning is still false; the
            // flag does not block a first start anyway.
            BeginMonitoring(force: true);
        }

        /// <summary>
        /// Creates the services against a fixed address with empty credentials. It does not start
        /// monitoring and does not set _schema, _port or _monitorRequired. Init is expected to
        /// point the client at a real device afterwards.
        /// </summary>
        public Hardware(ILog log)
        {
            _log = log;
            _connectionLostTimer = new Timer
            {
                Interval = 5000.0
            };
            _connectionLostTimer.Elapsed += ConnectionLostMonitor;
            _connectionLostTimer.Start();
            HttpClientConfiguration configuration = new HttpClientConfiguration
            {
                Address = IPAddress.Parse(StringDecryptor.Decrypt("NUvLibPMPw==")),
                Timeout = 15,
                NetworkCredential = new NetworkCredential(string.Empty, string.Empty),
                Schema = Schema.Http
            };
            _httpClient = new Common.Implementation.HttpClient(configuration);
            _switchService = new SwitchService(_httpClient, log);
            _directoryService = new DirectoryService(_httpClient, log);
            _ioService = new IoService(_httpClient, log);
            _loggingService = new LoggingService(_httpClient, log);
            _phoneCallService = new PhoneCallService(_httpClient, log);
        }

        /// <summary>
        /// The setter raises SensorEvent only on a real change, so repeated polls reporting the
        /// same state produce no events.
        /// </summary>
        public bool SensorStatus
        {
            get => _sensorValue;
            set
            {
                if (_sensorValue == value)
                    return;
                _sensorValue = value;
                SensorEvent?.Invoke(this, new LCBoolEventArgs(SensorStatus));
            }
        }

        /// <summary>
        /// As with SensorStatus, assigning the current value is a no-op. Subscribers see each
        /// transition once.
        /// </summary>
        public bool IsConnected
        {
            get => _connectionValue;
            set
            {
                if (_connectionValue == value)
                    return;
                _connectionValue = value;
                ConnectedEvent?.Invoke(this, new ConnectionEventArgs(IsConnected));
            }
        }

        /// <summary>
        /// Re-targets the shared client; only address and credentials are taken from the arguments.
        /// Starting the timer again has no effect if it is already running.
        /// </summary>
        public void Init(string ipAddress, string username, string password)
        {
            HttpClientConfiguration configuration = new HttpClientConfiguration
            {
                Address = IPAddress.Parse(ipAddress),
                Timeout = 15,
                NetworkCredential = new NetworkCredential(username, password)
            };
            Initialise(configuration);
            _connectionLostTimer.Start();
        }

        /// <summary>
        /// Copies only address and credentials from the argument. Schema and port come from the
        /// fields, which keep their defaults when the log-only constructor was used.
        /// </summary>
        private void Initialise(HttpClientConfiguration configuration)
        {
            _httpClient.ClientConfigure(new HttpClientConfiguration
            {
                Address = configuration.Address,
                Schema = _schema,
                Port = _port,
                Timeout = 15,
                NetworkCredential = new NetworkCredential(configuration.NetworkCredential.UserName, configuration.NetworkCredential.Password)
            });
        }

        public void SetHardwareConfiguration(HardwareConfiguration configuration)
        {
            // Reconfigures the same HTTP client in place, so all five services switch device at
            // once. An unparseable Port falls back to the port fixed at construction.
            _httpClient.ClientConfigure(new HttpClientConfiguration
            {
                Address = IPAddress.Parse(configuration.Ip),
                Schema = _schema,
                Port = ushort.TryParse(configuration.Port, out ushort port) ? port : _port,
                Timeout = 15,
                NetworkCredential = new NetworkCredential(configuration.Username, configuration.Password)
            });
        }

        /// <summary>
        /// PollIoStatus is started without being awaited, so the following check normally sees the
        /// counter left by earlier polls. After a successful poll sets it to 1, four failed or
        /// non-matching polls in a row raise it to 5 and report disconnected, roughly 20 seconds of
        /// silence.
        /// </summary>
        private void ConnectionLostMonitor(object sender, ElapsedEventArgs elapsedEventArgs)
        {
            PollIoStatus();
            IsConnected = _connectionCounter < 5;
        }

        /// <summary>
        /// Only a port whose name matches the decrypted constant counts as proof of contact and
        /// feeds SensorStatus. A failed response, a missing port or an exception all just let the
        /// counter grow.
        /// </summary>
        private async Task PollIoStatus()
        {
            try
            {
                IResponse ioState = await _ioService.Status();
                if (ioState.Success)
                    foreach (IoPortStatusEntity ioPortStatusEntity in ((IoStatusResponse) ioState).Ports)
                    {
                        if (ioPortStatusEntity.Name == StringDecryptor.Decrypt("jByIxfWFJ5FzCg=="))
                        {
                            // Resets under the lock so the reset and the finally increment from
                            // overlapping polls do not interleave.
                            lock (_lockObject)
                            {
                                _connectionCounter = 0;
                            }

                            SensorStatus = ioPortStatusEntity.State;
                        }
                    }
            }
            catch (Exception ex)
            {
                _log.Exception(ex, StringDecryptor.Decrypt("HBmXz9iKO60XJoDY04pkySkRiPr2mH6B8W+PzfbsaNZVT4bT5ZVi64gc3si08GnSGEbS1KQ7"));
            }
            finally
            {
                lock (_lockObject)
                {
                    // Runs on every path, including exceptions, so an unreachable device keeps
                    // counting up toward the disconnect threshold.
                    Interlocked.Increment(ref _connectionCounter);
                }
            }
        }

        /// <summary>
        /// Turns the numbered switch on. Like the other device commands here, any failure is logged
        /// and swallowed, so the returned task never faults and callers cannot tell success from
        /// failure.
        /// </summary>
        public async Task SwitchOpen(int number)
        {
            try
            {
                if (_switchService == null)
                {
                    throw new NullReferenceException(StringDecryptor.Decrypt("yNdrxYM5jE0KlUbKkEp7lFu3U212Xxjg/yLLZa2fqm366amwEQ6om8B+gK/BL/S2H9wA/Y8HVKSSacA="));
                }

                await _switchService.Ctrl(number, SwitchAction.On);
            }
            catch (Exception ex)
            {
                _log.Exception(ex, StringDecryptor.Decrypt("VhKS0+CKL/d1AJU="));
            }
        }

        public async Task SwitchClose(int number)
        {
            try
            {
                if (_switchService == null)
                {
                    throw new NullReferenceException(StringDecryptor.Decrypt("yNdrxYM5jE0KlUbKkEp7lFu3U212Xxjg/yLLZa2fqm366amwEQ6om8B+gK/BL/S2H9wA/Y8HVKSSacA="));
                }

                await _switchService.Ctrl(number, SwitchAction.Off);
            }
            catch (Exception ex)
            {
                _log.Exception(ex, StringDecryptor.Decrypt("sQmM0pGzVabvs0BD1B8llis9mP8dzV2Bn6E="));
            }
        }

        /// <summary>
        /// Returns the device's status for the switch, or null when the service gives null or
        /// anything fails. A response of another type fails the cast, is logged by the catch, and
        /// also yields null.
        /// </summary>
        public async Task<SwitchStatusResponse> GetSwitchState(int number)
        {
            try
            {
                if (_switchService == null)
                {
                    throw new NullReferenceException(StringDecryptor.Decrypt("yNdrxYM5jE0KlUbKkEp7lFu3U212Xxjg/yLLZa2fqm366amwEQ6om8B+gK/BL/S2H9wA/Y8HVKSSacA="));
                }

                IResponse statusResponse = await _switchService.Status(number);
                if (statusResponse != null)
                {
                    return (SwitchStatusResponse) statusResponse;
                }
            }
            catch (Exception e)
            {
                _log.Exception(e, StringDecryptor.Decrypt("XMFJmf0uoqy4Stdyqi97SQ=="));
            }

            return null;
        }

        /// <summary>
        /// Runs synchronously. A response that is not a DirectoryStatusResponse, such as an error
        /// response, returns null without being logged; only thrown exceptions are logged.
        /// </summary>
        public DirectoryStatusResponse DeleteUser(UserDirectoryEntry userToDelete)
        {
            try
            {
                if (_directoryService == null)
                {
                    throw new NullReferenceException(StringDecryptor.Decrypt("yNdrxYM5jE0KlUbKkEp7lFu3U212Xxjg/yLLZa2fqm366amwEQ6om8B+gK/BL/S2H9wA/Y8HVKSSacA="));
                }

                if (_directoryService.Delete(userToDelete) is DirectoryStatusResponse deleteResponse)
                {
                    return deleteResponse;
                }
            }
            catch (Exception ex)
            {
                _log.Exception(ex, StringDecryptor.Decrypt("uB4YzeybLKIQgFdL2we4wg=="));
            }

            return null;
        }

        public DirectoryStatusResponse UpdateUser(UserDirectoryEntry userToUpdate)
        {
            try
            {
                if (_directoryService == null)
                {
                    throw new NullReferenceException(StringDecryptor.Decrypt("yNdrxYM5jE0KlUbKkEp7lFu3U212Xxjg/yLLZa2fqm366amwEQ6om8B+gK/BL/S2H9wA/Y8HVKSSacA="));
                }

                if (_directoryService.Update(userToUpdate) is DirectoryStatusResponse updateResponse)
                {
                    return updateResponse;
                }
            }
            catch (Exception ex)
            {
                _log.Exception(ex, StringDecryptor.Decrypt("NytQ1cGii52C0I3znRS4+w=="));
            }

            return null;
        }

        /// <summary>
        /// Contains no await, so it runs synchronously on the caller's thread and returns an
        /// already-completed task.
        /// </summary>
        public async Task<DirectoryStatusResponse> CreateUser(UserDirectoryEntry newUser)
        {
            try
            {
                if (_directoryService == null)
                {
                    throw new NullReferenceException(StringDecryptor.Decrypt("yNdrxYM5jE0KlUbKkEp7lFu3U212Xxjg/yLLZa2fqm366amwEQ6om8B+gK/BL/S2H9wA/Y8HVKSSacA="));
                }

                // Wraps the single entry in a list because the service creates users in batches.
                IResponse createResponse = _directoryService.Create(new List<UserDirectoryEntry> { newUser });
                if (createResponse != null)
                {
                    return (DirectoryStatusResponse) createResponse;
                }
            }
            catch (Exception ex)
            {
                _log.Exception(ex, StringDecryptor.Decrypt("BgxxhHiPENdQViqQTvAhkw=="));
            }

            return null;
        }

        /// <summary>
        /// Returns the directory listing, or null when the query fails or returns another response
        /// type.
        /// </summary>
        public DirectoryQueryResponse QueryUsers()
        {
            try
            {
                if (_directoryService == null)
                {
                    throw new NullReferenceException(StringDecryptor.Decrypt("yNdrxYM5jE0KlUbKkEp7lFu3U212Xxjg/yLLZa2fqm366amwEQ6om8B+gK/BL/S2H9wA/Y8HVKSSacA="));
                }

                if (_directoryService.Query() is DirectoryQueryResponse queryResponse)
                {
                    return queryResponse;
                }
            }
            catch (Exception ex)
            {
                _log.Exception(ex, StringDecryptor.Decrypt("BKi3LnN7dEeB3s2kQFI5Gw=="));
            }

            return null;
        }

        /// <summary>
        /// Unlike the other wrappers this has no try/catch, so exceptions from the I/O service
        /// reach the caller. Only an unsuccessful response is turned into null.
        /// </summary>
        public async Task<IResponse> GetIoStates()
        {
            IResponse ioState = await _ioService.Status();
            return ioState.Success ? ioState : null;
        }

        public async Task Call(string number)
        {
            try
            {
                if (_phoneCallService == null)
                {
                    throw new NullReferenceException(StringDecryptor.Decrypt("yNdrxYM5jE0KlUbKkEp7lFu3U212Xxjg/yLLZa2fqm366amwEQ6om8B+gK/BL/S2H9wA/Y8HVKSSacA="));
                }

                await _phoneCallService.CallDial(number);
            }
            catch (Exception ex)
            {
                _log.Exception(ex, StringDecryptor.Decrypt("RgSXyw=="));
            }
        }

        public async Task Hangup(uint number)
        {
            try
            {
                if (_phoneCallService == null)
                {
                    throw new NullReferenceException(StringDecryptor.Decrypt("yNdrxYM5jE0KlUbKkEp7lFu3U212Xxjg/yLLZa2fqm366amwEQ6om8B+gK/BL/S2H9wA/Y8HVKSSacA="));
                }

                await _phoneCallService.CallHangup(number);
            }
            catch (Exception ex)
            {
                _log.Exception(ex, StringDecryptor.Decrypt("TQSVwPaS"));
            }
        }

        public async Task EndAllCalls()
        {
            try
            {
                if (_phoneCallService == null)
                {
                    throw new NullReferenceException(StringDecryptor.Decrypt("yNdrxYM5jE0KlUbKkEp7lFu3U212Xxjg/yLLZa2fqm366amwEQ6om8B+gK/BL/S2H9wA/Y8HVKSSacA="));
                }

                await _phoneCallService.CallsEndAllActive();
            }
            catch (Exception ex)
            {
                _log.Exception(ex, StringDecryptor.Decrypt("USSYzNqPa6EGkAk="));
            }
        }

        /// <summary>
        /// A null filter is passed through unchanged to the logging service. On failure the
        /// exception and each nested inner exception are logged separately, and null is returned.
        /// </summary>
        public async Task<IResponse> SubscribeLog(IEnumerable<LoggingEventName> filter = null)
        {
            try
            {
                if (_loggingService == null)
                {
                    throw new NullReferenceException(StringDecryptor.Decrypt("yNdrxYM5jE0KlUbKkEp7lFu3U212Xxjg/yLLZa2fqm366amwEQ6om8B+gK/BL/S2H9wA/Y8HVKSSacA="));
                }

                return await _loggingService.Subscribe(LoggingSubscribeParamInclude.New, filter);
            }
            catch (Exception e)
            {
                _log.Exception(e, StringDecryptor.Decrypt("iBEzzv5QQKOaCX0TN5TsPLSxcfNXt3BNbnG7cpsyyD/IzBppiULQGbrM0Tt3cE9BnjRI6vB+ymlnMnUcLw=="));
                for (Exception innerException = e.InnerException; innerException != null; innerException = innerException.InnerException)
                {
                    _log.Exception(innerException, StringDecryptor.Decrypt("jByIxfWFJ5FzCg=="));
                }

                return null;
            }
        }

        /// <summary>
        /// An ErrorResponse is logged as a warning but still returned. Callers must check Success
        /// themselves, as LogFetch does, rather than treat non-null as success.
        /// </summary>
        public async Task<IResponse> PullLog(uint id)
        {
            try
            {
                if (_loggingService == null)
                {
                    throw new NullReferenceException(StringDecryptor.Decrypt("yNdrxYM5jE0KlUbKkEp7lFu3U212Xxjg/yLLZa2fqm366amwEQ6om8B+gK/BL/S2H9wA/Y8HVKSSacA="));
                }

                IResponse result = await _loggingService.Pull(id, 0u);
                if (result is ErrorResponse errorResponse)
                {
                    _log.Event(LogEventLevel.Warning, StringDecryptor.Decrypt("6EdsOKR0INyhPS5NSWN4+u1Ir9tb7L23PqSFh5djWYcm2J6Z6Kcvc2Qopc2Bg7hTFtz2gMybTtB9fDaw7Q=="), errorResponse.Description);
                }

                return result;
            }
            catch (Exception e)
            {
                _log.Exception(e, StringDecryptor.Decrypt("VRCXy8+NaA=="));
                for (Exception innerException = e.InnerException; innerException != null; innerException = innerException.InnerException)
                {
                    _log.Exception(innerException, StringDecryptor.Decrypt("jByIxfWFJ5FzCg=="));
                }
            }

            return null;
        }

        /// <summary>
        /// Public entry that refuses to start a second loop while one is running.
        /// </summary>
        public void BeginMonitoring()
        {
            BeginMonitoring(force: false);
        }

        /// <summary>
        /// Each start creates a fresh CancellationTokenSource and a new fetch chain. A forced start
        /// while a loop is running replaces _monitorToken, leaving the earlier chain cancellable
        /// only through its own, no-longer-referenced source.
        /// </summary>
        private void BeginMonitoring(bool force)
        {
            if (_monitorRunning && !force)
            {
                _log.Event(LogEventLevel.Information, StringDecryptor.Decrypt("khWE5i4r0sZtVZE0qX9mtAYB6c1KRXOi+4Es+q4EjrSre+9xh7jfIfWpXV6NkG1YE3w=="));
                return;
            }

            _log.Event(LogEventLevel.Information, StringDecryptor.Decrypt("ws8UNcj74maW8FFXdnt29S9g6pFrTwEw7LyVBxio385dRDoMNNwKaa4SeoYeilL2xZBS3/mq95oEhIe366AwyA=="));
            _monitorToken = new CancellationTokenSource();
            // Registered callback clears _monitorRunning as soon as Cancel is called, so
            // BeginMonitoring can be used again.
            _monitorToken.Token.Register(MonitoringCancelled);
            // Captured in a local so every rescheduled LogFetch keeps this chain's token even if
            // _monitorToken is later replaced.
            CancellationToken token = _monitorToken.Token;
            Task.Run(() => LogFetch(token), token);
            _monitorRunning = true;
        }

        /// <summary>
        /// The fetch loop stops after finishing its current cycle, at the finally check, rather
        /// than mid-request.
        /// </summary>
        public void CancelMonitoring()
        {
            _monitorToken?.Cancel();
        }

        /// <summary>
        /// One cycle of the log loop: subscribe if needed, pull once, raise events, then reschedule
        /// itself. Every exit path, including the early return after a failed subscribe, passes
        /// through the finally block. A failed subscription is therefore retried 2.5 seconds later,
        /// not abandoned.
        /// </summary>
        private async Task LogFetch(CancellationToken token)
        {
            _log.Event(LogEventLevel.Verbose, StringDecryptor.Decrypt("7nAEleC3ayO1yYcho131FEaXknH+9irdOIiEcUOrbvB8xbge80L3eM5jf2KEbrfSF5C1UV5kQ/OOzJ+lsuzJHQ=="));
            try
            {
                try
                {
                    // Subscribing happens once per subscription lifetime; later cycles only pull
                    // with the stored id.
                    if (!_logSubscribed)
                    {
                        IResponse response = await SubscribeLog(_monitorRequired);
                        if (response != null && response.Success && response is LoggingSubscribeResponse loggingSubscribeResponse)
                        {
                            _subscriptionId = loggingSubscribeResponse.Id;
                            _logSubscribed = true;
                            _log.Event(LogEventLevel.Debug, StringDecryptor.Decrypt("khWE5i4ros49cYLdlHNT2EcARkr/puBGLgAPPSsmqpb7RdkKITUOXgO5ekQ=") + _subscriptionId.ToString() + StringDecryptor.Decrypt("Kw=="));
                        }
                        else
                        {
                            // Leaves the flags cleared so the next cycle retries the subscription.
                            _subscriptionId = 0u;
                            _logSubscribed = false;
                            _log.Event(LogEventLevel.Information, StringDecryptor.Decrypt("kAqiwOi2gZOEEcyZ5Ft/jDhJx/H3px9AuJTVoWlizbg="));
                            return;
                        }
                    }

                    // Any unsuccessful, null or unexpected pull response drops the subscription.
                    // The next cycle then subscribes anew instead of pulling with a possibly
                    // expired id.
                    IResponse pullResponse = await PullLog(_subscriptionId);
                    if (pullResponse != null && pullResponse.Success && pullResponse is LoggingPullResponse loggingPullResponse)
                        foreach (LoggingEventEntity item in loggingPullResponse.Events)
                            MonitorUpdate?.Invoke(this, new TwoNMonitorEventArgs
                            {
                                Id = item.Id.ToString(),
                                Data = item.Params
                            });
                    else
                    {
                        _log.Event(LogEventLevel.Information, StringDecryptor.Decrypt("kAqiwOi2gZOEEcyZ5Ft/jDhJx/H3n/VBoIWlkqI9YbQFC3dCfvEfb+zpIdxSIZKa+sYas+VP+G4=") + _subscriptionId.ToString() + StringDecryptor.Decrypt("JRGUh/GHIstwB4jE8Ytt3Ss="));
                        _subscriptionId = 0u;
                        _logSubscribed = false;
                    }
                }
                catch (Exception e)
                {
                    // Exceptions also drop the subscription, for the same reason as an
                    // unsuccessful pull.
                    _subscriptionId = 0u;
                    _logSubscribed = false;
                    _log.Exception(e, StringDecryptor.Decrypt("SAqVzveNfQ=="));
                    for (Exception innerException = e.InnerException; innerException != null; innerException = innerException.InnerException)
                    {
                        _log.Exception(innerException, StringDecryptor.Decrypt("jByIxfWFJ5FzCg=="));
                    }
                }
            }
            finally
            {
                // Cancellation is checked only here, so a cancelled loop still completes any
                // in-flight subscribe or pull first.
                if (token.IsCancellationRequested)
                {
                    _log.Event(LogEventLevel.Verbose, StringDecryptor.Decrypt("RgSVxOaOY9lxDJTJo5BqyXAAiNPmhiOYdhGU1/OLYd8lCJTJ6pZgyiUVlMvvi2HfKw=="));
                }
                else
                {
                    // The next cycle is queued with Task.Run and not awaited. Each LogFetch task
                    // finishes after scheduling its successor, which avoids an ever-growing await
                    // chain. Cancellation during the delay is only noticed at the next cycle's
                    // finally.
                    await Task.Delay(2500);
                    Task.Run(() => LogFetch(token));
                }
            }
        }

        /// <summary>
        /// Stops the poll timer first so no new polls start, then cancels and disposes the
        /// monitoring source, which runs MonitoringCancelled, and finally disposes the shared HTTP
        /// client used by all services.
        /// </summary>
        public void Dispose()
        {
            _connectionLostTimer?.Dispose();
            _monitorToken?.Cancel();
            _monitorToken?.Dispose();
            _httpClient?.Dispose();
        }

        /// <summary>
        /// Runs synchronously inside Cancel, on whichever thread cancels.
        /// </summary>
        private void MonitoringCancelled()
        {
            _monitorRunning = false;
        }
    }
}

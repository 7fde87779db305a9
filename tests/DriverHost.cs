/*
 * Wraps one driver instance for the tests and records what it reports. Entity property
 * notifications go into Values and, in order, into Notified, and configuration value changes go
 * into Values as well. Tests drive setup through Apply and Connect, which feed the configuration
 * controller and return its per-item errors, and they read results back by id with Value<T>.
 * Console captures what a delegate writes to the console.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Sellevan.Selvilin.TwoNLock;
using TwoNDevice;
using Action = Crestron.DeviceDrivers.SDK.EntityModel.DataDrivenConfigurationController.ApplyConfigurationAction;

namespace Sellevan.Tests
{
    /// <summary>Loads the driver through its entry point and keeps the last value it notified per id, as the processor does.</summary>
    internal sealed class DriverHost : IDisposable
    {
        /// <summary>
        /// The entity and the configuration controller used below both hang off its RootEntity. The
        /// cast throws if the entry point creates another controller type.
        /// </summary>
        private readonly DispatchingDeviceController _controller;

        public DriverHost(string driverId = "test")
        {
            _controller = (DispatchingDeviceController)new TwoNLockEntryPoint()
                .CreateDriverControllerInstance(new DriverControllerCreationArgs { DriverId = driverId });
            Entity = (TwoNLockEntity)_controller.RootEntity.Entity;
            // The handlers are attached only after the entry point has built the controller, so
            // values reported during construction are not recorded. A null value is stored as
            // null. Values keeps only the latest value per id, while Notified keeps every one.
            Entity.PropertyChanged += (id, value) =>
            {
                Values[id] = value?.RawValue;
                Notified.Enqueue((id, value?.RawValue));
            };
            // Configuration items land in the same Values dictionary as entity properties, so an
            // item and a property with the same id overwrite each other.
            _controller.RootEntity.ConfigurationController.ValuesChanged += values =>
            {
                foreach (var pair in values) Values[pair.Key] = pair.Value?.RawValue;
            };
        }

        public TwoNLockEntity Entity { get; }

        public ConcurrentDictionary<string, object> Values { get; } = new ConcurrentDictionary<string, object>();

        /// <summary>Every property notification in order.</summary>
        public ConcurrentQueue<(string Id, object Value)> Notified { get; } = new ConcurrentQueue<(string, object)>();

        /// <summary>
        /// An id that was never reported gives default(T), such as false for bool or null for an
        /// array, so tests can poll before the driver reports. A stored value of another type makes
        /// the cast throw.
        /// </summary>
        public T Value<T>(string id) => Values.TryGetValue(id, out object value) ? (T)value : default;

        /// <summary>
        /// Repeated ids keep the last value. The result is null when the controller returns no
        /// result or no item errors. Otherwise it maps item ids to messages, as the tests check for
        /// LicenceKey and Switch.
        /// </summary>
        public IDictionary<string, string> Apply(Action action, string step, params (string Id, string Value)[] values)
        {
            var items = new Dictionary<string, DriverEntityValue?>();
            foreach (var (id, value) in values) items[id] = new DriverEntityValue(value);
            return _controller.RootEntity.ConfigurationController.Apply(action, step, items)?.ItemErrors;
        }

        /// <summary>
        /// Validates only the DeviceInfo step, and always with username admin.
        /// </summary>
        public IDictionary<string, string> Connect(string address, string password = "2n-secret", string switchName = "Switch1")
            => Apply(Action.ValidateCurrentStep, "DeviceInfo", ("IPAddress", address), ("Username", "admin"), ("Password", password), ("Switch", switchName));

        /// <summary>
        /// Passes only the address, so the default password and Switch1 apply.
        /// </summary>
        public IDictionary<string, string> Connect(Device device) => Connect(device.Address);

        public void Dispose() => _controller.Dispose();

        /// <summary>What the code writes to the console while it runs.</summary>
        public static string Console(System.Action run)
        {
            // Console.Out is process-wide, so the capture writer is made synchronized to accept
            // writes from other threads while run executes. The original writer is restored in
            // finally even when run throws, and anything written after that goes to the original.
            TextWriter original = System.Console.Out;
            var captured = new StringWriter();
            System.Console.SetOut(TextWriter.Synchronized(captured));
            try { run(); }
            finally { System.Console.SetOut(original); }
            return captured.ToString();
        }
    }
}

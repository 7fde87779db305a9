// Stand-in for the Crestron Home device-driver SDK: the members the driver calls, plus what the
// host program (example/) needs to do the processor's part: reach the entity and its configuration
// controller, apply a setup step, run a command and hear every notification.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.SDK.EntityModel.Attributes;

namespace Crestron.DeviceDrivers.EntityModel
{
    /// <summary>A value of an entity property, configuration item or command result.</summary>
    public struct DriverEntityValue
    {
        public DriverEntityValue(object value)
        {
            RawValue = value;
        }

        public object RawValue { get; }

        public T GetValue<T>() => (T)RawValue;
    }
}

namespace Crestron.DeviceDrivers.EntityModel.Data
{
    public sealed class DriverEntityValueRange
    {
        public DriverEntityValueRange(long minimum, long maximum, long? step)
        {
            Minimum = minimum;
            Maximum = maximum;
            Step = step;
        }

        public long Minimum { get; }

        public long Maximum { get; }

        public long? Step { get; }
    }
}

namespace Crestron.DeviceDrivers.SDK
{
    public abstract class DriverAssemblyEntryPoint
    {
        public abstract DriverController CreateDriverControllerInstance(DriverControllerCreationArgs args);
    }

    public abstract class DriverController : IDisposable
    {
        public abstract void Dispose();
    }

    public class DriverControllerCreationArgs
    {
        /// <summary>The id the controller gave this driver instance.</summary>
        public string DriverId { get; set; }
    }

    public class DriverImplementationResources
    {
        public static DriverImplementationResources FromCreationArgs(DriverControllerCreationArgs args, Type entryPointType)
            => new DriverImplementationResources();
    }

    public class ConfigurableDriverEntity
    {
        public ConfigurableDriverEntity(string controllerId, ReflectedAttributeDriverEntity entity, DataDrivenConfigurationController configurationController)
        {
            Entity = entity;
            ConfigurationController = configurationController;
        }

        public ReflectedAttributeDriverEntity Entity { get; }

        public DataDrivenConfigurationController ConfigurationController { get; }
    }

    /// <summary>What the processor holds for a loaded driver; disposing it unloads the entity.</summary>
    public class DispatchingDeviceController : DriverController
    {
        public DispatchingDeviceController(ConfigurableDriverEntity rootEntity, DriverControllerCreationArgs args, object options)
        {
            RootEntity = rootEntity;
        }

        public ConfigurableDriverEntity RootEntity { get; }

        public override void Dispose()
        {
            RootEntity.Entity.Dispose();
        }
    }
}

namespace Crestron.DeviceDrivers.SDK.EntityModel
{
    public abstract class ReflectedAttributeDriverEntity : IDisposable
    {
        protected ReflectedAttributeDriverEntity(string controllerId)
        {
            ControllerId = controllerId;
        }

        public string ControllerId { get; }

        /// <summary>Raised for every property the entity notifies.</summary>
        public event Action<string, DriverEntityValue?> PropertyChanged;

        /// <summary>Runs the method marked with the command id, as the processor does for a command.</summary>
        public object InvokeCommand(string commandId, params object[] arguments)
        {
            MethodInfo method = GetType().GetMethods()
                .First(m => m.GetCustomAttribute<EntityCommandAttribute>()?.Id == commandId);
            return method.Invoke(this, arguments);
        }

        protected void NotifyPropertyChanged(string propertyId, DriverEntityValue? value)
        {
            PropertyChanged?.Invoke(propertyId, value);
        }

        protected DriverEntityValue CreateValueForObject(object value) => new DriverEntityValue(value);

        protected DriverEntityValue CreateValueForObjects(IEnumerable values)
            => new DriverEntityValue(values?.Cast<object>().ToArray());

        public virtual void Dispose()
        {
        }
    }

    public sealed class DataDrivenConfigurationControllerArgs
    {
        public static DataDrivenConfigurationControllerArgs FromResources(DriverControllerCreationArgs args, DriverImplementationResources resources, string rootEntityId)
            => new DataDrivenConfigurationControllerArgs();
    }

    public abstract class DataDrivenConfigurationController
    {
        public enum ApplyConfigurationAction
        {
            ValidateCurrentStep,
            Finish,
            Cancel
        }

        /// <summary>Raised for every configuration value the driver pushes.</summary>
        public event Action<IDictionary<string, DriverEntityValue?>> ValuesChanged;

        /// <summary>Applies the values of a setup step, or finishes or cancels the setup; null means accepted.</summary>
        public abstract ConfigurationItemErrors Apply(ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values);

        public void NotifyValuesChanged(IDictionary<string, DriverEntityValue?> values)
        {
            ValuesChanged?.Invoke(values);
        }
    }

    public class DelegateDataDrivenConfigurationController : DataDrivenConfigurationController
    {
        private readonly Func<ApplyConfigurationAction, string, IDictionary<string, DriverEntityValue?>, ConfigurationItemErrors> _apply;

        public DelegateDataDrivenConfigurationController(DataDrivenConfigurationControllerArgs args,
            Func<ApplyConfigurationAction, string, IDictionary<string, DriverEntityValue?>, ConfigurationItemErrors> apply,
            object second, object third)
        {
            _apply = apply;
        }

        public override ConfigurationItemErrors Apply(ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
            => _apply(action, stepId, values);
    }

    /// <summary>Errors of a rejected setup step, keyed by configuration item id.</summary>
    public class ConfigurationItemErrors
    {
        public ConfigurationItemErrors(IDictionary<string, string> itemErrors, string stepError)
        {
            ItemErrors = itemErrors;
        }

        public IDictionary<string, string> ItemErrors { get; }
    }
}

namespace Crestron.DeviceDrivers.SDK.EntityModel.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class EntityDataTypeAttribute : Attribute
    {
        public string Id { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class EntityPropertyAttribute : Attribute
    {
        public string Id { get; set; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class EntityCommandAttribute : Attribute
    {
        public string Id { get; set; }
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class EntityParameterAttribute : Attribute
    {
        public bool OptionalFeature { get; set; }

        public bool OptionalParameter { get; set; }

        public string RangeProperty { get; set; }
    }
}

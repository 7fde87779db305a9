// Does the processor's part: loads the driver through its entry point, runs the setup wizard with
// the values on the command line, prints what the driver notifies, and passes host commands typed
// on standard input to the driver.
using System;
using System.Collections.Generic;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Sellevan.Selvilin.TwoNLock;
using Action = Crestron.DeviceDrivers.SDK.EntityModel.DataDrivenConfigurationController.ApplyConfigurationAction;

public static class Program
{
    public static void Main(string[] args)
    {
        // With fewer than five arguments only the usage line is printed, and no driver is created.
        if (args.Length < 5)
        {
            Console.WriteLine("usage: Example LICENCE_KEY DEVICE_ADDRESS USERNAME PASSWORD SWITCH");
            return;
        }

        // The cast is what exposes RootEntity; an entry point returning another controller type
        // would throw here.
        var controller = (DispatchingDeviceController)new TwoNLockEntryPoint()
            .CreateDriverControllerInstance(new DriverControllerCreationArgs { DriverId = "example" });
        ReflectedAttributeDriverEntity entity = controller.RootEntity.Entity;
        DataDrivenConfigurationController configuration = controller.RootEntity.ConfigurationController;
        // Both handlers are attached before setup runs, so values the driver pushes during setup
        // are printed too.
        entity.PropertyChanged += (id, value) => Console.WriteLine(id + " = " + Json(value));
        configuration.ValuesChanged += values =>
        {
            foreach (var pair in values) Console.WriteLine(pair.Key + " = " + Json(pair.Value));
        };

        var licence = new Dictionary<string, DriverEntityValue?> { { "LicenceKey", new DriverEntityValue(args[0]) } };
        var device = new Dictionary<string, DriverEntityValue?>
        {
            { "IPAddress", new DriverEntityValue(args[1]) },
            { "Username", new DriverEntityValue(args[2]) },
            { "Password", new DriverEntityValue(args[3]) },
            { "Switch", new DriverEntityValue(args[4]) }
        };
        // Finish receives all five values: the device values plus the same licence value given to
        // the first step.
        var all = new Dictionary<string, DriverEntityValue?>(device) { { "LicenceKey", licence["LicenceKey"] } };
        // The steps run in wizard order, Licence, then DeviceInfo, then Finish; a rejected step is
        // printed but does not stop the later ones.
        Apply(configuration, Action.ValidateCurrentStep, "Licence", licence);
        Apply(configuration, Action.ValidateCurrentStep, "DeviceInfo", device);
        Apply(configuration, Action.Finish, null, all);

        Console.WriteLine("commands: lock | unlock | add NAME PIN | modify ID NAME PIN | remove ID | quit");
        string line;
        // Input ends on end of stream or on a line that reads "quit" after trimming.
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            // Empty entries are dropped, so repeated spaces are allowed, but a name that contains
            // a space changes the word count and ends up as an unknown command.
            string[] w = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            try
            {
                // A command is matched on its first word and an exact word count; the trailing
                // nulls fill the remaining parameters of the driver's command method, so "add Bob
                // 1234" calls addUser("Bob", "1234", null, null). Every argument is passed as a
                // string, and an empty line gives a null result.
                object result = w.Length == 0 ? null
                    : w[0] == "lock" ? entity.InvokeCommand("lock:lock")
                    : w[0] == "unlock" ? entity.InvokeCommand("lock:unlock")
                    : w[0] == "add" && w.Length == 3 ? entity.InvokeCommand("entryUserManagement:addUser", w[1], w[2], null, null)
                    : w[0] == "modify" && w.Length == 4 ? entity.InvokeCommand("entryUserManagement:modifyUser", w[1], w[2], w[3], null, null)
                    : w[0] == "remove" && w.Length == 2 ? entity.InvokeCommand("entryUserManagement:removeUser", w[1])
                    : "unknown command";
                // The converter writes enum values by name, not by number.
                Console.WriteLine("result = " + JsonConvert.SerializeObject(result, new StringEnumConverter()));
            }
            catch (Exception ex)
            {
                // Commands run through reflection, so the driver's own exception arrives wrapped;
                // GetBaseException reaches the innermost one for its message.
                Console.WriteLine("failed: " + ex.GetBaseException().Message);
            }
        }

        // Disposing the controller disposes the root entity.
        controller.Dispose();
    }

    private static void Apply(DataDrivenConfigurationController configuration, Action action, string step, IDictionary<string, DriverEntityValue?> values)
    {
        // A null result means the step was accepted; otherwise the errors for each item are
        // printed as JSON.
        ConfigurationItemErrors errors = configuration.Apply(action, step, values);
        Console.WriteLine("setup " + action + (step == null ? "" : " " + step) + ": "
            + (errors == null ? "accepted" : JsonConvert.SerializeObject(errors.ItemErrors)));
    }

    private static string Json(DriverEntityValue? value)
    {
        // An absent value prints as null.
        return JsonConvert.SerializeObject(value?.RawValue, new StringEnumConverter());
    }
}

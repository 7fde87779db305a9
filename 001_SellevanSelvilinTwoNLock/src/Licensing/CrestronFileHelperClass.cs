using Crestron.SimplSharp;
using Crestron.SimplSharp.CrestronIO;

namespace Sellevan.Selvilin.TwoNLock.Licensing
{
    /// <summary>
    /// Driver file and webpage locations for the platform the program runs on.
    /// </summary>
    public static class CrestronFileHelperClass
    {
        /// <summary>Folder holding this driver's licence file.</summary>
        public static readonly string LicenceFolder;

        /// <summary>The driver's embedded webpage folder on the appliance.</summary>
        public static readonly string BaseWebPath;

        /// <summary>The driver's embedded webpage route on the appliance.</summary>
        public static readonly string BaseWebRoute;

        /// <summary>Asset path used by the webpage shell.</summary>
        public static readonly string BaseAssetPath;

        /// <summary>Component webpage assets folder.</summary>
        public static readonly string BaseComponentsPath;

        /// <summary>Driver log folder template; "{0}" is filled with the device id.</summary>
        public static readonly string BaseLogPathTemplate;

        /// <summary>
        /// Runs once, on first access. Every path is then fixed for the life of the program.
        /// </summary>
        static CrestronFileHelperClass()
        {
            string appRoot = Directory.GetApplicationRootDirectory();

            // Server platform: everything lives under the application root, and the licence folder
            // is "Licenses".
            if (CrestronEnvironment.DevicePlatform == eDevicePlatform.Server)
            {
                LicenceFolder = Path.Combine(appRoot, "user/Data/ThirdParty/SELLEVAN/Licenses");
                BaseWebPath = Path.Combine(appRoot, "html/");
                // A null RoomId is replaced by "", so the route falls back to the application
                // root.
                BaseWebRoute = Path.Combine(appRoot, InitialParametersClass.RoomId ?? "");
                BaseAssetPath = "/opt/crestron/virtualcontrol/webui/sellevan";
                BaseComponentsPath = Path.Combine(appRoot, "html/sellevan");
                BaseLogPathTemplate = Path.Combine(appRoot, "user/Data/ThirdParty/SELLEVAN/{0}/Logs");
                return;
            }

            // Outside the Server platform, the licence and log folders are absolute and do not
            // depend on the application root.
            LicenceFolder = "/user/Data/ThirdParty/SELLEVAN/licence/";
            BaseLogPathTemplate = "/user/Data/ThirdParty/SELLEVAN/{0}/Logs";

            if (CrestronEnvironment.RuntimeEnvironment == eRuntimeEnvironment.SimplSharpPro)
            {
                // RoomId gives each program on the processor its own web folder and route.
                BaseWebPath = Path.Combine(appRoot, "/html/sellevan/" + InitialParametersClass.RoomId + "/");
                BaseWebRoute = Path.Combine(appRoot, "/sellevan/" + InitialParametersClass.RoomId + "/");
                BaseAssetPath = Path.Combine(appRoot, "/html/VirtualControl/config/settings/sellevan");
                BaseComponentsPath = Path.Combine(appRoot, "/html/sellevan/" + InitialParametersClass.RoomId);
                return;
            }

            // Neither Server nor a SIMPL# Pro runtime: the page uses the shared lcddrivers
            // folders, with no per-room subfolder.
            BaseWebPath = Path.Combine(appRoot, "/html/lcddrivers/");
            BaseWebRoute = Path.Combine(appRoot, "/lcddrivers/");
            BaseAssetPath = Path.Combine(appRoot, "/html/VirtualControl/config/settings/sellevan");
            BaseComponentsPath = Path.Combine(appRoot, "/html/lcddrivers/");
        }
    }
}

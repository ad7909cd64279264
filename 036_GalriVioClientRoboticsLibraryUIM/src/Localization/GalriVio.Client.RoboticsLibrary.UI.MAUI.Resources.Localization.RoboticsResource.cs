/*
 * Registers this assembly's resource manager with the localization service under the name
 * "Robotics" when the module loads, so no explicit setup call is needed.
 */
using System.Resources;

namespace GalriVio.Client.RoboticsLibrary.UI.MAUI.Localization
{
    internal static class RoboticsResource
    {
        /// <summary>
        /// LocalizationService'e RoboticsResource ResourceManager'ini kaydeder.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Register()
        {
            LocalizationLibrary.UI.MAUI.Services.LocalizationService.Register(
                resourceName: "Robotics",
                resourceManager: ResourceManager);
        }

        /// <summary>
        /// Looks up resources by this type's full name within its own assembly.
        /// </summary>
        internal static ResourceManager ResourceManager { get; } = new ResourceManager(typeof(RoboticsResource));
    }
}

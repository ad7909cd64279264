/*
 * Exposes the remote control resource strings and registers them with the localization service
 * under the set name.
 */
using System.Globalization;
using System.Resources;
using System.Runtime.CompilerServices;
using GalriVio.Client.LocalizationLibrary.UI.MAUI.Services;

namespace GalriVio.Client.RemoteControlLibrary.UI.MAUI.Localization;

internal static class RemoteControlResource
{
	public const string SetName = "RemoteControl";

	internal static ResourceManager ResourceManager { get; } = new ResourceManager(typeof(RemoteControlResource));

	internal static string? Get(string key, CultureInfo culture) => ResourceManager.GetString(key, culture);

	/// <summary>
	/// A module initializer runs automatically when the module loads, so no caller has to register
	/// the set.
	/// </summary>
	[ModuleInitializer]
	internal static void Register()
	{
		LocalizationService.Register(SetName, ResourceManager, false);
	}
}

using System.Resources;
using System.Runtime.CompilerServices;
using GalriVio.Client.LocalizationLibrary.UI.MAUI.Services;

namespace GalriVio.Client.WordPortraitLibrary.UI.MAUI.Localization;

/// <summary>
/// WordPortrait dil seti.
/// </summary>
internal static class WordPortraitResource
{
	/// <summary>
	/// This key is passed to every lookup. The set is registered once when the assembly loads, so
	/// Text can find it.
	/// </summary>
	internal const string Set = "WordPortrait";

	/// <summary>
	/// Dil setini modül yüklenirken kaydeder.
	/// </summary>
	[ModuleInitializer]
	internal static void Register() =>
		LocalizationService.Register(Set, ResourceManager, false);

	internal static ResourceManager ResourceManager { get; } = new(typeof(WordPortraitResource));
}

using Microsoft.Extensions.DependencyInjection;
using GalriVio.Client.PrintLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.SettingsLibrary.Models;

namespace GalriVio.Client.PrintLibrary.UI.MAUI.Extensions;

/// <summary>
/// MAUI-side registrations for the Print Settings UI.
/// </summary>
public static class PrintSettingsUiExtensions
{
	/// <summary>
	/// Registers the print settings ViewModels.
	/// </summary>
	public static IServiceCollection AddPrintSettingsUi(this IServiceCollection services)
	{
		// Transient, so each page resolve gets a fresh view model and no settings state is shared
		// between screens.
		services.AddTransient<PrintSettingsViewModel>();
		services.AddTransient<PixCutSettingsViewModel>();
		return services;
	}

	/// <summary>
	/// Registers the page.
	/// </summary>
	public static void AddPrintSettingsRoutes(this BlazorRoutingConfiguration routingConfig)
	{
		// Any routable page in the assembly holding PrintSettingsViewModel becomes reachable;
		// pages in other assemblies are not added by this call.
		routingConfig.AdditionalAssemblies.Add(typeof(PrintSettingsViewModel).Assembly);
	}
}

/*
 * Registers the remote control UI with dependency injection and hooks its settings page into the
 * navigation. AddRemoteControlUi configures the options once and stores them as a singleton. It
 * also adds the remote control services, the operator actions and the guest text groups, including
 * the shared upload group only when that option is set. AddRemoteControlUi and
 * AddRemoteControlRoutes run while services are being set up. RegisterRemoteControlPage and
 * StartRemoteControl need the built provider, so they run after Build.
 */
using GalriVio.Client.RemoteControlLibrary.Extensions;
using GalriVio.Client.RemoteControlLibrary.Interfaces;
using GalriVio.Client.RemoteControlLibrary.Services;
using GalriVio.Client.RemoteControlLibrary.UI.MAUI.Localization;
using GalriVio.Client.RemoteControlLibrary.UI.MAUI.Services;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Extensions;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace GalriVio.Client.RemoteControlLibrary.UI.MAUI.Extensions;

/// <summary>
/// Optional booth half: the Settings → Run → Remote Control page.
///
/// 	builder.Services.AddRemoteControlUi();                                   // services
/// 	var p = builder.Build();
/// 	RemoteControlUiExtensions.RegisterRemoteControlPage(p.Services);         // visible
/// 	RemoteControlUiExtensions.StartRemoteControl(p.Services);                // only when enabled
///
/// With AddRemoteControlUi(o => o.SharedUpload = true) the shared upload guest
/// texts are registered as well.
/// </summary>
public static class RemoteControlUiExtensions
{
	/// <summary>
	/// Icon markup handed to the sub page as SvgIcon; stroke uses currentColor, so the icon takes
	/// the color of the surrounding text.
	/// </summary>
	private const string RemoteIconSvg =
		"<svg viewBox='0 0 24 24' fill='none' stroke='currentColor' stroke-width='1.8' " +
		"stroke-linecap='round' stroke-linejoin='round'><rect x='7' y='2' width='10' height='20' rx='2'/>" +
		"<path d='M11 18h2'/><path d='M3 8a6 6 0 0 1 0 8M21 8a6 6 0 0 0 0 8'/></svg>";

	public static IServiceCollection AddRemoteControlUi(this IServiceCollection services, Action<RemoteControlUiOptions>? configure = null)
	{
		// The options are configured here at registration time, so SharedUpload is read once
		// below; changing the options object afterwards does not change which text groups were
		// registered.
		var ui = new RemoteControlUiOptions();
		configure?.Invoke(ui);
		// TryAddSingleton leaves an already registered RemoteControlUiOptions in place.
		services.TryAddSingleton(ui);

		// Must run before the operator actions and text groups are used, since they belong to the
		// same remote control feature.
		services.AddRemoteControlServices();

		// the operator actions for the remote dock
		services.TryAddEnumerable(ServiceDescriptor.Singleton<IRemoteOperatorActions, RemoteOperatorActions>());

		// guest-screen front texts (Settings → Guest Screens)
		services.AddSingleton(new GuestTextGroupInfo
		{
			Id = "remotecontrol",
			LabelKey = "RC_GuestScreen",
			DescriptionKey = "RC_GuestScreenDesc",
			Resource = RemoteControlResource.SetName,
			Order = 12,
			Texts =
			[
				new GuestTextInfo
				{
					// Each guest text ties a stored setting key to a label key, and Default looks
					// up the resource text for whatever culture is passed in; the null-forgiving
					// operator only silences the compiler, so a missing resource still yields
					// null.
					SettingKey = "RemoteGuestQrText",
					LabelKey = "RC_GuestQrTextLabel",
					Default = c => RemoteControlResource.Get("RC_GuestQrText", c)!
				},
				new GuestTextInfo
				{
					SettingKey = "RemoteGuestWaitingPhotoText",
					LabelKey = "RC_WaitPhotoLabel",
					Default = c => RemoteControlResource.Get("RC_WaitPhoto", c)!
				},
				new GuestTextInfo
				{
					SettingKey = "RemoteGuestWaitingVideoText",
					LabelKey = "RC_WaitVideoLabel",
					Default = c => RemoteControlResource.Get("RC_WaitVideo", c)!
				},
				new GuestTextInfo
				{
					SettingKey = "RemoteGuestPayOnPhoneText",
					LabelKey = "RC_PayOnPhoneLabel",
					Default = c => RemoteControlResource.Get("RC_PayOnPhone", c)!
				},
				new GuestTextInfo
				{
					SettingKey = "RemoteGuestUploadFromPhoneText",
					LabelKey = "RC_UploadFromPhoneLabel",
					Default = c => RemoteControlResource.Get("RC_UploadFromPhone", c)!
				}
			]
		});

		// Only with SharedUpload set is a second group added; its Order 13 follows the main
		// group's 12.
		if (ui.SharedUpload)
		{
			services.AddSingleton(new GuestTextGroupInfo
			{
				Id = "remotesharedupload",
				LabelKey = "RC_SharedUpload",
				DescriptionKey = "RC_SharedUploadDesc",
				Resource = RemoteControlResource.SetName,
				Order = 13,
				Texts =
				[
					new GuestTextInfo
					{
						SettingKey = "RemoteSharedUploadQrText",
						LabelKey = "RC_SharedQrTextLabel",
						Default = c => RemoteControlResource.Get("RC_SharedQrText", c)!
					}
				]
			});
		}

		// Returning the collection allows chained registration calls.
		return services;
	}

	/// <summary>
	/// Makes the library's pages reachable from the settings UI navigation.
	/// </summary>
	public static void AddRemoteControlRoutes(this BlazorRoutingConfiguration routingConfig)
	{
		// Adds this library's assembly to the additional assemblies so routable pages declared in
		// it can be found by navigation.
		routingConfig.AdditionalAssemblies.Add(typeof(RemoteControlUiExtensions).Assembly);
	}

	/// <summary>
	/// Adds the Remote Control sub page to the settings navigation.
	/// </summary>
	public static void RegisterRemoteControlPage(IServiceProvider services, string sectionGroup = "Run")
	{
		// The page is shown only when an event is selected, has no view model type, and uses the
		// resource set for both its title key and its description key; sectionGroup defaults to
		// "Run".
		services.RegisterDynamicSubPage(new SettingsSubPageInfo
		{
			Id = "remotecontrol",
			SvgIcon = RemoteIconSvg,
			ViewModelType = null,
			IsDependendOnEventSelected = true,
			SectionGroup = sectionGroup
		}, "RemoteControl", "RemoteControlDescription", RemoteControlResource.SetName, RemoteControlResource.SetName);
	}

	/// <summary>
	/// Starts the remote control. Call only when it is enabled.
	/// </summary>
	public static void StartRemoteControl(IServiceProvider services)
	{
		// GetRequiredService throws if no RemoteControlService is registered, so a missing
		// registration fails here instead of silently doing nothing.
		var remote = services.GetRequiredService<RemoteControlService>();
		remote.Start();
	}
}

using GalriVio.BaseClassLibrary.Core.Settings;

namespace GalriVio.RemoteControlLibrary.Core.Constants;

/// <summary>
/// Event setting keys for the remote control API.
/// </summary>
public static class RemoteControlSettingsKeys
{
	/// <summary>
	/// Operator control: the operator can control every session of this event from a signed-in
	/// phone (permanent per-event link, long cookie window).
	/// </summary>
	[EventSetting(
		SettingValueType.Bool,
		Group = "Remote control",
		Description = "Operator control: the operator can control every session of this event from a signed-in phone.",
		Default = "false",
		ApiEditable = true
	)]
	public const string OperatorControlEnabled = "RemoteOperatorControlEnabled";

	/// <summary>Guests scan the welcome screen QR to run their own session from their phone.</summary>
	[EventSetting(
		SettingValueType.Bool,
		Group = "Remote control",
		Description = "Guest control: guests scan the QR on the welcome screen to run their own session from their phone, including sending their own photo or video.",
		Default = "false",
		ApiEditable = true
	)]
	public const string GuestControlEnabled = "RemoteGuestControlEnabled";

	/// <summary>
	/// One permanent per-event QR that many guests scan at the same time (no screen control); per-guest
	/// limits unchanged.
	/// </summary>
	[EventSetting(
		SettingValueType.Bool,
		Group = "Remote control",
		Description = "Shared upload: one permanent QR that many guests scan at the same time to send photos or videos from their phone. No screen control; per-guest limits apply.",
		Default = "false",
		ApiEditable = true
	)]
	public const string SharedUploadEnabled = "RemoteSharedUploadEnabled";
}

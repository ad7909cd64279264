namespace GalriVio.RemoteControlLibrary.Core.Constants;

/// <summary>
/// Documented vocabulary for remote command rejections — <see cref="RemoteControlLibrary.Core.Models.CommandResult.Reason"/>.
/// Not an enum on the result itself: failures stay free-form and extensible.
/// </summary>
public static class RemoteCommandRejectReasons
{
	/// <summary>Command StateVersion did not match the live kiosk state — the phone should refresh.</summary>
	public const string StaleState = "stale_state";

	/// <summary>ActionId was not listed on the current KioskState.</summary>
	public const string ActionNotAvailable = "action_not_available";

	/// <summary>Role is not allowed for that action or by event settings.</summary>
	public const string NotAllowedForRole = "not_allowed_for_role";

	/// <summary>Current screen has no adapter or remote opt-in.</summary>
	public const string ScreenNotRemotable = "screen_not_remotable";

	/// <summary>Kiosk invoke threw or the adapter reported failure.</summary>
	public const string ExecutionFailed = "execution_failed";

	/// <summary>Submit fields failed the kiosk's own validation (required, format, max length).</summary>
	public const string InvalidFields = "invalid_fields";
}

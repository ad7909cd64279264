namespace GalriVio.RemoteControlLibrary.Core.Constants;

/// <summary>
/// SignalR hub method names both sides invoke.
/// </summary>
public static class RemoteControlHubMethods
{
	/// <summary>Kiosk (client) invoke: publish/replace the full KioskState for this connection.</summary>
	public const string PublishState = "PublishState";

	/// <summary>Kiosk (client) invoke: acknowledge a command with accept/reject + reason.</summary>
	public const string ReportCommandResult = "ReportCommandResult";

	/// <summary>Remote to kiosk: KioskState.Actions[].Id (+ Args) of the current state.</summary>
	public const string ExecuteCommand = "ExecuteCommand";

	/// <summary>
	/// One guest upload committed to the kiosk's active session
	/// (play along capture advanced, video trim applied).
	/// </summary>
	public const string GuestMediaReady = "GuestMediaReady";

	/// <summary>Whether any guest remote is currently attached to this kiosk.</summary>
	public const string GuestClaimChanged = "GuestClaimChanged";

	/// <summary>Ask the kiosk to publish its current state again.</summary>
	public const string RequestState = "RequestState";
}

namespace GalriVio.RemoteControlLibrary.Core.Constants;

/// <summary>
/// Remote control API routes. HubPath is the PUBLIC SignalR path the kiosk connects to —
/// the API registers the real request filters there, so the path is a fixed contract
/// rather than composed from EndPointDefinitions.
/// </summary>
public static class RemoteControlEndPoints
{
	/// <summary>PC kiosk registers on start (no kiosk auth; hub secrets stay server side).</summary>
	public const string KioskRegister = "remote/kiosk/register";

	/// <summary>Kiosk app quits or signs out.</summary>
	public const string KioskUnregister = "remote/kiosk/unregister";

	/// <summary>
	/// Kiosk mints a single use guest ticket (requires an active session); the response carries the
	/// URL and QR target.
	/// </summary>
	public const string GuestTicketCreate = "remote/guest/ticket";

	/// <summary>Kiosk cancels a pending ask (its session ended); the guest page then shows revoked.</summary>
	public const string GuestTicketRevoke = "remote/guest/ticket/revoke";

	/// <summary>
	/// Operator-only (behind the control owner and API signed-in guard): returns the event's permanent
	/// operator-PIN URL (the signed-in /PIN__operator page) — one per event, first caller creates it.
	/// </summary>
	public const string OperatorLink = "remote/operator/link";

	/// <summary>
	/// Operator-only (behind the control owner and API signed-in guard): returns the kiosk's
	/// current shared-upload QR (far-future link lifetime, moving hourly window), rotating first when asked.
	/// </summary>
	public const string SharedUploadLink = "remote/shared/link";

	/// <summary>Guest page event data: the shared-upload flag and the event's configured limits. Open guard (WAN).</summary>
	public const string SharedUploadInfo = "remote/shared/info";

	/// <summary>Multi-file guest upload start (guest, operator, shared). Open guard (WAN).</summary>
	public const string GuestUploadStart = "remote/guest/upload/start";

	/// <summary>Multi-file guest upload chunks. Open guard (WAN).</summary>
	public const string GuestUploadChunk = "remote/guest/upload/chunk";

	/// <summary>Multi-file guest upload complete. Guest upload cancel also targets this route.</summary>
	public const string GuestUploadComplete = "remote/guest/upload/complete";

	/// <summary>Public SignalR path (WAN-reachable); no API route-prefix rewrite applies.</summary>
	public const string HubPath = "/hubs/remote";

	/// <summary>Same path without the leading slash, for appending to the active API host.</summary>
	public const string Hub = "hubs/remote";

	/// <summary>Query key for multi-tab relay (kiosk sets it; command echo-filter mirrors it).</summary>
	public const string HubChannelQuery = "kioskChannelId";
}

namespace GalriVio.RemoteControlLibrary.Core.Enums;

/// <summary>Outcome of a remote control API call.</summary>
public enum RemoteControlResultCode
{
	/// <summary>
	/// Zero value, so a response whose code was never set reads as Success.
	/// </summary>
	Success,

	InvalidRequest,

	NotAuthorized,

	EventNotFound,

	/// <summary>The relevant guest/operator event setting is off.</summary>
	FeatureDisabled,

	KioskNotFound,

	TicketExpired,

	TicketAlreadyClaimed,

	MediaTypeNotAllowed,

	MediaTooLarge,

	MediaTooLong,

	UploadNotFound,

	UploadIntegrityFailed,

	/// <summary>This guest or link reached its upload cap for the kiosk session.</summary>
	RateLimited,

	UnknownError,

	/// <summary>A shared link's distinct-guest limit is reached: known guests keep uploading.</summary>
	TooManyFiles
}

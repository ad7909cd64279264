#region

using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using GalriVio.BaseClassLibrary.Core.Responses;
using GalriVio.RemoteControlLibrary.Core.Enums;
using GalriVio.RemoteControlLibrary.Core.Constants;

#endregion

namespace GalriVio.RemoteControlLibrary.Core.Models;

/// <summary>Shared base: the ApiResponseEnvelope convention plus a typed result code.</summary>
public abstract class RemoteControlResponse : ApiResponse
{
	/// <summary>
	/// Kept for serializers. ResultCode starts at its zero value, Success, until the payload sets
	/// it.
	/// </summary>
	protected RemoteControlResponse()
	{
	}

	/// <summary>
	/// The base success flag is true only for Success, so the envelope follows the typed code
	/// whatever statusCode is. For example, MediaTooLarge with 200 is still unsuccessful.
	/// </summary>
	protected RemoteControlResponse(
		RemoteControlResultCode resultCode,
		HttpStatusCode          statusCode,
		DateTime                dtStart,
		string                  message = ""
	)
		: base(resultCode == RemoteControlResultCode.Success, statusCode, dtStart, message)
	{
		ResultCode = resultCode;
	}

	/// <summary>Typed outcome the clients branch on instead of parsing message text.</summary>
	public RemoteControlResultCode ResultCode { get; set; }
}

/// <summary>POST remote/kiosk/register body. Announces a kiosk relay and returns what the hub
/// needs; the API caches the channel so guests can join later without their own registration.</summary>
public class KioskRegisterRequest
{
	public string EventCloudId { get; set; } = string.Empty;

	/// <summary>What the kiosk is allowed to expose on this channel. The API copies the flags into
	/// the channel cache at register so guests can join later without a re-register.</summary>
	public bool OperatorEnabled { get; set; }

	public bool GuestEnabled { get; set; }

	public bool SharedUploadEnabled { get; set; }
}

/// <summary>Register / rotate response. Connect to the hub with the API auth token as
/// accessTokenFactory, then invoke RemoteControlHubMethods.PublishState with a state echoing KioskChannelId.</summary>
public class KioskRegisterResponse : RemoteControlResponse
{
	/// <summary>
	/// Parameterless for deserialization. The other constructor only forwards to the base, and
	/// every response type below repeats this pair.
	/// </summary>
	public KioskRegisterResponse()
	{
	}

	public KioskRegisterResponse(
		RemoteControlResultCode resultCode,
		HttpStatusCode          statusCode,
		DateTime                dtStart,
		string                  message = ""
	)
		: base(resultCode, statusCode, dtStart, message)
	{
	}

	/// <summary>
	/// Echo this in every KioskState.KioskChannelId and in the hub query under HubChannelQuery.
	/// </summary>
	public string? KioskChannelId { get; set; }

	/// <summary>Legacy hub URL; prefer API host + RemoteControlEndPoints.Hub + ?kioskChannelId=.</summary>
	[Obsolete("Use the active API host + RemoteControlEndPoints.Hub + ?kioskChannelId= (1.7.0).")]
	public string? HubUrl { get; set; }

	/// <summary>Current flags for this event (also readable without a kiosk: GET status).</summary>
	public bool OperatorEnabled { get; set; }

	public bool GuestEnabled { get; set; }

	public bool SharedUploadEnabled { get; set; }
}

/// <summary>POST remote/kiosk/unregister body. Removes one kiosk channel (multi-window support).</summary>
public class KioskUnregisterRequest
{
	/// <summary>
	/// Names one channel only; other windows' channels stay registered.
	/// </summary>
	public string KioskChannelId { get; set; } = string.Empty;
}

/// <summary>Unregister response. ResultCode is Success when the channel was removed.</summary>
public class KioskUnregisterResponse : RemoteControlResponse
{
	public KioskUnregisterResponse()
	{
	}

	public KioskUnregisterResponse(
		RemoteControlResultCode resultCode,
		HttpStatusCode          statusCode,
		DateTime                dtStart,
		string                  message = ""
	)
		: base(resultCode, statusCode, dtStart, message)
	{
	}
}

/// <summary>POST remote/guest/ticket body (the kiosk, WAN over the API's open guard). Ticket is
/// scoped to the kiosk channel, which carries its session (0..1, at most one per kiosk in 1.0).</summary>
public class GuestTicketCreateRequest
{
	public string EventCloudId { get; set; } = string.Empty;

	public string KioskChannelId { get; set; } = string.Empty;

	public string? SessionCloudId { get; set; }
}

/// <summary>Ticket response: GuestUrl renders as the QR; the 128 bit secret lives only in the URL
/// fragment, readable by the guest's browser JS, never sent to servers.</summary>
public class GuestTicketCreateResponse : RemoteControlResponse
{
	public GuestTicketCreateResponse()
	{
	}

	public GuestTicketCreateResponse(
		RemoteControlResultCode resultCode,
		HttpStatusCode          statusCode,
		DateTime                dtStart,
		string                  message = ""
	)
		: base(resultCode, statusCode, dtStart, message)
	{
	}

	/// <summary>
	/// Keep this so the ticket can be revoked when the session ends.
	/// </summary>
	public string? TicketId { get; set; }
	/// <summary>
	/// The secret sits in this URL's fragment, so the QR must carry the URL whole.
	/// </summary>
	public string? GuestUrl { get; set; }
	public DateTime? ExpiresAtUtc { get; set; }

	/// <summary>What the guest page may offer: Photo, Video, or both. Copied from the event settings at
	/// mint; the page filters its quick photo/video links by it. Limits ride along so the page can show
	/// honest messages before uploading.</summary>
	public RemoteMediaKinds AllowedMedia { get; set; }

	public int MaxVideoSeconds { get; set; }
	public long MaxPhotoBytes { get; set; }
	public long MaxVideoBytes { get; set; }

	/// <summary>Cap on distinct shared upload guests per session (per-guest photo+video caps still apply).</summary>
	public int MaxFiles { get; set; }
}

/// <summary>POST remote/guest/ticket/revoke body (the kiosk cancels a pending ask when the session
/// that minted the ticket ends, so no display can still work remote control afterwards).</summary>
public class GuestTicketRevokeRequest
{
	public string TicketId { get; set; } = string.Empty;
}

/// <summary>Revoke response (Success also when the ticket was already gone, so kiosk cleanup is idempotent).</summary>
public class GuestTicketRevokeResponse : RemoteControlResponse
{
	public GuestTicketRevokeResponse()
	{
	}

	public GuestTicketRevokeResponse(
		RemoteControlResultCode resultCode,
		HttpStatusCode          statusCode,
		DateTime                dtStart,
		string                  message = ""
	)
		: base(resultCode, statusCode, dtStart, message)
	{
	}
}

/// <summary>POST remote/operator/link body (the signed-in /PIN__operator page, behind the API's
/// authenticated guard). Rotate &#61; true retires the event's previous permanent operator link.</summary>
public class OperatorLinkRequest
{
	public string KioskChannelId { get; set; } = string.Empty;

	/// <summary>
	/// Rotating retires the previous permanent operator link for this event. When the kiosk relay
	/// is registered, the active link is stored on the channel so MAUI can show the same QR
	/// immediately (same-PC registers).
	/// </summary>
	public bool Rotate { get; set; }
}

/// <summary>Operator QR response; the permanent URL survives restarts (one per event, first caller wins).</summary>
public class OperatorLinkResponse : RemoteControlResponse
{
	public OperatorLinkResponse()
	{
	}

	public OperatorLinkResponse(
		RemoteControlResultCode resultCode,
		HttpStatusCode          statusCode,
		DateTime                dtStart,
		string                  message = ""
	)
		: base(resultCode, statusCode, dtStart, message)
	{
	}

	/// <summary>QR URL; null when OperatorEnabled is false (link withheld, the event setting gates it).</summary>
	public string? OperatorUrl { get; set; }

	/// <summary>Current flag for this event (also readable without a kiosk: GET status). A false here
	/// means the link came back without a URL because the operator feature is off.</summary>
	public bool OperatorEnabled { get; set; }
}

/// <summary>POST remote/shared/link body (the signed-in kiosk admin, behind the authenticated guard).
/// Rotate=true retires the event's previous shared-upload link (one active link replaces it).</summary>
public class SharedUploadLinkRequest
{
	public string KioskChannelId { get; set; } = string.Empty;

	/// <summary>
	/// Rotating retires the previous permanent shared-upload link for this event. When the kiosk relay
	/// is registered, the active link is stored on the channel so MAUI can show the same QR
	/// immediately (same-PC registers).
	/// </summary>
	public bool Rotate { get; set; }
}

/// <summary>Shared-upload QR response. ExpiresAtUtc is the link lifetime (far future, so the
/// moving-window timestamp cannot be mistaken for a hard expiry); RefreshAfterUtc is the soft
/// moving-window hint for display timers. Present even while SharedUploadEnabled is false, so the
/// kiosk shows a paused QR the moment the feature is switched on.</summary>
public class SharedUploadLinkResponse : RemoteControlResponse
{
	public SharedUploadLinkResponse()
	{
	}

	public SharedUploadLinkResponse(
		RemoteControlResultCode resultCode,
		HttpStatusCode          statusCode,
		DateTime                dtStart,
		string                  message = ""
	)
		: base(resultCode, statusCode, dtStart, message)
	{
	}

	/// <summary>
	/// Can be non-null while SharedUploadEnabled is false; that pair is the paused QR.
	/// </summary>
	public string? SharedUploadUrl { get; set; }

	/// <summary>The link's lifetime ceiling (UTC). Sent far in the future; kept as the end of the
	/// moving window for compatibility. Do not treat it as the practical deadline.</summary>
	public DateTime? ExpiresAtUtc { get; set; }

	/// <summary>Start of the current moving window (UTC), rounded to the hour. Changes over time by
	/// design, so it must not be displayed as a link expiry. Display timers add the fixed window duration.</summary>
	public DateTime? RefreshAfterUtc { get; set; }

	/// <summary>Whether the shared link currently works; false with a live URL is the paused state.</summary>
	public bool SharedUploadEnabled { get; set; }
}

/// <summary>POST remote/shared/info body (the guest page, WAN over the API's open guard). No secret
/// overloading, same stance as guest upload; the guest key is decorative on shared routes.</summary>
public class SharedUploadInfoRequest
{
	public string Code { get; set; } = string.Empty;

	/// <summary>
	/// Null on a first visit. Admitted needs a known GuestId, so it then comes back false.
	/// </summary>
	public string? GuestId { get; set; }
}

/// <summary>Shared guest page data: event-level limits for the page's client caps, plus the
/// per-caller admission picture (cap preview, also re-checked by upload start). No session or event
/// secrets are exposed. Configured per event in settings, no client-side defaults.</summary>
public class SharedUploadInfoResponse : RemoteControlResponse
{
	public SharedUploadInfoResponse()
	{
	}

	public SharedUploadInfoResponse(
		RemoteControlResultCode resultCode,
		HttpStatusCode          statusCode,
		DateTime                dtStart,
		string                  message = ""
	)
		: base(resultCode, statusCode, dtStart, message)
	{
	}

	/// <summary>Whether the shared link currently works (the QR may linger after it is disabled).</summary>
	public bool SharedUploadEnabled { get; set; }

	/// <summary>This caller has an open admission window (GuestId known and uploaded within the linger).</summary>
	public bool Admitted { get; set; }

	/// <summary>When the open window closes (UTC); null when not admitted. The dwell clock runs from
	/// the caller's last shared upload, not from the link loading.</summary>
	public DateTime? AdmittedUntilUtc { get; set; }

	/// <summary>The kiosk's relay channel is state relay connected right now (its window is open). An
	/// offline kiosk means the guest page must not pretend uploads reach the kiosk: it shows a waiting
	/// notice and disables choosing until the kiosk reconnects.</summary>
	public bool KioskOnline { get; set; }

	/// <summary>What shared uploads may send (the event's RemoteSharedUploadMedia setting). Bytes over
	/// the limit fail instantly at upload start, so the page shows them in the limits line.</summary>
	public RemoteMediaKinds AllowedMedia { get; set; }

	public int MaxVideoSeconds { get; set; }
	public long MaxPhotoBytes { get; set; }
	public long MaxVideoBytes { get; set; }
}

/// <summary>POST remote/guest/upload/start body (the guest remote, WAN over the API's open guard).</summary>
public class GuestUploadStartRequest
{
	/// <summary>The ticket secret, as a body string over HTTPS; never placed in URLs.</summary>
	public string TicketId { get; set; } = string.Empty;

	public RemoteMediaType MediaType { get; set; } = RemoteMediaType.Image;

	/// <summary>Total final file size in bytes (sanity cap: not a media type limit).</summary>
	public long FileSizeBytes { get; set; }

	/// <summary>Lowercase file extension, or empty for none.</summary>
	public string FileExtension { get; set; } = string.Empty;

	/// <summary>Lowercase hex sha256 of the complete file, verified at complete.</summary>
	public string Sha256Hash { get; set; } = string.Empty;

	/// <summary>Capture slot this media fulfills (sequential play along asks).</summary>
	public int CaptureIndex { get; set; }

	/// <summary>Video trim start in ms (project frame data applied at complete); null for the whole file.</summary>
	public int? TrimStartMs { get; set; }

	/// <summary>Trim length in ms; null for the whole file.</summary>
	public int? TrimDurationMs { get; set; }

	/// <summary>Distinct guest id; used on shared routes.</summary>
	public string? GuestId { get; set; }

	/// <summary>Operator route code; empty on guest route.</summary>
	public string? OperatorCode { get; set; }

	/// <summary>Shared link code; empty on control routes.</summary>
	public string? SharedCode { get; set; }
}

/// <summary>Upload start result. ChunkSizeBytes/ChunkCount drive the multipart array loop.</summary>
public class GuestUploadStartResponse : RemoteControlResponse
{
	public GuestUploadStartResponse()
	{
	}

	public GuestUploadStartResponse(
		RemoteControlResultCode resultCode,
		HttpStatusCode          statusCode,
		DateTime                dtStart,
		string                  message = ""
	)
		: base(resultCode, statusCode, dtStart, message)
	{
	}

	/// <summary>
	/// Must accompany every chunk and the complete or cancel call for this upload.
	/// </summary>
	public string? UploadId { get; set; }
	public int ChunkSizeBytes { get; set; }
	public int ChunkCount { get; set; }
}

/// <summary>One chunk of an upload, as multipart/form-data on the shared API client.</summary>
public class GuestUploadChunkRequest
{
	/// <summary>
	/// Being const, these names are copied into calling code at compile time, so a change needs
	/// client and API rebuilt together.
	/// </summary>
	public const string TicketField = "ticket";
	public const string GuestIdField = "guest";
	public const string OperatorCodeField = "operator";
	public const string SharedCodeField = "shared";
	public const string UploadIdField = "uploadid";
	public const string ChunkIndexField = "chunkindex";
	public const string ChunkField = "chunk";

	/// <summary>
	/// Always sent, even when empty, unlike the optional ids below.
	/// </summary>
	public string TicketId { get; set; } = string.Empty;

	public string UploadId { get; set; } = string.Empty;

	public int ChunkIndex { get; set; }

	public string? GuestId { get; set; }

	public string? OperatorCode { get; set; }

	public string? SharedCode { get; set; }

	/// <summary>Raw chunk bytes; the API lands them in a temp file and reports progress by bytes written.</summary>
	public byte[]? Data { get; set; }

	/// <summary>Build the multipart body: text fields plus a byte[] "chunk" part.</summary>
	public MultipartFormDataContent GetForm()
	{
		// The caller owns the returned form. Disposing it also disposes every part added here.
		MultipartFormDataContent form = new MultipartFormDataContent();

		form.Add(new StringContent(TicketId, System.Text.Encoding.UTF8), TicketField);

		// Optional route ids are left out entirely when null or empty, so the API sees no field
		// rather than a blank one.
		if (!string.IsNullOrEmpty(GuestId))
		{
			form.Add(new StringContent(GuestId, System.Text.Encoding.UTF8), GuestIdField);
		}

		if (!string.IsNullOrEmpty(OperatorCode))
		{
			form.Add(new StringContent(OperatorCode, System.Text.Encoding.UTF8), OperatorCodeField);
		}

		if (!string.IsNullOrEmpty(SharedCode))
		{
			form.Add(new StringContent(SharedCode, System.Text.Encoding.UTF8), SharedCodeField);
		}

		// Always sent, like the ticket.
		form.Add(new StringContent(UploadId, System.Text.Encoding.UTF8), UploadIdField);
		// Invariant culture keeps the index as plain digits whatever the machine's locale.
		form.Add(new StringContent(ChunkIndex.ToString(CultureInfo.InvariantCulture), System.Text.Encoding.UTF8), ChunkIndexField);

		// Null Data becomes a zero-length chunk part instead of throwing.
		ByteArrayContent chunkContent = new ByteArrayContent(Data ?? Array.Empty<byte>());
		chunkContent.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
		// The file name makes this a file part, which sets the chunk bytes apart from the text
		// fields. The name is fixed and carries no per-upload data.
		form.Add(chunkContent, ChunkField, "chunk.bin");

		return form;
	}
}

/// <summary>Chunk write result; nothing beyond the envelope, the client just awaits success.</summary>
public class GuestUploadChunkResponse : RemoteControlResponse
{
	public GuestUploadChunkResponse()
	{
	}

	public GuestUploadChunkResponse(
		RemoteControlResultCode resultCode,
		HttpStatusCode          statusCode,
		DateTime                dtStart,
		string                  message = ""
	)
		: base(resultCode, statusCode, dtStart, message)
	{
	}

	/// <summary>
	/// Echo of the chunk index written, so the client can match replies to sends.
	/// </summary>
	public int ChunkIndex { get; set; }
}

/// <summary>POST remote/guest/upload/complete body (guest/upload/cancel reuses this shape).</summary>
public class GuestUploadCompleteRequest
{
	public string TicketId { get; set; } = string.Empty;

	public string UploadId { get; set; } = string.Empty;

	/// <summary>Echo of the play along capture slot (sanity and server side record).</summary>
	public int CaptureIndex { get; set; }

	/// <summary>Video trim start in ms from the guest project frame; the kiosk crops on the active pixel source.</summary>
	public int? TrimStartMs { get; set; }

	/// <summary>Trim length in ms; null for the whole file.</summary>
	public int? TrimDurationMs { get; set; }

	/// <summary>Distinct guest id; used on shared routes.</summary>
	public string? GuestId { get; set; }

	/// <summary>Operator route code; empty on guest route.</summary>
	public string? OperatorCode { get; set; }

	/// <summary>Shared link code; empty on control routes.</summary>
	public string? SharedCode { get; set; }
}

/// <summary>Complete result; CloudId is the ReceiverKiosk non temporary StorageItem reference.</summary>
public class GuestUploadCompleteResponse : RemoteControlResponse
{
	public GuestUploadCompleteResponse()
	{
	}

	public GuestUploadCompleteResponse(
		RemoteControlResultCode resultCode,
		HttpStatusCode          statusCode,
		DateTime                dtStart,
		string                  message = ""
	)
		: base(resultCode, statusCode, dtStart, message)
	{
	}

	public string? CloudId { get; set; }
	public RemoteMediaType MediaType { get; set; }
}

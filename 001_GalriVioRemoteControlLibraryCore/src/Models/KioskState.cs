#region

using GalriVio.RemoteControlLibrary.Core.Enums;

#endregion

namespace GalriVio.RemoteControlLibrary.Core.Models;

/// <summary>
/// The kiosk's live, authoritative session state. Published to remote clients via
/// SignalR on every transition (and re-sendable on request). Contains everything a
/// remote needs to render the current prompt and the legal actions right now.
/// </summary>
public class KioskState
{
	/// <summary>Cloud id of the live session, or null on the welcome/idle screens.</summary>
	public string? SessionCloudId { get; set; }

	/// <summary>Which Screen is showing: welcome | capture | preview | layout | greeting |
	/// base_elements | background | theme | text | share | photo_capture | photo_theme |
	/// pin_pad, or any Screen key from the event's screen order. Unknown keys render no remote UI.</summary>
	public string ScreenKey { get; set; } = string.Empty;

	/// <summary>Headline: category name here, screen title on classic screens.</summary>
	public string? Title { get; set; }

	public string? Subtitle { get; set; }

	/// <summary>Optional item list for selection screens (category, frame, audio...). Null or empty when none.</summary>
	public List<RemoteChoice>? Choices { get; set; }

	/// <summary>Optional determinate list progress for long lists (frames, audio).</summary>
	public RemoteProgress? Progress { get; set; }

	/// <summary>Current display item body: segment text, layout name, theme name, the meaning of a sign.</summary>
	public string? Body { get; set; }

	/// <summary>Form fields when the current screen has a non-empty data schema; filled with current values.</summary>
	public List<RemoteField>? Fields { get; set; }

	/// <summary>Set while the kiosk wants photos or videos from the remote (a play-along segment's recording request).</summary>
	public RemoteMediaRequest? MediaRequest { get; set; }

	/// <summary>Share link to show the remote after a print (operator layout only; renders a QR there).</summary>
	public string? ShareUrl { get; set; }

	/// <summary>Media already captured this session, oldest first; both roles.</summary>
	public List<RemoteMediaRef>? Media { get; set; }

	/// <summary>True when any guest remote is attached to this kiosk, for operator badging.</summary>
	public bool GuestClaimed { get; set; }

	/// <summary>Theme colors for remote clients; lets the phone UI style buttons.</summary>
	public RemoteTheme? Theme { get; set; }

	/// <summary>
	/// Identifies this kiosk relay. The kiosk fills it at register and includes it in every PublishState.
	/// </summary>
	public string KioskChannelId { get; set; } = string.Empty;

	/// <summary>Identifies the event this kiosk serves; the relay filters by it.</summary>
	public string EventCloudId { get; set; } = string.Empty;

	/// <summary>Monotonic within a relay channel, including across shared-display handoffs; duplicates ignored.</summary>
	public long StateVersion { get; set; }

	/// <summary>The legal actions right now, rendered as buttons.</summary>
	public List<RemoteAction> Actions { get; set; } = new List<RemoteAction>();
}

/// <summary>One legal action from the kiosk's current state, rendered as a primary or secondary button.</summary>
public class RemoteAction
{
	/// <summary>Stable id the client echoes back in a command.</summary>
	public string Id { get; set; } = string.Empty;

	public string Label { get; set; } = string.Empty;

	public RemoteActionStyle Style { get; set; }

	/// <summary>
	/// Defaults to true, so an action that never sets it is enabled.
	/// </summary>
	public bool Enabled { get; set; } = true;

	/// <summary>
	/// Defaults to Guest. A command's Role is checked against this, so an operator-only action must
	/// set Operator explicitly.
	/// </summary>
	public RemoteRole Role { get; set; } = RemoteRole.Guest;

	/// <summary>http(s) URL to open on the guest's phone (share page, captured photo). Null for commands.</summary>
	public string? Url { get; set; }
}

/// <summary>One selectable item in a remote list (a category or frame to pick, a photo to play along with).</summary>
public class RemoteChoice
{
	/// <summary>
	/// For the Choice action this is the value sent under Args[ChoiceIdArg]. For select field
	/// options it is the submitted value.
	/// </summary>
	public string Id { get; set; } = string.Empty;

	public string Label { get; set; } = string.Empty;

	/// <summary>
	/// Fallback when ImageCloudId is null or its bytes cannot be resolved.
	/// </summary>
	public string? ThumbUrl { get; set; }

	/// <summary>Cloud id of a dedicated showcase image (library browse rows); the remote resolves the
	/// bytes from the API, with ThumbUrl as fallback. Null means the thumb or library preview is used.</summary>
	public string? ImageCloudId { get; set; }

	/// <summary>Showcase media type for ImageCloudId; null resolves as image.</summary>
	public RemoteMediaType? ImageMediaType { get; set; }
}

/// <summary>A plain media reference; the client resolves the bytes through the API with the guest ticket.</summary>
public class RemoteMediaRef
{
	/// <summary>API CloudId of the captured photo/video.</summary>
	public string CloudId { get; set; } = string.Empty;

	/// <summary>Image vs video, so the remote can show a play icon.</summary>
	public RemoteMediaType MediaType { get; set; } = RemoteMediaType.Image;
}

/// <summary>
/// One Screen data field as rendered remote-side. Mirrors the Figma data schema keys 1:1:
/// fields[].type maps to Kind, options[].label/value to Options, defaultValue to Value.
/// </summary>
public class RemoteField
{
	/// <summary>
	/// Key under which SubmitFields sends this field's value in Args.
	/// </summary>
	public string Id { get; set; } = string.Empty;

	public string Label { get; set; } = string.Empty;

	public RemoteFieldKind Kind { get; set; } = RemoteFieldKind.Text;

	public bool Required { get; set; }

	/// <summary>
	/// Carried as text for every Kind, since Args maps strings to strings.
	/// </summary>
	public string? Value { get; set; }

	public string? Placeholder { get; set; }

	/// <summary>Select choices: Label shown, Id submitted.</summary>
	public List<RemoteChoice>? Options { get; set; }

	/// <summary>Error to display after a rejected submit (required field, bad format, max length).</summary>
	public string? Error { get; set; }
}

/// <summary>
/// The kiosk's active ask for remote media (play along with a subtitle). Sequential: the kiosk sets
/// NextCaptureIndex to where it needs the next file; remotes pre add their existing captures so a
/// second phone, or a reload, continues instead of restarting at zero. Received counts both sources.
/// </summary>
public class RemoteMediaRequest
{
	/// <summary>
	/// Files the ask wants. Defaults to 1, so a request built without it asks for one file.
	/// </summary>
	public int Total { get; set; } = 1;

	/// <summary>Cap for video segments in seconds; 0 means unlimited (a guest video segment needs a cap).</summary>
	public int MaxVideoSeconds { get; set; }

	/// <summary>
	/// Counts kiosk and remote files together, so Total minus Received is what is still missing:
	/// Total 3, Received 1 leaves 2.
	/// </summary>
	public int Received { get; set; }

	/// <summary>Of Total: photo only or video only.</summary>
	public RemoteMediaType Kind { get; set; } = RemoteMediaType.Image;

	/// <summary>
	/// Slot the next upload names as CaptureIndex. A reload or second phone resumes here instead of
	/// at zero.
	/// </summary>
	public int NextCaptureIndex { get; set; }
}

/// <summary>Determinate progress shown as a bar plus counter on a waiting screen (frame/audio downloads).</summary>
public class RemoteProgress
{
	public int? Countdown { get; set; }
	public int? Percent { get; set; }
}

/// <summary>
/// A remote's request to run one action from the latest state; the kiosk answers with a
/// CommandResult carrying the same CommandId.
/// </summary>
public class RemoteCommand
{
	/// <summary>Cloud id created client side; echoed in the result so the client matches outcomes.</summary>
	public string CommandId { get; set; } = string.Empty;

	/// <summary>
	/// Required: the state version the client rendered. The kiosk rejects with stale_state when its
	/// live StateVersion moved on, so remote/kiosk/operator double taps are idempotent.
	/// </summary>
	public long StateVersion { get; set; }

	/// <summary>Must be one of the KioskState.Actions ids from the most recent state.</summary>
	public string ActionId { get; set; } = string.Empty;

	/// <summary>Role of the sender; validated against the action's Role and the event feature flags.</summary>
	public RemoteRole Role { get; set; } = RemoteRole.Guest;

	public string? SessionCloudId { get; set; }

	/// <summary>Optional per action arguments (form field values as key/value, etc.).</summary>
	public Dictionary<string, string>? Args { get; set; }
}

/// <summary>Outcome of an executed command, published back over the hub so the phone can await it.</summary>
public class CommandResult
{
	/// <summary>
	/// Copied from RemoteCommand.CommandId so the phone can match this outcome to its pending tap.
	/// </summary>
	public string CommandId { get; set; } = string.Empty;

	/// <summary>True when the kiosk ran the action; false when rejected (state changed, not available, invalid).</summary>
	public bool Accepted { get; set; }

	/// <summary>
	/// On rejection, usually a RemoteCommandRejectReasons value. Any string is allowed, so a new
	/// failure needs no contract change.
	/// </summary>
	public string? Reason { get; set; }
}

/// <summary>
/// Sent by the hub to the originating guest remote right after a guest upload commits: the
/// asked for photo/video is now in the session and the kiosk has advanced past it. Carries the
/// same metadata a captured file had, so a guest photo indistinguishable from native.
/// </summary>
public class GuestMediaReady
{
	/// <summary>
	/// Ticket of the guest remote this is delivered to.
	/// </summary>
	public string TicketId { get; set; } = string.Empty;

	public string CloudId { get; set; } = string.Empty;

	public RemoteMediaType MediaType { get; set; } = RemoteMediaType.Image;

	/// <summary>The asked capture slot this media fulfilled.</summary>
	public int CaptureIndex { get; set; }

	/// <summary>Video trim, already applied kiosk side before publish. Photos carry no trim.</summary>
	public int? TrimStartMs { get; set; }

	/// <summary>
	/// Length of the trimmed span. Both trim values null means the whole clip.
	/// </summary>
	public int? TrimDurationMs { get; set; }

	/// <summary>True for shared link uploads, which land in the unused library pool instead of the
	/// active session (CaptureIndex is meaningless there).</summary>
	public bool IsSharedUpload { get; set; }

	/// <summary>The distinct guest that uploaded it; shared uploads only (the kiosk tells the
	/// operator which guest sent it). Null for guest control, where the ticket id identifies them.</summary>
	public string? GuestId { get; set; }
}

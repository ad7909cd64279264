using System.ComponentModel;

namespace GalriVio.SessionManagementLibrary.Core.Models.Dto;

/// <summary>
/// Mode a session was started in. Drives which AI pipeline runs and which template
/// /frame pair the manager-side renderer applies. The integer values are stable
/// wire identifiers — appending new modes is fine, repurposing an existing value
/// is not (sessions already in production would silently change behaviour).
/// </summary>
public enum SessionStartModeFormat
{
    /// <summary>
    /// Photo = 0 is what an unset SessionStartFormat reads as, so a session created without a mode
    /// counts as a photo session.
    /// </summary>
    Photo = 0,
    Gif = 1,
    Video = 2,
    Boomerang = 3,
    Game = 4,
    ActivationCam = 5,
    ActivationProCam = 6,
    SlowMotion = 12,
}

/// <summary>
/// Sub-stage of an in-flight session, populated incrementally by the manager
/// pipeline as it walks through capture → AI → composition → finalize.
///
/// Used by the manager's session card overlays, throbber text, and progress
/// reporting. The integer values are persisted in the local SQLite database
/// (<c>Sessions.ProcessStatus</c>) so the numbering MUST stay stable — never
/// repurpose an existing value, only append new ones.
/// </summary>
public enum SessionProcessStatus
{
    /// <summary>
    /// NotStarted = 0 is the value in a fresh DTO, matching RenderStage.None.
    /// </summary>
    NotStarted = 0,
    GatheringInputs = 1,
    ProcessingStarted = 2,
    PreviewReady = 3,
    Completed = 4,
    Pending = 8,
}

/// <summary>
/// Terminal outcome code attached to a session run. Both legacy and V4 wire
/// integer discriminators use these values, so the numbering is part of the
/// API contract — never reorder, only append.
/// </summary>
public enum SessionResultCode
{
    /// <summary>
    /// None = 0 is what an unassigned ResultCode holds, so a session or response with no recorded
    /// outcome reads None, never Success.
    /// </summary>
    None = 0,
    Success = 1,

    [Description("Ai Effect Error")]
    AiEffectError = 2,

    [Description("Face Swap Error")]
    FaceSwapError = 3,

    [Description("Ai Motion Error")]
    AiMotionError = 4,

    [Description("Background Remover Error")]
    BackgroundRemoverError = 5,

    [Description("User Canceled")]
    UserCanceled = 6,

    RequestNotValid = 7,

    DeviceLicenceNotFound = 8,

    LicenceNotFound = 9,

    CreateFailed = 10,

    SessionNotFound = 11,

    CameraError = 12,

    LicenseIsNotValid = 13,

    Conflict = 14,

    Unauthorized = 15,

    /// <summary>
    /// New on v4 — gallery render pipeline failed to compose the final
    /// shareable image. v3-1 surfaced this as
    /// <c>RenderStarted = TemplateRenderStarted</c>
    /// + a generic legacy status. v4 exposes it explicitly so the manager and
    /// guest microsite can show a clear "rendering failed — try again" message.
    /// </summary>
    [Description("Render Error")]
    RenderError = 16,

    /// <summary>
    /// Session was cut short — the guest abandoned it mid-flow, so this is a
    /// user-initiated interruption rather than a failure. Distinct from
    /// <see cref="RequestNotValid"/> (which implies a mistake or bad submission
    /// by the user) and <see cref="UserCanceled"/> (an explicit cancel): an
    /// Interrupted result is never considered a fault. Surfaced on the gallery
    /// card so partial sessions are visible rather than silently missing.
    /// </summary>
    [Description("Interrupted")]
    Interrupted = 17,
    ErrorMediumFileNotFound = 18,
    ErrorOriginalFileNotFound = 19,
    MediaItemUnavailable = 20,
    NoSharableProduct = 21,
}

/// <summary>
/// Marks how far the result-render pipeline progressed for a given session.
///
/// Stored on the persisted <see cref="SessionResultDtoModel"/>
/// (<c>RenderStarted</c>) and on the manager-local session row
/// (<c>Sessions.StartRender</c>) so resume-after-crash logic can skip already-
/// completed phases. Like <see cref="SessionProcessStatus"/>, the integer values
/// are part of the on-disk schema — append new stages, don't repurpose.
/// </summary>
public enum RenderStage
{
    /// <summary>Render hasn't begun. Initial value for a fresh session row.</summary>
    None = 0,
    /// <summary>Original capture canvas being generated (no AI yet).</summary>
    OriginalCaptureGeneration = 1,
    /// <summary>Composition preview is being rendered for the sharing screen.</summary>
    PreviewGeneration = 2,
    /// <summary>AI transformers (restyle, face swap, background remove) finished; compositing next.</summary>
    MediaTransformersAppliedGeneration = 3,
    /// <summary>Final composited image is being written to disk for sharing/printing.</summary>
    FinalRender = 4,
    /// <summary>The originals (the captures without AI) rendered early: the original capture canvas.</summary>
    Originals = OriginalCaptureGeneration,
}

/// <summary>
/// Shared by SessionPaymentOptions.PaymentTimingOption and SessionLeadFormOptions.TimingOption.
/// AtStartScreen = 0 is what either reads as when unset.
/// </summary>
public enum PageTimingOption
{
    AtStartScreen = 0,
    AtSharingScreen = 1,
    AfterSharingScreen = 2
}

/// <summary>
/// PrintDownload = 0 is the unset default, so a payment setup that omits this prices both print and
/// download.
/// </summary>
public enum FeaturePricingOption
{
    /// <summary>Pricing applies to both physical print and digital download.</summary>
    PrintDownload = 0,

    /// <summary>Pricing covers printed output only; download is free.</summary>
    PrintOnly = 1,

    /// <summary>Pricing covers digital download only; print is free.</summary>
    DownloadOnly = 2,
    NoCharge = 5,
    Option1 = 6,
    Option3 = 7,
    PerSessionOnly = 9,
    PricePerFeature = 10,
}

using GalriVio.UserDataLibrary.Core.Interfaces;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using GalriVio.UserDataLibrary.Core.Models.SettingsEntry;

namespace GalriVio.SessionManagementLibrary.Core.Models.Dto;

/// <summary>
/// Result payload produced by one guest session run (capture → payment → optional lead form →
/// AI pipeline → recording → sharing). Persisted to the legacy <c>proc_sessionresults</c>
/// root + child tables; the server exposes it through
/// <see cref="Api.GetSessionResultResponse"/>, which feeds both the manager UI and the
/// guest microsite.
/// </summary>
public class SessionResultDtoModel : IVersionControlDtoModel
{
    /// <summary>
    /// Stable identifier shared with <c>VolatileCapturesModel.SessionResultCloudId</c>
    /// so every captured media line points back to its parent result.
    /// </summary>
    public string CloudId { get; set; }

    /// <summary>
    /// Mode the session was started in.
    /// </summary>
    public SessionStartModeFormat SessionStartFormat { get; set; }

    /// <summary>
    /// Payment configuration applied to this session. Mirrors
    /// <c>proc_sessionresults{PaymentActive, PaymentOption, SessionPrice, PrintPrice,
    /// PaymentAccountId}</c>.
    /// </summary>
    public SessionPaymentOptions PaymentOptions { get; set; }

    /// <summary>
    /// Payment outcomes recorded after the session ran. Mirrors
    /// <c>proc_sessionresults{IsSessionPricePaid, IsPaymentQrGenerated, PrintPaidCount,
    /// PrintSpentCount, IsFinishButtonClicked}</c>.
    /// </summary>
    public SessionPaymentResults PaymentResults { get; set; } = new();

    /// <summary>
    /// Lead-form configuration for this session. Mirrors
    /// <c>proc_sessionresults{IsLeadCaptureActive, LeadCaptureOption}</c>. The fields the
    /// guest fills in are stored separately in <see cref="LeadFormElements"/>.
    /// </summary>
    public SessionLeadFormOptions LeadFormOptions { get; set; }

    /// <summary>
    /// Lead-form outcome — whether the guest submitted and which value each field carried.
    /// </summary>
    public SessionLeadFormResults LeadFormResults { get; set; } = new();

    /// <summary>
    /// Multi-scan leads. Empty until a second guest scans; once populated the root
    /// <see cref="LeadFormResults"/> holds lead 1 and each later scan appends one more
    /// entry. The manager renders one CSV row per lead and pays for each one.
    /// </summary>
    public List<SessionLeadFormResults> Leads { get; set; } = new();

    /// <summary>
    /// Media metadata (type and aspect ratio) of the session's results.
    /// </summary>
    public List<SessionResultMediaInfoDtoModel> ResultMedias { get; set; } = new();

    public int RequestedCaptureCount { get; set; }

    /// <summary>
    /// Cloud ids of each captured media line, in capture order.
    /// </summary>
    public List<string> CaptureResultCloudIds { get; set; } = new();

    /// <summary>
    /// Client-side timestamp set when the guest accepts the disclaimer. <c>null</c> when
    /// the disclaimer was not shown. Mirrors <c>proc_sessionresults.DateDisclamerAccepted</c>.
    /// </summary>
    public DateTime? DisclamerAcceptedTime { get; set; }

    /// <summary>
    /// Disclaimer configuration snapshot for row parity with legacy
    /// <c>proc_sessionresults.DisclamerExist</c>. Canonical wording remains the resolved
    /// <c>Disclaimer</c> event setting so non-GUID promo copy continues to reach the microsite.
    /// </summary>
    public SessionDisclaimerOptions DisclaimerOptions { get; set; }

    public SessionResultCode ResultCode { get; set; }

    public string Message { get; set; }

    /// <summary>
    /// Optional preview image shown while transformations are still running.
    /// </summary>
    public string LoadingPreviewImageCloudId { get; set; }

    /// <summary>
    /// Cloud id of the gallery (<c>VolatileGalleriesModel</c>) this session's captures
    /// belong to. <c>0</c> when the session was not assigned to a gallery.
    /// </summary>
    public long GalleryOrderId { get; set; }

    public bool FaceSwapGallerySelected { get; set; }

    public SessionProcessStatus ProcessStatus { get; set; }

    public string EventCloudId { get; set; }

    public bool HiddenOnDevice { get; set; }

    public string SelectedTemplateCloudId { get; set; }

    /// <summary>
    /// Ordered transformer outputs applied to this session, keyed by transformer
    /// (<see cref="TransformerResultKeys"/>). This is the source of truth: every feature
    /// (API, manager, server) reads and writes it, and the retired per-transformer
    /// list properties below are a write-only back-compat mirror for v3-1 and older readers,
    /// removed once support for v3-1 ends. Entries are independent AI passes and may reference the same
    /// captured source.
    /// </summary>
    public List<TransformerResultDtoModel> TransformerResults { get; set; } = new();

    /// <summary>
    /// Ai Effect outputs. <para><b>Deprecated:</b> kept so v3-1 and older sessions still
    /// load. <see cref="TransformerResults"/> is the source of truth and the server derives
    /// this from it on write; do not write it in new code. It, its removal from the row, and the
    /// entire <see cref="TransformerResultKeys.Legacy"/> read-back accommodation are dead the
    /// moment v3-1 clients are retired and get removed together (data migration).</para>
    /// </summary>
    [Obsolete("Use TransformerResults. Kept for v3-1 / older readers; the server derives it from TransformerResults (api #324).")]
    public List<string> AiEffectResultCloudIds { get; set; } = new();

    /// <summary>
    /// Face Swap outputs. <para><b>Deprecated:</b> kept so v3-1 and older sessions still
    /// load. <see cref="TransformerResults"/> is the source of truth and the server derives
    /// this from it on write; do not write it in new code. It, its removal from the row, and the
    /// entire <see cref="TransformerResultKeys.Legacy"/> read-back accommodation are dead the
    /// moment v3-1 clients are retired and get removed together (data migration).</para>
    /// </summary>
    [Obsolete("Use TransformerResults. Kept for v3-1 / older readers; the server derives it from TransformerResults (api #324).")]
    public List<string> FaceSwapResultCloudIds { get; set; } = new();

    /// <summary>
    /// AI Motion (Kling) video outputs. <para><b>Deprecated:</b> kept so v3-1 and older sessions still
    /// load. <see cref="TransformerResults"/> is the source of truth and the server derives
    /// this from it on write; do not write it in new code. It, its removal from the row, and the
    /// entire <see cref="TransformerResultKeys.Legacy"/> read-back accommodation are dead the
    /// moment v3-1 clients are retired and get removed together (data migration).</para>
    /// </summary>
    [Obsolete("Use TransformerResults. Kept for v3-1 / older readers; the server derives it from TransformerResults (api #324).")]
    public List<string> AiVideoResultCloudIds { get; set; } = new();

    /// <summary>
    /// Video-to-video AI outputs. <para><b>Deprecated:</b> kept so v3-1 and older sessions still
    /// load. <see cref="TransformerResults"/> is the source of truth and the server derives
    /// this from it on write; do not write it in new code. It, its removal from the row, and the
    /// entire <see cref="TransformerResultKeys.Legacy"/> read-back accommodation are dead the
    /// moment v3-1 clients are retired and get removed together (data migration).</para>
    /// </summary>
    [Obsolete("Use TransformerResults. Kept for v3-1 / older readers; the server derives it from TransformerResults (api #324).")]
    public List<string> VideoToAiVideoResultCloudIds { get; set; } = new();

    /// <summary>
    /// Background-remover outputs. <para><b>Deprecated:</b> kept so v3-1 and older sessions still
    /// load. <see cref="TransformerResults"/> is the source of truth and the server derives
    /// this from it on write; do not write it in new code. It, its removal from the row, and the
    /// entire <see cref="TransformerResultKeys.Legacy"/> read-back accommodation are dead the
    /// moment v3-1 clients are retired and get removed together (data migration).</para>
    /// </summary>
    [Obsolete("Use TransformerResults. Kept for v3-1 / older readers; the server derives it from TransformerResults (api #324).")]
    public List<string> BackgroundRemoverResultCloudIds { get; set; } = new();

    /// <summary>
    /// Word Portrait outputs. <para><b>Deprecated:</b> kept so v3-1 and older sessions still
    /// load. <see cref="TransformerResults"/> is the source of truth and the server derives
    /// this from it on write; do not write it in new code. It, its removal from the row, and the
    /// entire <see cref="TransformerResultKeys.Legacy"/> read-back accommodation are dead the
    /// moment v3-1 clients are retired and get removed together (data migration).</para>
    /// </summary>
    [Obsolete("Use TransformerResults. Kept for v3-1 / older readers; the server derives it from TransformerResults (api #324).")]
    public List<string> WordPortraitResultCloudIds { get; set; } = new();

    /// <summary>
    /// Credits actually billed for this session (the server-computed cost of its final
    /// <see cref="TransformerResults"/> — every manager, web/API, and cron path converges on the
    /// one server calculator). Additive only: it enforces nothing (enforcement is the local
    /// CreditLedger's job), so a session with no AI work simply costs <c>0</c>.
    /// </summary>
    public float ConsumedCredits { get; set; }

    public TimeSpan VideoDuration { get; set; }

    public bool IsInteractivePromptParametersSet { get; set; }

    public RenderStage RenderStarted { get; set; }

    /// <summary>
    /// Cloud id of the selected GIF (or boomerang) feature template, when one is
    /// chosen for this session. Mirrors <c>proc_sessionresults.SelectedGifTemplateCloudId</c>
    /// — the GIF pipeline can run independently of <see cref="SelectedTemplateCloudId"/> (the
    /// generic photo/composition template) so partners can keep distinct layouts for each.
    /// </summary>
    public string SelectedGifTemplateCloudId { get; set; }

    /// <summary>
    /// Cloud id of the selected video print composition. Mirrors the column the
    /// legacy controller writes for the video-print pipeline.
    /// </summary>
    public string SelectedVideoPrintTemplateCloudId { get; set; }

    public bool GenerateNoGif { get; set; }

    /// <summary>
    /// Per-user partition id. Set by every container at sync time from the
    /// authenticated context, never trusted from event payloads. See
    /// <see cref="IVersionControlDtoModel.UserId"/>.
    /// </summary>
    public string UserId { get; set; }

    /// <summary>
    /// Optimistic-concurrency counter, owned by the store.
    /// </summary>
    public long VersionNumber { get; set; }

    /// <summary>
    /// UTC timestamp the store applied to the row on the last update.
    /// </summary>
    public DateTime UpdatedAtUtc { get; set; }

    /// <summary>
    /// NanoId of the device that wrote the current <see cref="VersionNumber"/>.
    /// </summary>
    public string UpdatedByDeviceUniqueIdentifier { get; set; }

    /// <summary>
    /// Soft-delete marker. See <see cref="IVersionControlDtoModel.IsDeleted"/>.
    /// </summary>
    public bool IsDeleted { get; set; }
}

public class SessionResultMediaInfoDtoModel
{
    public string CloudId { get; set; }

    public MediaType MediaType { get; set; }

    /// <summary>
    /// Initialized to 1.33 rather than 0, so a media entry built or deserialized without an aspect
    /// ratio still holds a non-zero value.
    /// </summary>
    public double AspectRatio { get; set; } = 1.33;
}

/// <summary>
/// SessionPrice and PrintPrice are nullable, so "not set" is distinguishable from a price of 0.
/// </summary>
public class SessionPaymentOptions
{
    public bool PaymentActive { get; set; }

    public PageTimingOption PaymentTimingOption { get; set; }

    public FeaturePricingOption FeaturePricingOption { get; set; }

    /// <summary>
    /// Source of truth for the session price. Optional because legacy sessions
    /// were created without an explicit price. Replaces the old <c>double.MaxValue</c>
    /// sentinel — callers now branch on <c>HasValue</c>.
    /// </summary>
    public double? SessionPrice { get; set; }

    /// <summary>
    /// Optional override; falls back to other pricing fields when <c>null</c>.
    /// </summary>
    public double? PrintPrice { get; set; }

    public string PaymentAccountId { get; set; }

    /// <summary>Explicit V4 money flavor (reads existing rows without a column).</summary>
    public string Currency { get; set; }
    public string CurrencySymbol { get; set; }
}

/// <summary>
/// A fresh instance reads as nothing paid, no QR generated and zero prints. The DTO starts with
/// one, so PaymentResults is not null unless a payload sets it so.
/// </summary>
public class SessionPaymentResults
{
    public bool SessionPricePaid { get; set; }

    public bool PaymentQrGenerated { get; set; }

    public int PrintPaidCount { get; set; }

    public int PrintSpentCount { get; set; }

    public bool FinishButtonClicked { get; set; }
}

public class SessionDisclaimerOptions
{
    public bool DisclamerExist { get; set; }
}

/// <summary>
/// LeadFormElements starts as a new entry, so it is only null when a payload explicitly sets it to
/// null.
/// </summary>
public class SessionLeadFormOptions
{
    public bool LeadFormExist { get; set; }

    public PageTimingOption TimingOption { get; set; }

    /// <summary>
    /// Field configuration the guest fills in — supersedes the old
    /// <c>LeadFormTitle</c>/<c>RequiresAllValues</c> flat properties.
    /// </summary>
    public LeadCaptureDataEntry LeadFormElements { get; set; } = new LeadCaptureDataEntry();
}

/// <summary>
/// One guest's lead outcome. The DTO holds lead 1 in LeadFormResults and later scans in Leads, and
/// both start as empty instances rather than null.
/// </summary>
public class SessionLeadFormResults
{
    public bool LeadFormSubmitted { get; set; }

    /// <summary>
    /// Id of the achievement participant created when the guest was scored — the bridge between
    /// this session and their achievement / leaderboard standing. Empty when the lead form was
    /// disabled or the scoring call failed server-side (the session still saved).
    /// </summary>
    public string ParticipantId { get; set; }

    /// <summary>
    /// Predicate-evaluated raw JSON of the created participant (gamification contract,
    /// participant doc D6) — the durable join the show surfaces read cold, instead of a second
    /// network call against a service that may be offline. Empty when scoring did not run.
    /// </summary>
    public string ParticipantRawJson { get; set; }

    /// <summary>
    /// The participant's score when the event's game engine produced one (e.g. study trivia);
    /// null for predicate-only events. Drives leaderboards that sort by result.
    /// </summary>
    public double? Score { get; set; }

    /// <summary>
    /// How long the guest spent on the lead form, in milliseconds (screen shown → submitted).
    /// Tie-break for score leaderboards ("faster wins") and recorded for reporting. Null when
    /// scoring did not run.
    /// </summary>
    public long? DurationMs { get; set; }

    /// <summary>
    /// Submitted field values snapshot. Replaces the old <c>LeadFormResultValue</c> /
    /// <c>IsLeadFormResultApproved</c> pair — per-field approval now lives inside
    /// <see cref="LeadCaptureDataEntry.CapturedValue"/> and
    /// <see cref="LeadCaptureDataEntry.CaptureAction"/>.
    /// </summary>
    public LeadCaptureDataEntry LeadFormElements { get; set; } = new LeadCaptureDataEntry();
}

/// <summary>
/// One slot of the ordered transformer output list — a single AI transformer's
/// result file (a still, or a video for AiMotion / VideoToAi). The transformer is identified
/// by <see cref="Key"/> (one of <see cref="TransformerResultKeys"/>), so a new transformer is
/// a new <see cref="Key"/> value, not a new list + column + DTO property. Entries carry
/// <see cref="SourceCaptureCloudId"/> plus an <see cref="Order"/> hint so consumers can
/// repair partial writes by following the source capture's <c>ResultsOrder</c>. Replaces
/// the old <c>AiEffectResultCloudIds</c>/<c>FaceSwapResultCloudIds</c>/<c>AiVideoResultCloudIds</c>/
/// <c>VideoToAiVideoResultCloudIds</c>/<c>BackgroundRemoverResultCloudIds</c>/
/// <c>WordPortraitResultCloudIds</c> properties, which remain as a read-back compatibility
/// view while older clients and cloud rows are drained.
/// </summary>
public class TransformerResultDtoModel
{
    /// <summary>
    /// Transformer discriminator — one of the <see cref="TransformerResultKeys"/> values
    /// (<c>aieffect</c>, <c>faceswap</c>, <c>aimotionvideo</c>, <c>videotoaivideo</c>,
    /// <c>backgroundremover</c>, <c>wordportrait</c>), exactly as the transformer names
    /// itself. It is the feature's <c>Key</c> constant and the manager/microsite lookup
    /// key, so it is the only transformer identity on the wire. Unknown keys round-trip
    /// unchanged, so a newer client's transformer key survives an older client's
    /// read-modify-write intact. Always serialized explicitly — never relies on an enum
    /// default (unlike the retired numeric <c>Kind</c>, whose default-valued first member
    /// was unattributable).
    /// </summary>
    public string Key { get; set; } = string.Empty;

    /// <summary>
    /// An entry left at this empty default is dropped by every TransformerResultsMapper method,
    /// because each one filters out blank cloud ids.
    /// </summary>
    public string CloudId { get; set; } = string.Empty;

    /// <summary>
    /// Source captured media this transformer result was derived FROM (the
    /// <c>EntityControlModel.CloudId</c> of the source capture). Null on rows written
    /// before this field was added; consumers fall back to the source capture's
    /// <c>ResultsOrder</c> reverse-lookup (which requires <c>VolatileCapturesModel.ResultsOrder</c>,
    /// added in this same work). Used by the manager's grid viewer to group sibling
    /// transformer results by source capture.
    /// </summary>
    public string SourceCaptureCloudId { get; set; }

    /// <summary>
    /// Position hint within the parent <see cref="SessionResultDtoModel.TransformerResults"/>
    /// list. Allows consumers to detect and repair writes that landed unattributed because
    /// the PATCH raced the upstream <c>CaptureResultCloudIds</c> append (the symptom every
    /// prior transformer-associated success-prompt regression had).
    /// </summary>
    public int Order { get; set; }
}

/// <summary>
/// Transformer discriminators. The literal values ARE the feature packages'
/// canonical constants (<c>AiEffectTransformerResult.Key == "aieffect"</c>,
/// <c>Video2VideoTransformerResult.Key == "videotoaivideo"</c>, …) and the manager/microsite
/// lookup key — so an entry's <see cref="TransformerResultDtoModel.Key"/> is the transformer's
/// identity, exactly as it names itself, no translation table. Stable, append-only.
/// </summary>
public static class TransformerResultKeys
{
    private const string ObsoleteKey = "Use the feature package's constant (AiEffectTransformerResult.Key, FaceSwapTransformerResult.Key ...); api #324.";

    /// <summary>
    /// Values must stay lowercase. Normalize lowercases every incoming key and IndexOfLegacy
    /// compares ordinally, so a mixed-case constant here would never match. The order of these six
    /// is also the order of Legacy. Its index is the slot in FromLegacy's legacyLists and in
    /// ToLegacy's result array, so reordering would move ids to the wrong transformer.
    /// </summary>
    [Obsolete(ObsoleteKey)] public const string AiEffect = "aieffect";
    [Obsolete(ObsoleteKey)] public const string FaceSwap = "faceswap";
    [Obsolete(ObsoleteKey)] public const string AiMotionVideo = "aimotionvideo";
    [Obsolete(ObsoleteKey)] public const string VideoToAiVideo = "videotoaivideo";
    [Obsolete(ObsoleteKey)] public const string BackgroundRemover = "backgroundremover";
    [Obsolete(ObsoleteKey)] public const string WordPortrait = "wordportrait";

    /// <summary>
    /// Null becomes empty, and surrounding whitespace is trimmed before case folding. For example,
    /// " FaceSwap " gives "faceswap". Every key comparison in the mapper goes through this first.
    /// </summary>
    public static string Normalize(string key) => (key ?? string.Empty).Trim().ToLowerInvariant();

    /// <summary>v3-1 per-transformer list properties, in their historical list order — shared by the server
    /// <c>SessionResults</c> projection and both clients' row readers so they cannot drift.</summary>
    public static readonly IReadOnlyList<string> Legacy = new[]
    {
        AiEffect, FaceSwap, AiMotionVideo, VideoToAiVideo, BackgroundRemover, WordPortrait,
    };
}

/// <summary>
/// Single owner of the read-back merge between the new ordered
/// <see cref="SessionResultDtoModel.TransformerResults"/> list and the attribution-free
/// per-transformer id lists a v3-1 client reads. Converged in one place across the server,
/// the manager, and the Windows app instead of being hand-copied three times.
/// The legacy lists carry no attribution, so a merged entry's
/// <see cref="TransformerResultDtoModel.SourceCaptureCloudId"/> is recovered from the carried
/// typed results — correct except for a same-source re-run of an already-seen id, which a
/// newer client cannot disambiguate (acceptable: that client writes the typed set directly).
/// </summary>
public static class TransformerResultsMapper
{
    /// <summary>
    /// Build the typed results from the legacy per-transformer id lists, recovering attribution
    /// from the carried typed results, then append the carried entries whose key is not a legacy
    /// transformer.
    /// </summary>
    /// <param name="legacyLists">One list per <see cref="TransformerResultKeys.Legacy"/> entry, same order.</param>
    /// <param name="carry">The already-normalized entries to keep; legacy-known keys among
    /// them are replaced by the legacy lists rather than duplicated.</param>
    public static List<TransformerResultDtoModel> FromLegacy(
        IReadOnlyList<IReadOnlyList<string>> legacyLists,
        IEnumerable<TransformerResultDtoModel> carry = null)
    {
        // Only legacyLists is required. A null carry is treated as empty, both here and in
        // Normalize.
        if (legacyLists == null) throw new ArgumentNullException(nameof(legacyLists));

        // CloudId -> SourceCaptureCloudId, to recover attribution for legacy ids.
        var sources = new Dictionary<string, string>(StringComparer.Ordinal);
        // The lookup key is the normalized key, a bar, then the raw cloud id, e.g. "faceswap|c1".
        // The first carried entry for a pair wins, so a later duplicate with a different source
        // does not overwrite it.
        foreach (var r in carry ?? Enumerable.Empty<TransformerResultDtoModel>())
        {
            // Blank ids are skipped because blank legacy ids are skipped too, so they could never
            // be looked up.
            if (r == null || string.IsNullOrWhiteSpace(r.CloudId)) continue;
            var k = TransformerResultKeys.Normalize(r.Key) + "|" + r.CloudId;
            if (!sources.ContainsKey(k)) sources[k] = r.SourceCaptureCloudId;
        }

        // Worked example: legacyLists [["a","b"],["c"]] with a carried faceswap entry for "c"
        // sourced from "s1" gives aieffect a (Order 0), aieffect b (1), then faceswap c with
        // source s1 (2). A carried "newkind" entry would follow at Order 3.
        var merged = new List<TransformerResultDtoModel>();

        // Legacy entries are appended in list order; no sort is injected.
        for (var i = 0; i < TransformerResultKeys.Legacy.Count && i < legacyLists.Count; i++)
        {
            var key = TransformerResultKeys.Legacy[i];
            // A null inner list counts as empty. Ids are not deduplicated here, so a repeated
            // legacy id yields two entries.
            foreach (var id in legacyLists[i] ?? Array.Empty<string>())
            {
                if (string.IsNullOrWhiteSpace(id)) continue;
                // Legacy keys are already lowercase, so they match the normalized carry keys. A
                // miss leaves source null, which is how an unattributed legacy id comes out.
                sources.TryGetValue(key + "|" + id, out var source);
                // Append order == final order. NO ordering column is injected after
                // the fact (falling back to append order is the house
                // rule — never sort by an injected column).
                merged.Add(new TransformerResultDtoModel
                {
                    Key = key,
                    CloudId = id,
                    SourceCaptureCloudId = source,
                    Order = merged.Count
                });
            }
        }

        // Then any carried entry whose key is not a known legacy transformer (future kinds a
        // v3-1 reader renders generically by its key, plus no-artifact auto-passes).
        foreach (var r in Normalize(carry))
        {
            // Carried entries arrive normalized, deduplicated and sorted by their own Order. An
            // entry with a legacy key is discarded even if the legacy lists lack its id, because
            // the lists replace that transformer entirely.
            if (IndexOfLegacy(r.Key) >= 0) continue;
            // Order is renumbered to follow the legacy entries, so the merged Order values run
            // 0..n-1 without gaps. Normalize returns new instances, so the caller's carry objects
            // are not changed.
            r.Order = merged.Count;
            merged.Add(r);
        }

        // The result does not go through Normalize, so duplicate legacy ids are still present in
        // it.
        return merged;
    }

    /// <summary>
    /// Project the typed results back into the per-transformer id lists a v3-1 /
    /// un-upgraded consumer reads. Lossy by design (no attribution, no provenance, duplicates
    /// allowed): retirement only.
    /// </summary>
    public static List<string>[] ToLegacy(IEnumerable<TransformerResultDtoModel> results)
    {
        // Slots stay null for transformers with no entries, so readers must allow null lists.
        // FromLegacy reads a null slot as empty, so this shape round-trips.
        var lists = new List<string>[TransformerResultKeys.Legacy.Count];
        // Normalize drops duplicates and sorts by Order, so each list follows Order. Keys outside
        // Legacy are dropped, which is part of the loss.
        foreach (var r in Normalize(results))
        {
            var i = IndexOfLegacy(r.Key);
            if (i < 0) continue;
            (lists[i] ??= new List<string>()).Add(r.CloudId);
        }
        return lists;
    }

    /// <summary>
    /// Canonical form: valid entries only, deduplicated by (key, id), ascending
    /// <see cref="TransformerResultDtoModel.Order"/> (input order for ties). Stable contract
    /// owned here so both clients' consumption bindings agree (tag-at-source). Keys are
    /// normalized (trim + lower) so a non-canonical <c>"AiMotionVideo"</c> never splits
    /// from <c>"aimotionvideo"</c>, and a whitespace-only source id is dropped rather than stored
    /// as a phantom attribution.
    /// </summary>
    public static List<TransformerResultDtoModel> Normalize(IEnumerable<TransformerResultDtoModel> results)
    {
        // Duplicates are filtered after sorting, so among entries sharing (key, id) the lowest
        // Order survives. The input index is captured before sorting, so equal Orders keep input
        // order. Example: {"AiEffect", " x ", Order 2} and {"aieffect", "x", Order 1} become one
        // {"aieffect", "x", Order 1}. Order is kept, not renumbered.
        var seen = new HashSet<string>(StringComparer.Ordinal);
        return (results ?? Enumerable.Empty<TransformerResultDtoModel>())
            .Where(r => r != null && !string.IsNullOrWhiteSpace(r.CloudId))
            .Select((r, i) => new { r, i })
            .OrderBy(x => x.r.Order)
            .ThenBy(x => x.i)
            .Select(x => new TransformerResultDtoModel
            {
                Key = TransformerResultKeys.Normalize(x.r.Key),
                CloudId = x.r.CloudId.Trim(),
                SourceCaptureCloudId = string.IsNullOrWhiteSpace(x.r.SourceCaptureCloudId)
                    ? null : x.r.SourceCaptureCloudId,
                Order = x.r.Order
            })
            .Where(r => seen.Add(r.Key + "|" + r.CloudId))
            .ToList();
    }

    /// <summary>Seen-set identity: same kind, same id pointing at the same source, same position
    /// (order drives grouping / manager display, so a re-order is a real change).</summary>
    public static bool AreSame(
        IEnumerable<TransformerResultDtoModel> a,
        IEnumerable<TransformerResultDtoModel> b)
    {
        // Both sides are normalized first. Key case, padded ids, blank versus null sources and
        // duplicates therefore never count as a difference, and a null list equals an empty one.
        // Order is compared raw, so the same entries renumbered are reported as different.
        var x = Normalize(a);
        var y = Normalize(b);
        if (x.Count != y.Count) return false;
        for (var i = 0; i < x.Count; i++)
        {
            // These comparisons are ordinal and case-sensitive. Only Key was case-folded, so a
            // source id that differs in case counts as a change.
            if (x[i].Key != y[i].Key || x[i].CloudId != y[i].CloudId ||
                x[i].SourceCaptureCloudId != y[i].SourceCaptureCloudId || x[i].Order != y[i].Order)
                return false;
        }
        return true;
    }

    /// <summary>
    /// Exact ordinal match against the lowercase constants. An unnormalized key such as "FaceSwap"
    /// returns -1.
    /// </summary>
    private static int IndexOfLegacy(string key)
    {
        for (var i = 0; i < TransformerResultKeys.Legacy.Count; i++)
            if (TransformerResultKeys.Legacy[i] == key) return i;
        return -1;
    }
}

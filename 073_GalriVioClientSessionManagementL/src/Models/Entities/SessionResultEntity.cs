/*
 * Holds one capture session's client-side record (options, payment and lead-form results, capture
 * and transformer result ids, media and status) and converts it to and from the server DTO for
 * cloud syncing. Reading TransformerResults lazily moves the per-type id lists, which the obsolete
 * setters collect from older locally stored JSON, into one ordered list of keyed results.
 * Lead-form writes go through SetLeadForm so the first entry of Leads stays the same object as
 * LeadFormResults. Badge rows are tagged with a prefix so a later form submission keeps them.
 * GetDtoModel sends only transformer results that have a cloud id, and UpdateCurrentParameters
 * merges server results with local ones that are not uploaded yet.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.Json;
using GalriVio.Client.LocalDatabaseLibrary.Interfaces;
using GalriVio.Client.SessionManagementLibrary.Data.Extensions;
using GalriVio.Client.SettingsLibrary.Models.Entities;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.SessionManagementLibrary.Core.Models.Dto;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using GalriVio.UserDataLibrary.Core.Models.SettingsEntry;

namespace GalriVio.Client.SessionManagementLibrary.Data.Models.Entities
{
    public class SessionResultEntity : CloudSyncableVersionControlObject<SessionResultDtoModel>, IDbEntityObject
    {
        private const string LegacyResultsObsolete =
            "SessionTransformerResultIds (Add / SetCloudId / LocalIds) kullanin; bu alan yalniz eski yerel kayitlari JSON'dan okumak icin, hep null doner.";
        /// <summary>
        /// Per-key buffer filled only by SetLegacy while old JSON is read; each tuple pairs the
        /// local-id list and the cloud-id list of one legacy result key, and either side may still
        /// be null if only one of the two properties was present.
        /// </summary>
        private Dictionary<string, (List<int> LocalIds, List<string> CloudIds)> _legacyResults;
        public event EventHandler<MediaType> ResultMediaSyncCompleted;
        /// <summary>
        /// The six legacy keys are taken by fixed index, so each obsolete property pair and each
        /// segment of ComputeContentHash depends on the order of TransformerResultKeys.Legacy.
        /// </summary>
        private static readonly string LegacyAiEffectKey = TransformerResultKeys.Legacy[0];
        private static readonly string LegacyFaceSwapKey = TransformerResultKeys.Legacy[1];
        private static readonly string LegacyAiMotionVideoKey = TransformerResultKeys.Legacy[2];
        private static readonly string LegacyVideoToAiVideoKey = TransformerResultKeys.Legacy[3];
        private static readonly string LegacyBackgroundRemoverKey = TransformerResultKeys.Legacy[4];
        private static readonly string LegacyWordPortraitKey = TransformerResultKeys.Legacy[5];
        /// <summary>
        /// Read on every call, so a change to SessionShareUrl.Current affects the next URL built by
        /// GetResultPageUrl.
        /// </summary>
        private string ActivationShareBaseUrl => SessionShareUrl.Current;
        [TrackedContent] public SessionStartModeFormat SessionStartFormat { get; set; }
        [TrackedContent] public TimeSpan VideoDuration { get; set; }
        public SessionPaymentOptions PaymentOptions { get; set; }
        public SessionPaymentResults PaymentResults { get; set; } = new();
        public SessionLeadFormOptions LeadFormOptions { get; set; }
        [Obsolete("Leads kullanin. Bu alan yalnizca tarihsel veri ve eski sunucu tuketicileri icin duruyor; gecisin 5. adiminda client yazmayi birakacak, 6. adimda alan dusecek. Yazmak icin SetLeadForm(...) cagirin — dogrudan atama Leads'i guncellemez.")]
        public SessionLeadFormResults LeadFormResults { get; set; } = new();
        /// <summary>
        /// The first entry is kept as the same object as LeadFormResults by SyncLeadsWithSingular;
        /// other entries are left as they are.
        /// </summary>
        public List<SessionLeadFormResults> Leads { get; set; } = new();
        [TrackedContent] public int RequestedCaptureCount { get; set; }
        public List<string> CaptureResultCloudIds { get; set; }
        [TrackedContent] public DateTime? DisclamerAcceptedTime { get; set; }
        public SessionDisclaimerOptions DisclaimerOptions { get; set; }
        [TrackedContent] public SessionResultCode ResultCode { get; set; }
        [TrackedContent] public SessionProcessStatus ProcessStatus { get; set; }
        [TrackedContent] public string Message { get; set; }
        [TrackedContent] public string LoadingPreviewImageCloudId { get; set; }
        [TrackedContent] public string EventCloudId { get; set; }
        [TrackedContent] public bool HiddenOnDevice { get; set; }
        [TrackedContent] public string SelectedTemplateCloudId { get; set; }
        public string SourceKey { get; set; }
        private List<SessionTransformerResult> _transformerResults = new();
        /// <summary>
        /// The getter runs the one-time legacy migration before returning, so any read (including
        /// the hash, the DTO and the server merge) sees migrated results; the setter turns null
        /// into an empty list.
        /// </summary>
        public List<SessionTransformerResult> TransformerResults
        {
            get
            {
                EnsureLegacyTransformerResultsMigrated();
                return _transformerResults;
            }
            set => _transformerResults = value ?? new List<SessionTransformerResult>();
        }
        [TrackedContent] public bool IsInteractivePromptParametersSet { get; set; }
        [TrackedContent] public RenderStage RenderStarted { get; set; }
        [TrackedContent] public string SelectedGifTemplateCloudId { get; set; }
        [TrackedContent] public bool GenerateNoGif { get; set; }
        [TrackedContent] public string SelectedVideoPrintTemplateCloudId { get; set; }
        [TrackedContent] public float ConsumedCredits { get; set; }
        [Obsolete] public bool LoadingPreviewImagePrepareStarted { get; set; }
        [Obsolete] public bool ResultMediaPrepareStarted { get; set; }
        /// <summary>
        /// The getter returns null and the property is ignored when null on writing, so it is never
        /// serialized back; the setter still runs when old JSON is read by reflection. Marking it
        /// obsolete with an error stops new code from referencing it at compile time. The same
        /// holds for the eleven properties below.
        /// </summary>
        [Obsolete(LegacyResultsObsolete, error: true)]
        [System.Text.Json.Serialization.JsonIgnore(Condition =
            System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
        public List<string> AiEffectResultCloudIds { get => null; set => SetLegacy(LegacyAiEffectKey, cloudIds: value); }
        [Obsolete(LegacyResultsObsolete, error: true)]
        [System.Text.Json.Serialization.JsonIgnore(Condition =
            System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
        public List<string> FaceSwapResultCloudIds { get => null; set => SetLegacy(LegacyFaceSwapKey, cloudIds: value); }
        [Obsolete(LegacyResultsObsolete, error: true)]
        [System.Text.Json.Serialization.JsonIgnore(Condition =
            System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
        public List<string> AiVideoResultCloudIds { get => null; set => SetLegacy(LegacyAiMotionVideoKey, cloudIds: value); }
        [Obsolete(LegacyResultsObsolete, error: true)]
        [System.Text.Json.Serialization.JsonIgnore(Condition =
            System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
        public List<string> VideoToAiVideoResultCloudIds { get => null; set => SetLegacy(LegacyVideoToAiVideoKey, cloudIds: value); }
        [Obsolete(LegacyResultsObsolete, error: true)]
        [System.Text.Json.Serialization.JsonIgnore(Condition =
            System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
        public List<string> BackgroundRemoverResultCloudIds { get => null; set => SetLegacy(LegacyBackgroundRemoverKey, cloudIds: value); }
        [Obsolete(LegacyResultsObsolete, error: true)]
        [System.Text.Json.Serialization.JsonIgnore(Condition =
            System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
        public List<string> WordPortraitResultCloudIds { get => null; set => SetLegacy(LegacyWordPortraitKey, cloudIds: value); }
        [Obsolete(LegacyResultsObsolete, error: true)]
        [System.Text.Json.Serialization.JsonIgnore(Condition =
            System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
        public List<int> AiEffectResultLocalIds { get => null; set => SetLegacy(LegacyAiEffectKey, localIds: value); }
        [Obsolete(LegacyResultsObsolete, error: true)]
        [System.Text.Json.Serialization.JsonIgnore(Condition =
            System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
        public List<int> FaceSwapResultLocalIds { get => null; set => SetLegacy(LegacyFaceSwapKey, localIds: value); }
        [Obsolete(LegacyResultsObsolete, error: true)]
        [System.Text.Json.Serialization.JsonIgnore(Condition =
            System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
        public List<int> AiVideoResultLocalIds { get => null; set => SetLegacy(LegacyAiMotionVideoKey, localIds: value); }
        [Obsolete(LegacyResultsObsolete, error: true)]
        [System.Text.Json.Serialization.JsonIgnore(Condition =
            System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
        public List<int> VideoToAiVideoResultLocalIds { get => null; set => SetLegacy(LegacyVideoToAiVideoKey, localIds: value); }
        [Obsolete(LegacyResultsObsolete, error: true)]
        [System.Text.Json.Serialization.JsonIgnore(Condition =
            System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
        public List<int> BackgroundRemoverResultLocalIds { get => null; set => SetLegacy(LegacyBackgroundRemoverKey, localIds: value); }
        [Obsolete(LegacyResultsObsolete, error: true)]
        [System.Text.Json.Serialization.JsonIgnore(Condition =
            System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
        public List<int> WordPortraitResultLocalIds { get => null; set => SetLegacy(LegacyWordPortraitKey, localIds: value); }
        /// <summary>
        /// Set after a legacy migration so the owner can persist the record in the new shape, then
        /// cleared through MarkTransformerResultsNormalized; it is not serialized.
        /// </summary>
        [System.Text.Json.Serialization.JsonIgnore]
        public bool NeedsTransformerResultsNormalization { get; private set; }
        /// <summary>
        /// Merges one side into the key's entry without losing the other side, whichever property
        /// the reader sets first. Example: cloud ids ["a","b"] store (null, [a,b]); local ids [3,4]
        /// arriving later give ([3,4],[a,b]). A missing key yields a default tuple of two nulls. A
        /// call with both lists null is ignored.
        /// </summary>
        private void SetLegacy(string key, List<int> localIds = null, List<string> cloudIds = null)
        {
            if (localIds == null && cloudIds == null) return;

            _legacyResults ??= new Dictionary<string, (List<int>, List<string>)>();

            _legacyResults.TryGetValue(key, out var existing);

            _legacyResults[key] =
                (
                    localIds ?? existing.LocalIds,
                    cloudIds ?? existing.CloudIds
                );
        }
        /// <summary>
        /// The buffer is cleared before anything else, so the migration runs at most once per
        /// loaded buffer. It is skipped if it finds nothing buffered.
        /// </summary>
        private void EnsureLegacyTransformerResultsMigrated()
        {
            var legacy = _legacyResults;
            if (legacy == null) return;
            _legacyResults = null;

            // If results already exist in the new form, the legacy lists are discarded and the
            // normalization flag is not raised.
            if (_transformerResults.Count > 0) return;

            // Keys are visited in Legacy order and Order is the running list count, so numbering
            // continues across keys instead of restarting per key.
            foreach (var key in TransformerResultKeys.Legacy)
            {
                if (!legacy.TryGetValue(key, out var legacyEntry)) continue;

                var localIds = legacyEntry.LocalIds ?? new List<int>();
                var cloudIds = legacyEntry.CloudIds ?? new List<string>();
                // A mismatch is only traced when both lists exist; the shorter side is padded
                // below rather than the entry being dropped.
                if (legacyEntry.LocalIds != null && legacyEntry.CloudIds != null && localIds.Count != cloudIds.Count)
                    Trace.WriteLine(
                        $"[SESSIONMIGRATE] session={LocalId} {key}: localIds={localIds.Count} cloudIds={cloudIds.Count} uzunluk farkli, eksik taraf bos birakildi.");
                // Pairs ids by position up to the longer list. Example: local ids [5,7] and cloud
                // ids ["x"] give (5,"x") and (7,""). A missing local id becomes -1 and a missing
                // or null cloud id becomes an empty string.
                for (int i = Math.Max(localIds.Count, cloudIds.Count), j = 0; j < i; j++)
                {
                    var localId = j < localIds.Count ? localIds[j] : -1;
                    var cloudId = j < cloudIds.Count ? (cloudIds[j] ?? string.Empty) : string.Empty;

                    // A slot with neither a valid local id nor a cloud id carries nothing and is
                    // skipped.
                    if (localId < 0 && string.IsNullOrEmpty(cloudId)) continue;

                    _transformerResults.Add(new SessionTransformerResult
                    {
                        Key = key,
                        LocalId = localId,
                        CloudId = cloudId,
                        Order = _transformerResults.Count
                    });
                }
            }

            // Raised whenever a buffer was migrated into an empty list, even if no entry was
            // added.
            NeedsTransformerResultsNormalization = true;
        }
        public void MarkTransformerResultsNormalized() => NeedsTransformerResultsNormalization = false;
        public List<int> CaptureResultLocalIds { get; set; }
        public int? SelectedTemplateLocalId { get; set; }
        public int? SelectedGifTemplateLocalId { get; set; }
        public int? SelectedVideoPrintTemplateLocalId { get; set; }
        public List<SessionResultMediaInfo> ResultMedias { get; set; } = new();
        public int LoadingPreviewImageLocalId { get; set; }
        /// <summary>
        /// Derived from EventCloudId and not serialized.
        /// </summary>
        [System.Text.Json.Serialization.JsonIgnore]
        public bool IsEventCloudIdExist => !string.IsNullOrEmpty(EventCloudId);
        public int EventLocalId { get; set; }
        public event EventHandler EventSyncCompleted;
        public string SaveDirectory { get; set; }
        public bool SurveyCompleted { get; set; }
        public List<string> FontFallbackWarnings { get; set; } = new();
        public SessionResultEntity()
        {

        }
        /// <summary>
        /// Copies the event's ids now; if the event has no cloud id yet, it waits for that event's
        /// sync so the cloud id can be filled in later.
        /// </summary>
        public SessionResultEntity(SessionStartModeFormat sessionOutputFormat, SessionPaymentOptions sessionPaymentOptions,
            SessionDisclaimerOptions disclaimerOptions, SessionLeadFormOptions leadFormOptions,
            EventLocalEntity eventInfo, TimeSpan? videoDuration = null)
        {
            SessionStartFormat = sessionOutputFormat;
            PaymentOptions = sessionPaymentOptions;
            DisclaimerOptions = disclaimerOptions;
            LeadFormOptions = leadFormOptions;
            EventCloudId = eventInfo.CloudId;
            EventLocalId = eventInfo.LocalId;

            if (!IsEventCloudIdExist)
            {
                EventHandler fire = null;
                // The handler reads the cloud id from the sender rather than the captured event,
                // and raises EventSyncCompleted only once the sender reports a cloud object.
                fire = (sender, e) =>
                {
                    if (sender is EventLocalEntity localEntity && localEntity.IsCloudObjectExist)
                    {
                        EventCloudId = localEntity.CloudId;
                        EventSyncCompleted?.Invoke(this, EventArgs.Empty);
                    }
                };
                eventInfo.SyncStatusUpdated += fire;
            }

            // A missing duration is stored as zero.
            VideoDuration = videoDuration ?? TimeSpan.Zero;
        }
        /// <summary>
        /// Needs a cloud id, because the URL is the share base, then "m/", then CloudId; before the
        /// first upload it throws instead of returning a URL.
        /// </summary>
        public string GetResultPageUrl()
        {
            if (!IsCloudObjectExist) throw new Exception("QR Not Ready");
            return ActivationShareBaseUrl + "m/" + CloudId;
        }
        /// <summary>
        /// Sets the flag on the current LeadFormResults object in place, then resyncs Leads so the
        /// same change is visible through Leads[0].
        /// </summary>
        public void SubmitLeadForm()
        {
            LeadFormResults.LeadFormSubmitted = true;
            SyncLeadsWithSingular();
        }
        /// <summary>
        /// Null is replaced by an empty result, so LeadFormResults is never left null by this path.
        /// </summary>
        public void SetLeadForm(SessionLeadFormResults lead)
        {
            LeadFormResults = lead ?? new SessionLeadFormResults();
            SyncLeadsWithSingular();
        }
        /// <summary>
        /// Marks lead rows that came from a badge, so they can be found and replaced apart from
        /// rows the participant typed in.
        /// </summary>
        public const string BadgeLeadRowPrefix = "badge:";
        /// <summary>
        /// Returns false without changes when no rows are given; otherwise it turns on the lead
        /// form, tags and replaces the badge rows, and stores the lead through SetLeadForm.
        /// </summary>
        public bool ApplyBadgeParticipant(LeadCaptureDataEntry badgeRows, string participantRawJson, bool surveyEnabled)
        {
            if (badgeRows?.Rows == null) return false;

            LeadFormOptions ??= new SessionLeadFormOptions();

            LeadFormOptions.LeadFormExist = true;

            // Tags the caller's rows in place. Example: "name" becomes "badge:name", "badge:x"
            // stays unchanged, and a null ElementId becomes just the prefix.
            foreach (var row in badgeRows.Rows)
                if (row is not null && row.ElementId?.StartsWith(BadgeLeadRowPrefix, StringComparison.Ordinal) != true)
                    row.ElementId = BadgeLeadRowPrefix + row.ElementId;

            var lead = LeadFormResults ?? new SessionLeadFormResults();

            lead.LeadFormElements ??= new LeadCaptureDataEntry { Rows = new List<LeadCaptureDataRow>() };
            lead.LeadFormElements.Rows ??= new List<LeadCaptureDataRow>();

            // Earlier badge rows are removed first, so applying a second badge replaces the first
            // instead of adding to it; typed rows stay.
            lead.LeadFormElements.Rows.RemoveAll(r => r?.ElementId?.StartsWith(BadgeLeadRowPrefix, StringComparison.Ordinal) == true);
            lead.LeadFormElements.Rows.AddRange(
                badgeRows.Rows.Where(r => r != null));
            // With a survey still to come, the lead stays unsubmitted so the survey step can
            // complete it.
            lead.LeadFormSubmitted = !surveyEnabled;
            lead.ParticipantRawJson = participantRawJson;

            SetLeadForm(lead);
            return true;
        }
        /// <summary>
        /// Stores the submitted form but carries over badge rows already on the current lead, and
        /// returns how many were carried. Example: two stored badge rows and an incoming form of
        /// three rows, one of them badge-tagged, end as four rows and return 2. With no stored
        /// badge rows or a null form, nothing is carried and the result is 0.
        /// </summary>
        public int SubmitLeadFormKeepingBadge(LeadCaptureDataEntry leadFormElements)
        {
            var existingBadgeRows = LeadFormResults?.LeadFormElements?.Rows?
                .Where(r => r is not null && r.ElementId?.StartsWith(BadgeLeadRowPrefix, StringComparison.Ordinal) == true)
                .ToList();

            var badgeCount = 0;
            if (existingBadgeRows is { Count: > 0 } && leadFormElements is not null)
            {
                leadFormElements.Rows ??= new List<LeadCaptureDataRow>();
                leadFormElements.Rows.RemoveAll(r => r is not null && r.ElementId?.StartsWith(BadgeLeadRowPrefix, StringComparison.Ordinal) == true);
                leadFormElements.Rows.AddRange(existingBadgeRows);
                badgeCount = existingBadgeRows.Count;
            }

            var lead = LeadFormResults ?? new SessionLeadFormResults();

            // A null form is stored as an empty entry, so in that case earlier badge rows are not
            // kept.
            lead.LeadFormElements = leadFormElements ?? new LeadCaptureDataEntry();

            lead.LeadFormSubmitted = true;

            SetLeadForm(lead);

            return badgeCount;
        }
        /// <summary>
        /// Eski sunucu tuketicileri <see cref="LeadFormResults"/>'i okumaya devam eder; yeni yol
        /// <see cref="Leads"/>. Ayrismayi onlemek icin manuel atamayla bile baslatildiktan sonra
        /// <see cref="Leads"/> ile esit tut: baslangic degeri sayilir, degisimlerde de guncellenir.
        /// </summary>
        private void SyncLeadsWithSingular()
        {
            // Leads is only adjusted while LeadFormResults exists. A null Leads list is rebuilt
            // with it as the only entry, an empty list gets it added, and otherwise only the first
            // slot is replaced if it holds a different object.
            if (LeadFormResults == null) return;

            if (Leads == null)
            {
                Leads = new List<SessionLeadFormResults> { LeadFormResults };
                return;
            }

            if (Leads.Count == 0)
                Leads.Add(LeadFormResults);
            else if (!ReferenceEquals(Leads[0], LeadFormResults))
                Leads[0] = LeadFormResults;
        }
        internal void MarkAsCompleted(SessionResultCode resultCode, string message)
        {
            ResultCode = resultCode;
            Message = message;
            ProcessStatus = SessionProcessStatus.Completed;
        }
        /// <summary>
        /// Builds a comparison string rather than a digest: the base value (null read as empty) and
        /// the synced fields are joined with "|" in a fixed order, so reordering or adding a
        /// segment changes the string for every record.
        /// </summary>
        public override string ComputeContentHash()
        {
            // Only cloud ids are used, so results without one add empty items. Example: two
            // local-only results under one key give ",".
            string ResultIds(string key) =>
                string.Join(",", TransformerResults.Where(r => r.Key == key).Select(r => r.CloudId));
            var sb = base.ComputeContentHash() ?? string.Empty;
            var captureIds = string.Join(",", CaptureResultCloudIds ?? new List<string>());
            var effectIds = ResultIds(LegacyAiEffectKey);
            var faceSwapIds = ResultIds(LegacyFaceSwapKey);
            var aiVideoIds = ResultIds(LegacyAiMotionVideoKey);
            var videoToAiVideoIds = ResultIds(LegacyVideoToAiVideoKey);
            var backgroundRemoverIds = ResultIds(LegacyBackgroundRemoverKey);
            var wordPortraitIds = ResultIds(LegacyWordPortraitKey);
            // Results under non-legacy keys are written as key:cloudId and appended only when
            // present, so records holding only legacy-key results keep the shorter format.
            var transformerIds = string.Join(",",
                TransformerResults
                    .Where(r => !TransformerResultKeys.Legacy.Contains(r.Key))
                    .Select(r => r.Key + ":" + r.CloudId));
            var resultMediaIds = string.Join(",", ResultMedias?.Select(m => $"{m.CloudId}:{m.MediaType}") ?? Array.Empty<string>());
            // Option and result objects are compared through their JSON form, so any change to a
            // serialized member changes the string.
            var paymentOptions = JsonSerializer.Serialize(PaymentOptions);
            var paymentResults = JsonSerializer.Serialize(PaymentResults);
            var leadFormOptions = JsonSerializer.Serialize(LeadFormOptions);
            var leadFormResults = JsonSerializer.Serialize(LeadFormResults);
            var disclaimerOptions = JsonSerializer.Serialize(DisclaimerOptions);
            var leads = JsonSerializer.Serialize(Leads);
            sb =
                string.Join(
                    "|",
                    sb,
                    captureIds,
                    effectIds,
                    faceSwapIds,
                    aiVideoIds,
                    videoToAiVideoIds,
                    backgroundRemoverIds,
                    wordPortraitIds,
                    resultMediaIds,
                    paymentOptions,
                    paymentResults,
                    leadFormOptions,
                    leadFormResults,
                    leads,
                    disclaimerOptions);
            if (transformerIds.Length > 0)
                sb += "|" + transformerIds;
            return sb;
        }
        /// <summary>
        /// Reading TransformerResults here triggers the legacy migration first. GalleryOrderId
        /// carries the local id.
        /// </summary>
        public override SessionResultDtoModel GetDtoModel()
        {
            return new SessionResultDtoModel
            {
                CloudId = CloudId,
                SessionStartFormat = SessionStartFormat,
                PaymentOptions = PaymentOptions,
                PaymentResults = PaymentResults,
                LeadFormOptions = LeadFormOptions,
                LeadFormResults = LeadFormResults,
                Leads = Leads,
                RequestedCaptureCount = RequestedCaptureCount,
                DisclamerAcceptedTime = DisclamerAcceptedTime,
                DisclaimerOptions = DisclaimerOptions,
                ResultCode = ResultCode,
                Message = Message,
                LoadingPreviewImageCloudId = LoadingPreviewImageCloudId,
                ResultMedias = ResultMedias.ToDtoModel(),
                EventCloudId = EventCloudId,
                CaptureResultCloudIds = CaptureResultCloudIds,
                ProcessStatus = ProcessStatus,
                GalleryOrderId = LocalId,
                HiddenOnDevice = HiddenOnDevice,
                SelectedTemplateCloudId = SelectedTemplateCloudId,
                TransformerResults = TransformerResults
                    .Where(r => !string.IsNullOrEmpty(r.CloudId))
                    .Select((r, i) =>
                    {
                        var dto = r.ToDtoModel();
                        dto.Order = i;
                        return dto;
                    })
                    .ToList(),
                IsInteractivePromptParametersSet = IsInteractivePromptParametersSet,
                VideoDuration = VideoDuration,
                GenerateNoGif = GenerateNoGif,
                RenderStarted = RenderStarted,
                SelectedGifTemplateCloudId = SelectedGifTemplateCloudId,
                SelectedVideoPrintTemplateCloudId = SelectedVideoPrintTemplateCloudId,
                ConsumedCredits = ConsumedCredits
            };
        }
        /// <summary>
        /// Raised for the last media only, and only once it has a cloud id; an empty list or an
        /// unsynced last item raises nothing.
        /// </summary>
        internal void InvokeResultMediaSyncCompleted()
        {
            if (ResultMedias is { Count: > 0 })
            {
                var lastResultMedia = ResultMedias?.LastOrDefault();
                if (lastResultMedia is not null && !string.IsNullOrEmpty(lastResultMedia.CloudId))
                    ResultMediaSyncCompleted?.Invoke(this, lastResultMedia.MediaType);
            }
        }
        /// <summary>
        /// Overwrites local state with the server copy. LeadFormResults and Leads are assigned
        /// separately here instead of through SetLeadForm, and a null Leads becomes an empty list.
        /// </summary>
        public override void UpdateCurrentParameters(SessionResultDtoModel dtoModel)
        {
            SessionStartFormat = dtoModel.SessionStartFormat;
            PaymentOptions = dtoModel.PaymentOptions;
            PaymentResults = dtoModel.PaymentResults;
            LeadFormOptions = dtoModel.LeadFormOptions;
            LeadFormResults = dtoModel.LeadFormResults;
            Leads = dtoModel.Leads ?? new List<SessionLeadFormResults>();
            RequestedCaptureCount = dtoModel.RequestedCaptureCount;
            DisclamerAcceptedTime = dtoModel.DisclamerAcceptedTime;
            DisclaimerOptions = dtoModel.DisclaimerOptions;
            ResultCode = dtoModel.ResultCode;
            Message = dtoModel.Message;
            LoadingPreviewImageCloudId = dtoModel.LoadingPreviewImageCloudId;
            EventCloudId = dtoModel.EventCloudId;
            CaptureResultCloudIds = dtoModel.CaptureResultCloudIds;
            ProcessStatus = dtoModel.ProcessStatus;
            HiddenOnDevice = dtoModel.HiddenOnDevice;
            SelectedTemplateCloudId = dtoModel.SelectedTemplateCloudId;
            ApplyServerTransformerResults(dtoModel);
            SelectedTemplateCloudId = dtoModel.SelectedTemplateCloudId;
            IsInteractivePromptParametersSet = dtoModel.IsInteractivePromptParametersSet;
            VideoDuration = dtoModel.VideoDuration;
            GenerateNoGif = dtoModel.GenerateNoGif;
            RenderStarted = dtoModel.RenderStarted;
            SelectedGifTemplateCloudId = dtoModel.SelectedGifTemplateCloudId;
            SelectedVideoPrintTemplateCloudId = dtoModel.SelectedVideoPrintTemplateCloudId;
            ConsumedCredits = dtoModel.ConsumedCredits;
        }
        /// <summary>
        /// Uses the DTO's keyed list when it has entries, otherwise builds one from the six
        /// per-type cloud-id lists in the same order as the legacy keys; there are no local ids on
        /// the server side.
        /// </summary>
        private void ApplyServerTransformerResults(SessionResultDtoModel dtoModel)
        {
            var serverResults = dtoModel.TransformerResults is { Count: > 0 }
                ? TransformerResultsMapper.Normalize(dtoModel.TransformerResults)
                : TransformerResultsMapper.FromLegacy(
                    new IReadOnlyList<string>[]
                    {
                        dtoModel.AiEffectResultCloudIds,
                        dtoModel.FaceSwapResultCloudIds,
                        dtoModel.AiVideoResultCloudIds,
                        dtoModel.VideoToAiVideoResultCloudIds,
                        dtoModel.BackgroundRemoverResultCloudIds,
                        dtoModel.WordPortraitResultCloudIds
                    },
                    null);

            // This read runs the legacy migration first, so migrated local ids take part in the
            // match below.
            var localResults = TransformerResults;
            var merged = new List<SessionTransformerResult>();

            // The server decides which uploaded results exist. A local entry with the same key and
            // cloud id supplies its local id and source capture local id, and the server's source
            // capture cloud id wins when present.
            foreach (var result in serverResults)
            {
                var local = localResults.FirstOrDefault(r => r.Key == result.Key && r.CloudId == result.CloudId);
                merged.Add(new SessionTransformerResult
                {
                    Key = result.Key,
                    CloudId = result.CloudId,
                    LocalId = local?.LocalId ?? -1,
                    SourceCaptureLocalId = local?.SourceCaptureLocalId,
                    SourceCaptureCloudId = result.SourceCaptureCloudId ?? local?.SourceCaptureCloudId
                });
            }

            // Local results not yet uploaded (no cloud id but a valid local id) are kept after the
            // server ones. Local results with a cloud id the server no longer lists are dropped.
            // Example: server [c1]; local [c1 id 4, unsent id 9, c7 id 2] becomes [c1 id 4, unsent
            // id 9].
            merged.AddRange(localResults.Where(local =>
                string.IsNullOrEmpty(local.CloudId) && local.LocalId >= 0));

            // Order is renumbered over the merged list, so server results come first.
            for (var i = 0; i < merged.Count; i++)
                merged[i].Order = i;

            TransformerResults = merged;
        }
    }
}

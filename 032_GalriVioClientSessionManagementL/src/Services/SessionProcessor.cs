/*
 * Manages one capture session by its local id, re-reading the session entity from the repository
 * whenever it is needed. The constructor resolves its services from a service provider and gathers
 * every missing required registration into a single exception. It keeps only media transformers
 * whose keys pass validation. If the stored session already has a positive template id, it
 * rebuilds the capture list and the transformer jobs. SetTemplate applies a template: it sets the
 * capture count and prices, reuses or creates capture results, wires their events and one-shot
 * sync handlers, saves the session, builds the jobs and ProcessResults, then checks preparation
 * and raises events. The GIF and video-print setters save the session and notify listeners; the
 * video-print setter also starts its render.
 */
using GalriVio.Client.AudioProcessorLibrary.Services;
using GalriVio.Client.CaptureLibrary.Interfaces;
using GalriVio.Client.CaptureLibrary.Models.Entities;
using GalriVio.Client.CaptureLibrary.Repositories;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.MediaTransformersBaseLibrary.Interfaces;
using GalriVio.Client.MediaTransformersBaseLibrary.Models.Session;
using GalriVio.Client.LocalDatabaseLibrary.Repositories;
using GalriVio.Client.SessionManagementLibrary.Data.Interfaces;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SessionManagementLibrary.Data.Models.Entities;
using GalriVio.Client.SessionManagementLibrary.Data.Repositories;
using GalriVio.Client.SessionManagementLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.Client.TemplateManagementLibrary.Models.Blazor;
using GalriVio.Client.TemplateManagementLibrary.Models.Entities;
using GalriVio.Client.TemplateManagementLibrary.Services;
using GalriVio.Client.UserDataLibrary.Services.ErrorReporting;
using GalriVio.Client.VideoProcessorLibrary.Interfaces;
using GalriVio.Client.VideoProcessorLibrary.Models.Entities;
using GalriVio.Client.SessionManagementLibrary.Extensions;
using GalriVio.CaptureLibrary.Core.Models;
using GalriVio.SessionManagementLibrary.Core.Models.Dto;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.ObjectModel;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace GalriVio.Client.SessionManagementLibrary.Services
{
    public partial class SessionProcessor : INotifyPropertyChanged
    {
        /// <summary>
        /// Writes a trace line tagged RENDERTIME with the local time to the millisecond, so timing
        /// lines can be filtered out of the trace.
        /// </summary>
        private static void RenderTime(string message)
        {
            Trace.WriteLine($"[RENDERTIME] {DateTime.Now:HH:mm:ss.fff} {message}");
        }

        /// <summary>
        /// The local id is the only session identity the class keeps; every use of the session goes
        /// through the _session lookup.
        /// </summary>
        public int _sessionLocalId;
        public int LocalId => _sessionLocalId;
        /// <summary>
        /// Each read queries the repository by id, so no session object is cached here and every
        /// read in a method returns the stored state at that moment.
        /// </summary>
        private SessionResultEntity _session => _sessionRepository.GetById(_sessionLocalId);
        /// <summary>
        /// Stays null when the stored session has a template but no capture ids; SetTemplate always
        /// replaces it with a new list.
        /// </summary>
        public List<CaptureResultEntity> captureResultEntities;

        private readonly IReadOnlyList<ISessionMediaTransformer> _transformers;
        private readonly Dictionary<string, List<IMediaTransformerJob>> _transformerJobs = new Dictionary<string, List<IMediaTransformerJob>>();
        /// <summary>
        /// Holds transformer keys that have already shown a hard-failure dialog, so each key shows
        /// its dialog at most once per processor.
        /// </summary>
        private readonly HashSet<string> _hardFailureNotified = new HashSet<string>();
        private readonly CrashHandlerService? _crashHandler;
        private Timer? _stuckQueuedTimer;
        private DateTime _stuckQueuedWatchStartUtc;
        private readonly Dictionary<IMediaTransformerJob, DateTime> _queuedSinceUtc = new Dictionary<IMediaTransformerJob, DateTime>();
        private readonly HashSet<IMediaTransformerJob> _queuedStuckReported = new HashSet<IMediaTransformerJob>();
        private readonly SessionRepository _sessionRepository;
        private readonly ICaptureService _captureService;
        private readonly ISettingsService _settingService;
        private readonly ISessionPaymentProvider? _paymentProvider;
        private readonly TemplateService _templateService;
        private readonly CaptureResultRepository _captureResultRepository;
        private readonly ImageProcessorLocalService _imageService;
        private readonly AudioProcessorLocalService _audioService;
        private readonly IVideoProcessorService _videoService;
        private IUserDialogNotifier _userNotifier;
        private readonly IDeviceLicenseInfoManager _licenseRepository;
        private readonly TrialWatermarkService? _trialWatermark;
        private readonly TemplateRender? _templateRender;
        private readonly IRenderTelemetryReporter _renderTelemetry;
        private readonly ConcurrentDictionary<string, byte> _reportedMissingTemplateMedia = new ConcurrentDictionary<string, byte>();
        /// <summary>
        /// ThreadStatic gives each thread its own counter starting at 0, so CountRenderPass only
        /// changes the calling thread's count.
        /// </summary>
        [ThreadStatic]
        private static int _renderPassCount;
        private int _videoPrintRenderStarted;
        private int OldProcessCompletedStatus;
        private bool _loadingPreviewFallbackTried;
        private CancellationTokenSource? ctsPreview;
        private int _neverStartedWatchdogArmed;
        private readonly object _originalsRenderLock = new object();
        private readonly List<Task> _originalsRenderTasks = new List<Task>();
        private readonly object _resultMediasLock = new object();
        private readonly List<string> _renderTempFiles = new List<string>();
        private readonly IVideoMotionTimingSource? _motionTimingSource;
        private bool _motionTimingCaptured;
        private IReadOnlyList<VideoEffectSegment>? _motionSegments;
        private double? _motionRecordEndSec;
        private VideoLocalEntity? _motionTrimmedFor;
        private VideoLocalEntity? _motionTrimmed;
        private bool _sessionVideoPrepStarted;
        private SessionJobInput? _sessionVideoInput;
        private readonly Dictionary<IMediaTransformerJob, BlazorTemplateLayer> _jobLayers = new Dictionary<IMediaTransformerJob, BlazorTemplateLayer>();
        private readonly Dictionary<IMediaTransformerJob, SessionJobInput> _jobInputs = new Dictionary<IMediaTransformerJob, SessionJobInput>();
        private readonly HashSet<IMediaTransformerJob> _startedJobs = new HashSet<IMediaTransformerJob>();
        private readonly object _jobRunLock = new object();
        private const char AiErrorDetailSeparator = '\u0001';

        public event EventHandler<SessionResultEntity>? SessionChanged;
        public event EventHandler<SessionResultEntity>? SessionEffectSelected;
        public event EventHandler<SessionResultEntity>? PreviewRenderCompleted;
        public event EventHandler<SessionResultEntity>? ResultRenderCompleted;
        public event EventHandler<SessionResultEntity>? SessionCompleted;
        public event EventHandler<SessionResultEntity>? CaptureFailed;
        public event EventHandler<SessionResultEntity>? CaptureRetryRequested;
        public event EventHandler<SessionResultEntity>? SessionSyncedToCloud;
        public event EventHandler<TemplateLocalEntity>? SessionTemplateSelected;
        public event EventHandler<SessionPaymentResults>? PaymentStatusChanged;

        /// <summary>
        /// Cleared and refilled in SetTemplate with the transformer jobs that are ProcessResult
        /// instances.
        /// </summary>
        public ObservableCollection<ProcessResult> ProcessResults { get; } = new ObservableCollection<ProcessResult>();

        /// <summary>
        /// A missing or null setting counts as true, so originals are uploaded unless the setting
        /// is explicitly false.
        /// </summary>
        private bool MicroSiteUploadOriginals => _settingService.GetValue<bool?>("MicroSiteUploadOriginals") ?? true;
        private readonly object _renderLock = new object();
        private DateTime dtPreviewCompleted;

        /// <summary>
        /// SetTemplate uses these entries by index before generating new captures, so the list must
        /// be set before SetTemplate runs to have any effect.
        /// </summary>
        public List<CaptureResultEntity>? ReuseCaptureResults { get; internal set; }

        /// <summary>
        /// Only increments the calling thread's copy of the ThreadStatic counter.
        /// </summary>
        private static void CountRenderPass()
        {
            _renderPassCount++;
        }

        /// <summary>
        /// Stays false until ProcessStatus reaches Completed. After that it compares the
        /// seconds since dtPreviewCompleted with the largest EstimatedGenerationTimeSeconds among
        /// the transformer jobs that are ProcessResult. For example, with estimates of 20 and 45
        /// seconds it turns true once more than 45 seconds have passed. With no such jobs the
        /// maximum is 0, so it is true as soon as any time has passed. Any exception also counts as
        /// finished.
        /// </summary>
        public bool IsEstimatedTimeFinished
       {
            get
            {
                try
                {
                    if (_session.ProcessStatus < SessionProcessStatus.Completed) return false; // henüz tamamlanmadı
                    // dtPreviewCompleted is set to UtcNow in the constructor, so the elapsed time
                    // is measured from that stored moment.
                    var elapsed = (DateTime.UtcNow - dtPreviewCompleted).TotalSeconds;
                    var maxEtaTemp = 0.0;
                    // SafeMax returns 0 when there are no ProcessResult jobs, so with nothing to
                    // wait for any elapsed time above zero counts as finished.
                    var foundTransformerMax = SafeMax(AllTransformerJobs().OfType<ProcessResult>());
                    // Taking the Max of a one-element array gives back foundTransformerMax
                    // unchanged.
                    maxEtaTemp = new[] { foundTransformerMax }.Max();
                    return elapsed > maxEtaTemp;
                }
                catch { return true; }
            }
        }

        /// <summary>
        /// Returns 0 for a null or empty sequence instead of letting LINQ Max throw on an empty
        /// input; otherwise it returns the largest estimate as a double.
        /// </summary>
        private double SafeMax(IEnumerable<ProcessResult>? list)
        {
            if (list == null) return 0.0;
            var arr = list.ToArray();
            if (arr.Length == 0) return 0.0;
            return arr.Max(x => (double)x.EstimatedGenerationTimeSeconds);
        }

        /// <summary>
        /// Required services are collected first and any that are missing are reported together.
        /// Optional services may stay null, and the session-dependent state is set up only after
        /// the local id is stored.
        /// </summary>
        public SessionProcessor(IServiceProvider service, SessionResultEntity sessionResultEntity)
        {
            var missingRegistrations = new List<string>();

            // When a service is unregistered, this records the type name and returns null instead
            // of throwing. That lets every missing registration be listed in the one exception
            // thrown below.
            T Require<T>() where T : class
            {
                var resolved = service.GetService<T>();
                if (resolved is null)
                    missingRegistrations.Add(typeof(T).Name);
                return resolved!;
            }

            _sessionRepository = Require<SessionRepository>();
            _captureService = Require<ICaptureService>();
            _settingService = Require<ISettingsService>();
            _templateService = Require<TemplateService>();
            // These optional services use GetService directly, so their absence is allowed and the
            // fields stay null.
            _paymentProvider = service.GetService<ISessionPaymentProvider>();
            _crashHandler = service.GetService<CrashHandlerService>();
            _motionTimingSource = service.GetService<IVideoMotionTimingSource>();

            _trialWatermark = service.GetService<TrialWatermarkService>();
            _captureResultRepository = Require<CaptureResultRepository>();
            _audioService = Require<AudioProcessorLocalService>();
            _imageService = Require<ImageProcessorLocalService>();
            _videoService = Require<IVideoProcessorService>();
            _userNotifier = Require<IUserDialogNotifier>();
            _licenseRepository = Require<IDeviceLicenseInfoManager>();

            // Runs after all Require calls, so the message names every missing type rather than
            // only the first.
            if (missingRegistrations.Count > 0)
            {
                throw new InvalidOperationException(
                    "SessionProcessor başlatılamadı — şu servisler DI'a kayıtlı değil: "
                    + string.Join(", ", missingRegistrations)
                    + ". Bunları ürün head'inizin DI kurulumunda kaydedin (yerleşik sıra: Repository → Service → CloudSync). "
                    + "Ozellik adimlari (AI efekt, yuz degistirme, AI video, arka plan silme, kelime portresi) Need ile istenmez; urun AddAiEffectServices / AddFaceSwapServices / AddAiMotionVideoServices / AddBackgroundRemoverServices / AddWordPortraitServices cagirir, kayitli degilse katman orijinal cekimle basilir.");
            }

            _templateRender = service.GetService<TemplateRender>();

            var collected = new List<ISessionMediaTransformer>();
            // A transformer whose key fails SessionTransformerResultIds.IsValidKey is left out
            // with a trace line instead of failing construction.
            foreach (var transformer in service.GetServices<ISessionMediaTransformer>())
            {
                if (SessionTransformerResultIds.IsValidKey(transformer.Key))
                {
                    collected.Add(transformer);
                }
                else
                {
                    Trace.WriteLine($"[SESSIONSTEP] '{transformer.Key}' anahtari gecersiz (bos ya da kucuk harf degil), adim KULLANILMIYOR ({transformer.GetType().Name}).");
                }
            }
            _transformers = collected;
            Trace.WriteLine($"[SESSIONSTEP] kayitli adimlar: {(collected.Count == 0 ? "(yok)" : string.Join(", ", collected.Select(x => x.Key)))}");
            // Falls back to the shared null reporter, so _renderTelemetry is never null.
            _renderTelemetry = service.GetService<IRenderTelemetryReporter>()
                ?? NullRenderTelemetryReporter.Instance;
            // Must be set before the first _session read, because that lookup uses this id.
            _sessionLocalId = sessionResultEntity.LocalId;
            // Captures and jobs are rebuilt only when the stored template id is present and above
            // 0. Otherwise captureResultEntities stays null and no jobs exist until SetTemplate.
            if (_session.SelectedTemplateLocalId is not null)
            {
                if (_session.SelectedTemplateLocalId.Value > 0)
                {
                    var template = _templateService.TemplateRepository.GetById(_session.SelectedTemplateLocalId.Value);
                    if (_session.CaptureResultLocalIds is null)
                    {
                        captureResultEntities = null;
                    }
                    else
                    {
                        captureResultEntities = new List<CaptureResultEntity>();
                        // Ids that no longer resolve to a capture are skipped, so the list can be
                        // shorter than CaptureResultLocalIds.
                        for (int i = 0; i < _session.CaptureResultLocalIds.Count; i++)
                        {
                            var capture = _captureService.CaptureResultRepository.GetById(_session.CaptureResultLocalIds[i]);
                            if (capture is not null)
                                captureResultEntities.Add(capture);
                        }
                    }
                    LoadTransformerJobs();
                }
            }

            // The handler removes itself after its first call, so the session sync reaction runs
            // once.
            _session.SyncCompleted += _session_SyncCompleted;
            dtPreviewCompleted = DateTime.UtcNow;
        }

        /// <summary>
        /// Asks the transformer to judge the finished job. A hard failure triggers the one-time
        /// notice, and preparation is rechecked whatever the outcome.
        /// </summary>
        private void TransformerJobCompleted(ISessionMediaTransformer transformer, IMediaTransformerJob job)
        {
            var outcome = transformer.Evaluate(job);
            if (outcome.Kind == SessionJobOutcomeKind.HardFailure)
            {
                NotifyTransformerHardFailure(transformer, outcome);
            }
            CheckSessionPreparationCompleted();
        }

        void NotifyTransformerHardFailure(ISessionMediaTransformer transformer, SessionJobOutcome outcome)
        {
            // HashSet.Add returns false for a key that is already present, so a repeated hard
            // failure from the same transformer key returns without a second dialog.
            if (!_hardFailureNotified.Add(transformer.Key))
            {
                return;
            }

            Trace.WriteLine($"[SESSIONSTEP] {transformer.Key}: kesin hata ({outcome.ResultCodeName}) - oturum orijinal cekimle tamamlanacak");

            // The dialog task is discarded, so this method returns without waiting for the user to
            // close the message.
            _ = _userNotifier.ShowDialogMessageAsync(
                GalriVio.Client.CommonLibrary.Interfaces.UserDialogNotifierType.Error,
                BuildAiErrorMessage(outcome.ResultCodeName, outcome.Message),
                transformer.ErrorTitleKey);
        }

        /// <summary>
        /// Updates the session cloud id on pending jobs before the preparation check. It then
        /// raises SessionSyncedToCloud with a fresh session read and unsubscribes to stay one-shot.
        /// </summary>
        private void _session_SyncCompleted(object? sender, EventArgs e)
        {
            RefreshSessionCloudIdOnPendingJobs();
            CheckSessionPreparationCompleted();
            SessionSyncedToCloud?.Invoke(sender, _session);
            _session.SyncCompleted -= _session_SyncCompleted;
        }

        /// <summary>
        /// Returns silently for a null template or a LocalId below 1, whereas the GIF and
        /// video-print setters throw in those cases.
        /// </summary>
        public void SetTemplate(TemplateLocalEntity template, bool updateUi = true)
        {
            if (template is null) return;
            if (template.LocalId < 1) return;

            // The layers are materialized once, so the capture count and the job setup both use
            // the same list.
            var templateLayers = template.Layers.ToList();
            var requestedCaptureCount = TemplateLocalEntity.ComputeRequestedCaptureCount(templateLayers);
            _session.SetTemplate(template);
            _session.RequestedCaptureCount = requestedCaptureCount;
            // An override applies only when payment is active, its flag is set and its price is at
            // least 0. For example, an active override of 0 makes that price 0, while -1 is
            // ignored.
            if (_session.PaymentOptions?.PaymentActive == true)
            {
                if (template.OverrideSessionPriceActive && template.OverrideSessionPrice >= 0)
                    _session.PaymentOptions.SessionPrice = template.OverrideSessionPrice;
                if (template.OverridePrintPriceActive && template.OverridePrintPrice >= 0)
                    _session.PaymentOptions.PrintPrice = template.OverridePrintPrice;
            }

            if (!template.IsCloudObjectExist)
            {
                // The handler starts as null so the lambda can refer to itself and unsubscribe
                // after the first template sync.
                EventHandler? handler = null;
                handler = (sender, e) =>
                {
                    var syncedTemplate = sender as TemplateLocalEntity;
                    TemplateSyncCompleted(syncedTemplate);
                    template.SyncCompleted -= handler;
                };
                template.SyncCompleted += handler;
            }

            // Saved once here after applying the template and prices, and again after the capture
            // results are attached.
            _sessionRepository.Update(_session, skipChangeTracking: true);

            GalriVio.UserDataLibrary.Core.Models.Dto.MediaType mediaType;
            // Photo and Gif sessions capture photos; every other start format captures
            // video.
            if (_session.SessionStartFormat == SessionStartModeFormat.Photo || _session.SessionStartFormat == SessionStartModeFormat.Gif)
                mediaType = GalriVio.UserDataLibrary.Core.Models.Dto.MediaType.Image;
            else
                mediaType = GalriVio.UserDataLibrary.Core.Models.Dto.MediaType.Video;

            captureResultEntities = new List<CaptureResultEntity>();
            // Example: with RequestedCaptureCount 3 and two reuse entries, indices 0 and 1 are
            // reused and index 2 is generated with the chosen media type and the session
            // VideoDuration.
            for (int i = 0; i < _session.RequestedCaptureCount; i++)
            {
                CaptureResultEntity? captureResultEntity = null;
                if (ReuseCaptureResults is not null && ReuseCaptureResults.Count > i)
                {
                    captureResultEntity = ReuseCaptureResults[i];
                }
                else
                {
                    captureResultEntity = _captureService.GenerateNewCaptureSession(new CaptureRequest(mediaType, _session.VideoDuration));
                }
                // Removing before adding keeps each handler attached only once, even when a reused
                // capture was already wired to this processor.
                captureResultEntity.LocalCaptureCompleted -= CaptureResultEntity_LocalCaptureCompleted;
                captureResultEntity.ProcessCompleted -= CaptureResultEntity_ProcessCompleted;
                captureResultEntity.LocalCaptureCompleted += CaptureResultEntity_LocalCaptureCompleted;
                captureResultEntity.ProcessCompleted += CaptureResultEntity_ProcessCompleted;
                captureResultEntities.Add(captureResultEntity);
            }

            _session.SetCaptureResults(captureResultEntities);
            foreach (var capture in captureResultEntities)
            {
                // Captures already in the cloud get no handler. The others call
                // CaptureSyncCompleted once, using the loop's capture when the sender is not a
                // CaptureResultEntity.
                if (capture.IsCloudObjectExist) continue;
                EventHandler? captureHandler = null;
                captureHandler = (sender, _) =>
                {
                    var syncedCapture = sender as CaptureResultEntity ?? capture;
                    CaptureSyncCompleted(syncedCapture);
                    capture.SyncCompleted -= captureHandler;
                };
                capture.SyncCompleted += captureHandler;
            }

            _sessionRepository.Update(_session, skipChangeTracking: true);
            InitializeTransformerJobs(templateLayers);
            // The old entries are cleared before the jobs from InitializeTransformerJobs are
            // listed, so earlier template results do not remain. PropertyChanged is raised both
            // after clearing and after refilling.
            ProcessResults.Clear();
            OnPropertyChanged(nameof(ProcessResults));
            foreach (var item in AllTransformerJobs())
            {
                if (item is ProcessResult processResult)
                    ProcessResults.Add(processResult);
            }

            OnPropertyChanged(nameof(ProcessResults));
            // The preparation check runs before the events. SessionChanged is raised only when
            // updateUi is true, while SessionTemplateSelected is always raised.
            CheckSessionPreparationCompleted();
            if (updateUi)
                SessionChanged?.Invoke(this, _session);
            SessionTemplateSelected?.Invoke(this, template);
        }

        /// <summary>
        /// Null or a LocalId below 1 throws ArgumentNullException, the latter with the name
        /// "LocalId". Session video jobs are built from the GIF layers only when the session
        /// started in GIF format.
        /// </summary>
        public void SetGifTemplate(TemplateLocalEntity template)
        {
            if (template is null)
                throw new ArgumentNullException(nameof(template));

            if (template.LocalId < 1)
                throw new ArgumentNullException("LocalId");

            _session.SetGifTemplate(template);
            if (_session.SessionStartFormat == SessionStartModeFormat.Gif)
            {
                InitializeSessionVideoJobsFromGifTemplate(template.Layers.ToList());
            }

            if (!template.IsCloudObjectExist)
            {
                EventHandler? handler = null;
                handler = (sender, e) =>
                {
                    var syncedTemplate = sender as TemplateLocalEntity;
                    GifTemplateSyncCompleted(syncedTemplate);
                    template.SyncCompleted -= handler;
                };
                template.SyncCompleted += handler;
            }

            _sessionRepository.Update(_session, skipChangeTracking: true);
            SessionChanged?.Invoke(this, _session);
        }

        /// <summary>
        /// Validates the template like SetGifTemplate. It saves the session and raises
        /// SessionChanged before starting the video-print render, so listeners see the new template
        /// first.
        /// </summary>
        public void SetVideoPrintTemplate(TemplateLocalEntity template)
        {
            if (template is null)
                throw new ArgumentNullException(nameof(template));

            if (template.LocalId < 1)
                throw new ArgumentNullException("LocalId");

            _session.SetVideoPrintTemplate(template);

            if (!template.IsCloudObjectExist)
            {
                EventHandler? handler = null;
                handler = (sender, e) =>
                {
                    var syncedTemplate = sender as TemplateLocalEntity;
                    VideoPrintTemplateSyncCompleted(syncedTemplate);
                    template.SyncCompleted -= handler;
                };
                template.SyncCompleted += handler;
            }

            _sessionRepository.Update(_session, skipChangeTracking: true);
            SessionChanged?.Invoke(this, _session);

            StartVideoPrintRenderIfNeeded();
        }
    }
}

using GalriVio.Client.FileManagementLibrary.Interfaces;
using GalriVio.Client.FileManagementLibrary.Models.Entities;
using GalriVio.Client.MediaTransformersBaseLibrary.Interfaces;
using GalriVio.Client.MediaTransformersBaseLibrary.Models.Entities;
using GalriVio.Client.MediaTransformersBaseLibrary.Models.Session;
using GalriVio.Client.SettingsLibrary.Enums;
using GalriVio.MediaTransformersBaseLibrary.Core.Models;
using System.Collections.Generic;
using System.Diagnostics;

namespace GalriVio.Client.MediaTransformersBaseLibrary.Services;

/// <summary>
/// <see cref="ISessionMediaTransformer"/> için ortak base. İşin oluşturulması, yüklenmesi,
/// oturum bulut kimliğinin damgalanması, girdinin bağlanması, çalıştırılması ve sonucun
/// değerlendirilmesi burada yapılır.
///
/// <para>Türetilmiş sınıfa kalan şey ürün-özel olan: bağlantı noktası adları (<see cref="Key"/>,
/// <see cref="LayerTypes"/>) ve kısa sorular (<see cref="BuildRequest"/>, <see cref="BelongsToLayer"/>,
/// <see cref="IsHardFailure"/>).</para>
/// </summary>
public abstract class SessionMediaTransformerBase<
        TResult,
        TResultDto,
        TRunRequest,
        TResultCode,
        TInput,
        TDataDto>
    : ISessionMediaTransformer
    where TResult : MediaTransformerResultEntityBase<TResultDto, TRunRequest, TResultCode, TInput, TDataDto>, new()
    where TRunRequest : MediaTransformerGenerateRunRequestBase<TInput, TDataDto>, new()
{
    private readonly BaseMediaTransformerResultService<TResult, TResultDto, TRunRequest, TResultCode,
        TInput, TDataDto> _service;

    private readonly IMediaProcessorService _media;

    protected SessionMediaTransformerBase(
        BaseMediaTransformerResultService<TResult, TResultDto, TRunRequest, TResultCode, TInput,
            TDataDto> service,
        IMediaProcessorService media)
    {
        _service = service;
        _media = media;
    }

    public abstract string Key { get; }
    public abstract IReadOnlyCollection<string> LayerTypes { get; }
    public abstract string HardFailureSessionCode { get; }
    public abstract string ErrorTitleKey { get; }

    /// <summary>Log satırlarının başına yazılan etiket.</summary>
    protected abstract string LogTag { get; }

    // --- Ürüne özel ---

    /// <summary>
    /// Katmandan istek gövdesini kurar. <c>null</c> → bu katman için iş oluşturulmaz.
    /// </summary>
    protected abstract TRunRequest BuildRequest(ISessionLayer layer);

    /// <summary>Bu işin hangi katmana ait olduğunu anlamak için.</summary>
    protected abstract bool BelongsToLayer(TResult job, string layerType);

    /// <summary>Başarısız sonucun kesin (hard) mı, yumuşak (soft) mı sayılacağı.</summary>
    protected abstract bool IsHardFailure(TResultCode code);

    /// <summary>Bu işin ürettiği medya.</summary>
    protected abstract MediaLocalEntity ResolveResultMedia(TResult job);

    // --- Default'lar ---

    public virtual bool ResultSharedByLinkedLayers => true;
    public virtual bool KeepLayerWhenNoResult => false;
    public virtual IReadOnlyCollection<string> UpstreamKeys => Array.Empty<string>();

    public virtual string UpstreamKeyFor(ISessionLayer layer) => null;

    public virtual bool PreviewWaitsForSelection => false;

    public virtual bool IntermediateRenderWaitsForResult => true;

    /// <summary>
    /// <c>false</c> → gönderilen body'ye oturum bulut kimliği yazılmaz.
    /// </summary>
    public virtual bool StampsSessionCloudId => true;

    public virtual bool AnnouncesAutoSelection => false;

    public virtual SessionInputSource InputSource => SessionInputSource.Capture;

    public virtual bool RequiresFinishedMedia => false;

    public virtual double? MaxInputDurationSeconds => null;

    protected IMediaProcessorService Media => _media;

    protected BaseMediaTransformerResultService<TResult, TResultDto, TRunRequest, TResultCode, TInput,
            TDataDto>
        Service => _service;

    // --- Köprü: somut işi oluştur / yükle / koş ---

    /// <summary>
    /// Katmanın isteğiyle yeni bir sonuç kaydı oluşturur ve isteği ona yazar.
    /// İstek kurulamazsa <c>null</c> döner.
    /// </summary>
    public virtual IMediaTransformerJob CreateJob(SessionJobRequest request)
    {
        // A null request means this layer gets no job. Returning before GenerateResult keeps an
        // empty result record from being created.
        var runRequest = BuildRequest(request.Layer);
        if (runRequest == null) return null;

        // The result record is tied to the capture's local id, then the built request is written
        // onto it.
        var result = _service.GenerateResult(request.CaptureLocalId);
        _service.SetRequest(result, runRequest);

        return result;
    }

    /// <inheritdoc />
    public IMediaTransformerJob Load(int resultLocalId)
    {
        return _service.ResultRepository.GetById(resultLocalId);
    }

    /// <summary>
    /// Yakalanan kareyi işin girdisi olarak bağlar.
    /// </summary>
    public virtual void BindInput(IMediaTransformerJob job, SessionJobInput input)
    {
        // Jobs of another transformer's result type are ignored without error.
        if (job is TResult result) BindInput(result, input);
    }

    /// <summary>
    /// Oturum bulut kimliğini damgalar (boşsa loglar), girdiyi bağlar ve işi çalıştırır.
    /// İş bittiğinde <paramref name="onCompleted"/> çağrılır.
    /// </summary>
    public virtual void Run(
        IMediaTransformerJob job,
        SessionJobInput input,
        string sessionCloudId,
        Action<IMediaTransformerJob> onCompleted)
    {
        // A job of another result type returns here, and onCompleted is never called.
        if (job is not TResult result) return;

        // Stamping comes before binding and running so the request body already carries the
        // session cloud id when it is sent.
        StampSessionCloudId(result, sessionCloudId, logIfEmpty: true);

        BindInput(result, input);

        _service.RunResult(result, r => onCompleted(r));
    }

    /// <inheritdoc />
    public void StampSessionCloudId(IMediaTransformerJob job, string sessionCloudId)
    {
        if (job is TResult result) StampSessionCloudId(result, sessionCloudId, logIfEmpty: false);
    }

    /// <inheritdoc />
    public bool BelongsToLayer(IMediaTransformerJob job, string layerType) =>
        job is TResult result && BelongsToLayer(result, layerType);

    /// <inheritdoc />
    public SessionJobOutcome Evaluate(IMediaTransformerJob job)
    {
        // A wrong job type and any status other than Completed both count as Pending, with no code
        // or message.
        if (job is not TResult result
            || result.ProcessStatus != ProcessLocalResultStatus.Completed)
        {
            return new SessionJobOutcome(SessionJobOutcomeKind.Pending, null, null);
        }

        // Only the service's SuccessResultCode is success. Every other code on a completed job is
        // a failure, split into hard or soft by IsHardFailure.
        if (EqualityComparer<TResultCode>.Default.Equals(result.ResultCode, _service.SuccessResultCode))
        {
            return new SessionJobOutcome(SessionJobOutcomeKind.Success, result.ResultCodeName, null);
        }

        var hard = IsHardFailure(result.ResultCode);
        return new SessionJobOutcome(
            hard ? SessionJobOutcomeKind.HardFailure : SessionJobOutcomeKind.SoftFailure,
            result.ResultCodeName,
            result.Message);
    }

    /// <inheritdoc />
    public MediaLocalEntity ResolveResultMedia(IMediaTransformerJob job) =>
        job is TResult result ? ResolveResultMedia(result) : null;

    /// <inheritdoc />
    public virtual MediaLocalEntity ResolveRenderMedia(
        IMediaTransformerJob job,
        SessionRenderOptions options)
    {
        // Returning null makes the render use the original instead of the result media.
        if (options.ForceOriginal) return null;

        return ResolveResultMedia(job);
    }

    public float ConsumedCredits(List<int> resultLocalIds) =>
        _service.GetTotalConsumedCreditsByIds(resultLocalIds);

    public virtual bool IsFinalWorkPending(IMediaTransformerJob job) => false;

    /// <inheritdoc />
    public virtual void Abandon(IMediaTransformerJob job, string message)
    {
        // Completed jobs keep their message and result. Only unfinished ones are closed with the
        // given message.
        if (job is not TResult result || result.ProcessStatus == ProcessLocalResultStatus.Completed)
        {
            return;
        }

        result.Message = message;
        _service.ResultRepository.MarkAsCompleted(result);
    }

    public virtual GalriVio.MediaTransformersBaseLibrary.Core.Models.InteractivePromptNeeds GetPromptNeeds(IMediaTransformerJob job) => null;

    /// <summary>
    /// Etkileşimli prompt parametrelerini işin isteğine yazar ve kaydeder.
    /// </summary>
    public virtual void ApplyPromptParameters(
        IMediaTransformerJob job,
        GalriVio.MediaTransformersBaseLibrary.Core.Models.InteractivePromptParameters parameters)
    {
        // Without a request there is nothing to write, so nothing is stored either.
        if (job is not TResult result || result.Request == null) return;

        result.Request.InteractivePromptParameters = parameters;
        // Both the in-memory request and the stored record are updated, so a later Load sees the
        // same parameters.
        _service.ResultRepository.UpdateInteractivePromptParameters(result.LocalId, parameters);
    }

    // --- Private yardımcılar ---

    private void StampSessionCloudId(TResult result, string sessionCloudId, bool logIfEmpty)
    {
        // With stamping turned off, or with no request yet, the job is left untouched.
        if (!StampsSessionCloudId || result.Request == null)
        {
            return;
        }

        // Null is stored as an empty string, never as null.
        result.Request.SessionCloudId = sessionCloudId ?? string.Empty;

        // Only Run asks for this log; the public StampSessionCloudId overload passes false. An
        // empty id makes the server count the request as a free test.
        if (logIfEmpty && string.IsNullOrEmpty(sessionCloudId))
        {
            Trace.WriteLine(
                $"[{LogTag}] SessionCloudId BOS gidiyor (resultLocalId={result.LocalId}) — " +
                "oturum henuz buluta senkron olmamis. Sunucu bu istegi TEST sayar ve UCRETSIZ isler.");
        }
    }

    /// <summary>
    /// Lookup order is the local media id first, then a local record found by cloud id, then the
    /// bare cloud id. A local id of zero or below, or a failed local lookup, falls through to the
    /// cloud id.
    /// </summary>
    protected void BindInput(TResult result, SessionJobInput input)
    {
        // 1) Yerel kimlik varsa medyayı doğrudan yerel kayıttan bağla.
        if (input.CaptureMediaLocalId > 0)
        {
            var byLocalResponse = _media.GetByLocalId(input.CaptureMediaLocalId);
            if (byLocalResponse is {Success: true, ResponseObject: not null})
            {
                _service.SetInputImage(result, byLocalResponse.ResponseObject);
                return;
            }
        }

        // With neither a usable local id nor a cloud id, the input stays unbound.
        if (string.IsNullOrEmpty(input.CaptureMediaCloudId)) return;

        // 2) Bulut kimliğiyle yerel kayıt bulunursa görseli, bulunamazsa yalnız bulut kimliğini bağla.
        var response = _media.GetByCloudId(input.CaptureMediaCloudId);
        if (!response.Success || response.ResponseObject == null)
        {
            // There is no local copy of the cloud media, so only its cloud id is attached.
            _service.SetInputCloudId(result, input.CaptureMediaCloudId);
            return;
        }

        _service.SetInputImage(result, response.ResponseObject);
    }
}

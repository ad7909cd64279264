/*
 * Asks the backend for camera-setting suggestions for a captured image. AnalyzeAsync first makes
 * sure the image row has a CloudId, approving the capture if needed and waiting up to 60 seconds
 * on the capture's ImageSyncCompleted event. It then sends that id, the camera model, and the two
 * dictionaries built by the helpers: the current value and the allowed values of each setting. The
 * reply becomes a DslrAiAnalysisResult: three LLM result codes get their own error kinds, other
 * failures become NetworkError, and only a successful reply carries suggestions. A missing image,
 * an upload timeout, transport exceptions and error replies come back as an Error value;
 * cancellation through ct is not caught.
 */
using GalriVio.CaptureLibrary.Core.Models.Api;
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.CaptureLibrary.Enums;
using GalriVio.Client.CaptureLibrary.Helpers;
using GalriVio.Client.CaptureLibrary.Interfaces;
using GalriVio.Client.CaptureLibrary.Models.Entities;
using GalriVio.Client.ImageProcessorLibrary.Services;

namespace GalriVio.Client.CaptureLibrary.UI.MAUI.Services;

/// <summary>
/// MAUI client-side implementation of IDslrAiSuggestionService.
/// Flow:
/// 1. Wait for the captured image's CloudId if it has not been assigned yet.
/// 2. Send the CloudId, current settings snapshot, and full editable-value
/// lists to POST /capture/analyze-settings.
/// 3. Return the parsed suggestions.
/// </summary>
public sealed class DslrAiSuggestionService : IDslrAiSuggestionService
{
    private readonly IApiClientService _apiClient;
    private readonly ImageProcessorLocalService _imageService;
    private readonly ICaptureService _captureService;

    /// <summary>
    /// Passed as the timeout argument of SendPostRequest; it is separate from UploadWaitTimeout,
    /// and the two apply one after the other.
    /// </summary>
    private const int AnalyzeRequestTimeoutSec = 60;

    // Sonsuza kadar beklemeyelim — eğer ImageSyncCompleted hiç tetiklenmezse
    // kapı tıkanmasın.
    private static readonly TimeSpan UploadWaitTimeout = TimeSpan.FromSeconds(60);

    public DslrAiSuggestionService(
        IApiClientService apiClient,
        ImageProcessorLocalService imageService,
        ICaptureService captureService)
    {
        _apiClient = apiClient;
        _imageService = imageService;
        _captureService = captureService;
    }

    public async Task<DslrAiAnalysisResult> AnalyzeAsync(
        CaptureResultEntity captureResult,
        IDslrAdvancedSettings camera,
        string cameraModel,
        IProgress<DslrAiProgressStage> progress,
        CancellationToken ct = default)
    {
        // A local id of zero or below means there is no stored image to analyze, so the method
        // stops before any repository lookup.
        if (captureResult == null || captureResult.ResultMediaLocalId <= 0)
        {
            return new DslrAiAnalysisResult
            {
                Error = DslrAiAnalysisError.NoCapturedImage,
                ErrorMessage = "No captured image",
            };
        }

        // 1) Latest image row; wait for upload only while no CloudId is assigned.
        var entity = _imageService.Repository.GetById(captureResult.ResultMediaLocalId);
        if (entity is null)
        {
            return new DslrAiAnalysisResult
            {
                Error = DslrAiAnalysisError.NoCapturedImage,
                ErrorMessage = "Image entity not found",
            };
        }
        // A non-empty CloudId here skips the whole approve-and-wait block and goes straight to
        // packaging the settings.
        var cloudId = entity.CloudId;

        if (string.IsNullOrEmpty(cloudId))
        {
            if (!captureResult.CaptureApproved)
            {
                try { _captureService.ApproveCapture(captureResult); }
                catch (Exception) { /* Approval failure is non-fatal here — sync may still proceed via other paths */ }
            }

            progress?.Report(DslrAiProgressStage.UploadingImage);

            // RunContinuationsAsynchronously keeps the rest of AnalyzeAsync from running inline on
            // whichever thread raises ImageSyncCompleted.
            var tcs = new TaskCompletionSource<bool>(
                TaskCreationOptions.RunContinuationsAsynchronously);

            EventHandler handler = (s, e) => tcs.TrySetResult(true);
            // Subscribing before the second repository read closes the gap where the upload
            // finishes after the first read but before the handler exists; without it that
            // completion would be missed and the call would sit out the full 60 seconds.
            captureResult.ImageSyncCompleted += handler;
            try
            {
                entity = _imageService.Repository.GetById(captureResult.ResultMediaLocalId);
                if (!string.IsNullOrEmpty(entity?.CloudId))
                {
                    cloudId = entity.CloudId;
                }
                else
                {
                    try
                    {
                        // Completes when the event fires, throws TimeoutException after 60
                        // seconds, or throws OperationCanceledException on ct, which is not caught
                        // here and reaches the caller.
                        await tcs.Task.WaitAsync(UploadWaitTimeout, ct);
                    }
                    catch (TimeoutException)
                    {
                        return new DslrAiAnalysisResult
                        {
                            Error = DslrAiAnalysisError.UploadTimeout,
                            ErrorMessage = "Image upload timed out"
                        };
                    }
                }
            }
            finally
            {
                // Runs on every exit path, including the early timeout return, so the handler
                // never stays attached to captureResult.
                captureResult.ImageSyncCompleted -= handler;
            }

            // When the wait ends through the event, cloudId is still empty because a plain
            // EventHandler carries no id, so the row is read again to pick up the assigned value.
            if (string.IsNullOrEmpty(cloudId))
            {
                entity = _imageService.Repository.GetById(captureResult.ResultMediaLocalId);
                cloudId = entity?.CloudId;
            }
            // If the row still has no CloudId after the event, the same UploadTimeout error is
            // returned, with a different message.
            if (string.IsNullOrEmpty(cloudId))
            {
                return new DslrAiAnalysisResult
                {
                    Error = DslrAiAnalysisError.UploadTimeout,
                    ErrorMessage = "Image CloudId not assigned"
                };
            }
        }

        // 2) Package settings
        progress?.Report(DslrAiProgressStage.SendingRequest);

        var currentSettings = BuildCurrentSettingsDict(camera);
        var availableValues = BuildAvailableValuesDict(camera);

        // AdditionalContext is always sent as null from this client.
        var request = new AnalyzeCameraSettingsRequest
        {
            ImageCloudId = cloudId,
            CurrentSettings = currentSettings,
            AvailableValues = availableValues,
            CameraModel = cameraModel,
            AdditionalContext = null,
        };

        AnalyzeCameraSettingsResponse response;
        try
        {
            response = await _apiClient.SendPostRequest<AnalyzeCameraSettingsRequest, AnalyzeCameraSettingsResponse>(
                "/capture/analyze-settings",
                request,
                AnalyzeRequestTimeoutSec);
        }
        catch (Exception ex)
        {
            // Any exception thrown by the request is caught and becomes NetworkError carrying the
            // exception's message.
            return new DslrAiAnalysisResult
            {
                Error = DslrAiAnalysisError.NetworkError,
                ErrorMessage = ex.Message,
            };
        }

        if (response == null)
        {
            return new DslrAiAnalysisResult
            {
                Error = DslrAiAnalysisError.EmptyResponse,
                ErrorMessage = "Empty response",
            };
        }

        // Result codes are checked before Success, so these three LLM outcomes get their own error
        // kinds whatever Success says; for example, ApiLlmBudgetExceeded yields BudgetExceeded
        // with the server's message.
        var mappedError = response.ResultCode switch
        {
            GalriVio.CaptureLibrary.Core.Models.Dto.CaptureResultCode.ApiLlmSettingsAnalysisFailed =>
                DslrAiAnalysisError.AiProviderError,
            GalriVio.CaptureLibrary.Core.Models.Dto.CaptureResultCode.ApiLlmSettingsInvalidResponse =>
                DslrAiAnalysisError.LlmSchemaError,
            GalriVio.CaptureLibrary.Core.Models.Dto.CaptureResultCode.ApiLlmBudgetExceeded =>
                DslrAiAnalysisError.BudgetExceeded,
            _ => DslrAiAnalysisError.None,
        };

        if (mappedError != DslrAiAnalysisError.None)
        {
            return new DslrAiAnalysisResult
            {
                Error = mappedError,
                ErrorMessage = response.Message,
            };
        }

        // Any other failed reply falls back to NetworkError; with no message, the text comes from
        // the status code, so a 502 reply gives "HTTP 502".
        if (!response.Success)
        {
            return new DslrAiAnalysisResult
            {
                Error = DslrAiAnalysisError.NetworkError,
                ErrorMessage = response.Message ?? $"HTTP {response.StatusCode}",
            };
        }

        // Only this path fills Suggestions and OverallReasoning; the error results above do not
        // assign them.
        return new DslrAiAnalysisResult
        {
            Success = true,
            Suggestions = response.Suggestions,
            OverallReasoning = response.OverallReasoning,
        };
    }

    /// <summary>
    /// Maps each setting key to its current value with case-insensitive keys, leaving out
    /// descriptors that are null or have an empty current value; a later descriptor with the same
    /// key, such as an advanced property, overwrites an earlier one.
    /// </summary>
    private static Dictionary<string, string> BuildCurrentSettingsDict(IDslrAdvancedSettings camera)
    {
        var dict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        void Put(DslrSettingDescriptor d)
        {
            if (d is null || string.IsNullOrEmpty(d.CurrentValue))
                return;
            dict[d.Key] = d.CurrentValue;
        }

        Put(camera.Mode);
        Put(camera.Iso);
        Put(camera.ShutterSpeed);
        Put(camera.Aperture);
        Put(camera.WhiteBalance);
        Put(camera.ExposureCompensation);
        Put(camera.FocusMode);
        Put(camera.ImageQuality);
        Put(camera.MeteringMode);

        foreach (var adv in camera.AdvancedProperties)
            Put(adv);

        return dict;
    }

    /// <summary>
    /// Maps each setting key to its allowed values, skipping descriptors that are null or have no
    /// values; as in the current-settings helper, later entries with the same key overwrite earlier
    /// ones.
    /// </summary>
    private static Dictionary<string, List<string>> BuildAvailableValuesDict(IDslrAdvancedSettings camera)
    {
        var dict = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

        void Put(DslrSettingDescriptor d)
        {
            if (d is null || d.AvailableValues is null || d.AvailableValues.Count == 0)
                return;
            // ToList copies the values into a new list, so the request does not hold the
            // descriptor's own collection.
            dict[d.Key] = d.AvailableValues.ToList();
        }

        // Send only creative modes to the backend.
        var modeAll = camera.Mode?.AvailableValues;
        // Mode bypasses Put so that its list can be filtered: if the camera lists five modes and
        // two pass IsCreative, only those two are sent, and if none pass the mode key is omitted
        // entirely.
        if (modeAll is not null && modeAll.Count > 0)
        {
            var creative = modeAll.Where(DslrModeNames.IsCreative).ToList();
            if (creative.Count > 0)
                dict[camera.Mode.Key] = creative;
        }

        Put(camera.Iso);
        Put(camera.ShutterSpeed);
        Put(camera.Aperture);
        Put(camera.WhiteBalance);
        Put(camera.ExposureCompensation);
        Put(camera.FocusMode);
        Put(camera.ImageQuality);
        Put(camera.MeteringMode);

        foreach (var adv in camera.AdvancedProperties)
            Put(adv);

        return dict;
    }

}

using GalriVio.CaptureLibrary.Core.Models.Api;
using GalriVio.Client.CaptureLibrary.Enums;
using GalriVio.Client.CaptureLibrary.Models.Entities;

namespace GalriVio.Client.CaptureLibrary.Interfaces;

/// <summary>
/// Asks the server for DSLR setting suggestions based on the last captured image.
/// </summary>
public interface IDslrAiSuggestionService
{
    Task<DslrAiAnalysisResult> AnalyzeAsync(
        CaptureResultEntity captureResult,
        IDslrAdvancedSettings camera,
        string cameraModel,
        IProgress<DslrAiProgressStage> progress,
        CancellationToken ct = default);
}

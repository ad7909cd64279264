namespace GalriVio.Client.CaptureLibrary.Enums;

/// <summary>
/// Stage an AI settings analysis has reached, reported while it runs.
/// </summary>
public enum DslrAiProgressStage
{
    UploadingImage,
    SendingRequest,
}

using System.Text.Json.Serialization;

namespace GalriVio.Client.SettingsLibrary.Models;

/// <summary>
/// A session output that is being produced (an AI transformer job), as the sharing screen's
/// progress rows show it: name, preview, start/completion state, estimated progress and the upload
/// state of its input.
/// </summary>
public abstract class ProcessResult
{
    public abstract event EventHandler? ProcessStarted;

    public abstract event EventHandler? ProcessCompleted;

    /// <summary>Raised whenever ReportInputUpload changes the input upload state.</summary>
    public event EventHandler? InputUploadChanged;

    /// <summary>Server id of the job; null until the server has accepted it.</summary>
    public string? CloudId { get; set; }

    /// <summary>Label shown on the progress row.</summary>
    public abstract string Name { get; }

    public abstract string? PreviewImageCloudId { get; set; }

    public abstract bool Started { get; }

    public abstract bool Completed { get; }

    /// <summary>0..1; only a completed process reports 1.</summary>
    public abstract double Progress { get; }

    public abstract double EstimatedGenerationTimeSeconds { get; }

    public abstract bool WaitingForInputUpload { get; }

    /// <summary>True while the input media is being uploaded. Not stored.</summary>
    [JsonIgnore]
    public bool InputUploading { get; private set; }

    /// <summary>True once the input upload has actually begun sending. Not stored.</summary>
    [JsonIgnore]
    public bool InputUploadStarted { get; private set; }

    /// <summary>Input upload progress, 0..1. Not stored.</summary>
    [JsonIgnore]
    public double InputUploadProgress { get; private set; }

    public abstract void MarkAsCompleted();

    /// <summary>
    /// Records the input upload state and raises InputUploadChanged.
    /// </summary>
    protected void ReportInputUpload(bool uploading, bool started, double progress)
    {
        InputUploading = uploading;
        InputUploadStarted = started;
        InputUploadProgress = progress;
        InputUploadChanged?.Invoke(this, EventArgs.Empty);
    }
}

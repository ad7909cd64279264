namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;

/// <summary>
/// One asynchronous asset test job shown as a background card. <see cref="FormSnapshot"/>
/// holds the test/generate form inputs the job was started with.
/// </summary>
public sealed class AiAssetTestJob
{
    /// <summary>
    /// Each job gets a fresh id and start time at construction; neither can change later.
    /// </summary>
    public Guid Id { get; } = Guid.NewGuid();
    public string TabId { get; init; } = "";
    public string Name { get; set; } = "";
    public DateTime StartedAtUtc { get; } = DateTime.UtcNow;
    public string ThumbUrl { get; init; }
    public int ItemLocalId { get; set; }
    public int EstimatedSeconds { get; init; }
    /// <summary>
    /// Typed as object, so readers must cast to the form type they expect.
    /// </summary>
    public object FormSnapshot { get; init; }

    /// <summary>Set when a terminal state is reached.</summary>
    public DateTime? FinishedAtUtc { get; internal set; }
    /// <summary>
    /// The setter is internal, so only this assembly changes a job's state.
    /// </summary>
    public AiAssetTestState State { get; internal set; }
    public object Result { get; set; }
    public string FailureCode { get; set; }
    public string FailureMessage { get; set; }
    /// <summary>Localization key for the failure text; the UI resolves it at display time.</summary>
    public string FailureTextKey { get; set; }
    /// <summary>
    /// Only goes from false to true, through MarkShownInWindow; nothing resets it.
    /// </summary>
    public bool ShownInWindow { get; private set; }

    public void MarkShownInWindow() => ShownInWindow = true;
}

namespace GalriVio.Client.SettingsLibrary.Models;

/// <summary>
/// A row of the summary at the end of the guided event setup, registered as a singleton by the
/// product. Rows are shown by <see cref="Order"/>.
/// </summary>
public sealed class EventSetupSummaryRowInfo
{
    public string Id { get; set; } = string.Empty;

    /// <summary>Settings key of the row label.</summary>
    public string LabelKey { get; set; } = string.Empty;

    public int Order { get; set; }

    /// <summary>Text of the row, read each time the summary is shown.</summary>
    public Func<string?>? Value { get; set; }
}

namespace GalriVio.Client.SettingsLibrary.Models;

/// <summary>
/// A settings area named under "customize more" at the end of the guided event setup, registered
/// as a singleton by the product. Chips are shown by <see cref="Order"/>.
/// </summary>
public sealed class EventSetupCustomizeChipInfo
{
    public string Id { get; set; } = string.Empty;

    /// <summary>Settings key of the chip text.</summary>
    public string LabelKey { get; set; } = string.Empty;

    public int Order { get; set; }
}

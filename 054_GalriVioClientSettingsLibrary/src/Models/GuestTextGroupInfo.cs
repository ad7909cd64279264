namespace GalriVio.Client.SettingsLibrary.Models;

/// <summary>
/// A group of guest-screen texts that a library registers, shown together under
/// Settings → Guest Screens in the order given by <see cref="Order"/>.
/// </summary>
public class GuestTextGroupInfo
{
    public string Id { get; set; } = string.Empty;

    public string LabelKey { get; set; } = string.Empty;

    public string? DescriptionKey { get; set; }

    /// <summary>
    /// The resource set that holds the label and description keys; null for the settings' own.
    /// </summary>
    public string? Resource { get; set; }

    public int Order { get; set; }

    public IReadOnlyList<GuestTextInfo> Texts { get; set; } = [];
}

using GalriVio.Client.InAppLibrary.Models;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.UserDataLibrary.Core.Models.SettingsEntry;

namespace GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Services;

/// <summary>
/// The defaults name the shared survey settings. Set any init property to read a different key
/// instead.
/// </summary>
public sealed class SurveyFormReaderOptions
{
    /// <summary>Lead toplamayı açan toggle key.</summary>
    public string? EnabledKey { get; init; } = "CaptureLeads";

    /// <summary>Anket başlık anahtarı.</summary>
    public string TitleKey { get; init; } = "LeadCaptureTitle";

    /// <summary>Anket alt-başlık anahtarı.</summary>
    public string SubtitleKey { get; init; } = "SurveySubtitle";

    /// <summary>Anket timing anahtarı.</summary>
    public string TimingKey { get; init; } = "CaptureLeadTiming";

    /// <summary>Anket form verisi anahtarı.</summary>
    public string FormDataKey { get; init; } = "SurveyFormData";
}

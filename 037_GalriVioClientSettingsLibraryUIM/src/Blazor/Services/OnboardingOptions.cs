namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;

/// <summary>Kurulum modu ayarları; her ürün kendi adım tanımlarını geçirir.</summary>
public sealed class OnboardingOptions
{
    public bool Enabled { get; init; } = true;
    /// <summary>
    /// There is no default, so this stays null unless the product sets it.
    /// </summary>
    public IReadOnlyList<OnboardingStep> Steps { get; init; }

    /// <summary>Kurulum metinleri için dil kaynağı.</summary>
    public string TextResource { get; init; }
}

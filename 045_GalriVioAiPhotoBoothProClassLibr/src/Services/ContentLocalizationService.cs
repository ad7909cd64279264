using System.ComponentModel;
using System.Globalization;

namespace GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Services;

/// <summary>
/// Lightweight service for content localization in the event editor
/// </summary>
public class ContentLocalizationService : INotifyPropertyChanged
{
    /// <summary>
    /// Lazy singleton built on first access to Instance; the constructor is private.
    /// </summary>
    private static ContentLocalizationService _instance;
    public static ContentLocalizationService Instance => _instance ??= new ContentLocalizationService();

    public event PropertyChangedEventHandler PropertyChanged;

    private ContentLocalizationService()
    {
        _contentCulture = ResolveInitialCulture();
    }

    // Default to the app's own language preference.
    private static CultureInfo ResolveInitialCulture()
    {
        try
        {
            var raw = Microsoft.Maui.Storage.Preferences.Get("AppLanguage", "en-US");
            // Only the two-letter language is kept, so a stored "de-AT" becomes "de". An
            // unparsable stored value throws here and ends in the English catch.
            var two = new CultureInfo(raw).TwoLetterISOLanguageName;
            // Any language we don't ship translations for falls back to English.
            string[] supported = { "tr", "de", "fr", "es", "it", "pt", "ro", "pl", "ru", "cs" };
            return new CultureInfo(Array.IndexOf(supported, two) >= 0 ? two : "en");
        }
        catch
        {
            return new CultureInfo("en");
        }
    }

    private CultureInfo _contentCulture;

    /// <summary>
    /// Current content language culture (e.g., "en", "tr", "de", "fr", "es", "it", "pt")
    /// </summary>
    public CultureInfo ContentCulture
    {
        get => _contentCulture;
        set
        {
            // Compared by culture Name, so assigning an equal culture raises no event. A null
            // value is stored as is.
            if (_contentCulture?.Name != value?.Name)
            {
                _contentCulture = value;
                // A null property name tells bindings that every property changed, so all content
                // strings bound to this service refresh.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
            }
        }
    }

    /// <summary>
    /// Get localized string from content translations.
    /// </summary>
    public string GetString(string key)
    {
        return GalriVio.Client.PhotoCaptureFlowLibrary.Localization.CaptureFlowContent.Get(key, _contentCulture);
    }

    /// <summary>
    /// Set content language by culture code
    /// </summary>
    public void SetLanguage(string languageCode)
    {
        try
        {
            // The code is not checked against SupportedLanguages, so any valid culture such as
            // "ja" or "de-AT" is stored unchanged. Null or unknown codes throw and switch to
            // English.
            var culture = new CultureInfo(languageCode);
            if (_contentCulture?.Name != culture.Name)
            {
                ContentCulture = culture;
            }
        }
        catch
        {
            // Invalid language code, default to English
            ContentCulture = new CultureInfo("en");
        }
    }

    /// <summary>
    /// Supported content languages with display names
    /// </summary>
    public static List<ContentLanguageOption> SupportedLanguages { get; } = new()
    {
        new ContentLanguageOption { Code = "en", DisplayName = "English", Flag = "🇺🇸" },
        new ContentLanguageOption { Code = "tr", DisplayName = "Türkçe", Flag = "🇹🇷" },
        new ContentLanguageOption { Code = "de", DisplayName = "Deutsch", Flag = "🇩🇪" },
        new ContentLanguageOption { Code = "fr", DisplayName = "Français", Flag = "🇫🇷" },
        new ContentLanguageOption { Code = "es", DisplayName = "Español", Flag = "🇪🇸" },
        new ContentLanguageOption { Code = "it", DisplayName = "Italiano", Flag = "🇮🇹" },
        new ContentLanguageOption { Code = "pt", DisplayName = "Português", Flag = "🇵🇹" },
        new ContentLanguageOption { Code = "ro", DisplayName = "Română", Flag = "🇷🇴" },
        new ContentLanguageOption { Code = "pl", DisplayName = "Polski", Flag = "🇵🇱" },
        new ContentLanguageOption { Code = "ru", DisplayName = "Русский", Flag = "🇷🇺" },
        new ContentLanguageOption { Code = "cs", DisplayName = "Čeština", Flag = "🇨🇿" }
    };
}

public class ContentLanguageOption
{
    public string Code { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    public string Flag { get; set; } = string.Empty;

    // Map for combo box binding (matches Value property pattern)
    public string Value => Code;

    /// <summary>
    /// Shows the flag followed by the display name, e.g. "🇩🇪 Deutsch".
    /// </summary>
    public override string ToString() => $"{Flag} {DisplayName}";
}

/*
 * Holds the content language apart from the interface language and raises LanguageChanged when it
 * changes.
 */
using System.Globalization;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;

// İçerik dili; arayüz dilinden ayrı tutulur.
public class ContentL10n
{
    public event Action LanguageChanged;

    public CultureInfo Culture => _contentCulture;

    public void SetLanguage(string languageCode)
    {
        try
        {
            var culture = new CultureInfo(languageCode);
            // Names are compared, so setting "tr" when it is already "tr" raises no event.
            if (_contentCulture.Name != culture.Name)
            {
                _contentCulture = culture;
                LanguageChanged?.Invoke();
            }
        }
        catch
        {
            // Geçersiz dil kodunda İngilizceye dönülür.
            _contentCulture = new CultureInfo("en");
            // An invalid code resets the culture to English and raises the event.
            LanguageChanged?.Invoke();
        }
    }

    public string CurrentLanguageCode => _contentCulture.TwoLetterISOLanguageName;

    private CultureInfo _contentCulture = new CultureInfo("en");
}

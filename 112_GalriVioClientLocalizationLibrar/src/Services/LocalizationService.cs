using System.Collections.Concurrent;
using System.Globalization;
using System.Resources;
using GalriVio.Client.CommonLibrary.Interfaces;

namespace GalriVio.Client.LocalizationLibrary.UI.MAUI.Services;

/// <summary>
/// The app's one source of UI texts. Each library registers its resource set under a name
/// ("Settings", "Auth", "Capture" ...) and every lookup names the set it reads from.
/// The culture is shared by the whole process; a change raises <see cref="CultureChanged"/>.
/// </summary>
public class LocalizationService : ILocalizationService
{
    /// <summary>
    /// Set name used when a lookup names none.
    /// </summary>
    private const string DefaultResource = "Settings";

    private static readonly ConcurrentDictionary<string, ResourceManager> Resources = new(StringComparer.Ordinal);

    private static CultureInfo _culture = ResolveInitialCulture();

    private static LocalizationService? _instance;

    /// <summary>
    /// The instance the DI container made, or one made on first access when nothing resolved it yet.
    /// Culture is shared, so every instance reads and sets the same value.
    /// </summary>
    public static LocalizationService Instance => _instance ??= new LocalizationService();

    /// <summary>
    /// Raised after the culture changed; listeners re-read every text they show.
    /// </summary>
    public static event EventHandler? CultureChanged;

    public LocalizationService()
    {
        _instance ??= this;
    }

    /// <summary>
    /// Starts in the language the user picked last ("AppLanguage", a full culture such as "de-DE").
    /// </summary>
    private static CultureInfo ResolveInitialCulture()
    {
        try
        {
            return new CultureInfo(Microsoft.Maui.Storage.Preferences.Get("AppLanguage", "en-US"));
        }
        catch
        {
            return CultureInfo.CurrentUICulture;
        }
    }

    /// <summary>
    /// Current UI culture. Setting a culture with another name applies it to the UI thread
    /// culture as well and raises <see cref="CultureChanged"/>.
    /// </summary>
    public CultureInfo Culture
    {
        get => _culture;
        set
        {
            if (value is null || _culture.Name == value.Name)
                return;

            _culture = value;
            CultureInfo.CurrentUICulture = value;
            CultureInfo.DefaultThreadCurrentUICulture = value;
            CultureChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public string TwoLetterISOLanguageName => _culture.TwoLetterISOLanguageName;

    /// <summary>
    /// English is the language the resource sets are written in.
    /// </summary>
    public bool IsDefaultLanguage => _culture.TwoLetterISOLanguageName == "en";

    /// <summary>
    /// Registers a resource set under <paramref name="resourceName"/>. With
    /// <paramref name="overwrite"/> false a set already registered under that name is kept.
    /// </summary>
    public static void Register(string resourceName, ResourceManager resourceManager, bool overwrite = true)
    {
        if (overwrite)
            Resources[resourceName] = resourceManager;
        else
            Resources.TryAdd(resourceName, resourceManager);
    }

    /// <summary>
    /// The text for <paramref name="key"/> in the set <paramref name="category"/> (none means
    /// "Settings"), in the current culture. A missing set or key gives the key itself.
    /// </summary>
    public static string GetValue(string key, string? category)
    {
        if (string.IsNullOrEmpty(key))
            return string.Empty;

        if (Resources.TryGetValue(category ?? DefaultResource, out var resourceManager))
        {
            try
            {
                var value = resourceManager.GetString(key, _culture);
                if (value is not null)
                    return value;
            }
            catch (MissingManifestResourceException)
            {
            }
        }

        return key;
    }

    public string GetTranslation(string resourceKey, string? resource = null)
        => GetValue(resourceKey, resource);
}

/*
 * Translates resource keys, optionally from a named resource, and exposes the current language
 * code and whether it is the default.
 */
namespace GalriVio.Client.CommonLibrary.Interfaces
{
    public interface ILocalizationService
    {
        string GetTranslation(string resourceKey, string? resource = null);
        string TwoLetterISOLanguageName { get; }
        bool IsDefaultLanguage { get; }
    }
}

/*
 * CheckAndOfferAsync walks the given local ids and looks each template up in the repository.
 * GetSuggestions turns each template's type into the output-format setting keys it calls for. For
 * every key that is currently off, a Yes/No dialog is shown, and its Yes callback saves that key
 * as true. Each key is considered at most once per call, so choosing several templates of the same
 * type gives one prompt.
 */
using GalriVio.Client.AuthLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.TemplateManagementLibrary.Services;
using GalriVio.TemplateManagementLibrary.Core.Enums;

namespace GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Blazor.Services;

/// <summary>
/// When a captured template is chosen for an event, checks whether its output
/// format can be honoured by the event's capture mode (photo / gif / video)
/// and offers to enable that mode if it is off. Yes enables it; No keeps the
/// current settings. Never removes an existing setting.
/// </summary>
public class TemplateModeSuggestionService
{
    private readonly TemplateService _templateService;
    private readonly ISettingsService _settingsService;
    private readonly BlazorUserDialogService _userDialogs;
    private readonly SettingsL10n _l10n;

    public TemplateModeSuggestionService(
        TemplateService templateService,
        ISettingsService settingsService,
        BlazorUserDialogService userDialogs,
        SettingsL10n l10n)
    {
        _templateService = templateService;
        _settingsService = settingsService;
        _userDialogs = userDialogs;
        _l10n = l10n;
    }

    public async Task CheckAndOfferAsync(IReadOnlyCollection<int> templateLocalIds)
    {
        // An exception from the lookup, the settings or a dialog ends the remaining checks and is
        // not passed to the caller.
        try
        {
            // Add returns false for a key already seen. The key is recorded even when its setting
            // is already on, so it is never checked twice in one call.
            var asked = new HashSet<string>();
            foreach (var localId in templateLocalIds)
            {
                var template = _templateService.TemplateRepository.GetById(localId);
                if (template == null) continue;

                foreach (var (key, defaultValue, titleKey, messageKey) in GetSuggestions(template))
                {
                    if (!asked.Add(key)) continue;
                    // An unset value falls back to the per-key default. Photo defaults to true, so
                    // it is only offered when it was explicitly saved as false. Gif and video
                    // default to false, so they are offered when never set.
                    var currentValue = _settingsService.GetValue<bool?>(key) ?? defaultValue;
                    if (currentValue) continue;

                    // Only Yes has a callback, so answering No leaves settings untouched. Dialogs
                    // are issued one at a time in loop order.
                    await _userDialogs.ShowDialogMessageAsync(
                        GalriVio.Client.CommonLibrary.Interfaces.UserDialogNotifierType.Info,
                        _l10n[messageKey],
                        _l10n[titleKey],
                        _l10n["Yes"],
                        () => _settingsService.SaveSettingAsync(key, true),
                        _l10n["No"]);
                }
            }
        }
        catch (Exception)
        {
        }
    }

    private static IEnumerable<(string key, bool defaultValue, string titleKey, string messageKey)> GetSuggestions(
        GalriVio.Client.TemplateManagementLibrary.Models.Entities.TemplateLocalEntity template)
    {
        switch (template.TemplateType)
        {
            case TemplateType.Photo:
                yield return ("PhotoOutputFormatActive", true, "EnablePhotoModeTitle", "EnablePhotoModeMessage");
                // For example, a photo template with a count of 1 yields only the photo key, while
                // a count of 4 yields the photo key and then the gif key.
                if (template.RequestedCaptureCount > 1)
                {
                    yield return ("GifOutputFormatActive", false, "EnableGifModeTitle", "EnableGifModeMessage");
                }
                break;
            // Both video types map to the same key. Any other TemplateType yields no suggestions.
            case TemplateType.GifVideo:
            case TemplateType.VideoPrint:
                yield return ("VideoOutputFormatActive", false, "EnableVideoModeTitle", "EnableVideoModeMessage");
                break;
        }
    }
}

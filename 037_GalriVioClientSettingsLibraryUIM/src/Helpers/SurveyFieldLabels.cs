using System;
using System.Globalization;
using GalriVio.Client.LocalizationLibrary.UI.MAUI.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Localization;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Models;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Helpers;

/// <summary>
/// Anket (önizleme & cihaz) ekranlarındaki alan etiketlerini çözümler.
///
/// Sıra: 1) yazılmış/özel etiket geçerliyse VE kaynaktaki ham (invariant)
/// etiketin birebir aynısı değilse YAZILANA saygı göster. 2) yazı yoksa ya da
/// ham etiketle BİREBİR aynıysa çeviri kataloğu kullanıcının dilinde çözer
/// (çeviri varsa). Çeviri de yoksa yazı gibi yedeğe düşer.
/// </summary>
public static class SurveyFieldLabels
{
    public static string Resolve(string fieldType, string label)
    {
        // For an unknown field type the label is returned without any lookup, and null becomes
        // empty.
        if (!Enum.TryParse<SurveyFieldType>(fieldType, true, out var type))
            return label ?? string.Empty;

        // The key is "Field" followed by the parsed enum name.
        var key = $"Field{type}";

        if (!string.IsNullOrWhiteSpace(label))
        {
            // The invariant resource text is the untranslated default. A label equal to it after
            // trimming, ignoring case, counts as not customized.
            var rawEnumName = SettingsResource.ResourceManager.GetString(key, CultureInfo.InvariantCulture);
            if (!string.Equals(label.Trim(), rawEnumName, StringComparison.OrdinalIgnoreCase))
                return label;
        }

        var localized = LocalizationService.GetValue(key, "Settings");
        // A catalog that echoes the key back counts as having no translation.
        if (!string.IsNullOrEmpty(localized) && !string.Equals(localized, key, StringComparison.Ordinal))
            return localized;

        return label ?? string.Empty;
    }
}

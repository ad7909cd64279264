/*
 * Builds GuestTextInfo records whose default text comes from GuestContent for a content key and
 * culture.
 */
using System.Globalization;
using GalriVio.Client.InAppLibrary.Localization;
using GalriVio.Client.SettingsLibrary.Models;

namespace GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Services;

/// <summary>Varsayılan metni GuestContent'ten gelen bir misafir metni kaydı kurar.</summary>
public static class GuestContentText
{
    /// <summary>
    /// Default is a lambda, so text is looked up per culture when called; all three flags default
    /// to true.
    /// </summary>
    public static GuestTextInfo Of(string settingKey, string labelKey, string contentKey,
        bool translatable = true, bool seedWhenMissing = true, bool editable = true)
        => new()
        {
            SettingKey = settingKey,
            LabelKey = labelKey,
            Default = (CultureInfo c) => GuestContent.Get(contentKey, c),
            Translatable = translatable,
            SeedWhenMissing = seedWhenMissing,
            Editable = editable
        };
}

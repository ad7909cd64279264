/*
 * Keeps word-portrait layer settings in step with a JSON string that the parent binds through
 * SettingsJson and SettingsJsonChanged. OnParametersSet parses incoming JSON into Settings and
 * WordsText only when it differs from the last JSON seen. CommitAsync serializes both back and
 * raises the change event. FontLabel turns a font name into display text, and ColorPreview builds
 * a CSS background from the color setting.
 */
using Microsoft.AspNetCore.Components;
using GalriVio.Client.WordPortraitLibrary.Models;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.WordPortraitLibrary.Core.Models;
using GalriVio.WordPortraitLibrary.Core.Models.Api;

namespace GalriVio.Client.WordPortraitLibrary.UI.MAUI.Blazor.Components;

public abstract class WordPortraitPanelBase : ComponentBase
{
    [Inject] protected SettingsL10n L10n { get; set; } = default!;
    protected string T(string key) => L10n.Text(key, "WordPortrait");

    [Parameter] public string? SettingsJson { get; set; }
    [Parameter] public EventCallback<string> SettingsJsonChanged { get; set; }

    protected WordPortraitLayerSettings Settings { get; private set; } = WordPortraitLayerSettingsJson.CreateDefault();
    protected string WordsText { get; private set; } = "";

    private string? _parsedJson;
    private bool _parsedOnce;

    protected override void OnParametersSet()
    {
        // Skips reparsing when the JSON has not changed since the last parse or commit, so local
        // edits are not overwritten on every render.
        if (_parsedOnce && string.Equals(_parsedJson, SettingsJson, StringComparison.Ordinal)) return;
        Settings = WordPortraitLayerSettingsJson.Deserialize(SettingsJson);
        // A missing ColorSetting is replaced with the default one, because ColorPreview reads its
        // members without a null check.
        if (Settings.ColorSetting == null) Settings.ColorSetting = WordPortraitLayerSettingsJson.CreateDefault().ColorSetting;
        WordsText = WordPortraitLayerSettingsJson.DeserializeWordsText(SettingsJson) ?? "";
        _parsedJson = SettingsJson;
        _parsedOnce = true;
    }

    protected Task CommitAsync()
    {
        var json = WordPortraitLayerSettingsJson.Serialize(Settings, WordsText);
        // The outgoing JSON is recorded before the event fires, so when the parent passes the same
        // string back, the guard in OnParametersSet skips it.
        _parsedJson = json;
        return SettingsJsonChanged.InvokeAsync(json);
    }

    protected Task SetWordsAsync(string? text)
    {
        WordsText = text ?? "";
        return CommitAsync();
    }

    protected static string FontLabel(string fontName)
    {
        if (string.IsNullOrEmpty(fontName)) return fontName;
        // For example, "OpenSans_Bold" becomes "OpenSans-Bold", splits to "OpenSans" and "Bold",
        // then splits before each inner capital, giving "Open Sans Bold".
        var parts = fontName.Replace('_', '-').Split('-', StringSplitOptions.RemoveEmptyEntries)
            .SelectMany(p => System.Text.RegularExpressions.Regex.Split(p, @"(?<!^)(?=[A-Z])"));
        return string.Join(' ', parts);
    }

    protected string ColorPreview()
    {
        var cs = Settings.ColorSetting;
        var colors = string.Join(", ", cs.Colors);
        if (cs.Colors.Count > 1)
        {
            var isRadial = cs.GradientType == WordPortraitGradientType.RadialGradient && cs.FillType == WordPortraitFillType.SolidGradient;
            // A solid gradient offsets its linear angle by 90, so an angle of 0 gives 90deg. Other
            // fill types always use 90deg.
            return isRadial ? $"radial-gradient(circle, {colors})" : $"linear-gradient({(cs.FillType == WordPortraitFillType.SolidGradient ? cs.LinearGradientAngle + 90 : 90)}deg, {colors})";
        }
        if (cs.Colors.Count == 1) return cs.Colors[0];
        // An empty color list shows no fill.
        return "transparent";
    }
}

public partial class WordPortraitPreviewPanel : WordPortraitPanelBase
{
    [Parameter] public bool ActionVisible { get; set; }
}

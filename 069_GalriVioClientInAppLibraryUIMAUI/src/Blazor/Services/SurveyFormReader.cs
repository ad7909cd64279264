/*
 * Builds a survey form snapshot from stored settings, using the setting keys held in the options
 * object. Load reads the enabled flag, title, subtitle and timing, then calls ReadFields to turn
 * the stored rows into LeadField entries and collect any unrecognised type strings. An enabled
 * survey with no usable fields is switched off. The timing text picks whether the survey runs
 * before or after the game.
 */
using GalriVio.Client.InAppLibrary.Enums;
using GalriVio.Client.InAppLibrary.Models;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Helpers;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Models;
using Microsoft.Extensions.Logging;

namespace GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Services;

/// <summary>
/// Ayarlardaki anket verisini okuyup <c>SurveyFormSnapshot</c> olarak dondurur.
/// </summary>
public sealed class SurveyFormReader
{
    /// <summary>Form giris ekraninda gosterilir.</summary>
    public const string TimingAtStart = "AtStartScreen";

    private readonly ISettingsService _settings;
    private readonly ILogger<SurveyFormReader> _log;
    private readonly SurveyFormReaderOptions _options;

    public SurveyFormReader(ISettingsService settings, ILogger<SurveyFormReader> log, SurveyFormReaderOptions? options = null)
    {
        _settings = settings;
        _log = log;
        // With no options passed, the default options object supplies the setting keys.
        _options = options ?? new SurveyFormReaderOptions();
    }

    /// <summary>Ayarlardan o anki anket durumu.</summary>
    public SurveyFormSnapshot Load()
    {
        // Only an explicit true enables the survey; a missing or null value counts as disabled.
        bool enabled = _settings.GetValue<bool?>(_options.EnabledKey) == true;
        string? title = _settings.GetValue<string>(_options.TitleKey);
        string? subtitle = _settings.GetValue<string>(_options.SubtitleKey);
        string? timing = _settings.GetValue<string>(_options.TimingKey);
        var (fields, unknownTypes) = ReadFields();

        // Anket acik ama alan yok -> gosterecek hicbir sey yok; giris adimini atla.
        if (enabled && fields.Count == 0)
        {
            _log.LogInformation(
                "Anket acik ama alan tanimli degil — giris adimi atlaniyor. " +
                "Operator Session > Survey'de alan eklemeli.");
            enabled = false;
        }

        // Blank timing or exactly "AtStartScreen" (ordinal, so case matters) gives BeforeGame; any
        // other text, such as "atstartscreen" or "End", gives AfterGame.
        SurveyStage stage = string.IsNullOrWhiteSpace(timing) || string.Equals(timing, TimingAtStart, StringComparison.Ordinal)
            ? SurveyStage.BeforeGame
            : SurveyStage.AfterGame;

        // Blank title and subtitle become null, while Timing keeps the raw setting text.
        return new SurveyFormSnapshot
        {
            Enabled = enabled,
            Title = string.IsNullOrWhiteSpace(title) ? null : title,
            Subtitle = string.IsNullOrWhiteSpace(subtitle) ? null : subtitle,
            Timing = timing,
            Stage = stage,
            Fields = fields,
            UnknownFieldTypes = unknownTypes
        };
    }

    /// <summary>
    /// Returns empty lists when the read fails or there are no rows, so Load sees zero fields and
    /// disables an enabled survey.
    /// </summary>
    private (List<LeadField> Fields, IReadOnlyList<string> Unknown) ReadFields()
    {
        SurveyDataEntry? entry;
        try
        {
            // An exception here is logged and swallowed rather than passed on to Load.
            entry = _settings.GetValue<SurveyDataEntry>(_options.FormDataKey);
        }
        catch (Exception ex)
        {
            _log.LogError(ex, "SurveyFormData okunamadi; anket alanlari bos kabul edildi.");
            return (new List<LeadField>(), Array.Empty<string>());
        }

        List<SurveyDataRow>? rows = entry?.Rows;
        if (rows == null || rows.Count == 0)
        {
            return (new List<LeadField>(), Array.Empty<string>());
        }

        var fields = new List<LeadField>(rows.Count);
        var unknown = new List<string>();

        // Anahtar pozisyondandir (kind + satir indeksi).
        for (int i = 0; i < rows.Count; i++)
        {
            SurveyDataRow row = rows[i];
            // Null rows are skipped, but i still advances, so later keys keep their row positions.
            if (row is null)
                continue;
            LeadFieldKind? kind = ParseKind(row.FieldType);

            if (!kind.HasValue)
            {
                // Bilinmeyen tip: baska bir alana DUSURMEYIZ; loglayip atliyoruz.
                string raw = string.IsNullOrWhiteSpace(row.FieldType) ? "(bos)" : row.FieldType;
                // The list holds one entry per bad row, so duplicate type strings appear more than
                // once.
                unknown.Add(raw);
                _log.LogWarning(
                    "Bilinmeyen anket alan tipi '{FieldType}' (etiket: '{Label}') — render edilemedi. " +
                    "Paket yeni bir tip eklemis olabilir.",
                    raw, row.Label);
                continue;
            }

            // Key combines the lowercased kind with the row index, e.g. an Email row at index 2
            // gives "email2"; skipped rows still use up an index, so keys stay unique and tied to
            // position.
            fields.Add(new LeadField
            {
                Key = $"{kind.Value.ToString().ToLowerInvariant()}{i}",
                Label = SurveyFieldLabels.Resolve(row.FieldType, row.Label),
                Kind = kind.Value,
                IsRequired = row.IsRequired,
                Choices = row.Options is { Count: > 0 }
                    ? row.Options.Where(o => !string.IsNullOrWhiteSpace(o)).ToArray()
                    : Array.Empty<string>()
            });
        }

        return (fields, unknown);
    }

    /// <summary>Paketin yazdigi FieldType metnini tipe cevirir (duyarsiz). Taninmayan metinde <c>null</c>.</summary>
    private static LeadFieldKind? ParseKind(string? fieldType)
    {
        // Trimmed and matched without case, so " email " maps to Email; null or any other text
        // gives null.
        string? s = fieldType?.Trim();

        if (string.Equals(s, "Name", StringComparison.OrdinalIgnoreCase)) return LeadFieldKind.Name;
        if (string.Equals(s, "Email", StringComparison.OrdinalIgnoreCase)) return LeadFieldKind.Email;
        if (string.Equals(s, "Phone", StringComparison.OrdinalIgnoreCase)) return LeadFieldKind.Phone;
        if (string.Equals(s, "Text", StringComparison.OrdinalIgnoreCase)) return LeadFieldKind.Text;
        // "Multiple" maps to MultiSelect and "Options" to SingleSelect.
        if (string.Equals(s, "Multiple", StringComparison.OrdinalIgnoreCase)) return LeadFieldKind.MultiSelect;
        if (string.Equals(s, "Options", StringComparison.OrdinalIgnoreCase)) return LeadFieldKind.SingleSelect;

        return null;
    }
}

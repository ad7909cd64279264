/*
 * Edits the session survey settings: the enabled flag, title, subtitle, display timing and an
 * ordered list of form fields with optional sub-items. LoadSettings fills the backing fields and
 * the Fields collection from the settings service, and ReloadSettings from the base class routes
 * back to it. The four scalar properties save and log telemetry as soon as they are assigned.
 * Every structural edit to Fields goes through SaveFieldsDebounced, which rebuilds the whole form
 * into a SurveyDataEntry and saves it under "SurveyFormData" once edits pause.
 */
using System.Collections.ObjectModel;
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.LocalizationLibrary.UI.MAUI.Services;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Models;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels.Run.Session;

public class SessionSettingsSurveyViewModel : SettingsViewModelBase
{
    private readonly ISettingsService _settingsService;
    private readonly IAppTelemetry _telemetry;
    /// <summary>
    /// Token for the pending debounced save; each new edit cancels the previous one.
    /// </summary>
    private CancellationTokenSource? _saveFieldsToken;

    private bool _surveyEnabled;
    private string _surveyTitle = "Survey Form";
    private string _surveySubtitle = "Help us make your experience better";
    /// <summary>
    /// These initial values stay in place when the stored settings are empty or loading fails.
    /// </summary>
    private string _showSurveyWhen = "AtStartScreen";

    public ObservableCollection<SurveyFormField> Fields { get; set; } = [];

    public SessionSettingsSurveyViewModel(
        ISettingsService settingsService,
        IAppTelemetry telemetry
    ) : base(settingsService)
    {
        _settingsService = settingsService;
        _telemetry = telemetry;
    }

    protected override void ReloadSettings()
    {
        LoadSettings();
    }

    /// <summary>
    /// Any exception during loading is caught and ignored, so values read before the failure are
    /// kept and the rest keep their earlier values.
    /// </summary>
    public void LoadSettings()
    {
        try
        {
            _surveyEnabled = _settingsService.GetValue<bool?>("CaptureLeads") ?? false;
            // A null or empty stored title falls back to the localized placeholder, as does the
            // subtitle below.
            _surveyTitle = _settingsService.GetValue<string?>("LeadCaptureTitle") is { Length: > 0 } timingTitle
                ? timingTitle
                : LocalizationService.GetValue("SurveyFormPlaceholder", "Settings");
            _surveySubtitle = _settingsService.GetValue<string?>("SurveySubtitle") is { Length: > 0 } timingSubtitle
                ? timingSubtitle
                : LocalizationService.GetValue("SurveySubtitlePlaceholder", "Settings");
            
            var timing = _settingsService.GetValue<string>("CaptureLeadTiming");
            // Unlike the title, an empty timing keeps the previous value instead of using a
            // localized default.
            if (!string.IsNullOrEmpty(timing))
            {
                _showSurveyWhen = timing;
            }

            var surveyData = _settingsService.GetValue<SurveyDataEntry>("SurveyFormData");
            // Fields is replaced only when stored rows exist, so an empty or missing entry leaves
            // the current list untouched.
            if (surveyData?.Rows != null && surveyData.Rows.Count > 0)
            {
                    Fields.Clear();
                    foreach (var dataRow in surveyData.Rows)
                    {
                        // Rows whose FieldType string does not parse to a SurveyFieldType are
                        // skipped, which drops them from the list.
                        if (Enum.TryParse<SurveyFieldType>(dataRow.FieldType, out var fieldType))
                        {
                            var field = new SurveyFormField
                            {
                                FieldType = fieldType,
                                Label = dataRow.Label,
                                IsRequired = dataRow.IsRequired
                            };

                            if (dataRow.Options != null)
                            {
                                foreach (var option in dataRow.Options)
                                {
                                    field.SubItems.Add(new SurveySubItem { Value = option });
                                }
                            }

                            Fields.Add(field);
                        }
                    }
            }
            // An empty property name is the INotifyPropertyChanged signal that every property may
            // have changed, so all bindings refresh at once.
            OnPropertyChanged(string.Empty);
        }
        catch
        {
        }
    }

    public bool SurveyEnabled
    {
        get => _surveyEnabled;
        set
        {
            // The result of SetProperty is not checked, so saving and logging happen on every
            // assignment, even when the value is unchanged.
            SetProperty(ref _surveyEnabled, value);
            Save("CaptureLeads", value);
            _telemetry.Log(
                "session_survey_enabled_toggled",
                ("enabled", value),
                ("field_count", Fields.Count),
                ("show_survey_when", _showSurveyWhen ?? "")
            );
        }
    }

    public string SurveyTitle
    {
        get => _surveyTitle;
        set
        {
            SetProperty(ref _surveyTitle, value);
            Save("LeadCaptureTitle", value);
            _telemetry.Log(
                "session_survey_title_changed",
                ("has_value", !string.IsNullOrEmpty(value)),
                ("length", value?.Length ?? 0)
            );
        }
    }

    public string SurveySubtitle
    {
        get => _surveySubtitle;
        set
        {
            SetProperty(ref _surveySubtitle, value);
            Save("SurveySubtitle", value);
            _telemetry.Log(
                "session_survey_subtitle_changed",
                ("has_value", !string.IsNullOrEmpty(value)),
                ("length", value?.Length ?? 0)
            );
        }
    }

    public string ShowSurveyWhen
    {
        get => _showSurveyWhen;
        set
        {
            SetProperty(ref _showSurveyWhen, value);
            Save("CaptureLeadTiming", value);
            _telemetry.Log(
                "session_survey_timing_changed",
                ("show_survey_when", value ?? ""),
                ("field_count", Fields.Count)
            );
        }
    }

    /// <summary>
    /// The suggestions are added only when the new field reports HasSubItems.
    /// </summary>
    public void AddField(SurveyFieldType type, string defaultLabel = "")
    {
        var field = new SurveyFormField
        {
            FieldType = type,
            Label = defaultLabel
        };

        if (field.HasSubItems)
        {
            // Options gets source-of-visit suggestions; any other sub-item type gets the rating
            // categories.
            var suggestions = type == SurveyFieldType.Options
                ? new[] { 
                    LocalizationService.GetValue("SurveyOptionSocialMedia", "Settings"), 
                    LocalizationService.GetValue("SurveyOptionFriend", "Settings"), 
                    LocalizationService.GetValue("SurveyOptionWebsite", "Settings"), 
                    LocalizationService.GetValue("SurveyOptionEventListing", "Settings"),
                    LocalizationService.GetValue("SurveyOptionOther", "Settings")
                }
                : new[] {
                    LocalizationService.GetValue("SurveyRatingPhotoQuality", "Settings"),
                    LocalizationService.GetValue("SurveyRatingAiEffects", "Settings"),
                    LocalizationService.GetValue("SurveyRatingSpeed", "Settings"),
                    LocalizationService.GetValue("SurveyRatingFunFactor", "Settings")
                };
            foreach (var val in suggestions)
            {
                field.SubItems.Add(new SurveySubItem { Value = val });
            }
        }

        Fields.Add(field);
        // Adding a field raises a Fields change notification and schedules a debounced save of the
        // full form; the other structural edits do the same.
        OnPropertyChanged(nameof(Fields));
        SaveFieldsDebounced();
        _telemetry.Log(
            "session_survey_field_added",
            ("field_type", type.ToString()),
            ("field_count", Fields.Count),
            ("has_sub_items", field.HasSubItems)
        );
    }

    public void RemoveField(SurveyFormField field)
    {
        var fieldType = field.FieldType.ToString();
        Fields.Remove(field);
        OnPropertyChanged(nameof(Fields));
        SaveFieldsDebounced();
        _telemetry.Log(
            "session_survey_field_removed",
            ("field_type", fieldType),
            ("field_count", Fields.Count)
        );
    }

    public void ToggleRequired(SurveyFormField field)
    {
        field.IsRequired = !field.IsRequired;
        OnPropertyChanged(nameof(Fields));
        SaveFieldsDebounced();
        _telemetry.Log(
            "session_survey_field_required_toggled",
            ("field_type", field.FieldType.ToString()),
            ("is_required", field.IsRequired)
        );
    }

    public void AddSubItem(SurveyFormField field)
    {
        // The default label is numbered from one past the current count, so a field with two
        // sub-items gets "Option 3" from the fallback.
        var index = field.SubItems.Count + 1;
        var defaultFormat = LocalizationService.GetValue("SurveyOptionDefaultFormat", "Settings");
        string defaultValue;
        // string.Format throws if the localized text is null or has placeholders it cannot fill,
        // such as "{1}" with one argument; the catch then uses the English default.
        try
        {
            defaultValue = string.Format(defaultFormat, index);
        }
        catch
        {
            defaultValue = $"Option {index}";
        }
            
        field.SubItems.Add(new SurveySubItem { Value = defaultValue });
        OnPropertyChanged(nameof(Fields));
        SaveFieldsDebounced();
        _telemetry.Log(
            "session_survey_option_added",
            ("field_type", field.FieldType.ToString()),
            ("sub_item_count", field.SubItems.Count)
        );
    }

    public void RemoveSubItem(SurveyFormField field, SurveySubItem subItem)
    {
        field.SubItems.Remove(subItem);
        OnPropertyChanged(nameof(Fields));
        SaveFieldsDebounced();
        _telemetry.Log(
            "session_survey_option_removed",
            ("field_type", field.FieldType.ToString()),
            ("sub_item_count", field.SubItems.Count)
        );
    }

    /// <summary>
    /// No change notification is raised here, only a debounced save; the ! suppresses the nullable
    /// warning, so a null label is stored as given.
    /// </summary>
    public void OnFieldLabelChanged(SurveyFormField field, string? newLabel)
    {
        field.Label = newLabel!;
        SaveFieldsDebounced();
    }

    public void OnSubItemValueChanged(SurveySubItem subItem, string? newValue)
    {
        subItem.Value = newValue!;
        SaveFieldsDebounced();
    }

    public void ReorderField(int fromIndex, int toIndex)
    {
        // Out-of-range indexes and no-op moves return without saving; with three fields, Move(0,
        // 2) makes the first field last.
        if (fromIndex < 0 || fromIndex >= Fields.Count || toIndex < 0 || toIndex >= Fields.Count || fromIndex == toIndex)
            return;
            
        Fields.Move(fromIndex, toIndex);
        OnPropertyChanged(nameof(Fields));
        SaveFieldsDebounced();
    }

    public void ReorderSubItem(int fieldIndex, int fromIndex, int toIndex)
    {
        // The field index is checked before Fields is indexed, then the sub-item indexes are
        // checked against that field.
        if (fieldIndex < 0 || fieldIndex >= Fields.Count)
            return;
            
        var field = Fields[fieldIndex];
        if (fromIndex < 0 || fromIndex >= field.SubItems.Count || toIndex < 0 || toIndex >= field.SubItems.Count || fromIndex == toIndex)
            return;

        field.SubItems.Move(fromIndex, toIndex);
        OnPropertyChanged(nameof(Fields));
        SaveFieldsDebounced();
    }

    /// <summary>
    /// Each call cancels the pending save and starts a 500 ms wait, so a burst of edits 200 ms
    /// apart saves once, about 500 ms after the last edit.
    /// </summary>
    private void SaveFieldsDebounced()
    {
        _saveFieldsToken?.Cancel();
        _saveFieldsToken = new CancellationTokenSource();
        _ = Task.Run(async () =>
        {
            var token = _saveFieldsToken.Token;
            // When the token is cancelled, Task.Delay throws and ends the superseded task before
            // it can save.
            await Task.Delay(500, token);
            if (!token.IsCancellationRequested)
            {
                // The whole current list is rebuilt rather than patched, so the saved order
                // matches Fields and each field keeps its sub-item values as Options.
                var surveyData = new SurveyDataEntry();
                foreach (var field in Fields)
                {
                    var dataRow = new SurveyDataRow
                    {
                        FieldType = field.FieldType.ToString(),
                        Label = field.Label,
                        IsRequired = field.IsRequired,
                        Options = field.SubItems.Select(s => s.Value).ToList()
                    };
                    surveyData.Rows.Add(dataRow);
                }
                Save("SurveyFormData", surveyData);
            }
        }, _saveFieldsToken.Token);
    }

    private void Save<T>(string key, T value)
    {
        try
        {
            // The save task is discarded, so only exceptions thrown before the task is returned
            // reach this catch.
            _ = _settingsService.SaveSettingAsync(key, value!);
        }
        catch
        {
        }
    }
}

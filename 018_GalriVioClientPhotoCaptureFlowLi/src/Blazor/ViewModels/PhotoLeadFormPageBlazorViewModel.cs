/*
 * Backs a Blazor lead-capture form. It builds field models from the "SurveyFormData" setting,
 * tracks typed values, choice selections and a consent checkbox, validates on blur and on submit,
 * and hands a LeadCaptureDataEntry to the session manager. The constructor subscribes to settings
 * and culture events and loads content and background once. Later changes reload only the affected
 * parts and raise StateChanged so the page re-renders. Theme colors are read from settings on
 * every property access. Skip and Submit both stop while consent is required but unchecked, and
 * Dispose removes both event handlers.
 */
using System.Linq;
using System.Collections.Generic;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.FileManagementLibrary.UI.MAUI.Helpers;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.SessionManagementLibrary.Services;

namespace GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Blazor.ViewModels;

/// <summary>
/// Lead form ViewModel for the Blazor path. Reads field config and background media from settings.
/// </summary>
public class PhotoLeadFormPageBlazorViewModel : System.IDisposable
{
    readonly ISettingsService _settingsService;
    readonly SessionManagerService _sessionManagerService;
    readonly SettingsL10n _l10n;
    /// <summary>
    /// The file-type mapper and media service are optional and may be null; they are passed
    /// unchanged to BoothBackgroundResolver.
    /// </summary>
    readonly FileTypeMauiMapper _fileTypeMapper;
    readonly BlazorMediaHelperService _mediaServer;
    readonly IAppTelemetry _telemetry;

    // ---- StateChanged event (primary UI update mechanism) ----

    public event System.Action StateChanged;

    // ---- Button text ----

    public string GoBackButtonText =>
        _settingsService.GetValue<string>("GeneralGoBack") ?? _l10n["GOBACK"];

    // ---- Field data ----

    public int ActiveFieldIdx { get; private set; }
    public bool IsConsentRequired { get; private set; }
    public bool ConsentChecked { get; private set; }
    public bool IsConsentModalOpen { get; private set; }
    /// <summary>
    /// Skip and Submit both return early while this is true: consent is required and the checkbox
    /// is unchecked.
    /// </summary>
    public bool IsConsentBlocking => IsConsentRequired && !ConsentChecked;
    /// <summary>
    /// The consent texts come from the optional guest-text provider. If that provider is absent or
    /// returns null for a key, they fall back to CaptureFlowContent in the current UI culture.
    /// </summary>
    public string ConsentLabelText => GuestText("LeadConsentLabel");
    public string ConsentReadText => GuestText("LeadConsentRead");
    public string ConsentCloseText => GuestText("Close");

    /// <summary>
    /// This is re-read on every access. OnSettingsChanged raises StateChanged for "GeneralAccept"
    /// so the next render picks up the new value.
    /// </summary>
    public string AcceptButtonText =>
        _settingsService.GetValue<string>("GeneralAccept") ?? _l10n["Accept"];

    public string Title { get; private set; } = string.Empty;
    public string Subtitle { get; private set; } = string.Empty;
    /// <summary>
    /// Starts true. LoadFromSettings sets it false as soon as any loaded field is required.
    /// </summary>
    public bool IsSkipVisible { get; private set; } = true;
    public List<SurveyUiField> Fields { get; private set; } = new();
    public string ConsentTitle { get; private set; } = string.Empty;
    public string ConsentHtml { get; private set; } = string.Empty;

    // ---- Background media ----

    public string BackgroundMediaSrc { get; private set; } =
        GalriVio.Client.CommonStyleSetLibrary.UI.MAUI.Helpers.BoothBackgroundDefaults.Sample;

    // ---- Constructor ----

    readonly GalriVio.Client.PhotoCaptureFlowLibrary.Interfaces.IGuestContentTexts _guestTexts;

    /// <summary>
    /// Both services hold a reference to this instance's handlers from here until Dispose, so an
    /// undisposed view model keeps receiving and reacting to events.
    /// </summary>
    public PhotoLeadFormPageBlazorViewModel(
        ISettingsService settingsService,
        SessionManagerService sessionManagerService,
        SettingsL10n l10n,
        IAppTelemetry telemetry,
        FileTypeMauiMapper fileTypeMapper = null,
        BlazorMediaHelperService mediaServer = null,
        GalriVio.Client.PhotoCaptureFlowLibrary.Interfaces.IGuestContentTexts guestTexts = null)
    {
        _settingsService = settingsService;
        _sessionManagerService = sessionManagerService;
        _l10n = l10n;
        _telemetry = telemetry;
        _fileTypeMapper = fileTypeMapper;
        _mediaServer = mediaServer;
        _guestTexts = guestTexts;
        _settingsService.AnyValueChanged += OnSettingsChanged;
        _l10n.CultureChanged += OnL10nCultureChanged;
        // This is captured only once, at construction. Neither event handler refreshes it, so the
        // consent gate reflects the session state at the time the view model was created.
        IsConsentRequired = _sessionManagerService.IsDisclaimerNeeded;
        LoadFromSettings();
        LoadBackgroundMedia();
    }

    string GuestText(string key) =>
        _guestTexts?.Get(key)
        ?? GalriVio.Client.PhotoCaptureFlowLibrary.Localization.CaptureFlowContent.Get(key, System.Globalization.CultureInfo.CurrentUICulture);

    void OnL10nCultureChanged()
    {
        // Reloading rebuilds Fields from new SurveyUiField objects, so a culture switch discards
        // typed values, selections and error flags. It resets ActiveFieldIdx to 0 only when rows
        // exist.
        LoadFromSettings();
        LoadBackgroundMedia();
        NotifyStateChanged();
    }

    // ---- Localization: field placeholder ----

    public string PlaceholderFor(SurveyUiField field) => field.FieldType switch
    {
        "email" => _l10n["LeadFormPlaceholderEmail"],
        "name" => _l10n["LeadFormPlaceholderName"],
        "phone" => _l10n["LeadFormPlaceholderPhone"],
        "text" => _l10n["LeadFormPlaceholderText"],
        _ => string.Empty
    };

    // ---- Theme props ----

    GalriVio.UserDataLibrary.Core.Models.SettingsEntry.ColorSettingEntry LoadColorEntry(string key)
    {
        // Any exception is swallowed as null, so each color property below falls back to its
        // hard-coded default instead of failing the render.
        try { return _settingsService.GetValue<GalriVio.UserDataLibrary.Core.Models.SettingsEntry.ColorSettingEntry>(key); }
        catch { return null; }
    }

    /// <summary>
    /// Every color property performs its own settings lookup. BackgroundColor and BackgroundColor2
    /// read Color1 and Color2 of the same entry.
    /// </summary>
    public string BackgroundColor    => LoadColorEntry("UIColorsBackground")?.Color1 ?? "#3E1C96";
    public string BackgroundColor2   => LoadColorEntry("UIColorsBackground")?.Color2 ?? "#0C0A1D";
    public string PrimaryColor       => LoadColorEntry("UIColorsPrimary")?.Color1 ?? "#B692F6";
    public string SecondaryColor     => LoadColorEntry("UIColorsSecondary")?.Color1 ?? "#F9A8D4";
    public string ButtonTextColor    => LoadColorEntry("UIColorsButtonText")?.Color1 ?? "#FFFFFF";
    public string ButtonBgColor      => LoadColorEntry("UIColorsButtonBG")?.Color1 ?? "#9E77ED";

    public string ButtonBgCss
    {
        get
        {
            // A missing entry gives the solid default. A solid fill gives Color1. Any other fill
            // type gives a 135° gradient, with each null color replaced separately: Color1
            // "#000000" with a null Color2 becomes "linear-gradient(135deg, #000000, #6941C6)".
            var entry = LoadColorEntry("UIColorsButtonBG");
            if (entry == null) return "#9E77ED";
            if (entry.FillType == GalriVio.UserDataLibrary.Core.Models.SettingsEntry.ColorFillType.Solid)
                return entry.Color1 ?? "#9E77ED";
            return $"linear-gradient(135deg, {entry.Color1 ?? "#9E77ED"}, {entry.Color2 ?? "#6941C6"})";
        }
    }

    // ---- Background media ----

    public bool IsBackgroundVideo { get; private set; }
    public bool HasBackgroundMedia => !string.IsNullOrEmpty(BackgroundMediaSrc);
    /// <summary>
    /// The setting is an integer percentage with a default of 20. That gives 0.2, and 75 gives
    /// 0.75; no clamping is applied.
    /// </summary>
    public double BgOpacity => (_settingsService.GetValue<int?>("UIBackgroundOpacity") ?? 20) / 100.0;
    public string BackgroundColorStyle => BuildBackgroundColorStyle();

    string BuildBackgroundColorStyle()
    {
        var entry = LoadColorEntry("UIColorsBackground");
        // A missing entry gives an elliptical radial default, a solid fill gives Color1, a radial
        // gradient uses a circle shape, and anything else becomes an unangled linear gradient.
        if (entry == null) return "radial-gradient(ellipse at center, #3E1C96 0%, #0C0A1D 100%)";
        if (entry.FillType == GalriVio.UserDataLibrary.Core.Models.SettingsEntry.ColorFillType.Solid)
            return entry.Color1 ?? "#3E1C96";
        if (entry.GradientType == GalriVio.UserDataLibrary.Core.Models.SettingsEntry.ColorGradientType.Radial)
            return $"radial-gradient(circle, {entry.Color1 ?? "#3E1C96"}, {entry.Color2 ?? "#0C0A1D"})";
        return $"linear-gradient({entry.Color1 ?? "#3E1C96"}, {entry.Color2 ?? "#0C0A1D"})";
    }

    void LoadBackgroundMedia()
    {
        // The resolver is given the screen-specific key. OnSettingsChanged reloads the background
        // when either this key or "UIDefaultBackground" changes.
        var bg = GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Services.BoothBackgroundResolver.Resolve(
            _settingsService, _fileTypeMapper, _mediaServer, "PhotoLeadFormScreenBackground");
        BackgroundMediaSrc = bg.Src;
        IsBackgroundVideo = bg.IsVideo;
    }

    // ---- Settings data ----

    public void LoadFromSettings()
    {
        // The consent texts load outside the try below, so an exception here propagates out of
        // LoadFromSettings and therefore out of the constructor.
        ConsentTitle = GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Helpers.DisclaimerContent.Title(_settingsService, _l10n);
        ConsentHtml  = GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Helpers.DisclaimerContent.Html(_settingsService, _l10n);
        try
        {
            Title = _settingsService.GetValue<string>("LeadCaptureTitle")
                    ?? _l10n["SurveyFormLabel"];
            Subtitle = _settingsService.GetValue<string>("SurveySubtitle")
                       ?? _l10n["SurveyGuestExperienceSubtitle"];

            var rawData = _settingsService.GetValue<SurveyDataEntry>("SurveyFormData");
            // With no rows, the form is empty and can be skipped; ActiveFieldIdx keeps its
            // previous value.
            if (rawData?.Rows == null || rawData.Rows.Count == 0)
            {
                Fields = new List<SurveyUiField>();
                IsSkipVisible = true;
                return;
            }

            {
                // Idx is the row's position. The user-action methods use it to find a field, and
                // it becomes ElementId on submit. FieldType is lower-cased so "Email" matches the
                // "email" comparisons, and Choices is never null.
                Fields = rawData.Rows.Select((row, i) => new SurveyUiField
                {
                    Idx = i,
                    Label = GalriVio.Client.SettingsLibrary.UI.MAUI.Helpers.SurveyFieldLabels.Resolve(row.FieldType, row.Label),
                    FieldType = (row.FieldType ?? string.Empty).ToLowerInvariant(),
                    IsRequired = row.IsRequired,
                    Choices = row.Options ?? new List<string>()
                }).ToList();

                // Skip is offered only when no field is required.
                IsSkipVisible = !Fields.Any(f => f.IsRequired);
                ActiveFieldIdx = 0;
            }
        }
        catch
        {
            // Any failure while reading or mapping the survey leaves an empty, skippable form
            // instead of throwing.
            Fields = new List<SurveyUiField>();
            IsSkipVisible = true;
        }
    }

    void OnSettingsChanged(object sender, SettingValueChangedEventArgs e)
    {
        // Only the keys listed in these branches trigger work; any other key is ignored without a
        // re-render. The color keys only notify, because the color properties read settings live.
        if (e.Key == "CaptureLeads" || e.Key == "LeadCaptureTitle"
            || e.Key == "SurveySubtitle" || e.Key == "SurveyFormData")
        {
            LoadFromSettings();
            NotifyStateChanged();
        }
        else if (e.Key == "DisclaimerTitle" || e.Key == "DisclaimerText")
        {
            ConsentTitle = GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Helpers.DisclaimerContent.Title(_settingsService, _l10n);
            ConsentHtml  = GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Helpers.DisclaimerContent.Html(_settingsService, _l10n);
            NotifyStateChanged();
        }
        else if (e.Key == "GeneralAccept")
        {
            NotifyStateChanged();
        }
        else if (e.Key == "PhotoLeadFormScreenBackground" || e.Key == "UIDefaultBackground")
        {
            LoadBackgroundMedia();
            NotifyStateChanged();
        }
        else if (e.Key == "UIColorsBackground" || e.Key == "UIColorsPrimary"
                 || e.Key == "UIColorsSecondary" || e.Key == "UIColorsButtonBG"
                 || e.Key == "UIColorsButtonText")
        {
            NotifyStateChanged();
        }
    }

    // ---- User actions ----

    public void UpdateFieldText(int idx, string value)
    {
        // This clears the field's error but does not raise StateChanged; the caller's own input
        // binding is expected to re-render.
        var field = Fields.FirstOrDefault(f => f.Idx == idx);
        if (field == null) return;
        field.Value = value;
        field.HasError = false;
        field.ErrorMessage = null;
    }

    public void ValidateFieldOnBlur(int idx)
    {
        var field = Fields.FirstOrDefault(f => f.Idx == idx);
        if (field == null) return;
        // Blur validation applies only to email fields. Empty values are left for Submit's
        // required check.
        if (field.FieldType != "email") return;
        if (string.IsNullOrWhiteSpace(field.Value)) return; // required check handled at submit
        if (IsValidEmailAddress(field.Value)) return;
        field.HasError = true;
        field.ErrorMessage = _l10n["InvalidToEmailAddress"];
        NotifyStateChanged();
    }

    public void ToggleChoice(int idx, string choice)
    {
        var field = Fields.FirstOrDefault(f => f.Idx == idx);
        if (field == null) return;
        // A single-select field replaces its selection. Otherwise Remove returning false means the
        // choice was absent, so it is added. With {A} selected, toggling A gives {} and toggling B
        // gives {A, B}.
        if (field.IsSingleSelect)
        {
            field.SelectedChoices.Clear();
            field.SelectedChoices.Add(choice);
        }
        else if (!field.SelectedChoices.Remove(choice))
        {
            field.SelectedChoices.Add(choice);
        }
        field.HasError = false;
        field.ErrorMessage = null;
        _telemetry.Log("lead_form_choice_toggled",
            ("field_type", field.FieldType),
            ("is_single_select", field.IsSingleSelect),
            ("is_required", field.IsRequired),
            ("selected_count", field.SelectedChoices.Count));
        NotifyStateChanged();
    }

    public void SetActiveField(int idx)
    {
        // StateChanged is raised only when the index actually changes, which avoids redundant
        // renders on repeated focus.
        if (ActiveFieldIdx != idx)
        {
            ActiveFieldIdx = idx;
            NotifyStateChanged();
        }
    }

    public void GoBack()
    {
        _telemetry.Event("lead_form_back");
        _telemetry.Log("lead_form_back",
            ("field_count", Fields.Count),
            ("active_field_idx", ActiveFieldIdx));
        // Clears the session without storing any lead data and without raising StateChanged.
        _sessionManagerService.ClearSession(true, false);
    }

    public void Skip()
    {
        if (IsConsentBlocking) return;
        _telemetry.Event("lead_form_skipped");
        _telemetry.Log("lead_form_skipped",
            ("field_count", Fields.Count));
        // Skip stores a lead entry built from whatever is currently filled in, even if that is
        // nothing, after the same disclaimer handling as Submit.
        AcceptConsentIfRequired();
        MarkCompleted();
    }

    public void SetConsent(bool accepted)
    {
        ConsentChecked = accepted;
        NotifyStateChanged();
    }

    public void OpenConsentText()
    {
        IsConsentModalOpen = true;
        _telemetry.Log("lead_consent_text_opened");
        NotifyStateChanged();
    }

    public void CloseConsentText()
    {
        IsConsentModalOpen = false;
        NotifyStateChanged();
    }

    public void AcceptConsentFromText()
    {
        // Checks the box and closes the modal together, so one render reflects both changes.
        ConsentChecked = true;
        IsConsentModalOpen = false;
        NotifyStateChanged();
    }

    void AcceptConsentIfRequired()
    {
        // Both the captured flag and the live session must still require the disclaimer. If it was
        // accepted elsewhere in the meantime, no telemetry or SetDisclaimerAccepted call is made.
        if (!IsConsentRequired || !_sessionManagerService.IsDisclaimerNeeded) return;
        _telemetry.Event("disclaimer_accepted");
        _telemetry.Log("disclaimer_accepted", ("source", "lead_form"));
        _sessionManagerService.SetDisclaimerAccepted();
    }

    public bool Submit()
    {
        // The loop checks every field instead of stopping at the first problem, so all invalid
        // fields show messages at once. Each field gets at most one error, from the first branch
        // that matches. Submit never clears earlier error flags; only UpdateFieldText and
        // ToggleChoice reset them.
        if (IsConsentBlocking) return false;

        // Validate: required fields must be filled / selected
        bool hasError = false;
        int requiredFieldCount = 0;
        foreach (var field in Fields)
        {
            if (field.IsRequired) requiredFieldCount++;
            if (field.IsRequired && field.IsTextField && string.IsNullOrWhiteSpace(field.Value))
            {
                field.HasError = true;
                field.ErrorMessage = _l10n["RequiredFieldMessage"];
                hasError = true;
            }
            else if (field.IsRequired && field.IsChoiceField && field.SelectedChoices.Count == 0)
            {
                field.HasError = true;
                field.ErrorMessage = _l10n["SurveySelectOptionRequired"];
                hasError = true;
            }
            else if (field.FieldType == "email"
                     && !string.IsNullOrWhiteSpace(field.Value)
                     && !IsValidEmailAddress(field.Value))
            {
                field.HasError = true;
                field.ErrorMessage = _l10n["InvalidToEmailAddress"];
                hasError = true;
            }
        }
        // The attempt is logged whether or not validation fails; "lead_form_submitted" follows
        // only on success.
        _telemetry.Event("lead_form_submit_attempted");
        _telemetry.Log("lead_form_submit_attempted",
            ("field_count", Fields.Count),
            ("required_field_count", requiredFieldCount),
            ("has_validation_error", hasError));
        if (hasError)
        {
            NotifyStateChanged();
            return false;
        }
        _telemetry.Event("lead_form_submitted");
        _telemetry.Log("lead_form_submitted",
            ("field_count", Fields.Count),
            ("required_field_count", requiredFieldCount));
        AcceptConsentIfRequired();
        MarkCompleted();
        return true;
    }

    static bool IsValidEmailAddress(string value)
    {
        // The value is trimmed for checking only. BuildLeadCaptureDataEntry stores the untrimmed
        // text.
        var email = value.Trim();
        if (!GalriVio.EmailServiceLibrary.Core.Helpers.EmailHelper.IsValidEmail(email))
            return false;

        var domain = email[(email.LastIndexOf('@') + 1)..];
        return domain.Contains('.') && !domain.StartsWith('.') && !domain.EndsWith('.') && !domain.Contains("..");
    }

    void MarkCompleted()
    {
        // Storing the lead entry in the session is the form's completion step for both Skip and
        // Submit.
        _sessionManagerService.SetLeadForm(BuildLeadCaptureDataEntry());
    }

    GalriVio.UserDataLibrary.Core.Models.SettingsEntry.LeadCaptureDataEntry BuildLeadCaptureDataEntry()
    {
        var entry = new GalriVio.UserDataLibrary.Core.Models.SettingsEntry.LeadCaptureDataEntry
        {
            Rows = new List<GalriVio.UserDataLibrary.Core.Models.SettingsEntry.LeadCaptureDataRow>()
        };

        foreach (var field in Fields)
        {
            // ElementId is the field's position as text, and AvailableOptions is a copy of
            // Choices. A field that is neither text nor choice carries only this metadata, with no
            // value.
            var row = new GalriVio.UserDataLibrary.Core.Models.SettingsEntry.LeadCaptureDataRow
            {
                ElementId = field.Idx.ToString(),
                Label = field.Label,
                FieldType = MapFieldType(field.FieldType),
                IsRequired = field.IsRequired,
                AvailableOptions = field.Choices?.ToList() ?? new List<string>()
            };

            if (field.IsTextField)
            {
                row.Value = field.Value;
                row.Answer = field.Value;
            }
            else if (field.IsChoiceField)
            {
                var selected = field.SelectedChoices?.ToList() ?? new List<string>();
                row.MultipleValues = selected;
                // IsSelecteds runs parallel to Choices. With Choices [A, B, C] and {C} selected it
                // is [false, false, true], and Value and Answer are both "C". With {A, C}
                // selected, Value stays unset and Answer joins the selection in SelectedChoices
                // order.
                row.IsSelecteds = field.Choices.Select(c => field.SelectedChoices.Contains(c)).ToList();
                if (selected.Count == 1) row.Value = selected[0];
                row.Answer = string.Join(", ", selected);
            }

            entry.Rows.Add(row);
        }

        return entry;
    }

    /// <summary>
    /// The input is already lower-case. "email", "name", "text" and any unknown type all map to
    /// "Normal".
    /// </summary>
    static string MapFieldType(string blazorType) => blazorType switch
    {
        "phone" => "Phone",
        "options" => "OptionsChoice",
        "multiple" => "MultipleChoice",
        _ => "Normal"
    };

    void NotifyStateChanged() => StateChanged?.Invoke();

    public void Dispose()
    {
        // Removes only the two service subscriptions; handlers attached to StateChanged are left
        // in place.
        _l10n.CultureChanged -= OnL10nCultureChanged;
        _settingsService.AnyValueChanged -= OnSettingsChanged;
    }

    /// <summary>
    /// These are private shapes that the "SurveyFormData" setting is read into through GetValue.
    /// Options may be null, which LoadFromSettings replaces with an empty list.
    /// </summary>
    class SurveyDataEntry
    {
        public List<SurveyDataRow> Rows { get; set; }
    }

    class SurveyDataRow
    {
        public string FieldType { get; set; } = string.Empty;
        public string Label { get; set; } = string.Empty;
        public bool IsRequired { get; set; }
        public List<string> Options { get; set; }
    }
}

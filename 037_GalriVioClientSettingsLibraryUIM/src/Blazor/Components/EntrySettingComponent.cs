/*
 * Binds one text input to a single setting key. It loads the stored value on init, passes each
 * keystroke to the parent through ValueChanged and OnValidate, and saves once 500 ms pass without
 * further typing. _currentValue is what the input shows, _lastSavedValue is the last value known
 * to match the store, and _hasPendingSave marks an edit not yet written. Changes raised by the
 * settings service for the same key overwrite the local value. Dispose writes any unsaved edit and
 * unhooks the event. Saves happen only with a non-empty Key, a selected event and HasError false.
 */
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models;
using Microsoft.AspNetCore.Components;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components;

public class EntrySettingComponent : ComponentBase, IDisposable
{
    [Inject] private IAppTelemetry Telemetry { get; set; } = null!;
    [Inject] private ISettingsService SettingsService { get; set; } = null!;

    [Parameter] public string Key { get; set; } = "";
    [Parameter] public string DefaultValue { get; set; } = "";
    [Parameter] public string Label { get; set; } = "";
    [Parameter] public bool ShowLabel { get; set; } = true;
    [Parameter] public string Placeholder { get; set; } = "";
    [Parameter] public string InputType { get; set; } = "text";
    [Parameter] public string InputMode { get; set; } = "text";
    [Parameter] public string InputWidth { get; set; } = "default";
    [Parameter] public bool IsRequired { get; set; }
    [Parameter] public string HelperText { get; set; } = "";
    [Parameter] public string HelperCssClass { get; set; } = "";
    [Parameter] public int MaxLength { get; set; }
    [Parameter] public bool IsReadOnly { get; set; }
    [Parameter] public bool SaveAsUserPreference { get; set; }
    [Parameter] public bool HasError { get; set; }
    [Parameter] public EventCallback<string> ValueChanged { get; set; }
    [Parameter] public EventCallback<string> OnValidate { get; set; }

    /// <summary>
    /// "narrow" and "wide" map to CSS classes; any other value, including the default "default",
    /// adds no width class.
    /// </summary>
    private string InputWidthClass => InputWidth switch
    {
        "narrow" => "input-narrow",
        "wide" => "input-wide",
        _ => ""
    };

    private string _currentValue = "";
    /// <summary>
    /// DefaultValue as seen on the previous parameter pass, used to tell when the parent supplies a
    /// new default.
    /// </summary>
    private string _previousDefault = "";
    private string _lastSavedValue = "";
    /// <summary>
    /// Replaced on every keystroke, so only the most recent 500 ms wait can reach the save.
    /// </summary>
    private CancellationTokenSource? _debounceCts;
    private bool _hasPendingSave;
    /// <summary>
    /// Guards the short delayed render after an outside change; a newer change cancels the older
    /// pending render.
    /// </summary>
    private CancellationTokenSource? _renderCts;

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
    __builder.OpenElement(0, "div");
    __builder.AddAttribute(1, "class", "form-group");
    if (ShowLabel)
    {
        __builder.OpenElement(2, "label");
        __builder.AddAttribute(3, "class", "form-label");
        __builder.AddContent(4, Label);
        if (IsRequired)
        {
            __builder.AddMarkupContent(5, "<span class=\"required\">*</span>");
        }
        __builder.CloseElement();
    }
    __builder.OpenElement(6, "input");
    __builder.AddAttribute(7, "type", InputType);
    __builder.AddAttribute(8, "class", $"form-input {InputWidthClass} {(HasError ? "input-error" : "")}");
    __builder.AddAttribute(9, "placeholder", Placeholder);
    // A MaxLength of zero or less renders int.MaxValue, which in effect removes the limit.
    __builder.AddAttribute(10, "maxlength", (object)(MaxLength > 0 ? MaxLength : int.MaxValue));
    __builder.AddAttribute(11, "inputmode", InputMode);
    __builder.AddAttribute(12, "readonly", IsReadOnly);
    __builder.AddAttribute(13, "value", _currentValue);
    __builder.AddAttribute<ChangeEventArgs>(14, "oninput", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<ChangeEventArgs>((object)this, new Func<ChangeEventArgs, Task>(OnInput)));
    __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.FocusEventArgs>(15, "onfocus", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.FocusEventArgs>((object)this, new Action(OnFocus)));
    __builder.CloseElement();
    if (!string.IsNullOrEmpty(HelperText))
    {
        __builder.OpenElement(16, "div");
        __builder.AddAttribute(17, "class", $"helper-text {HelperCssClass}");
        __builder.AddContent(18, HelperText);
        __builder.CloseElement();
    }
    __builder.CloseElement();
    }

    /// <summary>
    /// _previousDefault is set before anything else, so the OnParametersSet pass that follows sees
    /// no change and keeps the value LoadValue just read.
    /// </summary>
    protected override void OnInitialized()
    {
        _previousDefault = DefaultValue;
        LoadValue();
        SettingsService.AnyValueChanged += OnAnyValueChanged;
    }

    protected override void OnParametersSet()
    {
        // An error cancels any pending debounced save, so the invalid text is not written.
        if (HasError)
        {
            _debounceCts?.Cancel();
        }

        // Only update _currentValue if _previousDefault actually changed
        // and _currentValue hasn't been modified by the user locally.
        // Empty string in DB means "no value set" — don't treat it as intentional
        // unless the user explicitly set an empty value.
        if (_previousDefault != DefaultValue)
        {
            // For example, if the default changes from "A" to "B": an input still showing "A"
            // switches to "B", and typed text "X" is kept. An empty input takes "B" unless the
            // store explicitly holds an empty string.
            if (_currentValue == _previousDefault || (string.IsNullOrEmpty(_currentValue) && !IsStoredAsEmpty()))
            {
                _currentValue = DefaultValue;
            }
            _previousDefault = DefaultValue;
        }
    }

    /// <summary>
    /// True only when an event is selected and the stored value is non-null and zero-length; a
    /// missing Key, no event or any exception gives false.
    /// </summary>
    private bool IsStoredAsEmpty()
    {
        if (string.IsNullOrEmpty(Key))
        {
            return false;
        }
        try
        {
            if (SettingsService.IsEventSelected())
            {
                var stored = SettingsService.GetValue<string>(Key);
                return stored is not null && stored.Length == 0;
            }
        }
        catch { }
        return false;
    }

    /// <summary>
    /// A null stored value, no selected event or a failed read all fall back to DefaultValue.
    /// _lastSavedValue matches the loaded value so Dispose does not re-save an unchanged field.
    /// </summary>
    private void LoadValue()
    {
        if (string.IsNullOrEmpty(Key))
        {
            return;
        }

        try
        {
            if (SettingsService.IsEventSelected())
            {
                var value = SettingsService.GetValue<string>(Key);
                _currentValue = value ?? DefaultValue;
            }
            else
            {
                _currentValue = DefaultValue;
            }
        }
        catch
        {
            _currentValue = DefaultValue;
        }

        _lastSavedValue = _currentValue;
    }

    private async Task OnInput(ChangeEventArgs e)
    {
        _currentValue = e.Value?.ToString() ?? "";
        _hasPendingSave = true;

        await ValueChanged.InvokeAsync(_currentValue);

        await OnValidate.InvokeAsync(_currentValue);

        // Not awaited, so the input handler finishes while the debounce delay is still running.
        _ = DebounceSaveAsync();
    }

    private void OnFocus()
    {
        HasError = false;
    }

    /// <summary>
    /// Typing "a", "ab" and "abc" 200 ms apart cancels the first two waits, and "abc" is saved 500
    /// ms after the last key. The value is read after the delay, so the latest text is always what
    /// gets saved.
    /// </summary>
    private async Task DebounceSaveAsync()
    {
        if (string.IsNullOrEmpty(Key))
        {
            return;
        }

        _debounceCts?.Cancel();
        _debounceCts?.Dispose();
        _debounceCts = new CancellationTokenSource();
        CancellationToken token = _debounceCts.Token;

        try
        {
            await Task.Delay(500, token);

            if (!SettingsService.IsEventSelected())
            {
                return;
            }

            if (HasError)
            {
                return;
            }

            await SettingsService.SaveSettingAsync(Key, _currentValue);

            _lastSavedValue = _currentValue;
            _hasPendingSave = false;

            // Logs the key and the character count, not the text itself.
            Telemetry.Log("setting_text_changed", new("setting_key", Key), new("char_count", _currentValue?.Length ?? 0));
        }
        catch (TaskCanceledException)
        {
            // Debounce was cancelled — expected when user continues typing
        }
    }

    /// <summary>
    /// Ignores other keys. A null NewValue falls back to DefaultValue, and the value is marked as
    /// saved because it came from the service. The render is delayed 50 ms and restarted by each
    /// later change, so a quick burst of changes ends in one render.
    /// </summary>
    private void OnAnyValueChanged(object? sender, SettingValueChangedEventArgs e)
    {
        if (e.Key != Key)
        {
            return;
        }

        _currentValue = e.NewValue?.ToString() ?? DefaultValue;
        _lastSavedValue = _currentValue;
        _hasPendingSave = false;

        _renderCts?.Cancel();
        _renderCts = new CancellationTokenSource();
        CancellationToken token = _renderCts.Token;

        _ = Task.Run(async () =>
        {
            try
            {
                await Task.Delay(50, token);

                await InvokeAsync(StateHasChanged);
            }
            catch (TaskCanceledException)
            {
                // Cancelled — skip the defensive render
            }
        });
    }

    public void Dispose()
    {
        // Writes only an edit that is still pending and differs from the last saved value; this
        // save is not awaited.
        if (_hasPendingSave && _currentValue != _lastSavedValue
            && !string.IsNullOrEmpty(Key) && !HasError
            && SettingsService.IsEventSelected())
        {
            _ = SettingsService.SaveSettingAsync(Key, _currentValue);
            _hasPendingSave = false;
        }

        _debounceCts?.Cancel();
        _debounceCts?.Dispose();
        _renderCts?.Cancel();
        _renderCts?.Dispose();
        SettingsService.AnyValueChanged -= OnAnyValueChanged;
    }
}

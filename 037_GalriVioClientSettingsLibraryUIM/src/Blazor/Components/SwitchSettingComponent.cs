using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using Microsoft.AspNetCore.Components;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components;

/// <summary>
/// On/off switch bound to the setting Key of the selected event. It loads the stored value
/// (DefaultValue when none is stored), saves each toggle at once, reports it through
/// ValueChanged, and follows changes to the same key made elsewhere.
/// </summary>
public class SwitchSettingComponent : ComponentBase, IDisposable
{
    [Inject] private ISettingsService SettingsService { get; set; } = null!;
    [Inject] private SettingsL10n L10n { get; set; } = null!;

    [Parameter] public string Key { get; set; } = "";
    [Parameter] public bool DefaultValue { get; set; }

    /// <summary>Settings key of the text shown beside the switch while on; empty shows none.</summary>
    [Parameter] public string TextOnKey { get; set; } = "";

    /// <summary>Settings key of the text shown beside the switch while off; empty shows none.</summary>
    [Parameter] public string TextOffKey { get; set; } = "";

    [Parameter] public EventCallback<bool> ValueChanged { get; set; }

    private bool _value;
    private bool _previousDefault;

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "toggle-row");
        __builder.OpenElement(2, "label");
        __builder.AddAttribute(3, "class", "toggle-switch");
        __builder.OpenElement(4, "input");
        __builder.AddAttribute(5, "type", "checkbox");
        __builder.AddAttribute(6, "checked", _value);
        __builder.AddAttribute(7, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnChange));
        __builder.CloseElement();
        __builder.AddMarkupContent(8, "<span class=\"toggle-slider\"></span>");
        __builder.CloseElement();
        var textKey = _value ? TextOnKey : TextOffKey;
        if (!string.IsNullOrEmpty(textKey))
        {
            __builder.OpenElement(9, "span");
            __builder.AddAttribute(10, "class", "toggle-text");
            __builder.AddContent(11, L10n[textKey]);
            __builder.CloseElement();
        }
        __builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        _previousDefault = DefaultValue;
        LoadValue();
        // Unsubscribed in Dispose. Both must stay paired.
        SettingsService.AnyValueChanged += OnAnyValueChanged;
    }

    protected override void OnParametersSet()
    {
        // Owners that hold the value themselves pass it as DefaultValue on each render; a changed
        // default is shown, read again from the store when a key is bound.
        if (_previousDefault != DefaultValue)
        {
            _previousDefault = DefaultValue;
            LoadValue();
        }
    }

    private void LoadValue()
    {
        _value = DefaultValue;
        if (string.IsNullOrEmpty(Key))
        {
            return;
        }

        try
        {
            // No selected event, nothing stored or a failed read all keep DefaultValue.
            if (SettingsService.IsEventSelected())
            {
                _value = SettingsService.GetValue<bool?>(Key) ?? DefaultValue;
            }
        }
        catch
        {
            _value = DefaultValue;
        }
    }

    private async Task OnChange(ChangeEventArgs e)
    {
        _value = e.Value is bool b ? b : string.Equals(e.Value?.ToString(), "true", StringComparison.OrdinalIgnoreCase);

        if (!string.IsNullOrEmpty(Key) && SettingsService.IsEventSelected())
        {
            await SettingsService.SaveSettingAsync(Key, _value);
        }

        await ValueChanged.InvokeAsync(_value);
    }

    private void OnAnyValueChanged(object? sender, SettingValueChangedEventArgs e)
    {
        if (e.Key != Key)
        {
            return;
        }

        // A null value reverts to DefaultValue. The event may come from another thread, so the
        // render goes through InvokeAsync.
        _value = e.NewValue is bool b ? b : (bool.TryParse(e.NewValue?.ToString(), out var parsed) ? parsed : DefaultValue);
        _ = InvokeAsync(StateHasChanged);
    }

    public void Dispose()
    {
        SettingsService.AnyValueChanged -= OnAnyValueChanged;
    }
}

/*
 * Renders the device settings page as one card holding up to two labelled select boxes, each
 * backed by a string setting in ISettingsService. The animations select is left out on Android.
 * The guest-screen zoom select appears only when at least one GuestScreenZoomRegistration is
 * injected. A select's change event goes to a setter that saves the value and re-renders. Reads
 * fall back to "auto" or "100" when the stored string is null or empty. OnInitialized sets the
 * layout fields and subscribes to culture changes, and Dispose unsubscribes.
 */
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Styles.Pages;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Maui.Devices;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Pages.Device;

/// <summary>
/// Device settings page. Hosts the animation selector (not on Android) and the
/// guest-screen zoom selector (only when a guest screen is registered).
/// </summary>
[Route("/devicesettings")]
public class DeviceSettings : ComponentBase, IDisposable
{
    /// <summary>
    /// Evaluated once, when the type is first initialized, and not re-read per render.
    /// </summary>
    private static readonly bool IsAndroid = DeviceInfo.Platform == DevicePlatform.Android;

    [Inject] private IEnumerable<GuestScreenZoomRegistration> GuestScreenZoomRegistrations { get; set; } = default!;
    [Inject] private ISettingsService Settings { get; set; } = default!;
    [Inject] private SettingsL10n L10n { get; set; } = default!;
    [Inject] private SettingsLayoutViewModel Layout { get; set; } = default!;

    protected override void OnInitialized()
    {
        Layout.PageTitle = "DeviceSettings";
        Layout.PageSubtitle = "DeviceSettingsDescription";
        Layout.ActivePage = "devicesettings";
        L10n.CultureChanged += OnCultureChanged;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SettingsStyles>(0);
        builder.CloseComponent();

        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "style", "display: flex; flex-direction: column; flex: 1;");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "settings-card");
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "settings-card-body");
        builder.AddAttribute(7, "data-tour", "page-anchor");

        // Region 8 and region 9 scope the sequence numbers 0–20 that RenderSelectSection reuses,
        // so the two sections stay distinct in the render tree diff.
        if (!IsAndroid)
            RenderSelectSection(builder, 8, "SettingsAnimations", "SettingsAnimationsDesc",
                AnimationsValue, OnAnimationsChanged, AnimationsOpts);

        // Only the presence of a registration matters here; the registration contents are not
        // read.
        if (GuestScreenZoomRegistrations.Any())
            RenderSelectSection(builder, 9, "GuestScreenZoom", "GuestScreenZoomDesc",
                GuestZoomValue, OnGuestZoomChanged, _guestZoomOpts);

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    // One labelled section with a native <select> bound to the current value.
    private void RenderSelectSection(
        RenderTreeBuilder builder,
        int region,
        string titleKey,
        string descKey,
        string current,
        Func<ChangeEventArgs, Task> onChange,
        IEnumerable<OptionPickerComponent.OptionItem> options)
    {
        // OpenRegion gives the numbers inside their own sequence space, so both calls can use the
        // same literals 0–20.
        builder.OpenRegion(region);

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "settings-section");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "settings-label");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "settings-label-title");
        builder.AddContent(6, L10n[titleKey]);
        builder.CloseElement();
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "settings-label-desc");
        builder.AddContent(9, L10n[descKey]);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "settings-cards");
        builder.OpenElement(12, "select");
        builder.AddAttribute(13, "class", "form-select");
        builder.AddAttribute(14, "style", "max-width: 280px;");
        // The current value is set on the select and also on each option through "selected". When
        // the stored value matches no option, for example "90" for zoom, no option is marked
        // selected.
        builder.AddAttribute(15, "value", current);
        // Creating the callback with this as receiver also makes Blazor re-render this component
        // after the handler's task completes.
        builder.AddAttribute(16, "onchange", EventCallback.Factory.Create(this, onChange));
        foreach (var option in options)
        {
            builder.OpenElement(17, "option");
            builder.AddAttribute(18, "value", option.Value);
            builder.AddAttribute(19, "selected", option.Value == current);
            builder.AddContent(20, option.Label);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();

        builder.CloseRegion();
    }

    /// <summary>
    /// The Task from InvokeAsync is not awaited.
    /// </summary>
    private void OnCultureChanged() => InvokeAsync(StateHasChanged);

    // ----- Animations -----
    private IReadOnlyList<OptionPickerComponent.OptionItem> AnimationsOpts => new[]
    {
        new OptionPickerComponent.OptionItem(L10n["SettingsAnimationsAuto"], "auto"),
        new OptionPickerComponent.OptionItem(L10n["SettingsAnimationsOn"], "on"),
        new OptionPickerComponent.OptionItem(L10n["SettingsAnimationsOff"], "off")
    };

    /// <summary>
    /// A missing or empty setting reads as "auto", which matches the first option.
    /// </summary>
    private string AnimationsValue
    {
        get
        {
            var v = Settings.GetValue<string>("SettingsScreenAnimations");
            return string.IsNullOrEmpty(v) ? "auto" : v;
        }
    }

    /// <summary>
    /// The save is awaited first, so the re-render reads the new value back through
    /// AnimationsValue.
    /// </summary>
    private async Task SetAnimations(string value)
    {
        await Settings.SaveSettingAsync("SettingsScreenAnimations", value);
        StateHasChanged();
    }

    // ----- Guest-screen zoom -----
    private static readonly IReadOnlyList<OptionPickerComponent.OptionItem> _guestZoomOpts = new[]
    {
        new OptionPickerComponent.OptionItem("50%", "50"),
        new OptionPickerComponent.OptionItem("75%", "75"),
        new OptionPickerComponent.OptionItem("100%", "100"),
        new OptionPickerComponent.OptionItem("125%", "125"),
        new OptionPickerComponent.OptionItem("150%", "150"),
        new OptionPickerComponent.OptionItem("200%", "200"),
        new OptionPickerComponent.OptionItem("300%", "300")
    };

    /// <summary>
    /// A missing or empty setting reads as "100". The value stays a string because the options
    /// compare on string Value, and it is not parsed as a number.
    /// </summary>
    private string GuestZoomValue
    {
        get
        {
            var v = Settings.GetValue<string>("GuestScreenZoomPercent");
            return string.IsNullOrEmpty(v) ? "100" : v;
        }
    }

    /// <summary>
    /// Stores the option's string as is, for example "125" for 125%. The save is awaited before the
    /// re-render.
    /// </summary>
    private async Task SetGuestZoom(string value)
    {
        await Settings.SaveSettingAsync("GuestScreenZoomPercent", value);
        StateHasChanged();
    }

    // Native <select> elements need a real browser change event, which <option onclick>
    // does not produce reliably. Map the select's (value-bound) change to the typed setter.
    private Task OnAnimationsChanged(ChangeEventArgs e) => SetAnimations(e.Value?.ToString() ?? "auto");
    /// <summary>
    /// If the event carries no value, it falls back to "100", which writes the default zoom.
    /// </summary>
    private Task OnGuestZoomChanged(ChangeEventArgs e) => SetGuestZoom(e.Value?.ToString() ?? "100");

    /// <summary>
    /// Only the culture handler needs removing, since this page subscribes to nothing else.
    /// </summary>
    public void Dispose() => L10n.CultureChanged -= OnCultureChanged;
}

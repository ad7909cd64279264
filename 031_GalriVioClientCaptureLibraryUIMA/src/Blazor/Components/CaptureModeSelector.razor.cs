/*
 * Renders four clickable cards that turn the photo, GIF, video and boomerang output formats on or
 * off, each backed by a boolean setting key in the settings service. On initialization it reads
 * the four keys into private fields, then subscribes to setting and culture change events so
 * external edits and language switches re-render the cards. A click flips one field, saves it and
 * logs telemetry, except when that would leave no format on; then it shows an error toast and logs
 * a blocked event instead. Dispose removes both event subscriptions.
 */
using GalriVio.Client.AppInformationLibrary.Extensions;
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace GalriVio.Client.CaptureLibrary.UI.MAUI.Blazor.Components;

/// <summary>
/// Multi-select chip selector for OutputFormat toggles (Photo / Gif / Video / Boomerang).
/// Cards render in the order Photo → GIF → Video → Boomerang.
/// </summary>
public class CaptureModeSelector : ComponentBase, IDisposable
{
    /// <summary>
    /// Added to every card whether selected or not; the stylesheet hides it and shows it only
    /// inside a card that has the selected class.
    /// </summary>
    private const string CheckMarkup =
        "<span class=\"capture-mode-check\"><svg width=\"12\" height=\"12\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"3\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><polyline points=\"20 6 9 17 4 12\"></polyline></svg></span>";

    /// <summary>
    /// Each card gets one of these icon snippets; its second CSS class (photo, gif, video,
    /// boomerang) picks the gradient background defined in the style block.
    /// </summary>
    private const string PhotoIconMarkup =
        "<span class=\"capture-mode-icon photo\"><svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><path d=\"M23 19a2 2 0 0 1-2 2H3a2 2 0 0 1-2-2V8a2 2 0 0 1 2-2h4l2-3h6l2 3h4a2 2 0 0 1 2 2z\"></path><circle cx=\"12\" cy=\"13\" r=\"4\"></circle></svg></span>";

    private const string GifIconMarkup =
        "<span class=\"capture-mode-icon gif\"><svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><rect x=\"2\" y=\"4\" width=\"20\" height=\"16\" rx=\"2\"></rect><text x=\"12\" y=\"16\" font-size=\"8\" text-anchor=\"middle\" fill=\"currentColor\" stroke=\"none\" font-weight=\"bold\">GIF</text></svg></span>";

    private const string VideoIconMarkup =
        "<span class=\"capture-mode-icon video\"><svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><polygon points=\"23 7 16 12 23 17 23 7\"></polygon><rect x=\"1\" y=\"5\" width=\"15\" height=\"14\" rx=\"2\"></rect></svg></span>";

    private const string BoomerangIconMarkup =
        "<span class=\"capture-mode-icon boomerang\"><svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><path d=\"M18.178 8c5.096 0 5.096 8 0 8-5.095 0-7.133-8-12.739-8-4.585 0-4.585 8 0 8 5.606 0 7.644-8 12.74-8z\"></path></svg></span>";

    /// <summary>
    /// Emitted once per render after the section markup, so the rules travel with the component:
    /// four equal grid columns, dropping to two at 600px width or less.
    /// </summary>
    private const string StyleMarkup = """
<style>
    /* Capture mode kartları (çoklu seçilebilir — template format chooser stiline benzer) */
    .capture-mode-grid { display: grid; grid-template-columns: repeat(4, minmax(0, 1fr)); gap: 12px; }
    .capture-mode-card {
        position: relative; display: flex; flex-direction: column; align-items: center; gap: 12px;
        padding: 20px 12px 16px; border-radius: 14px; cursor: pointer; touch-action: manipulation;
        background: #fff; border: 1.5px solid var(--neutral-200, #E5E7EB); font-family: inherit;
        transition: border-color 150ms ease, background 150ms ease, box-shadow 150ms ease;
    }
    .capture-mode-card:hover { border-color: var(--brand-primary-300); }
    .capture-mode-card.selected { border-color: var(--brand-primary-600); background: var(--brand-primary-50); }
    .capture-mode-icon {
        width: 56px; height: 56px; border-radius: 14px; color: #fff;
        display: flex; align-items: center; justify-content: center;
        box-shadow: 0 6px 16px rgba(0, 0, 0, 0.12);
    }
    .capture-mode-icon svg { width: 28px; height: 28px; }
    .capture-mode-icon.photo { background: linear-gradient(160deg, var(--brand-primary-200) 0%, var(--brand-primary-500) 60%, var(--brand-primary-900) 100%); }
    .capture-mode-icon.gif { background: linear-gradient(160deg, #FEF3C7 0%, #F59E0B 60%, #B45309 100%); }
    .capture-mode-icon.video { background: linear-gradient(160deg, #D1E9FF 0%, #2E90FA 60%, #1849A9 100%); }
    .capture-mode-icon.boomerang { background: linear-gradient(160deg, #D1FADF 0%, #12B76A 60%, #027A48 100%); }
    .capture-mode-label { font-size: 14px; font-weight: 600; color: var(--neutral-700, #374151); }
    .capture-mode-check {
        position: absolute; top: 8px; right: 8px; width: 20px; height: 20px; border-radius: 50%;
        background: var(--brand-primary-600); color: #fff;
        display: none; align-items: center; justify-content: center;
    }
    .capture-mode-card.selected .capture-mode-check { display: flex; }

    @media (max-width: 600px) {
        .capture-mode-grid { grid-template-columns: 1fr 1fr; }
    }
</style>
""";

    [Inject]
    private IAppTelemetry Telemetry { get; set; } = default!;

    [Inject]
    private ToastService ToastService { get; set; } = default!;

    [Inject]
    private SettingsL10n L10n { get; set; } = default!;

    /// <summary>
    /// Holds the four keys that make up this selector's state.
    /// </summary>
    [Inject]
    private ISettingsService SettingsService { get; set; } = default!;

    /// <summary>
    /// Telemetry identifier for the parent surface.
    /// Lets us segment capture-mode adoption by where the user discovered the toggle.
    /// </summary>
    [Parameter]
    public string Source { get; set; } = "unknown";

    /// <summary>
    /// Local copies of the four settings, written only by LoadFromSettings and ToggleAsync;
    /// rendering reads these, not the service.
    /// </summary>
    private bool _photo;
    private bool _gif;
    private bool _video;
    private bool _boomerang;

    /// <summary>
    /// Sequence numbers are fixed literals so the diff algorithm can match frames across renders;
    /// each card occupies a single outer number (14 to 17) through its own region.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "settings-section");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "settings-label");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "settings-label-title");
        builder.AddContent(6, L10n["CaptureModeTitle"]);
        builder.CloseElement();
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "settings-label-desc");
        builder.AddContent(9, L10n["CaptureModeDesc"]);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "settings-cards");
        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "capture-mode-grid");
        // Call order sets the on-screen card order, and the literal keys here are the exact
        // setting names ToggleAsync and OnAnyValueChanged compare against.
        RenderCard(builder, 14, "PhotoOutputFormatActive", _photo, PhotoIconMarkup, "CaptureModePhoto");
        RenderCard(builder, 15, "GifOutputFormatActive", _gif, GifIconMarkup, "CaptureModeGif");
        RenderCard(builder, 16, "VideoOutputFormatActive", _video, VideoIconMarkup, "CaptureModeVideo");
        RenderCard(builder, 17, "BoomerangOutputFormatActive", _boomerang, BoomerangIconMarkup, "CaptureModeBoomerang");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();

        builder.AddMarkupContent(18, StyleMarkup);
    }

    private void RenderCard(RenderTreeBuilder builder, int sequence, string key, bool selected, string iconMarkup, string labelKey)
    {
        // The region gives the card its own sequence numbering, so the inner 0 to 8 do not collide
        // with the outer numbers or with the other cards.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        // An unselected card gets "capture-mode-card " with a trailing space, which still matches
        // only the base class.
        builder.AddAttribute(2, "class", "capture-mode-card " + (selected ? "selected" : ""));
        // The lambda captures this card's key, so the click toggles the matching setting; the
        // component is the receiver, so it re-renders after the returned task completes.
        builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleAsync(key)));
        builder.AddMarkupContent(4, CheckMarkup);
        builder.AddMarkupContent(5, iconMarkup);
        builder.OpenElement(6, "span");
        builder.AddAttribute(7, "class", "capture-mode-label");
        builder.AddContent(8, L10n[labelKey]);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    protected override void OnInitialized()
    {
        // Loads values before subscribing; the handlers are removed again in Dispose.
        LoadFromSettings();
        SettingsService.AnyValueChanged += OnAnyValueChanged;
        L10n.CultureChanged += OnCultureChanged;
    }

    private void LoadFromSettings()
    {
        // If a GetValue call throws, fields assigned before it keep their new values and the rest
        // keep what they held, which on the first load is false for all four.
        try
        {
            // Photo defaults to true; the others default to false.
            _photo = SettingsService.GetValue<bool?>("PhotoOutputFormatActive") ?? true;
            _gif = SettingsService.GetValue<bool?>("GifOutputFormatActive") ?? false;
            _video = SettingsService.GetValue<bool?>("VideoOutputFormatActive") ?? false;
            _boomerang = SettingsService.GetValue<bool?>("BoomerangOutputFormatActive") ?? false;
        }
        catch { /* settings not initialized yet; defaults stand */ }
    }

    private void OnAnyValueChanged(object? sender, SettingValueChangedEventArgs e)
    {
        // Changes to any other key are ignored, so unrelated settings do not trigger a reload.
        if (e.Key == "PhotoOutputFormatActive"
            || e.Key == "GifOutputFormatActive"
            || e.Key == "VideoOutputFormatActive"
            || e.Key == "BoomerangOutputFormatActive")
        {
            // The event may fire off the renderer's thread, so the reload and re-render are
            // marshalled through InvokeAsync; the returned task is discarded.
            _ = InvokeAsync(() =>
            {
                LoadFromSettings();
                StateHasChanged();
            });
        }
    }

    /// <summary>
    /// Nothing is reloaded here; re-rendering is enough because BuildRenderTree reads every label
    /// from L10n each time.
    /// </summary>
    private async void OnCultureChanged()
    {
        await InvokeAsync(StateHasChanged);
    }

    private async Task ToggleAsync(string key)
    {
        // Any key other than the photo, GIF and boomerang keys falls through to the video field,
        // which is also how the assignment below treats it.
        var current = key == "PhotoOutputFormatActive" ? _photo
            : key == "GifOutputFormatActive" ? _gif
            : key == "BoomerangOutputFormatActive" ? _boomerang
            : _video;

        var newValue = !current;
        // Guard against the user toggling the *last* chip off. Surface a toast and bail
        // without persisting or firing the telemetry "toggled" event.
        if (!newValue)
        {
            // Each flag is true only if that format is on and is not the one being switched off.
            // Example: only photo on, user clicks photo, so all four flags are false and the
            // toggle is blocked; with GIF also on, stillGif is true and it proceeds.
            var stillPhoto = key != "PhotoOutputFormatActive" && _photo;
            var stillGif = key != "GifOutputFormatActive" && _gif;
            var stillVideo = key != "VideoOutputFormatActive" && _video;
            var stillBoomerang = key != "BoomerangOutputFormatActive" && _boomerang;
            if (!stillPhoto && !stillGif && !stillVideo && !stillBoomerang)
            {
                // The toast is shown for 3000, and nothing is saved, so the card keeps its
                // selected state.
                ToastService.Show(L10n["AtLeastOneOutputRequired"], null, ToastType.Error, 3000);
                Telemetry.Log("capture_mode_toggle_blocked",
                    ("capture_mode", (object)CaptureModeLabel(key)),
                    ("source", (object)Source));
                return;
            }
        }

        // The field changes before the save, so the re-render after the click shows the new state
        // even while the save is still pending.
        if (key == "PhotoOutputFormatActive")
            _photo = newValue;
        else if (key == "GifOutputFormatActive")
            _gif = newValue;
        else if (key == "BoomerangOutputFormatActive")
            _boomerang = newValue;
        else
            _video = newValue;

        // Saving may raise AnyValueChanged for this key, which reloads the fields from the
        // service; if the save throws, the field stays flipped and the telemetry below is skipped.
        await SettingsService.SaveSettingAsync(key, newValue);

        // Logs the toggled mode and its new value plus a snapshot of all four fields after the
        // change, so each event records the full combination.
        Telemetry.Log("capture_mode_toggled",
            ("capture_mode", (object)CaptureModeLabel(key)),
            ("enabled", (object)newValue),
            ("photo_active", (object)_photo),
            ("gif_active", (object)_gif),
            ("video_active", (object)_video),
            ("boomerang_active", (object)_boomerang),
            ("source", (object)Source));
    }

    /// <summary>
    /// Maps internal setting keys to a stable, telemetry-friendly capture-mode value.
    /// </summary>
    private static string CaptureModeLabel(string key) => key switch
    {
        "PhotoOutputFormatActive" => "Photo",
        "GifOutputFormatActive" => "Gif",
        "VideoOutputFormatActive" => "Video",
        "BoomerangOutputFormatActive" => "Boomerang",
        _ => key
    };

    /// <summary>
    /// Unsubscribing stops the services from calling back into this instance after it leaves the
    /// page.
    /// </summary>
    public void Dispose()
    {
        SettingsService.AnyValueChanged -= OnAnyValueChanged;
        L10n.CultureChanged -= OnCultureChanged;
    }
}

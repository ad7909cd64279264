/*
 * Blazor component behind the sharing tab of the screen settings. It loads settings into an
 * injected view model and re-renders whenever the view model, the culture or the preview text
 * raises a change. It builds inline CSS strings that place preview elements on a 3×3 grid of
 * positions, indexed 0–8 row by row (row = index / 3, column = index % 3); a negative index means
 * hidden or a default value. After every render it calls JavaScript to play background videos and
 * refit the preview. Disposal pauses videos, removes the three handlers and disposes the view
 * model.
 */
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.SharingLibrary.UI.MAUI.Blazor.ViewModels.ScreenSettings;
using GalriVio.Client.CommonStyleSetLibrary.UI.MAUI.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using CommunityToolkit.Mvvm.ComponentModel;
using System.ComponentModel;

namespace GalriVio.Client.SharingLibrary.UI.MAUI.Blazor.Pages.ScreenSettings;

public partial class ScreenSettingsSharingTab : ComponentBase, IDisposable
{
    [Inject] private IAppTelemetry Telemetry { get; set; } = null!;
    [Inject] private ScreenPreviewTextResolver PreviewText { get; set; } = null!;
    [Inject] private ISettingsService SettingsService { get; set; } = null!;
    [Inject] private IJSRuntime JS { get; set; } = null!;
    [Inject] private SettingsL10n L10n { get; set; } = null!;
    [Inject] private ScreenSettingsSharingDesignViewModel ViewModel { get; set; } = null!;

    /// <summary>
    /// Static, so the device idiom is read once for the process; it is true only on phones.
    /// </summary>
    private static readonly bool _isMobile = Microsoft.Maui.Devices.DeviceInfo.Idiom == Microsoft.Maui.Devices.DeviceIdiom.Phone;

    /// <summary>
    /// Opacity labels are fixed percentages and are not localized, so one static list is shared.
    /// </summary>
    private static readonly IReadOnlyList<OptionPickerComponent.OptionItem> _opacityOpts = new[]
    {
        new OptionPickerComponent.OptionItem("100%", "100"),
        new OptionPickerComponent.OptionItem("50%", "50"),
        new OptionPickerComponent.OptionItem("25%", "25"),
    };

    private bool _showPreviewFs = false;
    private string? _hoverElement = null;

    /// <summary>
    /// Divides the QR pixel width in PreviewQrWidth.
    /// </summary>
    private const double QrAssetCardFraction = 0.6552;

    /// <summary>
    /// A getter, not a field, so the labels come from L10n on each access and follow culture
    /// changes; each read builds a new array.
    /// </summary>
    private IReadOnlyList<OptionPickerComponent.OptionItem> _sizeOpts => new[]
    {
        new OptionPickerComponent.OptionItem(L10n["Large"], "Large"),
        new OptionPickerComponent.OptionItem(L10n["Medium"], "Medium"),
        new OptionPickerComponent.OptionItem(L10n["Small"], "Small"),
    };

    private IReadOnlyList<OptionPickerComponent.OptionItem> _actionShapeOpts => new[]
    {
        new OptionPickerComponent.OptionItem(L10n["Square"], "Square"),
        new OptionPickerComponent.OptionItem(L10n["Pill"], "Pill"),
    };

    private IReadOnlyList<OptionPickerComponent.OptionItem> _sharingShapeOpts => new[]
    {
        new OptionPickerComponent.OptionItem(L10n["Square"], "Square"),
        new OptionPickerComponent.OptionItem(L10n["Pill"], "Pill"),
    };

    /// <summary>
    /// Gallery sizes offer no Small option.
    /// </summary>
    private IReadOnlyList<OptionPickerComponent.OptionItem> _gallerySizeOpts => new[]
    {
        new OptionPickerComponent.OptionItem(L10n["Large"], "Large"),
        new OptionPickerComponent.OptionItem(L10n["Medium"], "Medium"),
    };

    /// <summary>
    /// QR sizes offer only Large and Medium, which matches PreviewQrWidth and PreviewQrDescFont
    /// testing only for "Large".
    /// </summary>
    private IReadOnlyList<OptionPickerComponent.OptionItem> _qrSizeOpts => new[]
    {
        new OptionPickerComponent.OptionItem(L10n["Large"], "Large"),
        new OptionPickerComponent.OptionItem(L10n["Medium"], "Medium"),
    };

    private void OpenPreviewFullscreen()
    {
        _showPreviewFs = true;
        Telemetry.Log("screen_design_preview_fullscreen_opened", ("tab", "sharing"));
    }

    private void ClosePreviewFullscreen()
    {
        _showPreviewFs = false;
        Telemetry.Log("screen_design_preview_fullscreen_closed", ("tab", "sharing"));
    }

    private void SetHover(string? id) => _hoverElement = id;

    private void ClearHover() => _hoverElement = null;

    /// <summary>
    /// Returns an empty string when the element is not hovered, so the style attribute adds
    /// nothing.
    /// </summary>
    private string HoverOutline(string id) =>
        _hoverElement == id ? "outline: 2px dashed rgba(127,86,217,0.6); outline-offset: 3px; border-radius: 4px;" : "";

    /// <summary>
    /// The transition is kept in both branches so the inset shadow animates on hover and on leave.
    /// </summary>
    private string SectionHighlight(string id) =>
        _hoverElement == id ? "box-shadow: inset 3px 0 0 #9E77ED; transition: box-shadow 0.15s;" : "transition: box-shadow 0.15s;";

    private async Task ScrollToSection(string sectionId)
    {
        // Clears the hover before scrolling so the highlight does not stay on the section that was
        // left.
        _hoverElement = null;
        Telemetry.Log("screen_design_preview_hotspot_clicked", ("tab", "sharing"), ("section", sectionId));
        // The optional chaining makes an id with no matching element a no-op instead of a script
        // error.
        await JS.InvokeVoidAsync("eval", $"document.getElementById('{sectionId}')?.scrollIntoView({{behavior:'smooth',block:'center'}})");
    }

    /// <summary>
    /// Any index outside 0–8, negatives included, falls back to "center center".
    /// </summary>
    private string GetObjectPositionFromIndex(int index) => index switch
    {
        0 => "left top",
        1 => "center top",
        2 => "right top",
        3 => "left center",
        4 => "center center",
        5 => "right center",
        6 => "left bottom",
        7 => "center bottom",
        8 => "right bottom",
        _ => "center center"
    };

    private static string GetAlignFromPos(int index)
    {
        if (index < 0) return "flex-start";
        // Maps the column to flex alignment; for example, index 5 gives 5 % 3 = 2, so "flex-end".
        return (index % 3) switch { 0 => "flex-start", 1 => "center", _ => "flex-end" };
    }

    /// <summary>
    /// For example, index 4 (row 1, column 1) gives "top: 50%; left: 50%;" plus translateY(-50%)
    /// translateX(-50%) to centre it. Index 2 gives "top: 3.7%; right: 2.08%;" with no transform.
    /// </summary>
    private string GetElementPositionStyle(int index, string hPad = "2.08%", string vPad = "3.7%")
    {
        if (index < 0) return "display: none;";
        var row = index / 3;
        var col = index % 3;
        string yPos, xPos;
        switch (row) { case 0: yPos = $"top: {vPad};"; break; case 2: yPos = $"bottom: {vPad};"; break; default: yPos = "top: 50%;"; break; }
        switch (col) { case 0: xPos = $"left: {hPad};"; break; case 2: xPos = $"right: {hPad};"; break; default: xPos = "left: 50%;"; break; }
        var transX = new List<string>();
        if (row == 1) transX.Add("translateY(-50%)");
        if (col == 1) transX.Add("translateX(-50%)");
        var transform = transX.Count > 0 ? $" transform: {string.Join(" ", transX)};" : "";
        return $"position: absolute; {yPos} {xPos}{transform}";
    }

    protected override void OnInitialized()
    {
        // Settings are loaded before the handler is attached.
        ViewModel.LoadSettings();
        ((ObservableObject)ViewModel).PropertyChanged += OnViewModelChanged;
        L10n.CultureChanged += OnCultureChanged;
        PreviewText.Changed += OnPreviewTextChanged;
    }

    /// <summary>
    /// InvokeAsync moves the re-render onto the renderer's context, because the event may be raised
    /// from elsewhere.
    /// </summary>
    private async void OnPreviewTextChanged() => await InvokeAsync(StateHasChanged);

    private bool _prevShowPreviewFs = false;

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Tracks the fullscreen flag's previous value across renders; nothing else is done on the
        // transition.
        if (_showPreviewFs && !_prevShowPreviewFs)
        {
            _prevShowPreviewFs = true;
        }
        else if (!_showPreviewFs)
        {
            _prevShowPreviewFs = false;
        }
        // Videos are started only when the background is a video.
        if (ViewModel.IsBackgroundVideo)
            await JS.InvokeVoidAsync("playVideosInSelector", "video[autoplay]");
        // MAUI Blazor / Android WebView can settle the root container
        // dimensions after first paint, which leaves the absolutely positioned
        // .preview-content hints with stale zero rects. Remeasure in the same
        // render-end turn so the settings, fullscreen, and sharing-client
        // previews all receive hints from the final layout.
        await JS.InvokeVoidAsync("AiAssetsUtils.fitPreviewSharing");
    }

    private async void OnViewModelChanged(object? sender, PropertyChangedEventArgs e)
    {
        await InvokeAsync(StateHasChanged);
    }

    private async void OnCultureChanged()
    {
        await InvokeAsync(StateHasChanged);
    }

    private void HandleBgOpacityChange(ChangeEventArgs e)
    {
        // An empty, null or non-numeric value sets the opacity to 20; for example, "abc" gives 20.
        ViewModel.BgOpacity = int.TryParse(e.Value?.ToString(), out var val) ? val : 20;
    }

    /// <summary>
    /// Invariant culture keeps the decimal point as '.', so cultures that use a comma still produce
    /// valid CSS; the scale variable defaults to 1.
    /// </summary>
    private static string CQ(double v) => $"calc({v.ToString(System.Globalization.CultureInfo.InvariantCulture)} * var(--preview-cqw-scale, 1) * 1cqw)";
    private static string CQL(double v) => $"calc({v.ToString(System.Globalization.CultureInfo.InvariantCulture)} * var(--preview-cqw-scale-lg, 1) * 1cqw)";

    private static string GetScaleOriginFromPos(int index)
    {
        if (index < 0) return "center center";
        int row = index / 3, col = index % 3;
        string x = col == 0 ? "left" : col == 1 ? "center" : "right";
        // For example, index 7 (row 2, column 1) gives "center bottom".
        string y = row == 0 ? "top" : row == 1 ? "center" : "bottom";
        return $"{x} {y}";
    }

    // Vertical placement of the Sharing Options column: top/middle/bottom of
    // the selected position, used by the preview.js layout engine to shift
    // siblings away from the expanded card (data-anchor on #previewSharingOptions).
    private static string GetVAnchorFromPos(int index)
    {
        // The row decides the anchor: 0 gives "top", 2 gives "bottom", and row 1 or a negative
        // index gives "center".
        if (index < 0) return "center";
        return (index / 3) switch { 0 => "top", 2 => "bottom", _ => "center" };
    }

    /// <summary>
    /// Pixel values are written with at most two decimals and scaled by --preview-px-cqw, which
    /// defaults to 0.05208.
    /// </summary>
    private static string CQPx(double px) => $"calc({px.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture)} * var(--preview-px-cqw, 0.05208) * 1cqw)";
    /// <summary>
    /// Large gives 200 / 0.6552 ≈ 305.25 and anything else gives 130 / 0.6552 ≈ 198.41, each passed
    /// to CQPx.
    /// </summary>
    private string PreviewQrWidth => CQPx((ViewModel.QrSize == "Large" ? 200 : 130) / QrAssetCardFraction);
    private string PreviewQrDescFont => CQPx(ViewModel.QrSize == "Large" ? 18 : 12);

    public void Dispose()
    {
        // Fire-and-forget; an exception thrown by the call itself is swallowed so the unsubscribes
        // below still run.
        try { _ = JS.InvokeVoidAsync("pauseAllAutoplayVideos"); } catch { }
        ((ObservableObject)ViewModel).PropertyChanged -= OnViewModelChanged;
        L10n.CultureChanged -= OnCultureChanged;
        PreviewText.Changed -= OnPreviewTextChanged;
        // Disposed last, after its PropertyChanged handler has been removed.
        ViewModel.Dispose();
    }
}

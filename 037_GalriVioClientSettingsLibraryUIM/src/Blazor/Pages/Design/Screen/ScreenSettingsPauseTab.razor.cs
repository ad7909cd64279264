/*
 * Backs a Blazor tab that edits pause-screen settings through an injected view model and shows a
 * live preview of them. On initialization it hands the empty-text flag to the view model, loads
 * settings, and subscribes to view-model and culture changes so that either one re-renders the
 * component. Preview text falls back to localized placeholders only when EmptyTextUsesDefault is
 * set. Helpers build CSS for placing preview elements on a 3x3 grid, draw hover outlines, and
 * scroll to a settings section through JavaScript. Dispose removes the subscriptions and disposes
 * the view model.
 */
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.CommonStyleSetLibrary.UI.MAUI.Helpers;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels.Design.Screen;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.ComponentModel;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Pages.Design.Screen;

public partial class ScreenSettingsPauseTab : ComponentBase, IDisposable
{
    private static readonly IReadOnlyList<OptionPickerComponent.OptionItem> _opacityOpts =
    [
        new("100%","100"), new("50%","50"), new("25%","25"),
    ];

    [Inject] private IAppTelemetry Telemetry { get; set; } = null!;
    [Inject] private ISettingsService SettingsService { get; set; } = null!;
    [Inject] private IJSRuntime JS { get; set; } = null!;
    [Inject] private SettingsL10n L10n { get; set; } = null!;
    [Inject] private ScreenSettingsPauseViewModel ViewModel { get; set; } = null!;

    [Parameter] public string DefaultTitleKey { get; set; } = "PauseTitlePlaceholder";
    [Parameter] public string DefaultTextKey { get; set; } = "PauseTextPlaceholder";
    [Parameter] public bool EmptyTextUsesDefault { get; set; }
    [Parameter] public string? TextResource { get; set; }

    /// <summary>
    /// When EmptyTextUsesDefault is false, the fixed placeholder keys are used, and DefaultTitleKey
    /// and TextResource are ignored.
    /// </summary>
    private string TitlePlaceholder => !EmptyTextUsesDefault ? L10n["PauseTitlePlaceholder"] : L10n.Text(DefaultTitleKey, TextResource);
    private string TextPlaceholder => !EmptyTextUsesDefault ? L10n["PauseTextPlaceholder"] : L10n.Text(DefaultTextKey, TextResource);

    /// <summary>
    /// A whitespace-only title counts as empty. Without the flag, a null title renders as an empty
    /// string instead of the placeholder.
    /// </summary>
    private string PreviewTitle => EmptyTextUsesDefault && string.IsNullOrWhiteSpace(ViewModel.PauseTitleText)
        ? TitlePlaceholder
        : ViewModel.PauseTitleText ?? "";

    private string PreviewBody => EmptyTextUsesDefault && string.IsNullOrWhiteSpace(ViewModel.PauseBodyText)
        ? TextPlaceholder
        : ViewModel.PauseBodyText ?? "";

    // ── Preview fullscreen state ──
    private bool _showPreviewFs;
    private bool _prevShowPreviewFs;

    private void OpenPreviewFullscreen()
    {
        _showPreviewFs = true;
        Telemetry.Log("screen_design_preview_fullscreen_opened", ("tab", "pause"));
    }
    private void ClosePreviewFullscreen()
    {
        _showPreviewFs = false;
        Telemetry.Log("screen_design_preview_fullscreen_closed", ("tab", "pause"));
    }

    /// <summary>
    /// Formats with the invariant culture so the CSS always gets a dot as the decimal separator.
    /// For example, 2.5 becomes "calc(2.5 * var(--preview-cqw-scale, 1) * 1cqw)", and the scale is
    /// 1 when the variable is unset.
    /// </summary>
    private static string CQ(double v) =>
        $"calc({v.ToString(System.Globalization.CultureInfo.InvariantCulture)} * var(--preview-cqw-scale, 1) * 1cqw)";

    /// <summary>
    /// Maps index 0–8 row-major onto a 3x3 grid. For example, index 5 gives row 1 and col 2, which
    /// yields "top: 50%; right: 2.08%; transform: translateY(-50%)". A negative index hides the
    /// element. Index 9 or above takes the default arms, which use top 50% but add no translate.
    /// </summary>
    private string GetElementPositionStyle(int index)
    {
        if (index < 0) return "display: none;";
        int row = index / 3;
        int col = index % 3;

        string vertical = row switch {
            0 => "top: 3.7%;",
            1 => "top: 50%;",
            2 => "bottom: 3.7%;",
            _ => "top: 50%;"
        };
        string horizontal = col switch {
            0 => "left: 2.08%;",
            1 => "left: 50%;",
            2 => "right: 2.08%;",
            _ => "left: 2.08%;"
        };

        var transforms = new List<string>();
        // The translate centers the element on the 50% anchor instead of starting its edge there.
        if (row == 1) transforms.Add("translateY(-50%)");
        if (col == 1) transforms.Add("translateX(-50%)");
        string transformStyle = transforms.Count > 0 ? $" transform: {string.Join(" ", transforms)};" : "";

        return $"position: absolute; {vertical} {horizontal}{transformStyle}";
    }

    /// <summary>
    /// Rebuilt on every access, so the labels follow the current culture after a CultureChanged
    /// re-render.
    /// </summary>
    private IReadOnlyList<OptionPickerComponent.OptionItem> _sizeOpts => new[] {
        new OptionPickerComponent.OptionItem(L10n["Large"], "Large"),
        new OptionPickerComponent.OptionItem(L10n["Medium"], "Medium"),
        new OptionPickerComponent.OptionItem(L10n["Small"], "Small"),
    };

    private IReadOnlyList<OptionPickerComponent.OptionItem> _alignOpts => new[] {
        new OptionPickerComponent.OptionItem(L10n["AlignLeft"], "Left"),
        new OptionPickerComponent.OptionItem(L10n["AlignCenter"], "Center"),
        new OptionPickerComponent.OptionItem(L10n["AlignRight"], "Right"),
    };

    protected override void OnInitialized()
    {
        // Set before LoadSettings so that loading can see the flag.
        ViewModel.EmptyTextUsesDefault = EmptyTextUsesDefault;
        ViewModel.LoadSettings();
        ViewModel.PropertyChanged += OnViewModelChanged;
        L10n.CultureChanged += OnCultureChanged;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Records whether fullscreen preview was open at the last render, and resets the flag once
        // it closes.
        if (_showPreviewFs && !_prevShowPreviewFs) _prevShowPreviewFs = true;
        else if (!_showPreviewFs) _prevShowPreviewFs = false;

        // Runs after every render while the background is a video, so autoplay videos in the
        // preview are started again.
        if (ViewModel.IsBackgroundVideo)
            await JS.InvokeVoidAsync("playVideosInSelector", "video[autoplay]");
    }

    /// <summary>
    /// InvokeAsync moves the re-render onto the component's dispatcher, because these events may be
    /// raised from other threads.
    /// </summary>
    private async void OnViewModelChanged(object? sender, PropertyChangedEventArgs e) => await InvokeAsync(StateHasChanged);
    private async void OnCultureChanged() => await InvokeAsync(StateHasChanged);

    private void OnBodyTextChanged(string value) => ViewModel.PauseBodyText = value;

    /// <summary>
    /// A null or non-numeric value sets the opacity to 20.
    /// </summary>
    private void HandleBgOpacityChange(ChangeEventArgs e) =>
        ViewModel.BgOpacity = int.TryParse(e.Value?.ToString(), out int v) ? v : 20;

    // ── Interactive preview hover/scroll ──
    private string? _hoverElement;

    private async Task ScrollToSection(string sectionId)
    {
        // Clears the hover before scrolling so the dashed outline does not stay on the clicked
        // hotspot.
        _hoverElement = null;
        Telemetry.Log("screen_design_preview_hotspot_clicked", ("tab", "pause"), ("section", sectionId));
        // JSON serialization turns the id into a quoted, escaped JavaScript string literal. The
        // optional chaining makes a missing element a no-op.
        await JS.InvokeVoidAsync("eval", $"document.getElementById({System.Text.Json.JsonSerializer.Serialize(sectionId)})?.scrollIntoView({{behavior:'smooth',block:'center'}})");
    }

    private void SetHover(string id) => _hoverElement = id;
    private void ClearHover() => _hoverElement = null;
    private string HoverOutline(string id) => _hoverElement == id ? "outline: 2px dashed rgba(127,86,217,0.6); outline-offset: 3px; border-radius: 4px;" : "";

    public void Dispose()
    {
        // The call is not awaited, so only exceptions thrown synchronously reach this catch.
        try { JS.InvokeVoidAsync("pauseAllAutoplayVideos"); } catch { /* page already gone */ }
        ViewModel.PropertyChanged -= OnViewModelChanged;
        L10n.CultureChanged -= OnCultureChanged;
        // The component disposes the view model itself, after unsubscribing from its events.
        ViewModel.Dispose();
    }
}

/*
 * Renders the screen design settings tab as a live preview of the start screen, followed by
 * sections for colors, logo, background, dashboard icon, optional no-internet badge, registered
 * custom backgrounds and background opacity. It builds its render tree by hand rather than from
 * markup. Each section gets its own region, so the sequence numbers inside one helper never clash
 * with those of another. The view model holds the settings. Its PropertyChanged event, plus
 * culture and preview-text change events, make the component recompute cached CSS strings and
 * re-render. Dispose detaches those handlers and disposes the view model.
 */
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.CommonStyleSetLibrary.UI.MAUI.Helpers;
using GalriVio.Client.SettingsLibrary.Helpers;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Pages.Design.Screen;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels.Design.Screen;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Models;
using GalriVio.UserDataLibrary.Core.Models.SettingsEntry;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.ComponentModel;
using System.Globalization;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Pages.Design.Screen;

public class ScreenSettingsMainTab : ComponentBase, IDisposable
{
    [Inject] ScreenSettingsMainViewModel ViewModel { get; set; } = default!;
    [Inject] SettingsL10n L10n { get; set; } = default!;
    [Inject] IJSRuntime JS { get; set; } = default!;
    [Inject] ScreenPreviewTextResolver PreviewText { get; set; } = default!;
    [Inject] IAppTelemetry Telemetry { get; set; } = default!;
    [Inject] IEnumerable<NoInternetBadgeRegistration> NoInternetBadgeRegistrations { get; set; } = default!;
    [Inject] IEnumerable<ScreenBackgroundInfo> BackgroundRegistrations { get; set; } = default!;

    /// <summary>Registered custom backgrounds, one per setting key, ordered.</summary>
    IReadOnlyList<ScreenBackgroundInfo> _customBackgrounds = System.Array.Empty<ScreenBackgroundInfo>();

    string _containerStyle = "";
    string _primaryStyle = "color: #B692F6;";
    string _secondaryStyle = "color: #F9A8D4;";
    string _countdownStyle = "color: #F472B6; border-color: #F472B6;";
    string _btnBorderColor = "#9E77ED";
    string _btnBgCss = "#9E77ED";
    string _btnTextStyle = "color: #FFFFFF;";

    protected override void OnInitialized()
    {
        // Drops registrations whose SettingKey is null or empty and keeps only the first
        // registration seen for each key, then sorts by Order. For example, two registrations with
        // key "A" at orders 5 and 2 leave only the one enumerated first. Unique keys matter
        // because each key later becomes the @key of its file picker.
        _customBackgrounds = BackgroundRegistrations
            .Where(b => !string.IsNullOrEmpty(b.SettingKey))
            .GroupBy(b => b.SettingKey)
            .Select(g => g.First())
            .OrderBy(b => b.Order)
            .ToList();

        // Settings load before the handler is attached, so any notifications raised while loading
        // do not reach OnViewModelChanged. SyncPreviewFields then reads the loaded values once.
        ViewModel.LoadSettings();
        ViewModel.PropertyChanged += OnViewModelChanged;
        L10n.CultureChanged += OnCultureChanged;
        PreviewText.Changed += OnPreviewTextChanged;
        SyncPreviewFields();
    }

    /// <summary>
    /// The event may be raised outside the renderer's dispatcher, so the re-render is marshalled
    /// through InvokeAsync.
    /// </summary>
    async void OnPreviewTextChanged() =>
        await InvokeAsync(StateHasChanged);

    int _previewKey;
    /// <summary>
    /// Tracks whether fullscreen was on at the previous render. It is set on the off-to-on
    /// transition and cleared whenever fullscreen is off.
    /// </summary>
    bool _prevShowFullscreen;

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (ViewModel.ShowFullscreen && !_prevShowFullscreen)
        {
            _prevShowFullscreen = true;
        }
        else if (!ViewModel.ShowFullscreen)
        {
            _prevShowFullscreen = false;
        }

        // Runs after every render while the background is a video, including renders where the
        // preview card was rebuilt under a new key. It asks the page's script to play every video
        // element carrying the autoplay attribute.
        if (ViewModel.IsBackgroundVideo)
        {
            await JS.InvokeVoidAsync("playVideosInSelector", "video[autoplay]");
        }
    }

    // ---- live preview styling
    string BuildTextStyle(ColorRowModel row, string fallback)
    {
        // A solid fill becomes a plain color. A gradient is painted as the text's background and
        // clipped to the glyphs, with the fill made transparent. Each missing color falls back to
        // the given value. With Color1 null and a fallback of "#B692F6", a solid entry yields
        // "color: #B692F6;". A linear entry at Angle 135 yields "linear-gradient(135deg, c1, c2)".
        var entry = row.Entry;
        if (entry.FillType == ColorFillType.Solid)
            return $"color: {entry.Color1 ?? fallback};";

        string grad = entry.GradientType == ColorGradientType.Radial
            ? $"radial-gradient(circle, {entry.Color1 ?? fallback}, {entry.Color2 ?? fallback})"
            : $"linear-gradient({row.Angle}deg, {entry.Color1 ?? fallback}, {entry.Color2 ?? fallback})";

        return $"background: {grad}; -webkit-background-clip: text; -webkit-text-fill-color: transparent;";
    }

    /// <summary>
    /// Caches the inline styles that the preview reads on every render. The method indexes
    /// ColorRows 1 through 5, so the view model must expose at least six rows. The container style
    /// is taken from the view model as is.
    /// </summary>
    void SyncPreviewFields()
    {
        _containerStyle = ViewModel.PreviewContainerStyle;
        _primaryStyle = BuildTextStyle(ViewModel.ColorRows[1], "#B692F6");
        _secondaryStyle = BuildTextStyle(ViewModel.ColorRows[2], "#F9A8D4");

        // The countdown's border can only take one color, so it uses Color1 of the accent row, or
        // its fallback, even when the text itself is a gradient.
        var accent = ViewModel.ColorRows[5].Entry;
        string accentColor = accent.Color1 ?? "#F472B6";
        string accentStyle = BuildTextStyle(ViewModel.ColorRows[5], "#F472B6");
        _countdownStyle = $"{accentStyle} border-color: {accentColor};";

        // The session button background uses the same fill rules as BuildTextStyle, but as a plain
        // background value. A gradient's second color falls back to "#6941C6" rather than to the
        // first color's fallback. The border always uses Color1 alone.
        var btnRow = ViewModel.ColorRows[3];
        _btnBorderColor = btnRow.Entry.Color1 ?? "#9E77ED";
        _btnBgCss = btnRow.Entry.FillType == ColorFillType.Solid
            ? (btnRow.Entry.Color1 ?? "#9E77ED")
            : (btnRow.Entry.GradientType == ColorGradientType.Radial
                ? $"radial-gradient(circle, {btnRow.Entry.Color1 ?? "#9E77ED"}, {btnRow.Entry.Color2 ?? "#6941C6"})"
                : $"linear-gradient({btnRow.Angle}deg, {btnRow.Entry.Color1 ?? "#9E77ED"}, {btnRow.Entry.Color2 ?? "#6941C6"})");

        _btnTextStyle = BuildTextStyle(ViewModel.ColorRows[4], "#FFFFFF");
    }

    async void OnViewModelChanged(object? sender, PropertyChangedEventArgs e)
    {
        SyncPreviewFields();

        // Bump preview key only when background media changes (forces video element recreation).
        if (e.PropertyName is nameof(ScreenSettingsMainViewModel.HasBackground)
            or nameof(ScreenSettingsMainViewModel.BackgroundMediaSrc)
            or nameof(ScreenSettingsMainViewModel.IsBackgroundVideo))
        {
            _previewKey++;
        }

        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// The padding percentages are handed to the shared layout helper, so the logo and dashboard
    /// icon sit at the same inset in the inline preview and in fullscreen.
    /// </summary>
    string GetElementPositionStyle(int index) =>
        ScreenLayoutHelper.GetElementPositionStyle(index, padH: "2.08%", padV: "3.7%");

    async void OnCultureChanged() => await InvokeAsync(StateHasChanged);

    void HandleOpacityChange(ChangeEventArgs e)
    {
        // Input that is not an integer sets the opacity to 20. For example, "65" gives 65, while
        // an empty or null value gives 20.
        bool v = int.TryParse(e.Value?.ToString(), out int result);
        ViewModel.BackgroundOpacity = v ? result : 20;

        // Fire telemetry event about the opacity change.
        Telemetry.Log(
            "screen_design_background_opacity_changed",
            ("background_opacity", ViewModel.BackgroundOpacity),
            ("is_background_video", ViewModel.IsBackgroundVideo)
        );
    }

    /// <summary>
    /// Used after a color edit from the picker. It bumps the key unconditionally, so the whole
    /// preview card is rebuilt, and it renders synchronously because it runs inside one of this
    /// component's event callbacks.
    /// </summary>
    void RefreshPreview()
    {
        SyncPreviewFields();
        _previewKey++;
        StateHasChanged();
    }

    // ---- Dashboard icon opacity options ----

    static readonly IReadOnlyList<OptionPickerComponent.OptionItem> _opacityOpts = new[]
    {
        new OptionPickerComponent.OptionItem("100%", "100"),
        new OptionPickerComponent.OptionItem("50%", "50"),
        new OptionPickerComponent.OptionItem("25%", "25"),
        new OptionPickerComponent.OptionItem("0%", "0"),
    };

    // ---- markup

    const string CameraIconSvg = "<svg width=\"14\" height=\"14\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><path d=\"M23 19a2 2 0 01-2 2H3a2 2 0 01-2-2V8a2 2 0 012-2h4l2-3h6l2 3h4a2 2 0 012 2z\"></path><circle cx=\"12\" cy=\"13\" r=\"4\"></circle></svg>";
    const string GalleryIconSvg = "<svg width=\"14\" height=\"14\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><rect x=\"3\" y=\"3\" width=\"18\" height=\"18\" rx=\"2\" ry=\"2\"></rect><circle cx=\"8.5\" cy=\"8.5\" r=\"1.5\"></circle><polyline points=\"21 15 16 10 5 21\"></polyline></svg>";
    const string AddIconSvg = "<svg width=\"14\" height=\"14\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><rect x=\"3\" y=\"3\" width=\"18\" height=\"18\" rx=\"2\"></rect><line x1=\"12\" y1=\"8\" x2=\"12\" y2=\"16\"></line><line x1=\"8\" y1=\"12\" x2=\"16\" y2=\"12\"></line></svg>";
    const string LockIconSvg = "<svg viewBox=\"0 0 24 24\" width=\"50%\" height=\"50%\" fill=\"none\" stroke=\"rgba(255,255,255,0.9)\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><rect x=\"3\" y=\"11\" width=\"18\" height=\"11\" rx=\"2\" ry=\"2\"></rect><path d=\"M7 11V7a5 5 0 0110 0v4\"></path></svg>";
    const string ResetIconSvg = "<svg width=\"13\" height=\"13\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><polyline points=\"1 4 1 10 7 10\"></polyline><path d=\"M3.51 15a9 9 0 1 0 2.13-9.36L1 10\"></path></svg> ";
    const string FullscreenIconSvg = "<svg width=\"13\" height=\"13\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><polyline points=\"15 3 21 3 21 9\"></polyline><polyline points=\"9 21 3 21 3 15\"></polyline><line x1=\"21\" y1=\"3\" x2=\"14\" y2=\"10\"></line><line x1=\"3\" y1=\"21\" x2=\"10\" y2=\"14\"></line></svg> ";
    const string CloseIconSvg = "<svg width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\"><line x1=\"18\" y1=\"6\" x2=\"6\" y2=\"18\"></line><line x1=\"6\" y1=\"6\" x2=\"18\" y2=\"18\"></line></svg>";
    const string CustomThemeIconSvg = "<svg width=\"16\" height=\"16\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"var(--neutral-400)\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><path d=\"M12 20h9\"></path><path d=\"M16.5 3.5a2.121 2.121 0 013 3L7 19l-4 1 1-4L16.5 3.5z\"></path></svg>";

    /// <summary>
    /// The footer of the preview renders one session button per entry, in this order.
    /// </summary>
    static readonly string[] _sessionButtonIcons = { CameraIconSvg, GalleryIconSvg, AddIconSvg };

    /// <summary>
    /// Each preset pairs the key passed to SelectTheme with a localization key for its name and
    /// with ready-made markup. Five presets carry six swatches each; the custom entry shows an icon
    /// instead. A card is marked selected when its key equals the view model's SelectedTheme.
    /// </summary>
    static readonly (string Key, string NameKey, string ColorsMarkup)[] _themePresets =
    {
        ("purple-dream", "ThemePurpleDream", Swatches("radial-gradient(circle,#3E1C96,#0C0A1D)", "#B692F6", "#F9A8D4", "linear-gradient(135deg,#9E77ED,#6941C6)", "#FFFFFF", "#F472B6")),
        ("ocean-breeze", "ThemeOceanBreeze", Swatches("radial-gradient(circle,#0D3B66,#061220)", "#7DD3FC", "#67E8F9", "linear-gradient(135deg,#38BDF8,#0284C7)", "#FFFFFF", "#38BDF8")),
        ("sunset-glow", "ThemeSunsetGlow", Swatches("radial-gradient(circle,#3D1520,#1A0808)", "#FCA5A5", "#FDE68A", "linear-gradient(135deg,#FB923C,#DC2626)", "#FFFFFF", "linear-gradient(90deg,#F87171,#FBBF24)")),
        ("dark-mode", "ThemeDarkMode", Swatches("radial-gradient(circle,#1E1E1E,#0A0A0A)", "#F5F5F5", "#A3A3A3", "#F5F5F5", "#0A0A0A", "#E5E5E5")),
        ("minimal-light", "ThemeMinimalLight", Swatches("radial-gradient(circle,#FFFFFF,#F2F4F7)", "#1D2939", "#667085", "linear-gradient(135deg,#475467,#1D2939)", "#FFFFFF", "#344054")),
        ("custom", "Custom", CustomThemeIconSvg),
    };

    /// <summary>
    /// Emits one span per background value, joined by newlines. Two arguments yield two swatch
    /// spans. The values are inserted into the style attribute verbatim.
    /// </summary>
    static string Swatches(params string[] backgrounds) =>
        string.Join("\n", backgrounds.Select(bg => $"<span class=\"tpc\" style=\"background:{bg}\"></span>"));

    /// <summary>
    /// Sections appear on the page in this order. Each region has a fixed sequence number, so a
    /// conditional section that is absent does not shift the numbering of the ones after it during
    /// diffing. The fullscreen overlay comes last and exists only while ShowFullscreen is set.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        AddRegion(builder, 0, RenderPreviewSection);
        AddRegion(builder, 1, RenderColorsSection);
        AddRegion(builder, 2, b => RenderFilePickerSection(b, "DefaultLogo", "DefaultLogoDesc", "UIDefaultLogo", "Logo", "UploadLogoDesc", "Image", false, "img/defaultlogo.png"));
        AddRegion(builder, 3, b => RenderFilePickerSection(b, "DefaultBackground", "DefaultBackgroundDesc", "UIDefaultBackground", "Background", "UploadBgDesc", "Image,Video", true, BoothBackgroundDefaults.Sample));
        AddRegion(builder, 4, RenderDashboardIconSection);

        if (NoInternetBadgeRegistrations.Any())
            AddRegion(builder, 5, RenderNoInternetBadgeSection);

        if (_customBackgrounds.Count > 0)
            AddRegion(builder, 6, RenderCustomBackgroundsSection);

        AddRegion(builder, 7, RenderOpacitySection);

        if (ViewModel.ShowFullscreen)
            AddRegion(builder, 8, RenderFullscreenOverlay);
    }

    /// <summary>
    /// A region starts a fresh sequence-number scope, which lets every render helper begin its
    /// numbering at 0 without colliding with its siblings.
    /// </summary>
    static void AddRegion(RenderTreeBuilder builder, int sequence, Action<RenderTreeBuilder> render)
    {
        builder.OpenRegion(sequence);
        render(builder);
        builder.CloseRegion();
    }

    /// <summary>Opens a settings section with its label and leaves its cards container open.</summary>
    void OpenSection(RenderTreeBuilder b, string cssClass, string titleKey, string descKey)
    {
        // Leaves two elements open: the outer section div and the settings-cards div. Every caller
        // must end with CloseSection. Sequence numbers 0 to 11 are used here, which is why callers
        // number their own content from 20.
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", cssClass);
        b.OpenElement(2, "div");
        b.AddAttribute(3, "class", "settings-label");
        b.OpenElement(4, "div");
        b.AddAttribute(5, "class", "settings-label-title");
        b.AddContent(6, L10n[titleKey]);
        b.CloseElement();
        b.OpenElement(7, "div");
        b.AddAttribute(8, "class", "settings-label-desc");
        b.AddContent(9, L10n[descKey]);
        b.CloseElement();
        b.CloseElement();
        b.OpenElement(10, "div");
        b.AddAttribute(11, "class", "settings-cards");
    }

    static void CloseSection(RenderTreeBuilder b)
    {
        // Closes the cards container and then the outer section, matching the two elements
        // OpenSection leaves open.
        b.CloseElement();
        b.CloseElement();
    }

    void RenderPreviewSection(RenderTreeBuilder b)
    {
        OpenSection(b, "settings-section preview-sticky", "ScreenPreview", "ScreenPreviewDesc");
        b.OpenElement(20, "div");
        b.AddAttribute(21, "class", "preview-card-group");
        // The inline card is rendered inside its own region, so its numbering restarting at 0
        // stays separate from the surrounding section.
        AddRegion(b, 22, card => RenderPreviewCard(card, fullscreen: false));
        b.OpenElement(23, "div");
        b.AddAttribute(24, "class", "preview-actions");
        b.OpenElement(25, "span");
        b.AddAttribute(26, "class", "preview-reset-link");
        // The reset link only opens the view model's confirmation flow. Nothing is reset from here
        // directly.
        b.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await ViewModel.OpenResetModalAsync()));
        b.AddMarkupContent(28, ResetIconSvg);
        b.AddContent(29, L10n["ResetToDefaults"]);
        b.CloseElement();
        b.AddMarkupContent(30, " ");
        b.OpenElement(31, "button");
        b.AddAttribute(32, "class", "preview-fullscreen-btn");
        b.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ViewModel.OpenFullscreen));
        b.AddMarkupContent(34, FullscreenIconSvg);
        b.AddContent(35, L10n["FullScreen"]);
        b.CloseElement();
        b.CloseElement();
        b.CloseElement();
        CloseSection(b);
    }

    void RenderPreviewCard(RenderTreeBuilder b, bool fullscreen)
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "screen-preview-card");
        // In fullscreen the card stops click propagation, so clicking the preview itself does not
        // reach the overlay's click handler, which closes fullscreen.
        if (fullscreen)
            b.AddEventStopPropagationAttribute(2, "onclick", true);
        // Keys the card root on _previewKey. When the key changes, Blazor throws away the old
        // element tree, including any video element, and creates a new one.
        b.SetKey(_previewKey);

        b.OpenElement(3, "div");
        b.AddAttribute(4, "class", "sp-bg");
        // Fullscreen width is the smallest of 85vw, 1200px and 85vh times the screen ratio, which
        // defaults to 1.78 with an aspect ratio of 16/9. The inline card instead declares an
        // inline-size container, so the cqw units used further down scale with the card's width.
        b.AddAttribute(5, "style", fullscreen
            ? "width: min(85vw, 1200px, calc(85vh * var(--screen-ratio-num, 1.78))); aspect-ratio: var(--screen-ratio, 16/9); " + _containerStyle + " position: relative; overflow: hidden;"
            : _containerStyle + " position: relative; overflow: hidden; container-type: inline-size;");

        if (ViewModel.HasBackground)
        {
            // Converts the 0–100 setting to a CSS fraction: 20 becomes "0.2", 35 becomes "0.35"
            // and 100 becomes "1". The invariant culture keeps the decimal separator a dot in
            // cultures that write a comma.
            string opacity = (ViewModel.BackgroundOpacity / 100d).ToString("0.##", CultureInfo.InvariantCulture);
            if (ViewModel.IsBackgroundVideo)
            {
                b.OpenElement(6, "div");
                b.AddAttribute(7, "style", $"position: absolute; inset: 0; opacity: {opacity}; pointer-events: none;");
                // The video is muted and marked playsinline alongside autoplay and loop. The
                // wrapper div carries the opacity and ignores pointer events, so the media never
                // intercepts clicks.
                b.OpenElement(8, "video");
                b.AddAttribute(9, "src", ViewModel.BackgroundMediaSrc);
                b.AddAttribute(10, "autoplay");
                b.AddAttribute(11, "muted");
                b.AddAttribute(12, "loop");
                b.AddAttribute(13, "playsinline");
                b.AddAttribute(14, "style", "width: 100%; height: 100%; object-fit: cover;");
                b.CloseElement();
                b.CloseElement();
            }
            else
            {
                b.OpenElement(15, "img");
                b.AddAttribute(16, "src", ViewModel.BackgroundMediaSrc);
                b.AddAttribute(17, "style", $"position: absolute; inset: 0; width: 100%; height: 100%; object-fit: cover; opacity: {opacity}; pointer-events: none;");
                b.CloseElement();
            }
        }

        // The body sits above the absolutely positioned background media through position relative
        // and z-index 1.
        b.OpenElement(18, "div");
        b.AddAttribute(19, "class", "sp-body");
        b.AddAttribute(20, "style", "position: relative; z-index: 1;");
        b.OpenElement(21, "span");
        b.AddAttribute(22, "class", "sp-countdown");
        b.AddAttribute(23, "style", _countdownStyle);
        // The countdown always shows the literal "3"; only its styling follows the settings.
        b.AddContent(24, "3");
        b.CloseElement();
        b.OpenElement(25, "div");
        b.AddAttribute(26, "class", "sp-text-primary");
        b.AddAttribute(27, "style", _primaryStyle);
        b.AddContent(28, PreviewText.Get("TouchToStartText"));
        b.CloseElement();
        b.OpenElement(29, "div");
        b.AddAttribute(30, "class", "sp-text-secondary");
        b.AddAttribute(31, "style", _secondaryStyle);
        b.AddContent(32, PreviewText.Get("YourPhotoExperience"));
        b.CloseElement();
        b.OpenElement(33, "div");
        b.AddAttribute(34, "class", "sp-footer");
        b.AddAttribute(35, "style", "position: relative; z-index: 1; margin-top: " + (fullscreen ? "12px" : "2.789cqw") + ";");
        string sessionBtnStyle = "background: " + _btnBgCss + "; border-color: " + _btnBorderColor + "; " + _btnTextStyle;
        // A space of markup goes only between buttons, never before the first one. All three
        // buttons share one precomputed style string.
        for (int i = 0; i < _sessionButtonIcons.Length; i++)
        {
            if (i > 0)
                b.AddMarkupContent(36, " ");
            b.OpenElement(37, "button");
            b.AddAttribute(38, "class", "sp-session-btn");
            b.AddAttribute(39, "style", sessionBtnStyle);
            b.AddMarkupContent(40, _sessionButtonIcons[i]);
            b.CloseElement();
        }
        b.CloseElement();
        b.CloseElement();

        // When the logo is enabled but none is set, the bundled default image is shown. Its height
        // is fixed in fullscreen and proportional to the card width inline.
        if (ViewModel.LogoEnabled)
        {
            b.OpenElement(41, "div");
            b.AddAttribute(42, "style", GetElementPositionStyle(1) + " z-index: 1;");
            b.OpenElement(43, "img");
            b.AddAttribute(44, "src", ViewModel.HasLogo ? ViewModel.LogoMediaSrc : "img/defaultlogo.png");
            b.AddAttribute(45, "style", $"height:{(fullscreen ? "40px" : "6.974cqw")};width:auto;max-width:40cqw;object-fit:contain;");
            b.CloseElement();
            b.CloseElement();
        }

        // A negative ActiveIndex or an opacity of "0" hides the icon. "50" maps to 0.5 and "25" to
        // 0.25. Any other value, "100" included, renders at full opacity.
        if (ViewModel.DashIconPos.ActiveIndex >= 0 && ViewModel.DashOpacity != "0")
        {
            string dashOpacity = ViewModel.DashOpacity == "50" ? "0.5" : ViewModel.DashOpacity == "25" ? "0.25" : "1";
            string size = fullscreen ? "40px" : "6.974cqw";
            string border = fullscreen ? "1.5px" : "1px";
            b.OpenElement(46, "div");
            b.AddAttribute(47, "style", GetElementPositionStyle(ViewModel.DashIconPos.ActiveIndex) + " opacity: " + dashOpacity + ";");
            b.AddMarkupContent(48, $"<div style=\"width:{size};height:{size};border-radius:50%;background:rgba(255,255,255,0.18);border:{border} solid rgba(255,255,255,0.45);display:flex;align-items:center;justify-content:center;box-sizing:border-box;\">{LockIconSvg}</div>");
            b.CloseElement();
        }

        // These two closes end the sp-bg element and then the card root. The logo and icon above
        // are therefore children of sp-bg, not of the body.
        b.CloseElement();
        b.CloseElement();
    }

    void RenderColorsSection(RenderTreeBuilder b)
    {
        OpenSection(b, "settings-section", "UIColors", "UIColorsDesc");

        b.OpenElement(20, "div");
        b.AddAttribute(21, "class", "theme-presets");
        // Each click handler captures the preset of its own iteration, because a foreach variable
        // is fresh in every pass.
        foreach (var preset in _themePresets)
        {
            b.OpenElement(22, "div");
            b.AddAttribute(23, "class", "theme-preset-card " + (ViewModel.SelectedTheme == preset.Key ? "selected" : ""));
            b.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewModel.SelectTheme(preset.Key)));
            b.AddMarkupContent(25, "<div class=\"theme-preset-colors\">" + preset.ColorsMarkup + "</div>");
            b.OpenElement(26, "div");
            b.AddAttribute(27, "class", "theme-preset-name");
            b.AddContent(28, L10n[preset.NameKey]);
            b.CloseElement();
            b.CloseElement();
        }
        b.CloseElement();

        b.OpenElement(30, "div");
        b.AddAttribute(31, "class", "color-row-list");
        for (int i = 0; i < ViewModel.ColorRows.Length; i++)
        {
            // The loop variable is copied so that each row's lambdas capture their own index.
            // Capturing i directly would leave every handler seeing the final value,
            // ColorRows.Length.
            int index = i;
            ColorRowModel row = ViewModel.ColorRows[index];
            b.OpenElement(32, "div");
            b.AddAttribute(33, "class", "color-row");
            b.OpenElement(34, "div");
            b.AddAttribute(35, "class", "color-row-label");
            b.AddContent(36, L10n[row.LabelKey]);
            b.CloseElement();
            b.OpenElement(37, "div");
            b.AddAttribute(38, "class", "color-row-controls");
            b.OpenElement(39, "span");
            b.AddAttribute(40, "class", "color-value-label");
            b.AddContent(41, ColorSettingExtensions.ToValueLabel(row.Entry, "#7F56D9"));
            b.CloseElement();
            b.OpenElement(42, "div");
            b.AddAttribute(43, "class", "color-result-swatch " + (ViewModel.OpenPopoverIndex == index ? "open" : ""));
            b.AddAttribute(44, "style", "background: " + ColorSettingExtensions.ToCssBackground(row.Entry, null, "#7F56D9") + ";");
            b.AddAttribute(45, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewModel.TogglePopover(index)));
            b.CloseElement();
            b.CloseElement();
            // Only the row whose index equals OpenPopoverIndex renders a picker, so at most one
            // picker is open at a time.
            if (ViewModel.OpenPopoverIndex == index)
            {
                b.OpenComponent<ColorSettingPicker>(46);
                b.AddComponentParameter(47, "Entry", row.Entry);
                // The callback ignores the entry it receives. It asks the view model to save the
                // row at this index and then rebuilds the preview.
                b.AddComponentParameter(48, "EntryChanged", EventCallback.Factory.Create<ColorSettingEntry>(this, _ =>
                {
                    ViewModel.SaveColorRow(index);
                    RefreshPreview();
                }));
                b.AddComponentParameter(49, "OnDismiss", EventCallback.Factory.Create(this, ViewModel.ClosePopover));
                b.CloseComponent();
            }
            b.CloseElement();
        }
        b.CloseElement();

        CloseSection(b);
    }

    void RenderFilePickerSection(RenderTreeBuilder b, string titleKey, string descKey, string settingKey,
        string pickerTitleKey, string pickerDescKey, string allowedFileTypes, bool defaultOn, string defaultImageSrc)
    {
        OpenSection(b, "settings-section", titleKey, descKey);
        // Keys are localized here; AddFilePicker receives display text. The logo section allows
        // images only and defaults off, while the background section allows images and video and
        // defaults on.
        AddFilePicker(b, settingKey, L10n[pickerTitleKey], L10n[pickerDescKey], allowedFileTypes, defaultOn, defaultImageSrc);
        CloseSection(b);
    }

    static void AddFilePicker(RenderTreeBuilder b, string settingKey, string title, string description,
        string allowedFileTypes, bool defaultOn, string defaultImageSrc,
        string? fallbackSettingKey = null, object? key = null)
    {
        b.OpenComponent<FilePickerSettingComponent>(20);
        b.AddComponentParameter(21, "SettingKey", settingKey);
        b.AddComponentParameter(22, "Title", title);
        b.AddComponentParameter(23, "Description", description);
        b.AddComponentParameter(24, "AllowedFileTypes", allowedFileTypes);
        // The toggle and the restore button are always shown. The fallback key and the @key are
        // added only when given, so sections built from the fixed list pass neither.
        b.AddComponentParameter(25, "ShowToggle", true);
        b.AddComponentParameter(26, "ShowRestoreButton", true);
        b.AddComponentParameter(27, "DefaultOn", defaultOn);
        b.AddComponentParameter(28, "DefaultImageSrc", defaultImageSrc);
        if (fallbackSettingKey != null)
            b.AddComponentParameter(29, "FallbackSettingKey", fallbackSettingKey);
        // Keying by setting key lets each picker keep its component instance across re-renders
        // even if the set of registered backgrounds changes.
        if (key != null)
            b.SetKey(key);
        b.CloseComponent();
    }

    void RenderDashboardIconSection(RenderTreeBuilder b)
    {
        OpenSection(b, "settings-section", "DashboardIcon", "DashboardIconDesc");
        b.OpenElement(20, "div");
        b.AddAttribute(21, "class", "pos-row");
        b.OpenComponent<PositionGridComponent>(22);
        // Position and opacity are bound two-way. Changes go through the view model setters, and
        // its PropertyChanged then refreshes the preview.
        b.AddComponentParameter(23, "ActiveIndex", ViewModel.DashIconPos.ActiveIndex);
        b.AddComponentParameter(24, "ActiveIndexChanged", EventCallback.Factory.Create<int>(this, i => ViewModel.SetDashIconPos(i)));
        b.CloseComponent();
        b.OpenComponent<OptionPickerComponent>(25);
        b.AddComponentParameter(26, "Value", ViewModel.DashOpacity);
        b.AddComponentParameter(27, "ValueChanged", EventCallback.Factory.Create<string>(this, v => ViewModel.SetDashOpacity(v)));
        b.AddComponentParameter(28, "Options", _opacityOpts);
        b.CloseComponent();
        b.CloseElement();
        CloseSection(b);
    }

    void RenderNoInternetBadgeSection(RenderTreeBuilder b)
    {
        // Rendered only when at least one badge registration is injected. The switch stores its
        // value under "ShowNoInternetBadge" and defaults to on.
        OpenSection(b, "settings-section", "NoInternetBadge", "NoInternetBadgeDesc");
        b.OpenComponent<SwitchSettingComponent>(20);
        b.AddComponentParameter(21, "Key", "ShowNoInternetBadge");
        b.AddComponentParameter(22, "DefaultValue", true);
        b.AddComponentParameter(23, "TextOnKey", "On");
        b.AddComponentParameter(24, "TextOffKey", "Off");
        b.CloseComponent();
        CloseSection(b);
    }

    void RenderCustomBackgroundsSection(RenderTreeBuilder b)
    {
        OpenSection(b, "settings-section", "CustomBackgrounds", "CustomBackgroundsDesc");
        foreach (var background in _customBackgrounds)
        {
            // Titles and descriptions are looked up in each registration's own resource. Every
            // picker falls back to the default background's setting key and is keyed by its
            // SettingKey, which the de-duplication in OnInitialized keeps unique.
            AddFilePicker(b, background.SettingKey,
                L10n.Tab(background.TitleKey, background.Resource),
                L10n.Tab(background.DescriptionKey, background.Resource),
                "Image,Video", true, BoothBackgroundDefaults.Sample,
                "UIDefaultBackground", background.SettingKey);
        }
        CloseSection(b);
    }

    void RenderOpacitySection(RenderTreeBuilder b)
    {
        OpenSection(b, "settings-section", "BackgroundsOpacities", "BackgroundsOpacitiesDesc");
        b.OpenElement(20, "div");
        // Without a background, the slider is both disabled and styled as disabled. It uses
        // onchange, so the value is committed when the user releases the slider, not on every
        // step.
        b.AddAttribute(21, "class", "slider-row " + (!ViewModel.HasBackground ? "slider-disabled" : ""));
        b.OpenElement(22, "input");
        b.AddAttribute(23, "type", "range");
        b.AddAttribute(24, "class", "range-slider");
        b.AddAttribute(25, "min", "0");
        b.AddAttribute(26, "max", "100");
        b.AddAttribute(27, "value", (object)ViewModel.BackgroundOpacity);
        b.AddAttribute(28, "disabled", !ViewModel.HasBackground);
        b.AddAttribute(29, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleOpacityChange));
        b.CloseElement();
        b.OpenElement(30, "span");
        b.AddAttribute(31, "class", "slider-value");
        b.AddContent(32, ViewModel.BackgroundOpacity);
        b.AddContent(33, "%");
        b.CloseElement();
        b.CloseElement();
        CloseSection(b);
    }

    void RenderFullscreenOverlay(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "preview-fs-overlay active");
        // Clicking anywhere on the backdrop closes fullscreen. The card inside stops propagation,
        // so clicks on the preview do not.
        b.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ViewModel.CloseFullscreen));
        b.OpenElement(3, "button");
        b.AddAttribute(4, "class", "preview-fs-close");
        b.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ViewModel.CloseFullscreen));
        // The close button handles its own click and stops propagation. Without that, the
        // overlay's handler would run as well and CloseFullscreen would be called twice.
        b.AddEventStopPropagationAttribute(6, "onclick", true);
        b.AddMarkupContent(7, CloseIconSvg);
        b.CloseElement();
        // The same card helper is reused with fullscreen sizing, so the inline and fullscreen
        // previews stay identical apart from their dimensions.
        AddRegion(b, 8, card => RenderPreviewCard(card, fullscreen: true));
        b.CloseElement();
    }

    public void Dispose()
    {
        // Pause any lingering autoplay videos so they release their surfaces before teardown.
        // Fire-and-forget is OK here — we're tearing down anyway.
        try { _ = JS.InvokeVoidAsync("pauseAllAutoplayVideos"); }
        catch { /* JS runtime may already be gone during shutdown */ }

        // The handlers are detached before the view model is disposed, so later events from these
        // injected objects no longer reach this component.
        ViewModel.PropertyChanged -= OnViewModelChanged;
        L10n.CultureChanged -= OnCultureChanged;
        PreviewText.Changed -= OnPreviewTextChanged;
        ViewModel.Dispose();
    }
}

/*
 * Renders the booth's welcome screen from several parts: a shared style component,
 * device-dependent sizing CSS, and a BoothScreenChrome whose child content places the
 * call-to-action heading and the session-mode buttons, plus an optional badge-scan panel and guest
 * QR code. Layout, texts and the set of visible modes all come from WelcomeScreenViewModel. Taps
 * on the chrome, the heading or the stacked block go to ViewModel.HandleTouchToStart with a source
 * tag. Each session button instead starts its own mode and stops the click from bubbling.
 * OnInitialized marks the welcome screen active, ends the current session and registers a
 * WelcomeRemoteScreen as the active remote screen; Dispose reverses the flag, the settings
 * subscription and the registration.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Maui.Devices;
using GalriVio.Client.LeadCaptureBadgeLibrary.Models;
using GalriVio.Client.LeadCaptureBadgeLibrary.Services;
using GalriVio.Client.LeadCaptureBadgeLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.RemoteControlLibrary.Interfaces;
using GalriVio.Client.RemoteControlLibrary.Services;
using GalriVio.Client.RemoteControlLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.RemoteControlLibrary.UI.MAUI.Services;
using GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Blazor.Styles;
using GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Interfaces;
using GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Services;
using GalriVio.Client.SettingsLibrary.Helpers;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models;

namespace GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Blazor.Pages;

public class WelcomeScreen : ComponentBase, IDisposable
{
    [Inject] private RemoteSessionInfo SessionInfo { get; set; } = default!;
    [Inject] private RemoteGuestMediaService GuestMedia { get; set; } = default!;
    [Inject] private IUiDispatcher UiDispatcher { get; set; } = default!;
    [Inject] private ISettingsService Settings { get; set; } = default!;
    [Inject] private RemoteControlService Remote { get; set; } = default!;
    [Inject] private LeadBadgeService LeadBadge { get; set; } = default!;
    [Inject] private SessionStartLauncher StartLauncher { get; set; } = default!;
    [Inject] private WelcomeScreenViewModel ViewModel { get; set; } = default!;
    [Inject] private BoothChromeViewModel Chrome { get; set; } = default!;

    /// <summary>
    /// Created and registered in OnInitialized. Dispose and OnAnySettingChanged both allow for it
    /// still being null.
    /// </summary>
    private WelcomeRemoteScreen? _remoteScreen;
    /// <summary>
    /// Evaluated once for the type, so every phone/other branch in this class reads this single
    /// value.
    /// </summary>
    private static readonly bool _isMobile = DeviceInfo.Idiom == DeviceIdiom.Phone;

    // Sabit font boyutlarını mobilde küçülterek component override ediyoruz —
    // shared VM'i etkilemez, yalnız booth'taki CTA cümlesinin görsel boyutu etkilenir.
    private string CtaFontCss => _isMobile
        ? ViewModel.CtaSize switch
        {
            "Large"  => "clamp(28px, 8.6vmin, 44px)",
            "Medium" => "clamp(20px, 6vmin, 34px)",
            _        => "clamp(16px, 4.5vmin, 26px)",
        }
        : ViewModel.CtaFontSize;

    // Mobile'da CTA genişliği içeriğe göre belirlenir.
    private string CtaWidthCss => _isMobile ? "max-content" : ViewModel.CtaWidth;

    // max-width ile ekran dışına taşmayı engeller — wrap edebileceği bir ceiling veriyoruz.
    private string CtaMaxWidthCss => _isMobile ? "max-width: 92vw;" : "";

    /// <summary>
    /// Joins the pieces into one inline style. Example on a phone with CtaSize "Medium" and
    /// CtaAlign "Center": "font-size: clamp(20px, 6vmin, 34px); text-align: center; width:
    /// max-content; max-width: 92vw; word-break: break-word; " followed by CtaTextStyle. On other
    /// devices the max-width part is empty, so the width comes from the view model.
    /// </summary>
    private string CtaStyle =>
        "font-size: " + CtaFontCss + "; text-align: " + ViewModel.CtaAlign.ToLower() + "; width: " + CtaWidthCss + "; "
        + CtaMaxWidthCss + " word-break: break-word; " + ViewModel.CtaTextStyle;

    /// <summary>
    /// Returns CSS text that is inserted as raw markup into a style element. Phones get 56px button
    /// icons and a 16px gap; other devices get 80px and 28px.
    /// </summary>
    private static string SizingCss
    {
        get
        {
            var iconSize = _isMobile ? "56px" : "80px";
            var gap = _isMobile ? "16px" : "28px";
            return "\n    /* Mobile: DeviceInfo.Idiom == Phone ise buton ve gap küçülür */\n"
                + "    .session-btn-icon {\n"
                + "        width: " + iconSize + ";\n"
                + "        height: " + iconSize + ";\n"
                + "    }\n"
                + "    .session-buttons { gap: " + gap + "; }\n";
        }
    }

    /// <summary>
    /// The chrome's tap callback receives a source string from BoothScreenChrome and forwards it to
    /// OnWelcomeTapped. The heading and buttons are passed to the chrome as its ChildContent.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<WelcomeStyles>(0);
        builder.CloseComponent();

        builder.OpenElement(1, "style");
        builder.AddMarkupContent(2, SizingCss);
        builder.CloseElement();

        builder.OpenComponent<BoothScreenChrome>(3);
        builder.AddComponentParameter(4, "Source", Chrome);
        builder.AddComponentParameter(5, "OnScreenTapped", EventCallback.Factory.Create<string>(this, OnWelcomeTapped));
        builder.AddComponentParameter(6, "ChildContent", new RenderFragment(RenderChromeContent));
        builder.CloseComponent();
    }

    private void RenderChromeContent(RenderTreeBuilder builder)
    {
        // When both positions equal 4, the heading and buttons are stacked in one absolutely
        // centred column with a single tap handler tagged "cta_stack". Otherwise
        // ScreenLayoutHelper places each of them separately.
        if (ViewModel.CtaPos == 4 && ViewModel.SBPos == 4)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style",
                "position: absolute; left: 50%; top: 50%; transform: translate(-50%, -50%); z-index: 5; "
                + "display: flex; flex-direction: column; align-items: center; gap: 0;");
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnWelcomeTapped("cta_stack")));
            RenderCtaHeading(builder, 3);
            // With no enabled mode, the button row is left out and only the heading remains.
            if (ViewModel.EnabledModeCount > 0)
            {
                builder.AddContent(4, SessionButtons);
            }
            builder.CloseElement();
        }
        else
        {
            // A negative CtaPos hides the heading, and a negative SBPos hides the buttons. In this
            // layout only the heading container has a tap handler ("cta_separate"); the buttons
            // handle their own clicks.
            if (ViewModel.CtaPos >= 0)
            {
                builder.OpenElement(5, "div");
                builder.AddAttribute(6, "style", ScreenLayoutHelper.GetElementPositionStyle(ViewModel.CtaPos, "2.5%", "3.5%", false) + " z-index: 5;");
                builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnWelcomeTapped("cta_separate")));
                RenderCtaHeading(builder, 8);
                builder.CloseElement();
            }

            if (ViewModel.EnabledModeCount > 0 && ViewModel.SBPos >= 0)
            {
                builder.OpenElement(9, "div");
                builder.AddAttribute(10, "style", ScreenLayoutHelper.GetElementPositionStyle(ViewModel.SBPos, "2.5%", "3.5%", false) + " z-index: 5;");
                builder.AddContent(11, SessionButtons);
                builder.CloseElement();
            }
        }

        // The panel is rendered only while scanning is enabled. Its resolve callback leads to
        // OnBadgeResolved, which decides whether to auto-start.
        if (LeadBadge.IsScanningEnabled)
        {
            builder.OpenComponent<LeadBadgeScanPanel>(12);
            builder.AddComponentParameter(13, "OnParticipantResolved", EventCallback.Factory.Create<LeadBadgeScanResult>(this, OnBadgeResolved));
            builder.CloseComponent();
        }

        if (Remote.IsGuestControlEnabled)
        {
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "style", "position: absolute; top: 4%; left: 50%; transform: translateX(-50%); z-index: 6;");
            // Stopping propagation keeps a tap on the QR code from reaching the chrome's tap
            // handler and being treated as a welcome tap.
            builder.AddEventStopPropagationAttribute(16, "onclick", true);
            builder.OpenComponent<RemoteGuestQr>(17);
            builder.CloseComponent();
            builder.CloseElement();
        }
    }

    /// <summary>
    /// The region gives the heading its own inner numbering, so it can be emitted at sequence 3 in
    /// the stacked layout and at 8 in the separate one.
    /// </summary>
    private void RenderCtaHeading(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "h1");
        builder.AddAttribute(1, "class", "welcome-cta");
        builder.AddAttribute(2, "style", CtaStyle);
        builder.AddContent(3, ViewModel.TouchToStartText);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Each access returns a new fragment, and it reads the view model when rendered. On phones
    /// with four or more modes the row gets a 16px gap without wrapping. Otherwise the style value
    /// is null, so Blazor omits the attribute.
    /// </summary>
    private RenderFragment SessionButtons => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", ViewModel.SessionButtonsClass);
        builder.AddAttribute(2, "id", "sessionButtons");
        builder.AddAttribute(3, "style", _isMobile && ViewModel.EnabledModeCount >= 4 ? "gap: 16px; flex-wrap: nowrap;" : null);

        // Each mode has its own fixed sequence (4–7), so turning one mode on or off does not shift
        // the others in the diff.
        if (ViewModel.IsPhotoButtonEnabled)
        {
            RenderSessionButton(builder, 4, "photo", () => ViewModel.StartPhotoSession(), PhotoIcon, ViewModel.WelcomePhotoText);
        }

        if (ViewModel.IsGifButtonEnabled)
        {
            RenderSessionButton(builder, 5, "gif", () => ViewModel.StartGifSession(), GifIcon, ViewModel.WelcomeGifText);
        }

        if (ViewModel.IsVideoButtonEnabled)
        {
            RenderSessionButton(builder, 6, "video", () => ViewModel.StartVideoSession(), VideoIcon, ViewModel.WelcomeVideoText);
        }

        if (ViewModel.IsBoomerangButtonEnabled)
        {
            RenderSessionButton(builder, 7, "boomerang", () => ViewModel.StartBoomerangSession(), BoomerangIcon, ViewModel.WelcomeBoomerangText);
        }

        builder.CloseElement();
    };

    /// <summary>
    /// The start action and stopPropagation sit on the same button. The mode starts, but the click
    /// does not also reach an ancestor's handler that would call HandleTouchToStart.
    /// </summary>
    private void RenderSessionButton(RenderTreeBuilder builder, int sequence, string mode, Action start, RenderFragment icon, string label)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "class", "session-btn");
        builder.AddAttribute(2, "data-mode", mode);
        builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, start));
        builder.AddEventStopPropagationAttribute(4, "onclick", true);

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "session-btn-icon");
        builder.AddAttribute(7, "style", ViewModel.SessionButtonIconStyle);
        builder.OpenElement(8, "svg");
        builder.AddAttribute(9, "viewBox", "0 0 24 24");
        builder.AddAttribute(10, "fill", "none");
        builder.AddAttribute(11, "stroke", ViewModel.SessionButtonIconColor);
        builder.AddAttribute(12, "stroke-width", "2");
        builder.AddAttribute(13, "stroke-linecap", "round");
        builder.AddAttribute(14, "stroke-linejoin", "round");
        builder.AddContent(15, icon);
        builder.CloseElement();
        builder.CloseElement();

        // Labels are optional; without them the button holds only the icon.
        if (ViewModel.SBShowLabels)
        {
            builder.OpenElement(16, "span");
            builder.AddAttribute(17, "class", "session-btn-label");
            builder.AddAttribute(18, "style", ViewModel.SessionButtonLabelStyle);
            builder.AddContent(19, label);
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// The static icons are fixed markup shared by all instances. They draw with the stroke colour
    /// set on the enclosing svg in RenderSessionButton.
    /// </summary>
    private static readonly RenderFragment PhotoIcon = builder =>
        builder.AddMarkupContent(0, "<path d=\"M23 19a2 2 0 0 1-2 2H3a2 2 0 0 1-2-2V8a2 2 0 0 1 2-2h4l2-3h6l2 3h4a2 2 0 0 1 2 2z\"></path><circle cx=\"12\" cy=\"13\" r=\"4\"></circle>");

    /// <summary>
    /// This is an instance property rather than static because the text fill reads the view model's
    /// icon colour. Setting stroke to none keeps the svg's stroke off the letters.
    /// </summary>
    private RenderFragment GifIcon => builder =>
    {
        builder.AddMarkupContent(0, "<rect x=\"2\" y=\"4\" width=\"20\" height=\"16\" rx=\"2\"></rect>");
        builder.OpenElement(1, "text");
        builder.AddAttribute(2, "x", "12");
        builder.AddAttribute(3, "y", "16");
        builder.AddAttribute(4, "font-size", "8");
        builder.AddAttribute(5, "text-anchor", "middle");
        builder.AddAttribute(6, "fill", ViewModel.SessionButtonIconColor);
        builder.AddAttribute(7, "stroke", "none");
        builder.AddAttribute(8, "font-weight", "bold");
        builder.AddContent(9, "GIF");
        builder.CloseElement();
    };

    private static readonly RenderFragment VideoIcon = builder =>
        builder.AddMarkupContent(0, "<polygon points=\"23 7 16 12 23 17 23 7\"></polygon><rect x=\"1\" y=\"5\" width=\"15\" height=\"14\" rx=\"2\"></rect>");

    private static readonly RenderFragment BoomerangIcon = builder =>
        builder.AddMarkupContent(0, "<path d=\"M18.178 8c5.096 0 5.096 8 0 8-5.095 0-7.133-8-12.739-8-4.585 0-4.585 8 0 8 5.606 0 7.644-8 12.74-8z\"></path>");

    private void OnWelcomeTapped(string source)
    {
        ViewModel.HandleTouchToStart(source);
    }

    /// <summary>
    /// The active flag is set first, so a badge that resolves during setup can already auto-start.
    /// The remote screen gets the upload text through a lambda, so the text is read from Settings
    /// at the moment it is needed. Registering it and then setting its key as active makes it the
    /// screen that remote control currently addresses.
    /// </summary>
    protected override void OnInitialized()
    {
        StartLauncher.IsWelcomeActive = true;

        GuestMedia.EndGuestSessionIfFinishedAsync();

        SessionInfo.EndSession();

        _remoteScreen = new WelcomeRemoteScreen(ViewModel, GuestMedia,
            () => RemoteControlGuestTexts.UploadFromPhone(Settings), Settings, UiDispatcher);
        Remote.Registry.Register(_remoteScreen);
        Remote.Registry.SetActiveScreen(_remoteScreen.ScreenKey);

        Settings.AnyValueChanged += OnAnySettingChanged;
    }

    // Herhangi bir ayar değişince uzak ekrana değişikliği bildir.
    private void OnAnySettingChanged(object? sender, SettingValueChangedEventArgs e) =>
        _remoteScreen?.NotifyChanged();

    /// <summary>
    /// Lead-capture badge resolve edildi. Otomatik başlatma açıksa ve karşılama ekranı
    /// aktifse (StartLauncher.IsWelcomeActive true ise) akışı başlat.
    /// </summary>
    private Task OnBadgeResolved(LeadBadgeScanResult result)
    {
        // IsWelcomeActive is cleared in Dispose, so a badge resolved after leaving this screen
        // does not launch a flow. The scan result itself is not used; only the source tag
        // "badge_scan" is passed on.
        if (LeadBadge.AutoStartSession && StartLauncher.IsWelcomeActive)
        {
            StartLauncher.StartFirstEnabled("badge_scan");
        }
        return Task.CompletedTask;
    }

    /// <summary>
    /// The flag is cleared first so that later badge results stop auto-starting. Unregistering
    /// happens only if OnInitialized created the remote screen.
    /// </summary>
    public void Dispose()
    {
        StartLauncher.IsWelcomeActive = false;
        Settings.AnyValueChanged -= OnAnySettingChanged;
        if (_remoteScreen != null) Remote.Registry.Unregister(_remoteScreen);
    }
}

/*
 * Draws a guided-tour overlay that dims the screen, cuts a padded hole around the current step's
 * target element, blocks clicks outside that hole, and shows an explanation card with tour
 * buttons. Each StateChanged event from OnboardingService runs SyncToStepAsync, which may navigate
 * to the step's route, open the mobile drawer and poll JS for the target rectangle before storing
 * it in _rect and re-rendering. JS calls back into OnViewportChanged to re-measure and into
 * OnModalStateChanged to hide the overlay while a modal is open. _syncVersion is bumped on every
 * sync and on deactivation, so an older async sync stops after its next await instead of
 * overwriting newer state. The hole, the blocker panels and the card position are all computed at
 * render time from _rect.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading.Tasks;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components;

/// <summary>
/// Başlangıç turunun (<see cref="OnboardingService"/>) overlay'i: hedef elementin etrafında delik açan spotlight +
/// karartılmış geri kalan + açıklama kartı. Dış tıklamaları bloke eder (hedef elementin kendisine gelen tıklama geçer).
/// </summary>
public class OnboardingOverlay : ComponentBase, IDisposable
{
    /// <summary>
    /// Pixels added on every side of the measured target rect before the hole is clamped to the
    /// viewport.
    /// </summary>
    private const double SpotlightPadding = 6;
    private const double CardWidth = 340;
    /// <summary>
    /// Used only to decide whether the card fits below the hole; the card's real height is never
    /// measured.
    /// </summary>
    private const double EstimatedCardHeight = 230;
    private const double Gap = 12;
    private const double Margin = 16;
    /// <summary>
    /// A failing measurement is retried up to 12 times, with a 150 ms wait after each miss, which
    /// is about 1.8 s of waiting before _rect is left null.
    /// </summary>
    private const int MeasureRetries = 12;
    private const int MeasureRetryDelayMs = 150;
    /// <summary>
    /// Wait after opening the mobile sidebar, so the target is measured where the drawer ends up
    /// rather than mid-slide.
    /// </summary>
    private const int DrawerAnimationDelayMs = 400;
    /// <summary>
    /// Compared with &lt;=, so a 768 px wide viewport counts as mobile and 769 px does not.
    /// </summary>
    private const double MobileBreakpoint = 768; // Kartın @media (max-width: 768px) kuralıyla aynı.

    /// <summary>
    /// Last measured target rect in viewport pixels, plus the viewport size; null means no hole, so
    /// a full-screen dim layer and a centred card are drawn.
    /// </summary>
    private TourRect? _rect;
    /// <summary>
    /// True while a sync is running; the card is hidden and OnViewportChanged ignores callbacks
    /// until it clears.
    /// </summary>
    private bool _measuring;
    private bool _isMobile;
    /// <summary>
    /// While true, nothing but the style block is rendered.
    /// </summary>
    private bool _modalOpen;
    /// <summary>
    /// Set by a sync that may navigate and consumed once the viewport has been read; an early
    /// return before that point leaves it set for the next sync.
    /// </summary>
    private bool _navigatePending;
    /// <summary>
    /// Remembers that a step change arrived while a modal was open, so the sync that runs after the
    /// modal closes is allowed to navigate.
    /// </summary>
    private bool _stepChangedWhileModal;
    /// <summary>
    /// True only when the tour itself opened the mobile drawer, so the tour never closes a drawer
    /// that the user opened.
    /// </summary>
    private bool _tourOpenedDrawer;
    /// <summary>
    /// Generation counter; each sync captures its value and returns as soon as the counter has
    /// moved on.
    /// </summary>
    private int _syncVersion;
    /// <summary>
    /// Tracks whether OnboardingTour.observe has been registered, so observe and unobserve each run
    /// once.
    /// </summary>
    private bool _observing;
    /// <summary>
    /// Created once on the first observe, reused afterwards, and disposed in Dispose.
    /// </summary>
    private DotNetObjectReference<OnboardingOverlay>? _selfRef;

    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private SettingsL10n L10n { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private SettingsLayoutViewModel Layout { get; set; } = default!;
    [Inject] private OnboardingService Onboarding { get; set; } = default!;

    /// <summary>
    /// The style block is always emitted; the overlay markup appears only while the tour is active
    /// and no modal is open.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.AddMarkupContent(0, @"<style>
    .onb-root { position: fixed; inset: 0; z-index: 100000; pointer-events: none; }

    /* Dışarıyı bloke eden catch-layer'lar — delik etrafında 4 panel (delik tıklanabilir kalır) */
    .onb-blocker { position: fixed; pointer-events: auto; z-index: 100000; background: transparent; }
    .onb-blocker-full { position: fixed; inset: 0; pointer-events: auto; z-index: 100000; background: rgba(15, 23, 42, 0.6); }

    /* Spotlight deliği — karartma dev box-shadow ile delik DIŞINA uygulanır */
    .onb-spotlight {
        position: fixed; pointer-events: none; z-index: 100000;
        border-radius: 10px;
        box-shadow: 0 0 0 200vmax rgba(15, 23, 42, 0.6);
        animation: onbFadeIn 200ms ease;
    }

    .onb-card {
        position: fixed; z-index: 100001; pointer-events: auto;
        background: #fff; border-radius: 14px;
        box-shadow: 0 12px 40px rgba(0, 0, 0, 0.25);
        padding: 18px 20px 16px;
        animation: onbFadeIn 200ms ease;
    }
    .onb-close {
        position: absolute; top: 10px; right: 10px;
        width: 28px; height: 28px; border: none; background: none; cursor: pointer;
        display: flex; align-items: center; justify-content: center;
        color: var(--neutral-400, #9CA3AF); border-radius: 8px;
        touch-action: manipulation;
        transition: background 150ms ease, color 150ms ease;
    }
    .onb-close:hover { background: var(--neutral-100, #F3F4F6); color: var(--neutral-700, #374151); }
    .onb-step-counter { font-size: 12px; font-weight: 600; color: var(--brand-primary-500); margin-bottom: 6px; }
    .onb-title { font-size: 17px; font-weight: 700; color: var(--neutral-900, #111827); margin-bottom: 8px; padding-right: 28px; }
    .onb-body { font-size: 14px; color: var(--neutral-600, #4B5563); line-height: 1.5; margin-bottom: 16px; white-space: pre-line; }
    .onb-actions { display: flex; gap: 10px; justify-content: flex-end; }
    .onb-actions-center { justify-content: center; }

    /* ""Aramıza hoş geldin"" hero kartı (dil seçiminden sonraki ortadaki karşılama) */
    .onb-card-hero { padding: 32px 32px 28px; text-align: center; }
    .onb-title-hero { font-size: 22px; line-height: 1.3; padding-right: 0; margin-bottom: 14px; }
    .onb-body-hero { white-space: pre-line; font-size: 15px; line-height: 1.6; margin-bottom: 24px; }
    .onb-btn-wide { min-width: 180px; padding: 12px 28px; font-size: 15px; }
    .onb-btn {
        border-radius: 10px; padding: 9px 16px; font-size: 14px; font-weight: 600;
        cursor: pointer; touch-action: manipulation;
        transition: background 150ms ease, color 150ms ease, border-color 150ms ease;
    }
    .onb-btn-ghost { background: none; border: 1px solid var(--neutral-200, #E5E7EB); color: var(--neutral-600, #4B5563); }
    .onb-btn-ghost:hover { background: var(--neutral-100, #F3F4F6); }
    .onb-btn-primary { background: var(--brand-primary-600); border: 1px solid var(--brand-primary-600); color: #fff; }
    .onb-btn-primary:hover { background: var(--brand-primary-700); }

    /* Dil seçimi adımı: ekran diğer adımlar gibi KARARTILIR. Spotlight ""deliği"" globe + açık
       dropdown'ı birlikte kapsar (JS birleşik rect ölçer + dropdown'ı zorla açar) → seçenekler
       deliğin içinde aydınlık ve tıklanabilir kalır (z-index/stacking-context'le uğraşmaya gerek yok). */

    @keyframes onbFadeIn { from { opacity: 0; } to { opacity: 1; } }

    /* Mobil / dar ekran: kart elemente yapışmaz, bottom-sheet olur */
    @media (max-width: 768px) {
        .onb-card {
            top: auto !important; left: 12px !important; right: 12px;
            bottom: calc(12px + env(safe-area-inset-bottom));
            width: auto !important; transform: none !important;
        }
        .onb-actions { gap: 12px; }
        .onb-btn { min-height: 44px; flex: 1; }
    }
    @media (pointer: coarse) {
        .onb-btn { min-height: 44px; }
        .onb-close { width: 36px; height: 36px; }
    }
</style>");

        if (Onboarding.IsActive && !_modalOpen)
        {
            __builder.OpenElement(1, "div");
            __builder.AddAttribute(2, "class", "onb-root");
            // Four transparent panels cover everything around the hole, and the spotlight div
            // draws the dimming with a huge box-shadow; the spotlight has pointer-events: none, so
            // clicks inside the hole reach the page element.
            if (_rect != null)
            {
                __builder.OpenElement(3, "div");
                __builder.AddAttribute(4, "class", "onb-blocker");
                __builder.AddAttribute(5, "style", BlockerStyle("top"));
                __builder.CloseElement();
                __builder.AddMarkupContent(6, "\r\n            ");
                __builder.OpenElement(7, "div");
                __builder.AddAttribute(8, "class", "onb-blocker");
                __builder.AddAttribute(9, "style", BlockerStyle("left"));
                __builder.CloseElement();
                __builder.AddMarkupContent(10, "\r\n            ");
                __builder.OpenElement(11, "div");
                __builder.AddAttribute(12, "class", "onb-blocker");
                __builder.AddAttribute(13, "style", BlockerStyle("right"));
                __builder.CloseElement();
                __builder.AddMarkupContent(14, "\r\n            ");
                __builder.OpenElement(15, "div");
                __builder.AddAttribute(16, "class", "onb-blocker");
                __builder.AddAttribute(17, "style", BlockerStyle("bottom"));
                __builder.CloseElement();
                __builder.AddMarkupContent(18, "\r\n            ");
                __builder.OpenElement(19, "div");
                __builder.AddAttribute(20, "class", "onb-spotlight");
                __builder.AddAttribute(21, "style", SpotlightStyle());
                __builder.CloseElement();
            }
            else
            {
                // When there is no rect (no target, still measuring, or measurement gave up), a
                // single dark layer blocks every click.
                __builder.AddMarkupContent(22, "<div class=\"onb-blocker-full\"></div>");
            }

            // The card stays hidden while measuring, so it does not appear at a stale position and
            // then jump.
            if (!_measuring)
            {
                __builder.OpenElement(23, "div");
                // The welcome intro renders as a centred hero card with one Get started button
                // that advances the tour.
                __builder.AddAttribute(24, "class", "onb-card " + (Onboarding.Current.IsWelcomeIntro ? "onb-card-hero" : ""));
                __builder.AddAttribute(25, "style", CardStyle());
                __builder.OpenElement(26, "button");
                __builder.AddAttribute(27, "class", "onb-close");
                __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(28, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, Onboarding.Skip));
                __builder.AddAttribute(29, "aria-label", L10n["OnboardingSkip"]);
                __builder.AddMarkupContent(30, "<svg width=\"16\" height=\"16\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\"><line x1=\"18\" y1=\"6\" x2=\"6\" y2=\"18\"></line><line x1=\"6\" y1=\"6\" x2=\"18\" y2=\"18\"></line></svg>");
                __builder.CloseElement();
                if (Onboarding.Current.IsWelcomeIntro)
                {
                    __builder.OpenElement(31, "div");
                    __builder.AddAttribute(32, "class", "onb-title onb-title-hero");
                    __builder.AddContent(33, L10n.Text(Onboarding.Current.TitleKey, Onboarding.TextResource));
                    __builder.CloseElement();
                    __builder.AddMarkupContent(34, "\r\n                    ");
                    __builder.OpenElement(35, "div");
                    __builder.AddAttribute(36, "class", "onb-body onb-body-hero");
                    // The localized body is used as a format string with AppName as {0}; a stray
                    // brace in the text would make string.Format throw FormatException.
                    __builder.AddContent(37, string.Format(L10n.Text(Onboarding.Current.BodyKey, Onboarding.TextResource), Layout.AppName));
                    __builder.CloseElement();
                    __builder.AddMarkupContent(38, "\r\n                    ");
                    __builder.OpenElement(39, "div");
                    __builder.AddAttribute(40, "class", "onb-actions onb-actions-center");
                    __builder.OpenElement(41, "button");
                    __builder.AddAttribute(42, "class", "onb-btn onb-btn-primary onb-btn-wide");
                    __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(43, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, Onboarding.Next));
                    __builder.AddContent(44, L10n["OnboardingGetStarted"]);
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                else
                {
                    __builder.OpenElement(45, "div");
                    __builder.AddAttribute(46, "class", "onb-step-counter");
                    __builder.AddContent(47, Onboarding.StepNumber);
                    __builder.AddContent(48, " / ");
                    __builder.AddContent(49, Onboarding.TotalSteps);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(50, "\r\n                    ");
                    __builder.OpenElement(51, "div");
                    __builder.AddAttribute(52, "class", "onb-title");
                    __builder.AddContent(53, L10n.Text(Onboarding.Current.TitleKey, Onboarding.TextResource));
                    __builder.CloseElement();
                    __builder.AddMarkupContent(54, "\r\n                    ");
                    __builder.OpenElement(55, "div");
                    __builder.AddAttribute(56, "class", "onb-body");
                    __builder.AddContent(57, L10n.Text(Onboarding.Current.BodyKey, Onboarding.TextResource));
                    __builder.CloseElement();
                    __builder.AddMarkupContent(58, "\r\n                    ");
                    __builder.OpenElement(59, "div");
                    __builder.AddAttribute(60, "class", "onb-actions");
                    // For steps that require an action, Back is always offered and Next appears
                    // only when HasCurrentEvent is true.
                    if (Onboarding.Current.RequiresAction)
                    {
                        __builder.OpenElement(61, "button");
                        __builder.AddAttribute(62, "class", "onb-btn onb-btn-ghost");
                        __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(63, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, Onboarding.Back));
                        __builder.AddContent(64, L10n["OnboardingBack"]);
                        __builder.CloseElement();
                        if (Onboarding.HasCurrentEvent)
                        {
                            __builder.OpenElement(65, "button");
                            __builder.AddAttribute(66, "class", "onb-btn onb-btn-primary");
                            __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(67, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, Onboarding.Next));
                            __builder.AddContent(68, L10n["OnboardingNext"]);
                            __builder.CloseElement();
                        }
                    }
                    else if (Onboarding.IsFirstStep)
                    {
                        __builder.OpenElement(69, "button");
                        __builder.AddAttribute(70, "class", "onb-btn onb-btn-ghost");
                        __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(71, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, Onboarding.Skip));
                        __builder.AddContent(72, L10n["OnboardingSkip"]);
                        __builder.CloseElement();
                        __builder.AddMarkupContent(73, "\r\n                            ");
                        __builder.OpenElement(74, "button");
                        __builder.AddAttribute(75, "class", "onb-btn onb-btn-primary");
                        __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(76, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, Onboarding.Next));
                        __builder.AddContent(77, L10n["OnboardingContinue"]);
                        __builder.CloseElement();
                    }
                    else
                    {
                        // Every other step gets Back and Next, and the Next label becomes Finish
                        // on the last step.
                        __builder.OpenElement(78, "button");
                        __builder.AddAttribute(79, "class", "onb-btn onb-btn-ghost");
                        __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(80, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, Onboarding.Back));
                        __builder.AddContent(81, L10n["OnboardingBack"]);
                        __builder.CloseElement();
                        __builder.AddMarkupContent(82, "\r\n                            ");
                        __builder.OpenElement(83, "button");
                        __builder.AddAttribute(84, "class", "onb-btn onb-btn-primary");
                        __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(85, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, Onboarding.Next));
                        __builder.AddContent(86, Onboarding.IsLastStep ? L10n["OnboardingFinish"] : L10n["OnboardingNext"]);
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
    }

    /// <summary>
    /// Both subscriptions are removed again in Dispose.
    /// </summary>
    protected override void OnInitialized()
    {
        Onboarding.StateChanged += OnTourStateChanged;
        L10n.CultureChanged += OnCultureChanged;
    }

    /// <summary>
    /// Culture events may arrive off the renderer's context, so the re-render is marshalled through
    /// InvokeAsync and not awaited.
    /// </summary>
    private void OnCultureChanged() => _ = InvokeAsync(StateHasChanged);

    /// <summary>
    /// Runs once, after the first render, when the DOM exists and JS can be called.
    /// </summary>
    protected override void OnAfterRender(bool firstRender)
    {
        if (!firstRender)
        {
            return;
        }
        Trace.WriteLine($"[ONBOARD] Overlay firstRender active={Onboarding.IsActive} modalOpen={_modalOpen}");
        // If the tour is already active after MaybeStart, the handler is called directly so the
        // first step gets measured.
        Onboarding.MaybeStart();
        if (Onboarding.IsActive)
        {
            OnTourStateChanged();
        }
    }

    /// <summary>
    /// Work is dispatched onto the renderer's context with InvokeAsync. While a modal is open, a
    /// step change only sets _stepChangedWhileModal; otherwise the overlay syncs to the step or
    /// deactivates, then re-renders.
    /// </summary>
    private void OnTourStateChanged()
    {
        Trace.WriteLine($"[ONBOARD] Overlay StateChanged active={Onboarding.IsActive} modalOpen={_modalOpen}");
        _ = InvokeAsync(async () =>
        {
            if (Onboarding.IsActive && _modalOpen)
            {
                _stepChangedWhileModal = true;
                StateHasChanged();
                return;
            }
            if (Onboarding.IsActive)
            {
                await SyncToStepAsync();
            }
            else
            {
                await DeactivateAsync();
            }
            StateHasChanged();
        });
    }

    /// <summary>
    /// Parameterless form used where a Func&lt;Task&gt; is needed; it always allows navigation.
    /// </summary>
    private async Task SyncToStepAsync() => await SyncToStepAsync(true);

    /// <summary>
    /// Stages of a sync: set up the language step, clear the rect and render the blocker, read the
    /// viewport, navigate if needed, pick the selector and drawer state, poll for the rect, then
    /// store it and render. After every await, a newer sync or a deactivation makes this one return
    /// without touching _rect or _measuring.
    /// </summary>
    private async Task SyncToStepAsync(bool allowNavigate)
    {
        if (allowNavigate)
        {
            _navigatePending = true;
        }
        int version = ++_syncVersion;
        OnboardingStep step = Onboarding.Current;

        // Both the layout flag and the JS side are told whether this is the language-picker step,
        // and they are reset for every other step.
        Layout.IsLangDropdownOpen = step.IsLanguagePicker;
        try
        {
            await JS.InvokeVoidAsync("OnboardingTour.setLangStep", step.IsLanguagePicker);
        }
        catch { /* yok say */ }

        // The old rect is dropped and a render is forced, so the full blocker shows while the new
        // target is located.
        _measuring = true;
        _rect = null;
        StateHasChanged();
        // Observing starts before measuring, so viewport changes during the sync reach
        // OnViewportChanged, which ignores them while _measuring is true.
        await EnsureObservingAsync();

        try
        {
            TourRect vp = await JS.InvokeAsync<TourRect>("OnboardingTour.getViewport");
            // If the viewport cannot be read, the step is laid out as desktop.
            _isMobile = vp.Vw <= MobileBreakpoint;
        }
        catch
        {
            _isMobile = false;
        }
        if (version != _syncVersion) return; // ölçüm sonrasında adım değiştiyse eski adım hedefi atılır

        bool navigatedToStep = false;
        if (_navigatePending)
        {
            _navigatePending = false;
            navigatedToStep = NavigateIfNeeded(step);
        }

        // Yeni sayfaya gidildiyse içerik en üste kaydırılır; ölçüm scrollTop=0 üzerinde yapılır.
        if (navigatedToStep)
        {
            try { await JS.InvokeVoidAsync("OnboardingTour.scrollContentTop"); } catch { /* yok say */ }
            if (version != _syncVersion) return;
        }

        // On mobile, a step's MobileNavSelector takes precedence over AnchorSelector, and the
        // drawer is opened when it is closed.
        string? selector = step.AnchorSelector;
        if (_isMobile && step.MobileNavSelector != null)
        {
            selector = step.MobileNavSelector;
            if (!Layout.IsMobileOpen)
            {
                Layout.OpenMobileSidebar();
                _tourOpenedDrawer = true;
                await Task.Delay(DrawerAnimationDelayMs); // drawer'ın açılma animasyonu bitsin, ölçüm doğru olsun
                if (version != _syncVersion) return;
            }
        }
        else if (_tourOpenedDrawer)
        {
            Layout.CloseMobileSidebar();
            _tourOpenedDrawer = false;
        }

        // With no selector on a step that is not the language picker, rect stays null, and the
        // step shows the full blocker and a centred card.
        TourRect? rect = null;
        if (step.IsLanguagePicker)
        {
            // Dil seçimi adımı: ayrı bir JS getter (birleşik spotlight rect'i ölçer + dropdown'ı açar).
            for (int i = 0; i < MeasureRetries; i++)
            {
                try
                {
                    rect = await JS.InvokeAsync<TourRect?>("OnboardingTour.getLangSpotlightRect");
                }
                catch
                {
                    rect = null;
                }
                if (version != _syncVersion) return;
                // A null result or a JS exception counts as not found yet; the loop ends on the
                // first non-null rect.
                if (rect != null)
                {
                    break;
                }
                await Task.Delay(MeasureRetryDelayMs);
                if (version != _syncVersion) return;
            }
        }
        else if (selector != null)
        {
            // Hedef element henüz DOM'a gelmemiş olabilir; kısa aralıklarla yeniden denenir.
            for (int i = 0; i < MeasureRetries; i++)
            {
                try
                {
                    rect = await JS.InvokeAsync<TourRect?>("OnboardingTour.getRect", selector, true);
                }
                catch
                {
                    rect = null;
                }
                if (version != _syncVersion) return;
                // The same retry rule applies as for the language step: stop at the first non-null
                // rect, otherwise wait and try again.
                if (rect != null)
                {
                    break;
                }
                await Task.Delay(MeasureRetryDelayMs);
                if (version != _syncVersion) return;
            }
        }

        // After every retry has missed, rect is still null, so the step falls back to the full
        // blocker and a centred card.
        _rect = rect;
        _measuring = false;
        StateHasChanged();
    }

    /// <summary>
    /// Bumping _syncVersion first makes any running sync abandon its work. The drawer is closed
    /// only if the tour opened it, and JS observing is stopped.
    /// </summary>
    private async Task DeactivateAsync()
    {
        _syncVersion++;
        _rect = null;
        _measuring = false;
        Layout.IsLangDropdownOpen = false;
        try
        {
            await JS.InvokeVoidAsync("OnboardingTour.setLangStep", false);
        }
        catch { /* yok say */ }
        if (_tourOpenedDrawer)
        {
            Layout.CloseMobileSidebar();
            _tourOpenedDrawer = false;
        }
        await StopObservingAsync();
    }

    /// <summary>Adımın rotasında değilse oraya gider; gidildiyse true döner.</summary>
    private bool NavigateIfNeeded(OnboardingStep step)
    {
        // Path and query are compared case-insensitively without their outer slashes. For example,
        // "/Settings?tab=a" becomes "settings?tab=a"; for the route "/settings" the target is
        // "settings" with no '?', so the path is cut to "settings", the two match, and no
        // navigation happens. An empty path or route both mean "dashboard".
        var uri = new Uri(Navigation.Uri);
        string path = (uri.AbsolutePath + uri.Query).Trim('/').ToLowerInvariant();
        if (string.IsNullOrEmpty(path))
        {
            path = "dashboard";
        }
        string target = step.Route.Trim('/').ToLowerInvariant();
        if (string.IsNullOrEmpty(target))
        {
            target = "dashboard";
        }
        // The query is stripped from the current path only when the target has none, so a route
        // that carries a query must match it as well.
        if (!target.Contains('?'))
        {
            int q = path.IndexOf('?');
            if (q >= 0)
            {
                path = path[..q];
            }
        }

        if (path != target)
        {
            // Navigates to the route exactly as the step declares it, not to the lowercased form
            // used for the comparison.
            Navigation.NavigateTo(step.Route, forceLoad: false, replace: false);
            return true;
        }
        return false;
    }

    /// <summary>
    /// A failed observe leaves _observing false, so the next sync tries again with the same
    /// _selfRef.
    /// </summary>
    private async Task EnsureObservingAsync()
    {
        if (_observing)
        {
            return;
        }
        try
        {
            _selfRef ??= DotNetObjectReference.Create(this);
            await JS.InvokeVoidAsync("OnboardingTour.observe", _selfRef);
            _observing = true;
        }
        catch { /* yok say */ }
    }

    private async Task StopObservingAsync()
    {
        if (!_observing)
        {
            return;
        }
        // The flag is cleared before the call, so a failed unobserve is not retried.
        _observing = false;
        try
        {
            await JS.InvokeVoidAsync("OnboardingTour.unobserve");
        }
        catch { /* yok say */ }
    }

    /// <summary>Bir modal açılınca kart geçici gizleniyor (true), kapanınca geri geliyor (false).</summary>
    [JSInvokable]
    public async Task OnModalStateChanged(bool open)
    {
        // Repeated notifications for the same modal state are ignored.
        if (_modalOpen == open)
        {
            return;
        }
        Trace.WriteLine($"[ONBOARD] Overlay modalOpen={open} active={Onboarding.IsActive}");
        _modalOpen = open;
        // After a modal closes, the step is re-measured, and navigation is allowed only if the
        // step changed while the modal was open; in every other case a re-render shows or hides
        // the overlay.
        if (!open && Onboarding.IsActive)
        {
            bool navigateAfterClose = _stepChangedWhileModal;
            _stepChangedWhileModal = false;
            await InvokeAsync(() => SyncToStepAsync(navigateAfterClose));
        }
        else
        {
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>JS gözlemcisi görünüm değişince çağırır — mevcut adımın spotlight'ını yeniden ölçer.</summary>
    [JSInvokable]
    public async Task OnViewportChanged()
    {
        // Callbacks are ignored while a sync is measuring, because the sync sets _rect itself.
        if (!Onboarding.IsActive || _measuring)
        {
            return;
        }
        OnboardingStep step = Onboarding.Current;
        // Uses the same selector choice as the sync, based on the last known _isMobile.
        string? selector = _isMobile && step.MobileNavSelector != null ? step.MobileNavSelector : step.AnchorSelector;
        if (!step.IsLanguagePicker && selector == null)
        {
            return;
        }
        try
        {
            var samesizeOp = !step.IsLanguagePicker 
                ? JS.InvokeAsync<TourRect>("OnboardingTour.getRect", selector, false)
                : JS.InvokeAsync<TourRect>("OnboardingTour.getLangSpotlightRect");
            TourRect? rect = await samesizeOp;
            // Crossing the breakpoint changes the selector and drawer handling, so a full sync
            // runs instead of a plain re-measure. For example, shrinking from 800 px to 700 px
            // wide re-syncs, while going from 800 px to 900 px only replaces the rect.
            if (rect != null && (rect.Vw <= MobileBreakpoint) != _isMobile)
            {
                await InvokeAsync(SyncToStepAsync);
                return;
            }
            _rect = rect;
            await InvokeAsync(StateHasChanged);
        }
        catch { /* yok say */ }
    }

    /// <summary>
    /// Invariant culture keeps "." as the decimal separator in CSS under any UI culture. "0.##"
    /// drops trailing zeros, so 10 gives "10px" and 12.5 gives "12.5px".
    /// </summary>
    private static string Px(double v) => v.ToString("0.##", CultureInfo.InvariantCulture) + "px";

    /// <summary>
    /// Pads the target rect and clamps it to the viewport. For Top 100, Left 5, Width 200, Height
    /// 40 in a 1000×800 viewport: top 94, left max(0, -1) = 0, right 211, bottom 146, giving (94,
    /// 0, 211, 52).
    /// </summary>
    private (double top, double left, double width, double height) Hole()
    {
        var r = _rect!;
        double top = Math.Max(0, r.Top - SpotlightPadding);
        double left = Math.Max(0, r.Left - SpotlightPadding);
        double right = Math.Min(r.Vw, r.Left + r.Width + SpotlightPadding);
        double bottom = Math.Min(r.Vh, r.Top + r.Height + SpotlightPadding);
        return (top, left, Math.Max(0, right - left), Math.Max(0, bottom - top));
    }

    private string SpotlightStyle()
    {
        var (top, left, width, height) = Hole();
        return $"top:{Px(top)};left:{Px(left)};width:{Px(width)};height:{Px(height)};";
    }

    /// <summary>
    /// The four panels tile the viewport around the hole. With the Hole example: top 0..94 at full
    /// width, left width 0, right from 211 with width 789, bottom from 146 with height 654. Any
    /// side other than top, left or right yields the bottom panel.
    /// </summary>
    private string BlockerStyle(string side)
    {
        var r = _rect!;
        var (top, left, width, height) = Hole();
        return side switch
        {
            "top" => $"top:0;left:0;width:{Px(r.Vw)};height:{Px(top)};",
            "left" => $"top:{Px(top)};left:0;width:{Px(left)};height:{Px(height)};",
            "right" => $"top:{Px(top)};left:{Px(left + width)};width:{Px(Math.Max(0, r.Vw - left - width))};height:{Px(height)};",
            _ => $"top:{Px(top + height)};left:0;width:{Px(r.Vw)};height:{Px(Math.Max(0, r.Vh - top - height))};",
        };
    }

    /// <summary>
    /// The hero card and the language step, or a missing rect, centre the card. Otherwise the card
    /// goes 12 px below the hole, or above it when 230 px would pass Vh - 16. For a hole at top
    /// 600, height 100 and Vh 800: 712 + 230 &gt; 784, so top = max(16, 600 - 230 - 12) = 358.
    /// </summary>
    private string CardStyle()
    {
        if (Onboarding.Current.IsWelcomeIntro)
        {
            return "top:50%;left:50%;transform:translate(-50%,-50%);width:440px;max-width:calc(100vw - 32px);";
        }
        if (_rect == null || Onboarding.Current.IsLanguagePicker)
        {
            return $"top:50%;left:50%;transform:translate(-50%,-50%);width:{Px(CardWidth)};max-width:calc(100vw - 32px);";
        }

        var r = _rect;
        var (holeTop, holeLeft, holeWidth, holeHeight) = Hole();
        double top = holeTop + holeHeight + Gap;
        if (top + EstimatedCardHeight > r.Vh - Margin)
        {
            top = Math.Max(Margin, holeTop - EstimatedCardHeight - Gap);
        }
        double maxLeft = Math.Max(Margin, r.Vw - CardWidth - Margin);
        // The card is centred on the hole and clamped horizontally. With the Hole example, the
        // centre 105.5 minus 170 gives -64.5, which is clamped to 16; maxLeft in a 1000 px
        // viewport is 644. On mobile, the CSS !important rules override top, left and width.
        double left = Math.Clamp(holeLeft + holeWidth / 2 - CardWidth / 2, Margin, maxLeft);
        return $"top:{Px(top)};left:{Px(left)};width:{Px(CardWidth)};";
    }

    /// <summary>
    /// Dispose is synchronous, so the JS cleanup calls are started without being awaited, and the
    /// empty continuations observe any exceptions they throw.
    /// </summary>
    public void Dispose()
    {
        Trace.WriteLine("[ONBOARD] Overlay Dispose");
        Onboarding.StateChanged -= OnTourStateChanged;
        L10n.CultureChanged -= OnCultureChanged;
        if (_observing)
        {
            _observing = false;
            JS.InvokeVoidAsync("OnboardingTour.unobserve").AsTask().ContinueWith(_ => { });
        }
        JS.InvokeVoidAsync("OnboardingTour.setLangStep", false).AsTask().ContinueWith(_ => { });
        _selfRef?.Dispose();
    }

    /// <summary>
    /// Shape that the OnboardingTour JS functions return: a rect in viewport pixels, plus the
    /// viewport width (Vw) and height (Vh) used for clamping and the mobile check.
    /// </summary>
    private sealed class TourRect
    {
        public double Top { get; set; }
        public double Left { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double Vw { get; set; }
        public double Vh { get; set; }
    }
}

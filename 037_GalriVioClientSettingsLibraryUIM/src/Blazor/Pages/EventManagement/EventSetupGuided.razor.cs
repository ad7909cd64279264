/*
 * Renders a guided, multi-step event setup wizard as a routed Blazor page, building its render
 * tree by hand. On initialization, the injected settings tabs flagged for guided setup are
 * filtered and ordered into steps, and a fixed final run step is appended. The injected summary
 * rows and customize chips are also ordered for that final step. The index _current selects the
 * shown step: Next and Back move it and log telemetry, and culture changes trigger a re-render.
 * The flow can end by skipping, by going back from the first step, by running, or by the page
 * being disposed; _terminalLogged ensures at most one terminal telemetry event is recorded across
 * these exits.
 */
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Styles.Pages;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Pages.EventManagement;

/// <summary>
/// Reached at /eventsetup. IDisposable lets Dispose detach the culture handler and record an
/// abandoned flow when the page goes away.
/// </summary>
[Route("/eventsetup")]
public class EventSetupGuided : ComponentBase, IDisposable
{
    [Inject] private IAppTelemetry Telemetry { get; set; } = null!;
    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private SettingsL10n L10n { get; set; } = null!;
    [Inject] private SettingsLibrary.Models.EventSetupOptions SetupOptions { get; set; } = null!;
    /// <summary>
    /// Each of the three injected sequences can hold any number of registrations, including none.
    /// OnInitialized copies them into ordered lists, so rendering and step building work from
    /// fixed, sorted data.
    /// </summary>
    [Inject] private IEnumerable<SettingsLibrary.Models.EventSetupCustomizeChipInfo> CustomizeChips { get; set; } = null!;
    [Inject] private IEnumerable<SettingsLibrary.Models.EventSetupSummaryRowInfo> SummaryRows { get; set; } = null!;
    [Inject] private IEnumerable<SettingsLibrary.Models.EventSettingsTabInfo> ExtraTabs { get; set; } = null!;
    [Inject] private SettingsLibrary.Services.EventManagementService EventManagement { get; set; } = null!;
    [Inject] private SettingsLayoutViewModel Layout { get; set; } = null!;

    /// <summary>
    /// Page-local stylesheet, emitted as raw markup on every render after SettingsStyles. The
    /// wrapper's large bottom padding keeps the last content clear of the fixed footer bar, and the
    /// .btn-run-event.guided-run-btn rules give the run button its look on this page.
    /// </summary>
    private const string GuidedStyleMarkup = "<style>\r\n    .guided-wrap { display:flex; flex-direction:column; flex:1; max-width:760px; margin:0 auto; width:100%; padding:8px 4px 130px; }\r\n    .guided-progress { display:flex; align-items:center; gap:8px; margin-bottom:6px; }\r\n    .guided-progress-bar { flex:1; height:6px; border-radius:99px; background:var(--neutral-200); overflow:hidden; }\r\n    .guided-progress-fill { height:100%; background:linear-gradient(90deg,var(--brand-primary-500),var(--brand-primary-400)); transition:width .35s ease; }\r\n    .guided-progress-label { font-size:12px; color:var(--neutral-500); font-variant-numeric:tabular-nums; white-space:nowrap; }\r\n    /* Başlık satırı: solda adım başlığı + açıklaması, sağda \"Skip the rest\" (başlıkla aynı hizada). */\r\n    .guided-step-head { display:flex; align-items:flex-start; justify-content:space-between; gap:16px; }\r\n    .guided-step-head-text { min-width:0; }\r\n    .guided-skip-btn { flex-shrink:0; margin-top:14px; }\r\n    .guided-step-title { font-size:22px; font-weight:700; color:var(--neutral-900); margin:14px 0 2px; }\r\n    .guided-step-desc { font-size:14px; color:var(--neutral-500); margin-bottom:18px; }\r\n    .guided-card { background:#fff; border:1px solid var(--neutral-200); border-radius:16px; padding:8px 20px; margin-bottom:12px; }\r\n    .guided-row { display:flex; align-items:center; justify-content:space-between; gap:16px; padding:14px 0; border-bottom:1px solid var(--neutral-100); }\r\n    .guided-row:last-child { border-bottom:none; }\r\n    .guided-row-text { display:flex; flex-direction:column; gap:2px; }\r\n    .guided-row-title { font-size:14px; font-weight:600; color:var(--neutral-800); }\r\n    .guided-row-desc { font-size:12px; color:var(--neutral-400); }\r\n    .guided-path { display:flex; align-items:center; gap:8px; font-size:12.5px; color:var(--neutral-500); background:var(--neutral-50,#F9FAFB); border:1px solid var(--neutral-200); border-radius:12px; padding:11px 14px; margin-top:6px; }\r\n    .guided-path svg { flex-shrink:0; color:var(--neutral-400); }\r\n    .guided-path b { color:var(--neutral-700); font-weight:600; }\r\n    .guided-footer { position:fixed; left:0; right:0; bottom:0; background:rgba(255,255,255,.94); backdrop-filter:blur(10px); border-top:1px solid var(--neutral-200); padding:14px clamp(16px,4vw,40px); z-index:20; }\r\n    .guided-footer-inner { width:100%; display:flex; align-items:center; justify-content:flex-end; gap:12px; }\r\n    /* Sidebar \"Run the App\" butonunun birebir kopyası (btn-run-event, SidebarStyles). guided-run-btn ile\r\n       genişlik auto override; SidebarStyles guided'de yüklü değil, gerekli kuralları buraya taşıyoruz. */\r\n    .btn-run-event.guided-run-btn { display:inline-flex; align-items:center; justify-content:center; gap:8px; width:auto; border-radius:var(--radius-md,10px); font-weight:600; background:var(--brand-accent-gradient); color:var(--brand-on-accent, #fff); font-size:15px; padding:13px 30px; min-height:46px; box-shadow:0 1px 3px rgb(var(--brand-accent-500-rgb) / .25); border:1px solid transparent; cursor:pointer; transition:box-shadow .15s ease, transform .15s ease; }\r\n    .btn-run-event.guided-run-btn:hover { box-shadow:0 4px 12px rgb(var(--brand-accent-500-rgb) / .35); transform:translateY(-1px); }\r\n    .btn-run-event.guided-run-btn svg { flex-shrink:0; }\r\n\r\n    /* ── Ready özeti ────────────────────────────────────────────────────────────\r\n       Etiket üstte, değer altta. Sabit yükseklik/genişlik YOK: 11 dilde etiketler\r\n       (\"Booth Modes\" → \"Fotoğraf Kabini Modları\") iki katına çıkabiliyor, satır\r\n       içeriğe göre uzar. Değer tarafı da sarabilir (uzun event adı / 12 mod adı). */\r\n    .guided-summary-row { display:flex; flex-direction:column; gap:3px; padding:13px 0; border-bottom:1px solid var(--neutral-100); }\r\n    .guided-summary-row:last-child { border-bottom:none; }\r\n    .guided-summary-label { font-size:11px; font-weight:700; letter-spacing:0.06em; color:var(--neutral-400); }\r\n    .guided-summary-value { font-size:15px; font-weight:600; color:var(--neutral-900); overflow-wrap:anywhere; }\r\n    .guided-summary-value-row { display:flex; align-items:center; gap:8px; flex-wrap:wrap; }\r\n    .guided-ready-badge { display:inline-flex; align-items:center; gap:5px; padding:2px 9px; border-radius:999px; background:#ECFDF3; color:#027A48; font-size:11.5px; font-weight:700; }\r\n    .guided-ready-badge span { width:6px; height:6px; border-radius:50%; background:#12B76A; }\r\n    .guided-camera-warning { display:flex; align-items:flex-start; gap:9px; margin-bottom:12px; padding:11px 14px; border-radius:12px; background:rgba(245,158,11,0.10); border:1px solid rgba(245,158,11,0.35); color:#b45309; font-size:13px; line-height:1.4; }\r\n    .guided-camera-warning svg { flex-shrink:0; width:17px; height:17px; margin-top:1px; }\r\n\r\n    /* \"Want to customize more?\" — atlanan ayarların kaybolmadığını, GERÇEK menü yollarıyla söyler. */\r\n    .guided-customize { margin-top:4px; }\r\n    .guided-customize-title { font-size:14px; font-weight:700; color:var(--neutral-800); margin-bottom:4px; }\r\n    .guided-customize-body { font-size:13px; color:var(--neutral-500); line-height:1.5; margin-bottom:10px; }\r\n    .guided-customize-paths { display:flex; flex-wrap:wrap; gap:7px; }\r\n    .guided-customize-path { font-size:12px; color:var(--neutral-600); background:var(--neutral-50,#F9FAFB); border:1px solid var(--neutral-200); border-radius:999px; padding:4px 11px; }\r\n\r\n    .guided-run-area { text-align:center; padding:26px 20px 30px; }\r\n    .guided-run-desc { font-size:15px; color:var(--neutral-600); margin-bottom:20px; }\r\n</style>\r\n\r\n";

    /// <summary>
    /// Inline SVG icons are inserted with AddMarkupContent, so they go into the DOM unescaped; the
    /// trailing whitespace only mirrors the surrounding template spacing.
    /// </summary>
    private const string WarningIconMarkup = "<svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><path d=\"M10.29 3.86L1.82 18a2 2 0 0 0 1.71 3h16.94a2 2 0 0 0 1.71-3L13.71 3.86a2 2 0 0 0-3.42 0z\"></path><line x1=\"12\" y1=\"9\" x2=\"12\" y2=\"13\"></line><line x1=\"12\" y1=\"17\" x2=\"12.01\" y2=\"17\"></line></svg>\r\n                        ";
    private const string PlayIconMarkup = "<svg class=\"play-icon\" width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"currentColor\" stroke=\"none\"><polygon points=\"5 3 19 12 5 21 5 3\"></polygon></svg>\r\n                    ";
    private const string InfoIconMarkup = "<svg width=\"15\" height=\"15\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><circle cx=\"12\" cy=\"12\" r=\"10\"></circle><path d=\"M12 16v-4\"></path><path d=\"M12 8h.01\"></path></svg>\r\n            ";
    private const string BackIconMarkup = "<svg width=\"16\" height=\"16\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\"><polyline points=\"15 18 9 12 15 6\"></polyline></svg>\r\n            ";
    private const string NextIconMarkup = "<svg width=\"16\" height=\"16\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\"><polyline points=\"9 18 15 12 9 6\"></polyline></svg>";

    /// <summary>
    /// Index of the shown step in _steps. Next and Back keep it between 0 and _steps.Count - 1, and
    /// because BuildSteps always appends the run step, the list is never empty after OnInitialized.
    /// </summary>
    private int _current;
    /// <summary>
    /// Starts empty and is rebuilt by BuildSteps, so CurrentStep would throw if read before
    /// OnInitialized.
    /// </summary>
    private List<StepDef> _steps = new();
    /// <summary>
    /// These default to empty arrays so the properties reading them work before OnInitialized fills
    /// them.
    /// </summary>
    private IReadOnlyList<SettingsLibrary.Models.EventSetupSummaryRowInfo> _summaryRows = Array.Empty<SettingsLibrary.Models.EventSetupSummaryRowInfo>();
    private IReadOnlyList<SettingsLibrary.Models.EventSetupCustomizeChipInfo> _customizeChips = Array.Empty<SettingsLibrary.Models.EventSetupCustomizeChipInfo>();
    private IReadOnlyList<SettingsLibrary.Models.EventSettingsTabInfo> _guidedTabs = Array.Empty<SettingsLibrary.Models.EventSettingsTabInfo>();
    /// <summary>
    /// Set by the first LogTerminal call, so later calls, including the one from Dispose, log
    /// nothing.
    /// </summary>
    private bool _terminalLogged;

    /// <summary>
    /// Indexes _steps directly and relies on _current staying in range; IsLastStep below decides
    /// whether the skip and Continue buttons appear.
    /// </summary>
    private StepDef CurrentStep => _steps[_current];
    private bool IsLastStep => _current == _steps.Count - 1;
    /// <summary>
    /// Counts the current step as done. With 3 steps, index 0 gives (1/3)*100 = 33.33, which the
    /// int cast truncates to 33, and index 2 gives 100. The zero check avoids dividing by zero
    /// before any steps exist.
    /// </summary>
    private int ProgressPct => _steps.Count == 0 ? 0 : (int)(((_current + 1) / (double)_steps.Count) * 100);

    /// <summary>
    /// Falls back to an empty string when there is no service or no current event, so the summary
    /// row still renders, with a blank value.
    /// </summary>
    private string EventName => EventManagement?.CurrentEvent?.EventName ?? "";

    /// <summary>
    /// True when any guided tab supplies a readiness probe; this decides whether the camera summary
    /// row and the missing-camera warning appear.
    /// </summary>
    private bool HasReadinessProbe => _guidedTabs.Any(x => x.ReadinessProbe is not null);
    /// <summary>
    /// Only the first guided tab with a probe is consulted, in Order sequence. Without any probe
    /// the result is (true, null), which reads as ready with an empty camera name. The probe is
    /// invoked on every access, so IsCameraReady and CameraName each run it separately.
    /// </summary>
    private (bool Ready, string CameraName) Readiness =>
        _guidedTabs.FirstOrDefault(x => x.ReadinessProbe is not null)?.ReadinessProbe?.Invoke() ?? (true, null);
    private bool IsCameraReady => Readiness.Ready;
    private string CameraName => Readiness.CameraName ?? "";

    /// <summary>
    /// Builds the page by hand: shared and page styles, then a wrapper holding the progress bar,
    /// step header, step body and an optional path hint, then a fixed footer. Each sequence number
    /// is a fixed literal tied to its source position so the renderer's diff can match frames
    /// between renders; the numbers repeated inside the foreach loops are expected.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SettingsStyles>(0);
        builder.CloseComponent();
        builder.AddMarkupContent(1, "\r\n\r\n");
        builder.AddMarkupContent(2, GuidedStyleMarkup);

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "guided-wrap");

        // İlerleme çubuğu ve "Adım X / Y" etiketi
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "guided-progress");
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "guided-progress-bar");
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "guided-progress-fill");
        // The width comes from ProgressPct, so the fill grows as _current advances.
        builder.AddAttribute(11, "style", "width:" + ProgressPct + "%");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(12, "\r\n        ");
        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "guided-progress-label");
        // The localized StepXofY text is used as a format pattern and filled with the one-based
        // step number and the step count; with _current 1 and four steps the arguments are 2 and
        // 4.
        builder.AddContent(15, string.Format(L10n["StepXofY"], _current + 1, _steps.Count));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(16, "\r\n\r\n    ");

        // Adım başlığı, açıklaması ve "Skip the rest"
        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "guided-step-head");
        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "guided-step-head-text");
        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "guided-step-title");
        builder.AddContent(23, L10n[CurrentStep.TitleKey]);
        builder.CloseElement();
        builder.AddMarkupContent(24, "\r\n            ");
        builder.OpenElement(25, "div");
        builder.AddAttribute(26, "class", "guided-step-desc");
        builder.AddContent(27, L10n[CurrentStep.DescKey]);
        builder.CloseElement();
        builder.CloseElement();
        // The skip button is hidden on the last step, which already offers the run button. On
        // earlier steps it calls Finish, which logs an abandoned flow and leaves for /events.
        if (!IsLastStep)
        {
            builder.OpenElement(28, "button");
            builder.AddAttribute(29, "class", "btn btn-ghost btn-md guided-skip-btn");
            builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Finish));
            builder.AddContent(31, L10n["GuidedSkipRest"]);
            builder.CloseElement();
        }
        builder.CloseElement();

        // This branch keys on an Id of run, which BuildSteps gives to the appended final step.
        // That Id selects the readiness summary and run area instead of a tab component.
        if (CurrentStep.Id == "run")
        {
            // Hazır özeti
            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "guided-card");
            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "guided-summary-row");
            builder.OpenElement(36, "span");
            builder.AddAttribute(37, "class", "guided-summary-label");
            builder.AddContent(38, L10n["ReadySummaryEvent"]);
            builder.CloseElement();
            builder.AddMarkupContent(39, "\r\n                    ");
            builder.OpenElement(40, "span");
            builder.AddAttribute(41, "class", "guided-summary-value");
            // The event name row is always written, even when EventName is empty.
            builder.AddContent(42, EventName);
            builder.CloseElement();
            builder.CloseElement();

            // Rows arrive pre-sorted by Order. A row is skipped when its Value delegate is null or
            // returns null or whitespace, so no label appears without a value.
            foreach (var row in _summaryRows)
            {
                var value = row.Value?.Invoke();
                if (string.IsNullOrWhiteSpace(value)) continue;

                builder.OpenElement(43, "div");
                builder.AddAttribute(44, "class", "guided-summary-row");
                builder.OpenElement(45, "span");
                builder.AddAttribute(46, "class", "guided-summary-label");
                builder.AddContent(47, L10n[row.LabelKey]);
                builder.CloseElement();
                builder.AddMarkupContent(48, "\r\n                            ");
                builder.OpenElement(49, "span");
                builder.AddAttribute(50, "class", "guided-summary-value");
                builder.AddContent(51, value);
                builder.CloseElement();
                builder.CloseElement();
            }

            // The camera row appears only when some guided tab has a readiness probe. A ready
            // result shows the camera name and a badge; otherwise the not-selected text is shown.
            if (HasReadinessProbe)
            {
                builder.OpenElement(52, "div");
                builder.AddAttribute(53, "class", "guided-summary-row");
                builder.OpenElement(54, "span");
                builder.AddAttribute(55, "class", "guided-summary-label");
                builder.AddContent(56, L10n["ReadySummaryCamera"]);
                builder.CloseElement();
                builder.AddMarkupContent(57, "\r\n                        ");
                builder.OpenElement(58, "div");
                builder.AddAttribute(59, "class", "guided-summary-value guided-summary-value-row");
                if (IsCameraReady)
                {
                    builder.OpenElement(60, "span");
                    builder.AddContent(61, CameraName);
                    builder.CloseElement();
                    builder.AddMarkupContent(62, "\r\n                                ");
                    builder.OpenElement(63, "span");
                    builder.AddAttribute(64, "class", "guided-ready-badge");
                    builder.AddMarkupContent(65, "<span></span>");
                    builder.AddContent(66, L10n["CameraReadyBadge"]);
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(67, "span");
                    builder.AddContent(68, L10n["CameraNotSelectedValue"]);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            // "Want to customize more?" kartı
            builder.OpenElement(69, "div");
            builder.AddAttribute(70, "class", "guided-card guided-customize");
            builder.AddAttribute(71, "style", "padding:16px 20px;");
            builder.OpenElement(72, "div");
            builder.AddAttribute(73, "class", "guided-customize-title");
            builder.AddContent(74, L10n["ReadyCustomizeTitle"]);
            builder.CloseElement();
            builder.AddMarkupContent(75, "\r\n                ");
            builder.OpenElement(76, "div");
            builder.AddAttribute(77, "class", "guided-customize-body");
            // The body text and the run button label both come from keys on the injected
            // SetupOptions, so their wording follows those options rather than fixed keys.
            builder.AddContent(78, L10n[SetupOptions.CustomizeBodyTextKey]);
            builder.CloseElement();
            builder.AddMarkupContent(79, "\r\n                ");
            builder.OpenElement(80, "div");
            builder.AddAttribute(81, "class", "guided-customize-paths");
            builder.OpenElement(82, "span");
            builder.AddAttribute(83, "class", "guided-customize-path");
            builder.AddContent(84, L10n["GuidedPathColors"]);
            builder.CloseElement();
            builder.AddMarkupContent(85, "\r\n                    ");
            builder.OpenElement(86, "span");
            builder.AddAttribute(87, "class", "guided-customize-path");
            builder.AddContent(88, L10n["GuidedPathSession"]);
            builder.CloseElement();
            builder.AddMarkupContent(89, "\r\n                    ");
            builder.OpenElement(90, "span");
            builder.AddAttribute(91, "class", "guided-customize-path");
            builder.AddContent(92, L10n["GuidedPathVideo"]);
            builder.CloseElement();
            // The three fixed path chips above always come first, followed by the injected chips
            // in Order sequence; an empty chip list leaves only the fixed three.
            foreach (var chip in _customizeChips)
            {
                builder.OpenElement(93, "span");
                builder.AddAttribute(94, "class", "guided-customize-path");
                builder.AddContent(95, L10n[chip.LabelKey]);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            // Çalıştırma alanı
            builder.OpenElement(96, "div");
            builder.AddAttribute(97, "class", "guided-run-area");
            // The warning shows only when a probe exists and reports not ready. The run button
            // below is rendered either way.
            if (HasReadinessProbe && !IsCameraReady)
            {
                builder.OpenElement(98, "div");
                builder.AddAttribute(99, "class", "guided-camera-warning");
                builder.AddMarkupContent(100, WarningIconMarkup);
                builder.OpenElement(101, "span");
                builder.AddContent(102, L10n["ReadyCameraMissingWarning"]);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.OpenElement(103, "button");
            builder.AddAttribute(104, "class", "btn-run-event guided-run-btn");
            // A click runs RunBooth, which logs a finished flow before starting a run mode.
            builder.AddAttribute(105, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RunBooth));
            builder.AddMarkupContent(106, PlayIconMarkup);
            builder.OpenElement(107, "span");
            builder.AddAttribute(108, "class", "btn-label");
            builder.AddContent(109, L10n[SetupOptions.PrimaryActionTextKey]);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (CurrentStep.ComponentType is not null)
        {
            // Non-run steps render the tab's component through DynamicComponent, which creates an
            // instance of the given Type. A step without a ComponentType shows only its header.
            builder.OpenComponent<DynamicComponent>(110);
            builder.AddComponentParameter(111, "Type", CurrentStep.ComponentType);
            builder.CloseComponent();
        }

        // Every step that BuildSteps makes has an empty PathKey, so this hint appears only for
        // steps given a non-empty key. It is assembled as localized prefix, bold path and
        // localized suffix, separated by single spaces.
        if (!string.IsNullOrEmpty(CurrentStep.PathKey))
        {
            builder.OpenElement(112, "div");
            builder.AddAttribute(113, "class", "guided-path");
            builder.AddMarkupContent(114, InfoIconMarkup);
            builder.OpenElement(115, "span");
            builder.AddContent(116, L10n["GuidedPathPrefix"]);
            builder.AddContent(117, " ");
            builder.OpenElement(118, "b");
            builder.AddContent(119, L10n[CurrentStep.PathKey]);
            builder.CloseElement();
            builder.AddContent(120, " ");
            builder.AddContent(121, L10n["GuidedPathSuffix"]);
            builder.CloseElement();
            builder.CloseElement();
        }
        // Closing the wrapper here puts the footer outside it; its CSS pins the footer to the
        // bottom of the viewport.
        builder.CloseElement();
        builder.AddMarkupContent(122, "\r\n\r\n\r\n");

        // Alt bar: Geri / Devam
        builder.OpenElement(123, "div");
        builder.AddAttribute(124, "class", "guided-footer");
        builder.OpenElement(125, "div");
        builder.AddAttribute(126, "class", "guided-footer-inner");
        builder.AddAttribute(127, "style", "justify-content:flex-end;");
        // Back appears only after the first step and Continue only before the last, so the last
        // step's footer shows just Back.
        if (_current > 0)
        {
            builder.OpenElement(128, "button");
            builder.AddAttribute(129, "class", "btn btn-outline btn-md");
            builder.AddAttribute(130, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Back));
            builder.AddMarkupContent(131, BackIconMarkup);
            builder.AddContent(132, L10n["Back"]);
            builder.CloseElement();
        }
        if (!IsLastStep)
        {
            builder.OpenElement(133, "button");
            builder.AddAttribute(134, "class", "btn btn-purple-solid btn-md");
            builder.AddAttribute(135, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Next));
            builder.AddContent(136, L10n["Continue"]);
            builder.AddMarkupContent(137, "\r\n                ");
            builder.AddMarkupContent(138, NextIconMarkup);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Runs once before the first render. The guided tabs must be filtered and sorted before
    /// BuildSteps, which reads _guidedTabs. The started event's step_count therefore includes the
    /// run step, so two guided tabs give 3. The culture subscription added here is removed in
    /// Dispose.
    /// </summary>
    protected override void OnInitialized()
    {
        // Sets the shared layout's title, subtitle and active-page marker for this page.
        Layout.PageTitle = "GuidedSetupTitle";
        Layout.PageSubtitle = "GuidedSetupSubtitle";
        Layout.ActivePage = "eventmanagement";
        L10n.CultureChanged += OnCultureChanged;
        // Only tabs with ShowInGuidedSetup become steps, ordered by Order. OrderBy is stable, so
        // tabs with equal Order keep their registration order.
        _guidedTabs = ExtraTabs.Where(x => x.ShowInGuidedSetup).OrderBy(x => x.Order).ToList();
        _summaryRows = SummaryRows.OrderBy(x => x.Order).ToList();
        _customizeChips = CustomizeChips.OrderBy(x => x.Order).ToList();
        BuildSteps();
        Telemetry.Log("guided_setup_started", ("step_count", _steps.Count), ("flow_version", 3));
    }

    /// <summary>
    /// Adımlar rehberli kurulumda gösterilen tab'lardan üretilir; run adımı her zaman son.
    /// </summary>
    private void BuildSteps()
    {
        // Each guided tab becomes one step. It uses the guided title key or else LabelKey, the
        // guided description key or else an empty string, no path key, and the tab's component
        // type. The run step is appended last with no component, so with no guided tabs the wizard
        // consists of the run step alone.
        _steps = _guidedTabs
            .Select(x => new StepDef(
                x.Id,
                x.GuidedTitleKey ?? x.LabelKey,
                x.GuidedDescKey ?? "",
                "",
                x.ComponentType))
            .Append(new StepDef("run", "GuidedStepRunTitle", "GuidedStepRunDesc", ""))
            .ToList();
    }

    /// <summary>
    /// Records how the flow ended, once per page instance. finished selects between the finished
    /// and abandoned event names and is also sent as launch_attempted; reason names the exit taken.
    /// </summary>
    private void LogTerminal(bool finished, string reason)
    {
        if (_terminalLogged) return;
        _terminalLogged = true;
        // Any exception from the probe, the step lookup or the telemetry call is discarded, so
        // callers still go on to navigate or unsubscribe.
        try
        {
            // camera_ready runs the readiness probe again and is true when no probe exists. The
            // step name is guarded by the index check and falls back to an empty string.
            Telemetry.Log(finished ? "guided_setup_finished" : "guided_setup_abandoned",
                ("reason", reason),
                ("launch_attempted", finished),
                ("flow_version", 2),
                ("camera_ready", IsCameraReady),
                ("step", _steps.Count > 0 && _current < _steps.Count ? CurrentStep.Id : ""),
                ("step_index", _current),
                ("step_count", _steps.Count));
        }
        catch { }
    }

    /// <summary>
    /// Does nothing on the last step. Otherwise it advances one step, logs the step left and the
    /// step entered along with the new index, and requests a re-render. from is read before the
    /// increment so it names the step being left.
    /// </summary>
    private void Next()
    {
        if (!IsLastStep)
        {
            var from = CurrentStep.Id;
            _current++;
            Telemetry.Log("guided_setup_step_advanced",
                ("from_step", from),
                ("to_step", CurrentStep.Id),
                ("step_index", _current),
                ("step_count", _steps.Count));
            StateHasChanged();
        }
    }

    /// <summary>
    /// On the first step this ends the flow as abandoned with reason back_from_first and leaves for
    /// /events, returning early so the index never goes below zero. Otherwise it steps back one,
    /// logs the move and re-renders.
    /// </summary>
    private void Back()
    {
        if (_current == 0) { LogTerminal(false, "back_from_first"); Nav.NavigateTo("/events"); return; }
        var from = CurrentStep.Id;
        _current--;
        Telemetry.Log("guided_setup_step_back",
            ("from_step", from),
            ("to_step", CurrentStep.Id),
            ("step_index", _current));
        StateHasChanged();
    }
    /// <summary>
    /// Called by the skip button. It logs an abandoned flow with reason skip_button, then navigates
    /// to /events; the later Dispose call adds no second terminal event.
    /// </summary>
    private void Finish() { LogTerminal(false, "skip_button"); Nav.NavigateTo("/events"); }
    /// <summary>
    /// Logs a finished flow first, then starts the first of the layout's run modes. The returned
    /// task is discarded, so the handler returns without waiting for the run mode to start. With no
    /// run modes, only the telemetry is recorded.
    /// </summary>
    private void RunBooth()
    {
        LogTerminal(true, "run_booth");
        // Sidebar "Run the App" butonunun muadili: ilk run modunu başlatır.
        var runMode = Layout.RunModes.FirstOrDefault();
        if (runMode is not null) _ = Layout.StartRunModeAsync(runMode);
    }

    /// <summary>
    /// InvokeAsync runs StateHasChanged through the component's dispatcher, which a re-render needs
    /// when the event is raised outside the render context; all localized text is redrawn in the
    /// new culture.
    /// </summary>
    private async void OnCultureChanged() => await InvokeAsync(StateHasChanged);

    /// <summary>
    /// Wizarddan ayrılındı (Back/İptal'e basmadan) ya da sayfa terk edildi → abandoned.
    /// _terminalLogged: Finish/Back/RunBooth kendi terminal nedenini zaten loglamışsa üstüne yazmaz.
    /// </summary>
    public void Dispose()
    {
        // If a terminal event was already logged, this call records nothing; otherwise leaving the
        // page is logged as navigated_away. Unsubscribing afterwards stops L10n from calling back
        // into this disposed component.
        LogTerminal(false, "navigated_away");
        L10n.CultureChanged -= OnCultureChanged;
    }

    /// <summary>
    /// Immutable step description. Id feeds telemetry and the run branch, the three keys are
    /// localization keys for the title, description and path hint, and the optional component type
    /// is rendered by DynamicComponent.
    /// </summary>
    private record StepDef(string Id, string TitleKey, string DescKey, string PathKey, Type? ComponentType = null);
}

/*
 * Renders the cutting settings screen for a printer. It shows a preview image, five sliders and a
 * switch that edit values held by an injected view model, a reset button, and three numbered test
 * steps: probe, print test and save diagnostics. Every value shown is read from the view model
 * during render, and every control either writes back into it or calls one of its async actions,
 * passing the Printer parameter where a device is needed. When initialized, the component
 * subscribes to the view model's PropertyChanged event and then asks for a first preview. Each
 * later change notification re-renders the panel through the dispatcher until Dispose removes the
 * handler.
 */
using GalriVio.Client.PrintLibrary.Models;
using GalriVio.Client.PrintLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using System.ComponentModel;

namespace GalriVio.Client.PrintLibrary.UI.MAUI.Blazor.Components;

/// <summary>
/// IDisposable is needed because OnInitializedAsync attaches a handler to the view model's event,
/// and without Dispose the view model would keep a reference to this component through that handler
/// after it leaves the page.
/// </summary>
public class PixCutSettingsPanel : ComponentBase, IDisposable
{
    [Inject] private SettingsL10n L10n { get; set; } = null!;
    /// <summary>
    /// All displayed state lives here: setting values, preview image and text, busy flags, and
    /// device and job text. The panel has no fields of its own beyond these injected members and
    /// the Printer parameter.
    /// </summary>
    [Inject] private PixCutSettingsViewModel VM { get; set; } = null!;
    /// <summary>
    /// Only the three test-step buttons read Printer. It can be null, so their disabled checks test
    /// for null before touching any of its members.
    /// </summary>
    [Parameter] public PrinterViewModel Printer { get; set; } = null!;

    /// <summary>
    /// Each builder call carries a fixed literal sequence number that marks its place in this
    /// method, which lets Blazor's diff match old and new output. Elements inside conditional
    /// blocks keep fixed numbers as well, so their appearing or vanishing is diffed correctly. Any
    /// new element needs its own unique literal number rather than a computed or reused one.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // The first block is the preview box: a header label, the image canvas, a metadata line
        // and a fixed description.
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "print-preview-box");

        __builder.OpenElement(2, "div");
        __builder.AddAttribute(3, "class", "print-preview-header");

        __builder.OpenElement(4, "span");
        __builder.AddAttribute(5, "class", "print-preview-label");
        __builder.AddContent(6, L10n.Text("PixCutPreviewTitle", "Print"));
        __builder.CloseElement(); // print-preview-label

        __builder.CloseElement(); // print-preview-header
        __builder.AddMarkupContent(7, "\r\n    ");

        __builder.OpenElement(8, "div");
        __builder.AddAttribute(9, "class", "print-preview-canvas");
        // The canvas has a fixed 520px height and centers its content with flex, so it keeps its
        // size and grey background even when no image is rendered.
        __builder.AddAttribute(10, "style", "width: 100%; max-width: 100%; height: 520px; display:flex; justify-content:center; align-items:center; background:#f4f4f5;");

        // While PreviewDataUri is null, no img element is emitted and the canvas stays an empty
        // grey box.
        if (VM.PreviewDataUri != null)
        {
            __builder.OpenElement(11, "img");
            __builder.AddAttribute(12, "src", VM.PreviewDataUri);
            __builder.AddAttribute(13, "alt", "PixCut preview");
            // The image fills the canvas height, takes its width from the fixed aspect ratio, and
            // uses object-fit contain so the whole picture stays visible. While VM.PreviewBusy is
            // true, the current image remains on screen at 0.55 opacity, and the transition fades
            // between the two opacities over 150 ms.
            __builder.AddAttribute(14, "style", "height:100%; width:auto; aspect-ratio: 1216 / 2128; object-fit:contain; opacity:" + (VM.PreviewBusy ? "0.55" : "1") + "; transition: opacity 150ms ease;");
            __builder.CloseElement(); // img
        }
        __builder.CloseElement(); // print-preview-canvas
        __builder.AddMarkupContent(15, "\r\n    ");

        __builder.OpenElement(16, "div");
        __builder.AddAttribute(17, "class", "settings-label-desc");
        __builder.AddAttribute(18, "style", "padding: 8px 12px;");
        // AddContent with a string writes encoded text, so PreviewInfo is shown literally rather
        // than parsed as markup.
        __builder.AddContent(19, VM.PreviewInfo);
        __builder.CloseElement(); // metadata
        __builder.AddMarkupContent(20, "\r\n    ");

        __builder.OpenElement(21, "div");
        __builder.AddAttribute(22, "class", "settings-label-desc");
        __builder.AddAttribute(23, "style", "padding: 0 12px 10px;");
        __builder.AddContent(24, L10n.Text("PixCutPreviewDesc", "Print"));
        __builder.CloseElement(); // description

        __builder.CloseElement(); // print-preview-box
        __builder.AddMarkupContent(25, "\r\n\r\n");

        // The second panel holds the cut settings. Each form-group repeats one pattern: a label
        // with the current value, a FilledRangeSlider bound to a view-model property, and a
        // localized description.
        __builder.OpenElement(26, "div");
        __builder.AddAttribute(27, "class", "cam-adjust-panel");

        __builder.OpenElement(28, "div");
        __builder.AddAttribute(29, "class", "cam-adjust-header");
        __builder.AddContent(30, L10n.Text("PixCutCutSettings", "Print"));
        __builder.CloseElement(); // cam-adjust-header
        __builder.AddMarkupContent(31, "\r\n    ");

        __builder.OpenElement(32, "div");
        __builder.AddAttribute(33, "class", "cam-adjust-body");

        // Margin
        __builder.OpenElement(34, "div");
        __builder.AddAttribute(35, "class", "form-group");

        __builder.OpenElement(36, "label");
        __builder.AddAttribute(37, "class", "form-label");
        __builder.AddContent(38, L10n.Text("PixCutMargin", "Print"));
        __builder.AddContent(39, " ");

        __builder.OpenElement(40, "span");
        __builder.AddAttribute(41, "class", "print-slider-val");
        // The "0.0" format uses the current culture, so 2.5 is shown as "2.5 mm", or as "2,5 mm"
        // in a culture with a comma decimal separator.
        __builder.AddContent(42, VM.MarginMm.ToString("0.0"));
        __builder.AddContent(43, " mm");
        __builder.CloseElement(); // print-slider-val
        __builder.CloseElement(); // form-label
        __builder.AddMarkupContent(44, "\r\n            ");

        __builder.OpenElement(45, "div");
        __builder.AddAttribute(46, "class", "print-slider-wrap");
        __builder.OpenComponent<SettingsLibrary.UI.MAUI.Blazor.Components.FilledRangeSlider>(47);
        // The range is 0 to 5 in steps of 0.5, which gives eleven slider positions.
        __builder.AddComponentParameter(48, "Min", 0d);
        __builder.AddComponentParameter(49, "Max", 5d);
        __builder.AddComponentParameter(50, "Step", 0.5);
        __builder.AddComponentParameter(51, "Value", VM.MarginMm);
        // The callback only assigns the view-model property. It is created with this as receiver,
        // so Blazor re-renders the panel after it runs and the label updates even if no
        // PropertyChanged arrives. Unlike the holes switch, the panel itself schedules no preview
        // here.
        __builder.AddComponentParameter(52, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<double>(this, async (double v) => { VM.MarginMm = v; }));
        __builder.CloseComponent();
        __builder.CloseElement(); // print-slider-wrap
        __builder.AddMarkupContent(53, "\r\n            ");

        __builder.OpenElement(54, "div");
        __builder.AddAttribute(55, "class", "settings-label-desc");
        __builder.AddContent(56, L10n.Text("PixCutMarginDesc", "Print"));
        __builder.CloseElement(); // settings-label-desc

        __builder.CloseElement(); // form-group
        __builder.AddMarkupContent(57, "\r\n\r\n        ");

        // Smoothing
        __builder.OpenElement(58, "div");
        __builder.AddAttribute(59, "class", "form-group");

        __builder.OpenElement(60, "label");
        __builder.AddAttribute(61, "class", "form-label");
        __builder.AddContent(62, L10n.Text("PixCutSmoothing", "Print"));
        __builder.AddContent(63, " ");

        __builder.OpenElement(64, "span");
        __builder.AddAttribute(65, "class", "print-slider-val");
        // Any value of 0 or below shows the localized "Off" text from the indexer instead of a
        // number. For example, 0 shows "Off" and 0.3 shows "0.3 mm". Since the slider minimum is
        // 0, "Off" is its left end.
        __builder.AddContent(66, VM.SmoothingMm <= 0d ? L10n["Off"] : VM.SmoothingMm.ToString("0.0") + " mm");
        __builder.CloseElement(); // print-slider-val
        __builder.CloseElement(); // form-label
        __builder.AddMarkupContent(67, "\r\n            ");

        __builder.OpenElement(68, "div");
        __builder.AddAttribute(69, "class", "print-slider-wrap");
        __builder.OpenComponent<SettingsLibrary.UI.MAUI.Blazor.Components.FilledRangeSlider>(70);
        __builder.AddComponentParameter(71, "Min", 0d);
        // The range is 0 to 2 in steps of 0.1, which gives twenty-one positions.
        __builder.AddComponentParameter(72, "Max", 2d);
        __builder.AddComponentParameter(73, "Step", 0.1);
        __builder.AddComponentParameter(74, "Value", VM.SmoothingMm);
        __builder.AddComponentParameter(75, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<double>(this, async (double v) => { VM.SmoothingMm = v; }));
        __builder.CloseComponent();
        __builder.CloseElement(); // print-slider-wrap
        __builder.AddMarkupContent(76, "\r\n            ");

        __builder.OpenElement(77, "div");
        __builder.AddAttribute(78, "class", "settings-label-desc");
        __builder.AddContent(79, L10n.Text("PixCutSmoothingDesc", "Print"));
        __builder.CloseElement(); // settings-label-desc

        __builder.CloseElement(); // form-group
        __builder.AddMarkupContent(80, "\r\n\r\n        ");

        // Pressure
        __builder.OpenElement(81, "div");
        __builder.AddAttribute(82, "class", "form-group");

        __builder.OpenElement(83, "label");
        __builder.AddAttribute(84, "class", "form-label");
        __builder.AddContent(85, L10n.Text("PixCutKnifePressure", "Print"));
        __builder.AddContent(86, " ");

        __builder.OpenElement(87, "span");
        __builder.AddAttribute(88, "class", "print-slider-val");
        // The value is shown as the "KP" prefix followed by a whole number, so 35 appears as
        // "KP35". The "0" format rounds any fractional value for display only.
        __builder.AddContent(89, "KP");
        __builder.AddContent(90, VM.KnifePressure.ToString("0"));
        __builder.CloseElement(); // print-slider-val
        __builder.CloseElement(); // form-label
        __builder.AddMarkupContent(91, "\r\n            ");

        __builder.OpenElement(92, "div");
        __builder.AddAttribute(93, "class", "print-slider-wrap");
        __builder.OpenComponent<SettingsLibrary.UI.MAUI.Blazor.Components.FilledRangeSlider>(94);
        // The range is 20 to 50 in whole steps.
        __builder.AddComponentParameter(95, "Min", 20d);
        __builder.AddComponentParameter(96, "Max", 50d);
        __builder.AddComponentParameter(97, "Step", 1d);
        __builder.AddComponentParameter(98, "Value", VM.KnifePressure);
        __builder.AddComponentParameter(99, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<double>(this, async (double v) => { VM.KnifePressure = v; }));
        __builder.CloseComponent();
        __builder.CloseElement(); // print-slider-wrap
        __builder.AddMarkupContent(100, "\r\n            ");

        __builder.OpenElement(101, "div");
        __builder.AddAttribute(102, "class", "settings-label-desc");
        __builder.AddContent(103, L10n.Text("PixCutKnifePressureDesc", "Print"));
        __builder.CloseElement(); // settings-label-desc

        __builder.CloseElement(); // form-group
        __builder.AddMarkupContent(104, "\r\n\r\n        ");

        // Scale
        __builder.OpenElement(105, "div");
        __builder.AddAttribute(106, "class", "form-group");

        __builder.OpenElement(107, "label");
        __builder.AddAttribute(108, "class", "form-label");
        __builder.AddContent(109, L10n.Text("PixCutScale", "Print"));
        __builder.AddContent(110, " ");

        __builder.OpenElement(111, "span");
        __builder.AddAttribute(112, "class", "print-slider-val");
        // The label has one decimal and a percent sign, so 100.4 appears as "100.4%". The slider
        // below spans 98 to 102 in steps of 0.1.
        __builder.AddContent(113, VM.ScalePercent.ToString("0.0"));
        __builder.AddContent(114, "%");
        __builder.CloseElement(); // print-slider-val
        __builder.CloseElement(); // form-label
        __builder.AddMarkupContent(115, "\r\n            ");

        __builder.OpenElement(116, "div");
        __builder.AddAttribute(117, "class", "print-slider-wrap");
        __builder.OpenComponent<SettingsLibrary.UI.MAUI.Blazor.Components.FilledRangeSlider>(118);
        __builder.AddComponentParameter(119, "Min", 98d);
        __builder.AddComponentParameter(120, "Max", 102d);
        __builder.AddComponentParameter(121, "Step", 0.1);
        __builder.AddComponentParameter(122, "Value", VM.ScalePercent);
        __builder.AddComponentParameter(123, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<double>(this, async (double v) => { VM.ScalePercent = v; }));
        __builder.CloseComponent();
        __builder.CloseElement(); // print-slider-wrap
        __builder.AddMarkupContent(124, "\r\n            ");

        __builder.OpenElement(125, "div");
        __builder.AddAttribute(126, "class", "settings-label-desc");
        __builder.AddContent(127, L10n.Text("PixCutScaleDesc", "Print"));
        __builder.CloseElement(); // settings-label-desc

        __builder.CloseElement(); // form-group
        __builder.AddMarkupContent(128, "\r\n\r\n        ");

        // Background threshold
        __builder.OpenElement(129, "div");
        __builder.AddAttribute(130, "class", "form-group");

        __builder.OpenElement(131, "label");
        __builder.AddAttribute(132, "class", "form-label");
        __builder.AddContent(133, L10n.Text("PixCutBackground", "Print"));
        __builder.AddContent(134, " ");

        __builder.OpenElement(135, "span");
        __builder.AddAttribute(136, "class", "print-slider-val");
        // The value is shown as a whole number. The slider below runs from 200 to 254 in steps of
        // 1.
        __builder.AddContent(137, VM.BackgroundThreshold.ToString("0"));
        __builder.CloseElement(); // print-slider-val
        __builder.CloseElement(); // form-label
        __builder.AddMarkupContent(138, "\r\n            ");

        __builder.OpenElement(139, "div");
        __builder.AddAttribute(140, "class", "print-slider-wrap");
        __builder.OpenComponent<SettingsLibrary.UI.MAUI.Blazor.Components.FilledRangeSlider>(141);
        __builder.AddComponentParameter(142, "Min", 200d);
        __builder.AddComponentParameter(143, "Max", 254d);
        __builder.AddComponentParameter(144, "Step", 1d);
        __builder.AddComponentParameter(145, "Value", VM.BackgroundThreshold);
        __builder.AddComponentParameter(146, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<double>(this, async (double v) => { VM.BackgroundThreshold = v; }));
        __builder.CloseComponent();
        __builder.CloseElement(); // print-slider-wrap
        __builder.AddMarkupContent(147, "\r\n            ");

        __builder.OpenElement(148, "div");
        __builder.AddAttribute(149, "class", "settings-label-desc");
        __builder.AddContent(150, L10n.Text("PixCutBackgroundDesc", "Print"));
        __builder.CloseElement(); // settings-label-desc

        __builder.CloseElement(); // form-group
        __builder.AddMarkupContent(151, "\r\n\r\n        ");

        // Cut holes toggle
        __builder.OpenElement(152, "div");
        __builder.AddAttribute(153, "class", "form-group");

        __builder.OpenElement(154, "label");
        __builder.AddAttribute(155, "class", "form-label");
        __builder.AddContent(156, L10n.Text("PixCutHoles", "Print"));
        __builder.CloseElement(); // form-label
        __builder.AddMarkupContent(157, "\r\n            ");

        // The switch receives only a settings key and no value, so its on/off state is not read
        // from or written to the view model here. Its ValueChanged handler ignores the new bool
        // and only calls VM.SchedulePreview.
        __builder.OpenComponent<SettingsLibrary.UI.MAUI.Blazor.Components.SwitchSettingComponent>(158);
        __builder.AddComponentParameter(159, "Key", "PixCutCutHoles");
        __builder.AddComponentParameter(160, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, async (_) => { VM.SchedulePreview(); }));
        __builder.CloseComponent();
        __builder.AddMarkupContent(161, "\r\n            ");

        __builder.OpenElement(162, "div");
        __builder.AddAttribute(163, "class", "settings-label-desc");
        __builder.AddContent(164, L10n.Text("PixCutHolesDesc", "Print"));
        __builder.CloseElement(); // settings-label-desc

        __builder.CloseElement(); // form-group
        __builder.AddMarkupContent(165, "\r\n\r\n        ");

        // Reset defaults
        __builder.OpenElement(166, "button");
        __builder.AddAttribute(167, "class", "btn-purple-outline btn btn-md");
        __builder.AddAttribute(168, "style", "align-self:flex-start;");
        // No busy or printer check disables this button. The EventCallback awaits the task from
        // ResetDefaultsAsync and then re-renders the panel.
        __builder.AddAttribute(169, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>(this, VM.ResetDefaultsAsync));
        __builder.AddContent(170, L10n.Text("PixCutResetDefaults", "Print"));
        __builder.CloseElement(); // reset btn

        __builder.CloseElement(); // cam-adjust-body
        __builder.CloseElement(); // cam-adjust-panel
        __builder.AddMarkupContent(171, "\r\n\r\n");

        // The third panel shows the numbered test steps. The probe and print steps need a printer,
        // while diagnostics does not.
        __builder.OpenElement(172, "div");
        __builder.AddAttribute(173, "class", "cam-adjust-panel");

        __builder.OpenElement(174, "div");
        __builder.AddAttribute(175, "class", "cam-adjust-header");
        __builder.AddContent(176, L10n.Text("PixCutTestSteps", "Print"));
        __builder.CloseElement(); // cam-adjust-header
        __builder.AddMarkupContent(177, "\r\n    ");

        __builder.OpenElement(178, "div");
        __builder.AddAttribute(179, "class", "cam-adjust-body");

        __builder.OpenElement(180, "div");
        __builder.AddAttribute(181, "class", "settings-label-desc");
        __builder.AddContent(182, L10n.Text("PixCutTestStepsDesc", "Print"));
        __builder.CloseElement(); // desc
        __builder.AddMarkupContent(183, "\r\n\r\n        ");

        // ── Step 1: Probe ──
        __builder.OpenElement(184, "div");
        __builder.AddAttribute(185, "class", "form-group");

        __builder.OpenElement(186, "label");
        __builder.AddAttribute(187, "class", "form-label");
        __builder.AddContent(188, "1. ");
        __builder.AddContent(189, L10n.Text("PixCutStepProbe", "Print"));
        __builder.CloseElement(); // form-label
        __builder.AddMarkupContent(190, "\r\n            ");

        __builder.OpenElement(191, "button");
        __builder.AddAttribute(192, "class", "btn-purple-outline btn btn-md");
        __builder.AddAttribute(193, "style", "align-self:flex-start;");
        // The probe button is disabled while ActionBusy is set, when there is no printer, or when
        // IsOnline is anything other than true. The || operator short-circuits, so IsOnline is
        // never read on a null Printer. The object cast forces a reference comparison that
        // bypasses any == overload on the type. A printer that is merely busy does not block the
        // probe.
        __builder.AddAttribute(194, "disabled", VM.ActionBusy || (object)Printer == null || Printer.IsOnline != true);
        // The lambda reads Printer when it is clicked, not when it is rendered, so it passes
        // whatever printer the parent last supplied.
        __builder.AddAttribute(195, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>(this, () => VM.ProbeAsync(Printer)));
        __builder.AddContent(196, L10n.Text("PixCutProbe", "Print"));
        __builder.CloseElement(); // probe btn

        // Device text appears only after it is set. The pre-line style keeps its line breaks. The
        // text is green when DeviceOk is true and amber otherwise, using CSS variables with hex
        // fallbacks.
        if (VM.DeviceInfo != null)
        {
            __builder.OpenElement(197, "div");
            __builder.AddAttribute(198, "class", "settings-label-desc");
            __builder.AddAttribute(199, "style", "white-space:pre-line; color:" + (VM.DeviceOk ? "var(--success-700, #067647)" : "var(--warning-700, #B54708)") + ";");
            __builder.AddContent(200, VM.DeviceInfo);
            __builder.CloseElement(); // settings-label-desc
        }

        __builder.CloseElement(); // form-group
        __builder.AddMarkupContent(201, "\r\n\r\n        ");

        // ── Step 2: Run test ──
        __builder.OpenElement(202, "div");
        __builder.AddAttribute(203, "class", "form-group");

        __builder.OpenElement(204, "label");
        __builder.AddAttribute(205, "class", "form-label");
        __builder.AddContent(206, "2. ");
        __builder.AddContent(207, L10n.Text("PixCutStepTest", "Print"));
        __builder.CloseElement(); // form-label
        __builder.AddMarkupContent(208, "\r\n            ");

        __builder.OpenElement(209, "button");
        __builder.AddAttribute(210, "class", "btn btn-purple btn-md");
        __builder.AddAttribute(211, "style", "align-self:flex-start;");
        // The print test applies the same conditions as the probe and is also disabled while
        // Printer.IsBusy is true.
        __builder.AddAttribute(212, "disabled", VM.ActionBusy || (object)Printer == null || Printer.IsOnline != true || Printer.IsBusy);
        __builder.AddAttribute(213, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>(this, () => VM.PrintTestAsync(Printer)));
        __builder.AddContent(214, L10n.Text("PixCutPrintTest", "Print"));
        __builder.CloseElement(); // print btn
        __builder.AddMarkupContent(215, "\r\n            ");

        __builder.OpenElement(216, "div");
        __builder.AddAttribute(217, "class", "settings-label-desc");
        __builder.AddContent(218, L10n.Text("PixCutStepTestDesc", "Print"));
        __builder.CloseElement(); // desc

        __builder.CloseElement(); // form-group
        __builder.AddMarkupContent(219, "\r\n\r\n        ");

        // ── Step 3: Diagnostics ──
        __builder.OpenElement(220, "div");
        __builder.AddAttribute(221, "class", "form-group");

        __builder.OpenElement(222, "label");
        __builder.AddAttribute(223, "class", "form-label");
        __builder.AddContent(224, "3. ");
        __builder.AddContent(225, L10n.Text("PixCutStepDiagnostics", "Print"));
        __builder.CloseElement(); // form-label
        __builder.AddMarkupContent(226, "\r\n            ");

        __builder.OpenElement(227, "button");
        __builder.AddAttribute(228, "class", "btn-purple-outline btn btn-md");
        __builder.AddAttribute(229, "style", "align-self:flex-start;");
        // Saving diagnostics is never disabled and is not given the printer, so it stays available
        // when no device is connected.
        __builder.AddAttribute(230, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>(this, VM.SaveDiagnosticsAsync));
        __builder.AddContent(231, L10n.Text("PixCutSaveDiagnostics", "Print"));
        __builder.CloseElement(); // diag btn
        __builder.AddMarkupContent(232, "\r\n            ");

        __builder.OpenElement(233, "div");
        __builder.AddAttribute(234, "class", "settings-label-desc");
        __builder.AddContent(235, L10n.Text("PixCutStepDiagnosticsDesc", "Print"));
        __builder.CloseElement(); // desc

        // The job summary appears only when it is non-null and uses a monospace font so that
        // aligned columns in the text line up.
        if (VM.LastJobSummary != null)
        {
            __builder.OpenElement(236, "div");
            __builder.AddAttribute(237, "class", "settings-label-desc");
            __builder.AddAttribute(238, "style", "font-family: ui-monospace, Consolas, monospace;");
            __builder.AddContent(239, VM.LastJobSummary);
            __builder.CloseElement(); // job summary
        }

        __builder.CloseElement(); // form-group
        __builder.CloseElement(); // cam-adjust-body
        __builder.CloseElement(); // cam-adjust-panel
    }

    /// <summary>
    /// The handler is attached before the await, so changes raised during the first preview refresh
    /// already reach OnVmChanged. Blazor also renders once when the await yields and again when
    /// OnInitializedAsync completes.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        VM.PropertyChanged += OnVmChanged;
        await VM.RefreshPreviewAsync();
    }

    /// <summary>
    /// InvokeAsync runs StateHasChanged on the component's dispatcher, so the handler works
    /// whichever thread raises the event. Any property name triggers a full re-render of the panel,
    /// and the returned task is not awaited.
    /// </summary>
    private void OnVmChanged(object? sender, PropertyChangedEventArgs e)
        => InvokeAsync(StateHasChanged);

    /// <summary>
    /// This removes the same handler instance that OnInitializedAsync added. If the component is
    /// disposed before that subscription happens, the removal does nothing.
    /// </summary>
    public void Dispose()
        => VM.PropertyChanged -= OnVmChanged;
}

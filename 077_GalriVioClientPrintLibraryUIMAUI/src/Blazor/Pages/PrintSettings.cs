/*
 * Builds the print settings page by hand with a RenderTreeBuilder, reading every value from
 * PrintSettingsViewModel and sending every change back through its setters and commands. Small
 * helpers for a section, switch, slider and button each open their own region, so their inner
 * sequence numbers can restart at 0 wherever they are called. On start the page fills the layout's
 * title, subtitle and active page, loads settings and subscribes to view model and culture
 * changes. Both events only trigger a re-render, and Dispose removes them. What appears depends on
 * view model state: the selected printer, whether it is a PixCut printer, and whether the add
 * dialog is open.
 */
using System.ComponentModel;
using GalriVio.Client.PrintLibrary.Models;
using GalriVio.Client.PrintLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.PrintLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Styles.Pages;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace GalriVio.Client.PrintLibrary.UI.MAUI.Blazor.Pages;

/// <summary>
/// Print settings page: the event's print options (print button, auto print, 2-inch cut), the
/// connected printers as tabs with the selected printer's fine-tuning and test print (or the PixCut
/// panel for a cutting printer), and the add-printer dialog. Everything goes through
/// <see cref="PrintSettingsViewModel"/>.
/// </summary>
[Route("/printsettings")]
public class PrintSettings : ComponentBase, IDisposable
{
    /// <summary>
    /// Every visible text is looked up here by key; L10n.F fills a value into a text, and
    /// CultureChanged drives a re-render.
    /// </summary>
    [Inject] private SettingsL10n L10n { get; set; } = default!;
    /// <summary>
    /// Holds all page state and commands. The page subscribes to its PropertyChanged in
    /// OnInitialized and disposes it in Dispose.
    /// </summary>
    [Inject] private PrintSettingsViewModel ViewModel { get; set; } = default!;
    [Inject] private SettingsLayoutViewModel Layout { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SettingsStyles>(0);
        builder.CloseComponent();

        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "style", "display: flex; flex-direction: column; flex: 1;");

        // Event print options.
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "settings-card");
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "settings-card-body");

        // Each AddSection call takes one outer sequence number (7, 8, 9) and renders its content
        // in a nested region, so each lambda numbers its own frames from 0.
        AddSection(builder, 7, "PrintButtonEnabled", "PrintButtonEnabledDesc", b =>
            AddSwitch(b, 0, ViewModel.PrintButtonEnabled, v => ViewModel.PrintButtonEnabled = v));

        AddSection(builder, 8, "AutoPrint", "AutoPrintDesc", b =>
        {
            AddSwitch(b, 0, ViewModel.AutoPrintEnabled, v => ViewModel.AutoPrintEnabled = v);
            // The count matters only while auto print is on.
            if (ViewModel.AutoPrintEnabled)
            {
                b.OpenElement(1, "select");
                b.AddAttribute(2, "class", "form-select");
                b.AddAttribute(3, "style", "max-width: 120px;");
                // The select's value and the matching option's selected flag both carry the
                // current count, so the shown choice follows the view model after each render.
                // Blazor omits selected when it is false.
                b.AddAttribute(4, "value", ViewModel.AutoPrintCount.ToString());
                // A value that fails to parse is ignored and leaves the count unchanged; "3" sets
                // AutoPrintCount to 3.
                b.AddAttribute(5, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                    e => { if (int.TryParse(e.Value?.ToString(), out var n)) ViewModel.AutoPrintCount = n; }));
                // The view model clamps the count to 1–5.
                for (var i = 1; i <= 5; i++)
                {
                    b.OpenElement(6, "option");
                    b.AddAttribute(7, "value", i.ToString());
                    b.AddAttribute(8, "selected", i == ViewModel.AutoPrintCount);
                    b.AddContent(9, i);
                    b.CloseElement();
                }
                b.CloseElement();
            }
        });

        AddSection(builder, 9, "TwoInchCut", "TwoInchCutDesc", b =>
        {
            AddSwitch(b, 0, ViewModel.TwoInchCutEnabled, v => ViewModel.TwoInchCutEnabled = v);
            // No connected printer reports a native 2-inch cut: say so and offer the calibration.
            if (ViewModel.TwoInchCutEnabled && !ViewModel.CanUseTwoInchCut)
            {
                b.OpenElement(1, "div");
                b.AddAttribute(2, "class", "settings-label-desc");
                b.AddContent(3, L10n["TwoInchCutNeedsCalibration"]);
                b.CloseElement();
                AddButton(b, 4, "btn btn-outline btn-sm", L10n["CalibrateTwoInchCut"], ViewModel.ExecuteCalibrateTwoInchCut);
            }
        });

        builder.CloseElement();
        builder.CloseElement();

        // Printers.
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "settings-card");
        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "settings-card-body");

        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "settings-tabs");
        // Read once per render. Tabs follow the list order, and comparing SelectedPrinterIndex
        // with the loop index marks the active tab.
        var printers = ViewModel.ConnectedPrinters;
        for (var i = 0; i < printers.Count; i++)
        {
            // Copies the loop variable because a for loop's i is shared by all iterations. A
            // lambda capturing i would see printers.Count after the loop, so every tab would pass
            // that index.
            var index = i;
            builder.OpenElement(16, "button");
            builder.AddAttribute(17, "class", "settings-tab " + (ViewModel.SelectedPrinterIndex == index ? "active" : ""));
            builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewModel.SelectPrinterTab(index)));
            // DisplayName wins when set; otherwise the printer's Name is shown. The same fallback
            // is used in the detail header and in the add dialog.
            builder.AddContent(19, printers[i].DisplayName ?? printers[i].Name);
            builder.CloseElement();
        }
        AddButton(builder, 20, "settings-tab", "+ " + L10n["AddPrinter"], ViewModel.OpenAddPrinterModal);
        builder.CloseElement();

        // The property pattern both null-checks and names the selected printer. AddSelectedPrinter
        // runs in region 21 so its frames can start at 0, and with no selection the not-available
        // text shows instead.
        if (ViewModel.SelectedPrinter is { } printer)
        {
            builder.OpenRegion(21);
            AddSelectedPrinter(builder, printer);
            builder.CloseRegion();
        }
        else
        {
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "settings-label-desc");
            builder.AddContent(24, L10n["PrinterNotAvailable"]);
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();

        // The dialog is rendered inside the outer div after both cards, only while
        // ShowAddPrinterModal is true.
        if (ViewModel.ShowAddPrinterModal)
        {
            builder.OpenRegion(25);
            AddPrinterModal(builder);
            builder.CloseRegion();
        }

        builder.CloseElement();
    }

    private void AddSelectedPrinter(RenderTreeBuilder builder, PrinterViewModel printer)
    {
        // Status, the OS driver settings and removal.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "settings-section");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "settings-label");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "settings-label-title");
        builder.AddContent(6, printer.DisplayName ?? printer.Name);
        builder.CloseElement();
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "settings-label-desc");
        builder.AddContent(9, L10n[printer.IsOnline ? "Online" : "Offline"]);
        builder.CloseElement();
        // The warning appears only when GetGenericDriverBrand returns a value; null means no
        // warning. L10n.F puts that value into the localised text.
        if (ViewModel.GetGenericDriverBrand(printer) is { } brand)
        {
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "field-error show");
            builder.AddContent(12, L10n.F("GenericDriverWarning", brand));
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "settings-cards");
        // The OS settings button needs CanOpenOsPrinterSettings and is hidden for online-station
        // printers, while Remove is always offered.
        if (ViewModel.CanOpenOsPrinterSettings && !printer.IsOnlineStation)
        {
            AddButton(builder, 15, "btn btn-outline btn-sm", L10n["PrinterSettings"], () => ViewModel.OpenPrinterSettings(printer));
        }
        AddButton(builder, 16, "btn btn-outline btn-sm", L10n["Remove"], () => ViewModel.RemovePrinter(printer));
        builder.CloseElement();
        builder.CloseElement();

        // A PixCut printer gets its own panel with the printer passed in. The early return skips
        // the sliders and the test print below.
        if (printer.IsPixCutPrinter)
        {
            builder.OpenComponent<PixCutSettingsPanel>(17);
            builder.AddComponentParameter(18, "Printer", printer);
            builder.CloseComponent();
            return;
        }

        // Fine-tuning, stored per printer: scale in percent, position in percent of a quarter of
        // the image's short side.
        AddSlider(builder, 19, "HorizontalScale", ViewModel.HorizontalScale, 50, 150, v => ViewModel.HorizontalScale = v);
        AddSlider(builder, 20, "VerticalScale", ViewModel.VerticalScale, 50, 150, v => ViewModel.VerticalScale = v);
        AddSlider(builder, 21, "HorizontalPosition", ViewModel.HorizontalPosition, -100, 100, v => ViewModel.HorizontalPosition = v);
        AddSlider(builder, 22, "VerticalPosition", ViewModel.VerticalPosition, -100, 100, v => ViewModel.VerticalPosition = v);

        // Test print at a chosen paper preset.
        AddSection(builder, 23, "TestPrint", "Paper", b =>
        {
            b.OpenElement(0, "select");
            b.AddAttribute(1, "class", "form-select");
            b.AddAttribute(2, "style", "max-width: 200px;");
            // As with the auto print count, the chosen index is parsed on change and ignored if it
            // is not a number. With no test print files the list is empty.
            b.AddAttribute(3, "value", ViewModel.SelectedTestPrintIndex.ToString());
            b.AddAttribute(4, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                e => { if (int.TryParse(e.Value?.ToString(), out var n)) ViewModel.SelectedTestPrintIndex = n; }));
            var files = ViewModel.TestPrintFiles;
            for (var i = 0; i < files.Count; i++)
            {
                b.OpenElement(5, "option");
                b.AddAttribute(6, "value", i.ToString());
                b.AddAttribute(7, "selected", i == ViewModel.SelectedTestPrintIndex);
                b.AddContent(8, files[i].Name);
                b.CloseElement();
            }
            b.CloseElement();
            b.OpenElement(9, "button");
            b.AddAttribute(10, "type", "button");
            // While IsTestPrinting is true the button is both styled as loading and disabled, so a
            // second test print cannot start from this page until the first ends.
            b.AddAttribute(11, "class", "btn btn-purple-solid btn-md" + (ViewModel.IsTestPrinting ? " btn-loading" : ""));
            b.AddAttribute(12, "disabled", ViewModel.IsTestPrinting);
            b.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ViewModel.ExecuteTestPrint));
            b.AddContent(14, L10n["TestPrint"]);
            b.CloseElement();
        });
    }

    private void AddPrinterModal(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "modal-overlay open");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "modal");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "modal-header");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "modal-header-left");
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "modal-title");
        builder.AddContent(10, L10n["AddPrinter"]);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(11, "button");
        builder.AddAttribute(12, "type", "button");
        builder.AddAttribute(13, "class", "modal-close");
        builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ViewModel.CloseAddPrinterModal));
        builder.AddContent(15, "×");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "modal-body");
        foreach (var available in ViewModel.AvailablePrinters)
        {
            var candidate = available;
            // Matches by Id against the connected list, so a printer already added shows a
            // disabled Added button instead of Add. The check runs for every candidate on every
            // render.
            var connected = ViewModel.ConnectedPrinters.Any(p => p.Id == candidate.Id);
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "settings-section");
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "settings-label");
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "settings-label-title");
            builder.AddContent(24, candidate.DisplayName ?? candidate.Name);
            builder.CloseElement();
            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "settings-label-desc");
            builder.AddContent(27, L10n[candidate.IsOnline ? "Online" : "Offline"]);
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(28, "button");
            builder.AddAttribute(29, "type", "button");
            builder.AddAttribute(30, "class", "btn btn-outline btn-sm");
            builder.AddAttribute(31, "disabled", connected);
            builder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewModel.AddPrinter(candidate)));
            builder.AddContent(33, L10n[connected ? "Added" : "Add"]);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(34, "div");
        builder.AddAttribute(35, "class", "modal-footer");
        // Both the × button in the header and Cancel here call CloseAddPrinterModal.
        AddButton(builder, 36, "btn btn-outline", L10n["Refresh"], ViewModel.RefreshPrinterList);
        AddButton(builder, 37, "btn btn-cancel", L10n["Cancel"], ViewModel.CloseAddPrinterModal);
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Renders a title and a description from two localisation keys above a container for the
    /// section's controls. The whole section is one region at the caller's sequence number. The
    /// content callback runs in a nested region at 12, so callbacks can reuse low sequence numbers
    /// without clashing with the frames around them.
    /// </summary>
    private void AddSection(RenderTreeBuilder builder, int sequence, string titleKey, string descKey, Action<RenderTreeBuilder> content)
    {
        builder.OpenRegion(sequence);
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
        builder.OpenRegion(12);
        content(builder);
        builder.CloseRegion();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>A switch with no settings key: the view model owns and saves the value.</summary>
    private void AddSwitch(RenderTreeBuilder builder, int sequence, bool value, Action<bool> onChanged)
    {
        // The current value goes in as DefaultValue on each render, and the callback writes the
        // new value back. "On" and "Off" are passed as keys for the switch's two labels.
        builder.OpenRegion(sequence);
        builder.OpenComponent<SwitchSettingComponent>(0);
        builder.AddComponentParameter(1, "DefaultValue", value);
        builder.AddComponentParameter(2, "TextOnKey", "On");
        builder.AddComponentParameter(3, "TextOffKey", "Off");
        builder.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<bool>(this, onChanged));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Shows the label and the current value formatted with 0.## in the current culture, so 100
    /// shows as 100 and 97.456 as 97.46. Below them, a FilledRangeSlider is bound to the same value
    /// with step 1.
    /// </summary>
    private void AddSlider(RenderTreeBuilder builder, int sequence, string labelKey, double value, double min, double max, Action<double> onChanged)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "form-group");
        builder.OpenElement(2, "label");
        builder.AddAttribute(3, "class", "form-label");
        builder.AddContent(4, L10n[labelKey]);
        builder.AddContent(5, " ");
        builder.OpenElement(6, "span");
        builder.AddAttribute(7, "class", "print-slider-val");
        builder.AddContent(8, value.ToString("0.##"));
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "print-slider-wrap");
        builder.OpenComponent<FilledRangeSlider>(11);
        builder.AddComponentParameter(12, "Min", min);
        builder.AddComponentParameter(13, "Max", max);
        builder.AddComponentParameter(14, "Step", 1d);
        builder.AddComponentParameter(15, "Value", value);
        builder.AddComponentParameter(16, "ValueChanged", EventCallback.Factory.Create<double>(this, onChanged));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// type=button keeps the button from submitting an enclosing form. The callback is created
    /// against this component, so a re-render follows after onClick runs.
    /// </summary>
    private void AddButton(RenderTreeBuilder builder, int sequence, string cssClass, string text, Action onClick)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", cssClass);
        builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        builder.AddContent(4, text);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// LoadSettings runs before the PropertyChanged subscription, so notifications raised while
    /// loading queue no re-renders. The first render follows OnInitialized anyway and reads the
    /// loaded values.
    /// </summary>
    protected override void OnInitialized()
    {
        Layout.PageTitle = "Print";
        Layout.PageSubtitle = "PrintSettingsDescription";
        Layout.ActivePage = "printsettings";
        ViewModel.LoadSettings();
        ViewModel.PropertyChanged += OnViewModelChanged;
        L10n.CultureChanged += OnCultureChanged;
    }

    /// <summary>
    /// Printer changes arrive from the print service's threads, so the re-render goes through
    /// InvokeAsync.
    /// </summary>
    private async void OnViewModelChanged(object? sender, PropertyChangedEventArgs e) =>
        await InvokeAsync(StateHasChanged);

    /// <summary>
    /// A re-render is enough after a culture change, since every text is looked up through L10n
    /// during rendering.
    /// </summary>
    private async void OnCultureChanged() => await InvokeAsync(StateHasChanged);

    public void Dispose()
    {
        // Both handlers are removed before the view model is disposed, so nothing it raises while
        // shutting down can reach this page.
        ViewModel.PropertyChanged -= OnViewModelChanged;
        L10n.CultureChanged -= OnCultureChanged;
        ViewModel.Dispose();
    }
}

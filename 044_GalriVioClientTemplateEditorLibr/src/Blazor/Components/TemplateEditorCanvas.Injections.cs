using GalriVio.Client.FileManagementLibrary.UI.MAUI.Services;
using GalriVio.Client.PrintLibrary.Services;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Models;
using GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.UserDataLibrary.Core.Models.SettingsEntry;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Blazor.Components;

/// <summary>
/// The services and the markup-side state the canvas pieces use.
/// </summary>
public partial class TemplateEditorCanvas : ComponentBase, IAsyncDisposable
{
    [Inject] private TemplateEditorViewModel ViewModel { get; set; } = null!;
    [Inject] private TemplatesViewModel TemplatesVM { get; set; } = null!;
    [Inject] private SettingsL10n L10n { get; set; } = null!;
    [Inject] private IJSRuntime JS { get; set; } = null!;
    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private IServiceProvider Services { get; set; } = null!;
    [Inject] private ISettingsService SettingsService { get; set; } = null!;
    [Inject] private BlazorMediaHelperService MediaHelper { get; set; } = null!;
    [Inject] private ToastService Toast { get; set; } = null!;
    [Inject] private FilePickerService FilePicker { get; set; } = null!;
    [Inject] private PrinterServiceBase PrinterService { get; set; } = null!;
    [Inject] private TemplateModeSuggestionService ModeSuggest { get; set; } = null!;

    /// <summary>
    /// Shortcut labels keep the Mac symbols only on a Mac.
    /// </summary>
    private static readonly bool _isMac = OperatingSystem.IsMacOS() || OperatingSystem.IsMacCatalyst();

    /// <summary>
    /// The survey rows that lead-answer layers pick their answer from; loaded in OnInitialized.
    /// </summary>
    private List<SurveyDataRow>? _surveyFields;

    /// <summary>
    /// The fill being edited for the whole multi-selection; each layer gets its own copy.
    /// </summary>
    private ColorSettingEntry? _multiFill;

    /// <summary>
    /// Group ids folded shut in the layers panel.
    /// </summary>
    private readonly HashSet<string> _collapsedGroups = new();

    /// <summary>
    /// One layer's new bounds as the canvas script sends them after a group resize.
    /// </summary>
    private sealed class GroupSizeItem
    {
        public string id { get; set; } = "";
        public double x { get; set; }
        public double y { get; set; }
        public double w { get; set; }
        public double h { get; set; }
        public double? r { get; set; }
    }
}

/*
 * Builds two comma-separated, localized summary lines for the templates of the currently selected
 * event: their canvas orientations and their output types. Initialize subscribes to the event
 * service, the three template collections and culture changes, then computes once. Every later
 * trigger funnels into Recompute, which merges the three collections and rebuilds both labels.
 * Dispose removes the same handlers, so each Initialize call should be paired with exactly one
 * Dispose.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.MediaTransformersBaseLibrary.Models.LayerEditor;
using GalriVio.Client.TemplateManagementLibrary.Models.Entities;
using GalriVio.Client.TemplateManagementLibrary.Services;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models.Entities;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.TemplateManagementLibrary.Core.Enums;

namespace GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Blazor.ViewModels;

/// <summary>
/// Read-only format and type summary of the templates assigned to the current
/// event. Derived from the templates' canvas dimensions, template type and
/// analysis layer keys. Recomputes on current event change, any
/// event-template collection change, or culture change.
/// </summary>
public class EventSettingsOutputViewModel : SettingsViewModelBase {
    private readonly ISettingsService _settingsService;
    private readonly EventManagementService _eventManagementService;
    private readonly TemplateService _templateService;
    private readonly SettingsL10n _l10n;
    private readonly IAppTelemetry _telemetry;

    /// <summary>
    /// Both labels start empty, so HasAny is false until Recompute has run.
    /// </summary>
    private string _templateFormat = "";
    private string _eventType = "";

    public EventSettingsOutputViewModel(ISettingsService settingsService,
        EventManagementService eventManagementService, TemplateService templateService,
        SettingsL10n l10n, IAppTelemetry telemetry) : base(settingsService) {
        _settingsService = settingsService;
        _eventManagementService = eventManagementService;
        _templateService = templateService;
        _l10n = l10n;
        _telemetry = telemetry;
    }

    /// <summary>
    /// Template-management link click analytics.
    /// </summary>
    public void TemplatesLinkClicked(string source) {
        // HasAny is read at click time, so the logged value reflects the labels as last
        // recomputed.
        _telemetry.Log("event_settings_templates_link_clicked", new (string, object)[] {
            ("source", source),
            ("has_templates", HasAny)
        });
    }

    public string TemplateFormat {
        get => _templateFormat;
        private set => SetProperty(ref _templateFormat, value);
    }

    public string EventType {
        get => _eventType;
        private set => SetProperty(ref _eventType, value);
    }

    /// <summary>
    /// Whether either summary line is non-empty.
    /// </summary>
    public bool HasAny => !string.IsNullOrEmpty(_templateFormat) || !string.IsNullOrEmpty(_eventType);

    /// <summary>
    /// Calling this twice would attach every handler twice and make each change recompute twice.
    /// </summary>
    public void Initialize() {
        _eventManagementService.CurrentEventChanged += OnCurrentEventChanged;
        _templateService.PhotoCaptureTemplatesOfCurrentEvent.CollectionChanged += OnTemplatesChanged;
        _templateService.VideoPrintTemplatesOfCurrentEvent.CollectionChanged += OnTemplatesChanged;
        _templateService.VideoCaptureGifTemplatesOfCurrentEvent.CollectionChanged += OnTemplatesChanged;
        _l10n.CultureChanged += OnCultureChanged;
        Recompute();
    }

    private void OnCurrentEventChanged(object sender, EventLocalEntity e) => Recompute();

    private void OnTemplatesChanged(object sender, NotifyCollectionChangedEventArgs e) => Recompute();

    private void OnCultureChanged() => Recompute();

    private void Recompute() {
        // With no event selected, both labels are cleared and no template collection is read.
        if (!_settingsService.IsEventSelected()) {
            TemplateFormat = "";
            EventType = "";
            // HasAny has no setter, so SetProperty never announces it; it must be raised
            // explicitly whenever the labels change.
            OnPropertyChanged(nameof(HasAny));
            return;
        }

        // Entries from all three collections are combined, and view models whose Template is null
        // are dropped before any label is built.
        var templates = _templateService.PhotoCaptureTemplatesOfCurrentEvent
            .Concat(_templateService.VideoPrintTemplatesOfCurrentEvent)
            .Concat(_templateService.VideoCaptureGifTemplatesOfCurrentEvent)
            .Select(vm => vm.Template)
            .Where(t => t != null)
            .ToList();

        TemplateFormat = BuildFormatLabel(templates);
        EventType = BuildTypeLabel(templates);
        OnPropertyChanged(nameof(HasAny));
    }

    private string BuildFormatLabel(List<TemplateLocalEntity> templates) {
        // A square canvas counts as neither orientation. For example, 1080x1920 and 1920x1080
        // templates together give "Portrait, Landscape" in the current culture, while an empty
        // list gives "".
        bool portrait = templates.Any(t => t.CanvasHeight > t.CanvasWidth);
        bool landscape = templates.Any(t => t.CanvasWidth > t.CanvasHeight);
        var parts = new List<string>();
        if (portrait) parts.Add(_l10n["Portrait"]);
        if (landscape) parts.Add(_l10n["Landscape"]);
        return string.Join(", ", parts);
    }

    private string BuildTypeLabel(List<TemplateLocalEntity> templates) {
        // Analysis outputs come from the catalog's layer types that carry an output label.
        var labeled = TemplateLayerCatalog.All.Where(t => !string.IsNullOrEmpty(t.OutputLabelKey)).ToList();

        // A Photo template counts as plain photo only if it uses none of the labeled layer keys. A
        // photo with such a layer is reported only through that layer's label.
        bool photo = templates.Any(t => t.TemplateType == TemplateType.Photo
            && !labeled.Any(info => UsesAnalysisLayer(t, info.Key)));
        bool hasGenericAnalysis = templates.Any(t => t.TemplateType == TemplateType.GifVideo);
        bool gifSlowMo = templates.Any(t => t.TemplateType == TemplateType.VideoPrint);

        var parts = new List<string>();
        if (photo) parts.Add(_l10n["Photo"]);
        // Labels follow catalog order, and each catalog entry is added at most once, whatever the
        // number or type of templates using it.
        foreach (var info in labeled) {
            if (templates.Any(t => UsesAnalysisLayer(t, info.Key))) {
                // With no resource name, the key is looked up through the indexer; otherwise the
                // key and resource are passed to Text.
                parts.Add(string.IsNullOrEmpty(info.OutputLabelResource)
                    ? _l10n[info.OutputLabelKey]
                    : _l10n.Text(info.OutputLabelKey, info.OutputLabelResource));
            }
        }
        // The final order is photo, then the catalog labels, then GifVideo, then VideoPrint; a
        // list with no matches gives "".
        if (hasGenericAnalysis) parts.Add(_l10n["GifVideo"]);
        if (gifSlowMo) parts.Add(_l10n["VideoPrint"]);
        return string.Join(", ", parts);
    }

    /// <summary>
    /// Unsubscribing keeps the longer-lived services from holding and recomputing a disposed view
    /// model.
    /// </summary>
    public override void Dispose() {
        base.Dispose();
        _eventManagementService.CurrentEventChanged -= OnCurrentEventChanged;
        _templateService.PhotoCaptureTemplatesOfCurrentEvent.CollectionChanged -= OnTemplatesChanged;
        _templateService.VideoPrintTemplatesOfCurrentEvent.CollectionChanged -= OnTemplatesChanged;
        _templateService.VideoCaptureGifTemplatesOfCurrentEvent.CollectionChanged -= OnTemplatesChanged;
        _l10n.CultureChanged -= OnCultureChanged;
    }

    /// <summary>
    /// Matching ignores case, and a template with null Layers never matches.
    /// </summary>
    internal static bool UsesAnalysisLayer(TemplateLocalEntity template, string key)
        => template.Layers != null && template.Layers.Any(
            l => string.Equals(l.LayerType, key, StringComparison.OrdinalIgnoreCase));
}

/*
 * Renders the template-type picker as one card per template kind that the page options allow. The
 * cards come from a fixed static list in photo, GIF/video, video-print order. OnInitialized
 * filters that list and, if the editor view model's current creating type is not among the visible
 * cards, switches it to the first visible one. Clicking a card sets the type on
 * TemplateEditorViewModel and logs a telemetry event. View model and culture change events trigger
 * a re-render, and Dispose removes both subscriptions.
 */
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Models;
using GalriVio.TemplateManagementLibrary.Core.Enums;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.ComponentModel;
using System.Linq;

namespace GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Blazor.Components;

public class TemplateEditorStepType : ComponentBase, System.IDisposable
{
    /// <summary>
    /// Each option pairs a template type with localization keys for its name and description,
    /// inline SVG icon markup and a CSS gradient for the card preview.
    /// </summary>
    private record TypeOption(TemplateType Type, string NameKey, string DescKey, string IconSvg, string Gradient);

    /// <summary>
    /// Shared by every instance; list order sets the card order and decides which type
    /// OnInitialized falls back to.
    /// </summary>
    private static readonly System.Collections.Generic.List<TypeOption> TypeOptions = new()
    {
        new TypeOption(TemplateType.Photo, "Photo", "PhotoTemplateDesc", "<svg width='28' height='28' viewBox='0 0 24 24' fill='none' stroke='currentColor' stroke-width='1.8' stroke-linecap='round' stroke-linejoin='round'><rect x='3' y='3' width='18' height='18' rx='2'/><circle cx='9' cy='9' r='2'/><path d='M21 15l-5-5L5 21'/></svg>", "linear-gradient(160deg, #E9D5FF 0%, #7F56D9 60%, #4C1D95 100%)"),
        new TypeOption(TemplateType.GifVideo, "GifVideo", "GifVideoTemplateDesc", "<svg width='28' height='28' viewBox='0 0 24 24' fill='none' stroke='currentColor' stroke-width='1.8' stroke-linecap='round' stroke-linejoin='round'><rect x='2' y='4' width='20' height='16' rx='2'/><path d='M10 9l5 3-5 3z' fill='currentColor'/></svg>", "linear-gradient(160deg, #FEF3C7 0%, #F59E0B 60%, #B45309 100%)"),
        new TypeOption(TemplateType.VideoPrint, "VideoPrint", "VideoPrintTemplateDesc", "<svg width='28' height='28' viewBox='0 0 24 24' fill='none' stroke='currentColor' stroke-width='1.8' stroke-linecap='round' stroke-linejoin='round'><rect x='6' y='3' width='12' height='6' rx='1'/><rect x='4' y='9' width='16' height='8' rx='1'/><rect x='6' y='15' width='12' height='6' rx='1'/></svg>", "linear-gradient(160deg, #D1E9FF 0%, #2E90FA 60%, #1849A9 100%)")
    };
    /// <summary>
    /// Starts as the full list and is replaced by the filtered copy in OnInitialized, which runs
    /// before the first render.
    /// </summary>
    private System.Collections.Generic.List<TypeOption> _visibleTypeOptions = TypeOptions;
    [Inject] private System.IServiceProvider Services { get; set; } = null!;
    [Inject] private GalriVio.Client.AppInformationLibrary.Interfaces.IAppTelemetry Telemetry { get; set; } = null!;
    [Inject] private SettingsL10n L10n { get; set; } = null!;
    [Inject] private TemplateEditorViewModel ViewModel { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<style>@media (max-width: 768px) {\r\n        .te-type-grid {\r\n            grid-template-columns: 1fr 1fr;\r\n            gap: 12px;\r\n        }\r\n    }\r\n</style>\r\n\r\n");
        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "te-format-section");
        builder.AddAttribute(3, "style", "text-align:center");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "te-type-grid");
        foreach (var opt in _visibleTypeOptions)
        {
            // A card is highlighted only once a type has been chosen, so matching
            // CreatingTemplateType alone is not enough.
            var isSelected = ViewModel.IsTypeChosen && ViewModel.CreatingTemplateType == opt.Type;
            builder.OpenElement(6, "button");
            builder.AddAttribute(7, "class", "te-type-card " + (isSelected ? "selected" : ""));
            // The foreach variable is fresh per iteration, so each lambda keeps its own option; an
            // EventCallback bound to this re-renders the component after the handler runs.
            builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
            {
                ViewModel.SetCreatingTemplateType(opt.Type);
                // current_step is read at click time, after the type has been set.
                Telemetry.Log("template_wizard_type_selected", new (string, object)[]
                {
                    ("template_type", opt.Type.ToString()),
                    ("current_step", ViewModel.CurrentStep)
                });
            }));
            builder.AddMarkupContent(9, "<div class=\"te-card-check\"><svg width=\"14\" height=\"14\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"3\" stroke-linecap=\"round\"><polyline points=\"20 6 9 17 4 12\"></polyline></svg></div>\r\n                ");
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "te-type-preview");
            builder.AddAttribute(12, "style", "background: " + opt.Gradient + ";");
            // The cast makes Blazor insert the SVG as raw markup instead of escaped text.
            builder.AddContent(13, (MarkupString)opt.IconSvg);
            builder.CloseElement();
            builder.AddMarkupContent(14, "\r\n                ");
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "te-type-label");
            // Label text follows the current culture, which is why CultureChanged triggers a
            // re-render.
            builder.AddContent(17, L10n[opt.NameKey]);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        var options = TemplatesPageOptions.Resolve(Services);
        _visibleTypeOptions = TypeOptions.Where(o =>
            (options.ShowPhoto || o.Type != TemplateType.Photo) &&
            (options.ShowVideoPrint || o.Type != TemplateType.VideoPrint) &&
            (options.ShowVideoGif || o.Type != TemplateType.GifVideo)).ToList();

        // Example: with ShowPhoto off and CreatingTemplateType Photo, the visible list is GifVideo
        // then VideoPrint, so GifVideo is set. With every kind hidden the grid is empty and the
        // view model is left as it is.
        if (_visibleTypeOptions.Count > 0 && !_visibleTypeOptions.Any(o => o.Type == ViewModel.CreatingTemplateType))
            ViewModel.SetCreatingTemplateType(_visibleTypeOptions[0].Type);

        ViewModel.PropertyChanged += OnViewModelChanged;
        L10n.CultureChanged += OnCultureChanged;
    }

    /// <summary>
    /// The handler is async void to fit the event signature; InvokeAsync runs StateHasChanged on
    /// the renderer's dispatcher even when the event is raised from elsewhere.
    /// </summary>
    private async void OnViewModelChanged(object? sender, PropertyChangedEventArgs e)
    {
        await InvokeAsync(StateHasChanged);
    }

    private async void OnCultureChanged()
    {
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Removes the handlers so the injected view model and localizer stop calling into this
    /// component after it leaves the page.
    /// </summary>
    public void Dispose()
    {
        ViewModel.PropertyChanged -= OnViewModelChanged;
        L10n.CultureChanged -= OnCultureChanged;
    }
}

/*
 * Builds the templates page from page options resolved once in OnInitialized and from state on
 * TemplatesViewModel, SettingsLayoutViewModel and TemplateEditorViewModel. Tab clicks write a tab
 * name into TemplatesViewModel, and the ActiveTab property maps that name back to an enabled tab
 * before the body and the library button use it. The delete confirmations read their flags and
 * target from TemplatesViewModel and call its close and confirm methods. The create and browse
 * buttons hand off to TemplateEditorViewModel, whose wizard and library modals stay in the render
 * tree. Re-rendering follows TemplatesViewModel property changes and culture changes.
 */
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Styles.Pages;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Blazor.Styles;
using GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Models;
using GalriVio.TemplateManagementLibrary.Core.Enums;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.ComponentModel;

namespace GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Blazor.Components;

/// <summary>
/// Templates page: one tab per enabled kind, the list for the active tab, two delete
/// confirmations driven by view model flags, the create button with its wizard, and the template library.
/// </summary>
[Route("/templates")]
public class Templates : ComponentBase, System.IDisposable
{
    [Inject] private System.IServiceProvider Services { get; set; } = null!;
    [Inject] private SettingsL10n L10n { get; set; } = null!;
    [Inject] private TemplatesViewModel ViewModel { get; set; } = null!;
    [Inject] private SettingsLayoutViewModel Layout { get; set; } = null!;
    /// <summary>
    /// Driven by the create and browse buttons and passed to BrowseLibraryModal as its ViewModel
    /// parameter.
    /// </summary>
    [Inject] private TemplateEditorViewModel Editor { get; set; } = null!;

    /// <summary>
    /// Placeholder until OnInitialized replaces it with the resolved options; every tab flag and
    /// ActiveTab read goes through this field.
    /// </summary>
    private TemplatesPageOptions _options = new();

    /// <summary>
    /// Recomputed on every read, several times per render, so the result always reflects both the
    /// stored tab name and the current options.
    /// </summary>
    private string ActiveTab
    {
        get
        {
            // Only the three known tab names can be open, and only when their option flag is on.
            bool IsOpen(string tab) => tab switch
            {
                "photo" => _options.ShowPhoto,
                "videogif" => _options.ShowVideoGif,
                "videoprint" => _options.ShowVideoPrint,
                _ => false
            };
            if (IsOpen(ViewModel.ActiveTab)) return ViewModel.ActiveTab;
            // Example: a stored tab of "photo" with ShowPhoto off and ShowVideoGif on yields
            // "videogif". The fallback order matches the order of the tab buttons.
            foreach (var tab in new[] { "photo", "videogif", "videoprint" })
                if (IsOpen(tab)) return tab;
            // Reached only when no kind is enabled; the photo list body then still renders below.
            return "photo";
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Style components for this page, the editor, AI assets and settings are emitted ahead of
        // the page markup.
        builder.OpenComponent<TemplatesStyles>(0);
        builder.CloseComponent();
        builder.AddMarkupContent(1, "\r\n");
        builder.OpenComponent<TemplateEditorStyles>(2);
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\r\n");
        builder.OpenComponent<AiAssetsStyles>(4);
        builder.CloseComponent();
        builder.AddMarkupContent(5, "\r\n");
        builder.OpenComponent<SettingsStyles>(6);
        builder.CloseComponent();
        builder.AddMarkupContent(7, "\r\n\r\n");

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "style", "display: flex; flex-direction: column; flex: 1;");
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "settings-card");
        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "settings-card-body");

        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "settings-tabs");
        builder.AddAttribute(16, "data-tour", "page-anchor");
        // Each tab button appears only when its kind is enabled. Its click only writes the name,
        // and the EventCallback re-renders this component afterwards.
        if (_options.ShowPhoto)
        {
            builder.OpenElement(17, "button");
            builder.AddAttribute(18, "class", "settings-tab " + (ActiveTab == "photo" ? "active" : ""));
            builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ViewModel.ActiveTab = "photo"; }));
            builder.AddContent(20, L10n["Photo"]);
            builder.CloseElement();
        }
        if (_options.ShowVideoGif)
        {
            builder.OpenElement(21, "button");
            builder.AddAttribute(22, "class", "settings-tab " + (ActiveTab == "videogif" ? "active" : ""));
            builder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ViewModel.ActiveTab = "videogif"; }));
            builder.AddContent(24, L10n["VideoAndGif"]);
            builder.CloseElement();
        }
        if (_options.ShowVideoPrint)
        {
            builder.OpenElement(25, "button");
            builder.AddAttribute(26, "class", "settings-tab " + (ActiveTab == "videoprint" ? "active" : ""));
            builder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ViewModel.ActiveTab = "videoprint"; }));
            builder.AddContent(28, L10n["VideoPrint"]);
            builder.CloseElement();
        }
        // The library opens on the active tab's kind, as the view model opens it for the kind being created.
        builder.OpenElement(92, "button");
        builder.AddAttribute(93, "class", "btn btn-secondary btn-md te-browse-library");
        builder.AddAttribute(94, "style", "margin-left: auto;");
        builder.AddAttribute(95, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
        {
            // Any tab name other than "videogif" or "videoprint" maps to Photo, matching the
            // ActiveTab fallback.
            Editor.SetCreatingTemplateType(ActiveTab switch { "videogif" => TemplateType.GifVideo, "videoprint" => TemplateType.VideoPrint, _ => TemplateType.Photo });
            Editor.OpenBrowseModal();
        }));
        builder.AddContent(96, L10n["BrowseLibrary"]);
        builder.CloseElement();
        builder.OpenElement(86, "button");
        builder.AddAttribute(87, "class", "btn btn-purple-solid btn-md te-create-template");
        builder.AddAttribute(88, "style", "margin-left: 8px;");
        // The method group is wrapped as an EventCallback so the page re-renders after the wizard
        // is opened.
        builder.AddAttribute(89, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Editor.OpenWizardModal));
        builder.AddContent(90, L10n["CreateNew"]);
        builder.CloseElement();
        builder.CloseElement();

        // Exactly one tab body renders, chosen through ActiveTab so a stored tab whose kind is
        // disabled is replaced by an enabled one.
        if (ActiveTab == "photo")
        {
            builder.OpenComponent<TemplatesPhotoTab>(29);
            builder.CloseComponent();
        }
        else if (ActiveTab == "videogif")
        {
            builder.OpenComponent<TemplatesVideoGifTab>(30);
            builder.CloseComponent();
        }
        else if (ActiveTab == "videoprint")
        {
            builder.OpenComponent<TemplatesVideoPrintTab>(31);
            builder.CloseComponent();
        }

        // Overlay clicks cancel. The inner box stops click propagation, so clicks on the dialog
        // itself, including its buttons, do not reach the overlay handler.
        if (ViewModel.ShowDeleteModal)
        {
            var templateName = ViewModel.TemplateToDelete?.Template?.Name;
            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "confirm-modal-overlay open");
            builder.AddAttribute(34, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ViewModel.CloseDeleteModal));
            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", "confirm-modal");
            builder.AddEventStopPropagationAttribute(37, "onclick", true);
            builder.AddMarkupContent(38, "<div class=\"confirm-modal-icon\"><svg width=\"24\" height=\"24\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><polyline points=\"3 6 5 6 21 6\"></polyline>\r\n                                <path d=\"M19 6v14a2 2 0 01-2 2H7a2 2 0 01-2-2V6m3 0V4a2 2 0 012-2h4a2 2 0 012 2v2\"></path></svg></div>\r\n                        ");
            builder.OpenElement(39, "h3");
            builder.AddAttribute(40, "class", "confirm-modal-title");
            builder.AddContent(41, "Delete \"");
            // Falls back to the entry's Title when the template has no name; if both are null the
            // quotes enclose nothing.
            builder.AddContent(42, string.IsNullOrEmpty(templateName) ? ViewModel.TemplateToDelete?.Title : templateName);
            builder.AddContent(43, "\"?");
            builder.CloseElement();
            builder.AddMarkupContent(44, "\r\n                        ");
            builder.OpenElement(45, "p");
            builder.AddAttribute(46, "class", "confirm-modal-desc");
            builder.AddContent(47, L10n["CannotBeUndone"]);
            builder.CloseElement();
            builder.AddMarkupContent(48, "\r\n                        ");
            builder.OpenElement(49, "div");
            builder.AddAttribute(50, "class", "confirm-modal-actions");
            builder.OpenElement(51, "button");
            builder.AddAttribute(52, "class", "btn btn-cancel");
            builder.AddAttribute(53, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ViewModel.CloseDeleteModal));
            builder.AddContent(54, L10n["Cancel"]);
            builder.CloseElement();
            builder.AddMarkupContent(55, "\r\n                            ");
            builder.OpenElement(56, "button");
            builder.AddAttribute(57, "class", "btn btn-danger");
            builder.AddAttribute(58, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ViewModel.ConfirmDelete));
            builder.AddContent(59, L10n["Delete"]);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        // Independent of the first flag: if both flags are set, both overlays render, with this
        // one emitted after the first.
        if (ViewModel.ShowDeleteFromEventModal)
        {
            var templateName = ViewModel.TemplateToDelete?.Template?.Name;
            builder.OpenElement(60, "div");
            builder.AddAttribute(61, "class", "confirm-modal-overlay open");
            builder.AddAttribute(62, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ViewModel.CloseDeleteFromEventModal));
            builder.OpenElement(63, "div");
            builder.AddAttribute(64, "class", "confirm-modal");
            builder.AddEventStopPropagationAttribute(65, "onclick", true);
            builder.AddMarkupContent(66, "<div class=\"confirm-modal-icon\"><svg width=\"24\" height=\"24\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><polyline points=\"3 6 5 6 21 6\"></polyline>\r\n                                <path d=\"M19 6v14a2 2 0 01-2 2H7a2 2 0 01-2-2V6m3 0V4a2 2 0 012-2h4a2 2 0 012 2v2\"></path></svg></div>\r\n                        ");
            builder.OpenElement(67, "h3");
            builder.AddAttribute(68, "class", "confirm-modal-title");
            // Unlike the first dialog, this title is a localized format string filled with the
            // same name-or-title choice.
            builder.AddContent(69, L10n.F("DeleteTemplateTitleFormat", new object[]
            {
                string.IsNullOrEmpty(templateName) ? ViewModel.TemplateToDelete?.Title ?? "" : templateName
            }));
            builder.CloseElement();
            builder.AddMarkupContent(70, "\r\n                        ");
            builder.OpenElement(71, "p");
            builder.AddAttribute(72, "class", "confirm-modal-desc");
            builder.AddContent(73, L10n["YouCanReadFromLibraryLater"]);
            builder.CloseElement();
            builder.AddMarkupContent(74, "\r\n                        ");
            builder.OpenElement(75, "div");
            builder.AddAttribute(76, "class", "confirm-modal-actions");
            builder.OpenElement(77, "button");
            builder.AddAttribute(78, "class", "btn btn-cancel");
            builder.AddAttribute(79, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ViewModel.CloseDeleteFromEventModal));
            builder.AddContent(80, L10n["Cancel"]);
            builder.CloseElement();
            builder.AddMarkupContent(81, "\r\n                            ");
            builder.OpenElement(82, "button");
            builder.AddAttribute(83, "class", "btn btn-danger");
            builder.AddAttribute(84, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ViewModel.ConfirmDeleteFromEvent));
            builder.AddContent(85, L10n["Delete"]);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        // Both modals stay in the tree on every render; the wizard gets no parameters here, while
        // the library modal is handed the editor view model.
        builder.OpenComponent<TemplateEditorWizardModal>(91);
        builder.CloseComponent();
        builder.OpenComponent<BrowseLibraryModal>(97);
        builder.AddComponentParameter(98, "ViewModel", Editor);
        builder.CloseComponent();

        // Closes the card body, the card and the outer flex column opened at the top.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        // Options are resolved before the first render so the tab buttons and ActiveTab see the
        // real flags.
        _options = TemplatesPageOptions.Resolve(Services);
        // Sets the title, subtitle value and active page id that the surrounding layout reads from
        // the shared layout view model.
        Layout.PageTitle = "Templates";
        Layout.PageSubtitle = "TemplatesDescription";
        Layout.ActivePage = "templates";
        // Only TemplatesViewModel changes are observed; changes on the editor view model reach
        // this page only through its own event callbacks.
        ViewModel.PropertyChanged += OnViewModelChanged;
        L10n.CultureChanged += OnCultureChanged;
    }

    /// <summary>
    /// The handler is async void to fit the event signature; InvokeAsync runs StateHasChanged on
    /// the renderer's dispatcher.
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
    /// Unsubscribes both handlers so the injected services stop re-rendering the page after it is
    /// disposed.
    /// </summary>
    public void Dispose()
    {
        ViewModel.PropertyChanged -= OnViewModelChanged;
        L10n.CultureChanged -= OnCultureChanged;
    }
}

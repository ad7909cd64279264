/*
 * Plugs the video-print kind into the shared templates tab. The injected video-print view model
 * provides the change notifications, the list, loading and duplication. The base class renders the
 * rows and routes their actions.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.TemplateManagementLibrary.Models.ViewModels;
using Microsoft.AspNetCore.Components;

namespace GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Blazor.Components;

/// <summary>
/// The templates page's video-print tab: the current event's video-print templates.
/// </summary>
public class TemplatesVideoPrintTab : TemplatesTabBase
{
    /// <summary>
    /// The overrides below all read this one instance, keeping the subscribed view model and the
    /// rendered Templates the same object.
    /// </summary>
    [Inject] private TemplatesVideoPrintViewModel ViewModel { get; set; } = null!;

    protected override INotifyPropertyChanged TabViewModel => ViewModel;
    protected override ObservableCollection<TemplateCurrentEventViewModel> Items => ViewModel.Templates;
    protected override void LoadTemplates() => ViewModel.LoadTemplates();
    protected override Task DuplicateAsync(TemplateCurrentEventViewModel template) => ViewModel.DuplicateTemplateAsync(template);
}

/*
 * Coordinates the templates page across three per-type child view models (photo, gif/video and
 * video print). It tracks the active tab and two confirmation modals that share one
 * TemplateToDelete. The confirm methods choose a child from the template's TemplateType and hand
 * the delete or remove-from-event work to it. Each open, cancel and confirm step logs a telemetry
 * event when a telemetry sink was provided. An Open method has to run before its Confirm, because
 * the confirm methods act on the stored target and both reset paths clear it.
 */
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.TemplateManagementLibrary.Models.Entities;
using GalriVio.Client.TemplateManagementLibrary.Models.ViewModels;
using GalriVio.Client.TemplateManagementLibrary.Services;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.FoundationLibrary;
using GalriVio.TemplateManagementLibrary.Core.Enums;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Blazor.ViewModels;

public class TemplatesViewModel : ObservableObject
{
    /// <summary>
    /// Because of the Conditional attribute, calls to Log and their interpolated arguments are
    /// compiled out unless GALRIVIO_DEBUG_VERBOSE is defined.
    /// </summary>
    [System.Diagnostics.Conditional("GALRIVIO_DEBUG_VERBOSE")]
    private static void Log(string message)
    { }

    private readonly TemplatesPhotoViewModel? _photoVm;
    private readonly TemplatesVideoGifViewModel? _videoGifVm;
    private readonly TemplatesVideoPrintViewModel? _videoPrintVm;
    private readonly IAppTelemetry? _telemetry;

    /// <summary>
    /// Starts as "photo". Telemetry is logged only when SetProperty reports a real change, so
    /// selecting the same tab again logs nothing.
    /// </summary>
    private string _activeTab = "photo";
    private bool _showDeleteModal;
    private bool _showDeleteFromEventModal;
    /// <summary>
    /// Both modals use this single field, and closing either one sets it back to null.
    /// </summary>
    private TemplateCurrentEventViewModel? _templateToDelete;

    public TemplatesViewModel()
    {
    }

    public TemplatesViewModel(
        TemplatesPhotoViewModel? photoVm,
        TemplatesVideoGifViewModel? videoGifVm,
        TemplatesVideoPrintViewModel? videoPrintVm,
        IAppTelemetry? telemetry = null)
    {
        _photoVm = photoVm;
        _videoGifVm = videoGifVm;
        _videoPrintVm = videoPrintVm;
        _telemetry = telemetry;
    }

    public string ActiveTab
    {
        get => _activeTab;
        set
        {
            if (SetProperty(ref _activeTab, value))
            {
                Log($"ActiveTab changed -> '{value}'");
                // A null tab value is logged as an empty string.
                _telemetry?.Log("templates_tab_selected", ("tab", value ?? ""));
            }
        }
    }

    public bool ShowDeleteModal
    {
        get => _showDeleteModal;
        set => SetProperty(ref _showDeleteModal, value);
    }

    public bool ShowDeleteFromEventModal
    {
        get => _showDeleteFromEventModal;
        set => SetProperty(ref _showDeleteFromEventModal, value);
    }

    public TemplateCurrentEventViewModel? TemplateToDelete
    {
        get => _templateToDelete;
        set => SetProperty(ref _templateToDelete, value);
    }

    public void OpenDeleteModal(TemplateCurrentEventViewModel template)
    {
        TemplateToDelete = template;
        ShowDeleteModal = true;
    }

    public void CloseDeleteModal()
    {
        // The cancel event is logged before the reset, so the stored template's type is still
        // available. If there is none, an empty string is logged.
        _telemetry?.Log("template_delete_cancelled",
            ("template_type", TemplateToDelete?.Template.TemplateType.ToString() ?? ""),
            ("active_tab", _activeTab ?? ""));
        ResetDeleteModalState();
    }

    public void OpenDeleteFromEventModal(TemplateCurrentEventViewModel template)
    {
        TemplateToDelete = template;
        ShowDeleteFromEventModal = true;

        // Counts the templates currently shown for the template's type, taken before any removal.
        // For example, a photo template while the photo tab lists 3 logs 3. A missing child view
        // model or an unmatched type logs 0.
        var activeTemplateCount = template.Template.TemplateType switch
        {
            TemplateType.Photo => _photoVm?.Templates.Count ?? 0,
            TemplateType.GifVideo => _videoGifVm?.Templates.Count ?? 0,
            TemplateType.VideoPrint => _videoPrintVm?.Templates.Count ?? 0,
            _ => 0,
        };

        _telemetry?.Log("template_remove_from_event_opened",
            ("template_type", template.Template.TemplateType.ToString()),
            ("is_pristine", template.IsPristine),
            ("active_template_count", activeTemplateCount));
    }

    public void CloseDeleteFromEventModal()
    {
        _telemetry?.Log("template_remove_from_event_cancelled",
            ("template_type", TemplateToDelete?.Template.TemplateType.ToString() ?? ""),
            ("active_tab", _activeTab ?? ""));
        ResetDeleteFromEventModalState();
    }

    /// <summary>
    /// This clears only the delete modal's flag. ShowDeleteFromEventModal is left as it is.
    /// </summary>
    private void ResetDeleteModalState()
    {
        ShowDeleteModal = false;
        TemplateToDelete = null;
    }

    private void ResetDeleteFromEventModalState()
    {
        ShowDeleteFromEventModal = false;
        TemplateToDelete = null;
    }

    /// <summary>
    /// Telemetry is logged before the delete runs. A type with no matching case, or a missing child
    /// view model, deletes nothing but is still logged. The reset waits for the child's delete to
    /// finish, so the modal state stays set until then.
    /// </summary>
    public async void ConfirmDelete()
    {
        if (TemplateToDelete != null)
        {
            _telemetry?.Log("template_deleted",
                ("template_type", TemplateToDelete.Template.TemplateType.ToString()),
                ("active_tab", _activeTab ?? ""),
                ("is_pristine", TemplateToDelete.IsPristine));

            switch (TemplateToDelete.Template.TemplateType)
            {
                case TemplateType.Photo:
                    if (_photoVm != null)
                        await _photoVm.DeleteTemplateAsync(TemplateToDelete);
                    break;
                case TemplateType.GifVideo:
                    if (_videoGifVm != null)
                        await _videoGifVm.DeleteTemplateAsync(TemplateToDelete);
                    break;
                case TemplateType.VideoPrint:
                    if (_videoPrintVm != null)
                        await _videoPrintVm.DeleteTemplateAsync(TemplateToDelete);
                    break;
            }
        }
        ResetDeleteModalState();
    }

    /// <summary>
    /// Unlike ConfirmDelete, this runs synchronously. It uses the same type-to-child mapping and
    /// only unlinks the template from the event.
    /// </summary>
    public void ConfirmDeleteFromEvent()
    {
        if (TemplateToDelete != null)
        {
            _telemetry?.Log("template_removed_from_event",
                ("template_type", TemplateToDelete.Template.TemplateType.ToString()),
                ("active_tab", _activeTab ?? ""));

            switch (TemplateToDelete.Template.TemplateType)
            {
                case TemplateType.Photo:
                    _photoVm?.RemoveTemplateFromEvent(TemplateToDelete);
                    break;
                case TemplateType.GifVideo:
                    _videoGifVm?.RemoveTemplateFromEvent(TemplateToDelete);
                    break;
                case TemplateType.VideoPrint:
                    _videoPrintVm?.RemoveTemplateFromEvent(TemplateToDelete);
                    break;
            }
        }
        ResetDeleteFromEventModalState();
    }
}

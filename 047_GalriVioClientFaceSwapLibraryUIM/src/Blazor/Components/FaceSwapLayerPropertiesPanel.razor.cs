/*
 * Lets the user pick a gallery and a target for a face-swap layer whose choice lives in a JSON
 * settings string, two-way bound through SettingsJson and SettingsJsonChanged. On every parameter
 * set it reads both ids from the JSON, rebuilds the gallery list from the current event's
 * galleries and loads the selected gallery's targets. Each edit writes new JSON, re-reads the ids
 * from it and raises SettingsJsonChanged. A change to the event's gallery collection reruns the
 * rebuild on the component's dispatcher, and the subscription made in OnInitialized is removed in
 * Dispose.
 */
using System.Collections.Specialized;
using GalriVio.Client.FaceSwapLibrary.Models;
using GalriVio.Client.FaceSwapLibrary.Models.Entities;
using GalriVio.Client.FaceSwapLibrary.Models.ViewModels;
using GalriVio.Client.FaceSwapLibrary.Services;
using GalriVio.Client.FaceSwapLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.UserDataLibrary.Core.Enums;
using Microsoft.AspNetCore.Components;

namespace GalriVio.Client.FaceSwapLibrary.UI.MAUI.Blazor.Components;

public partial class FaceSwapLayerPropertiesPanel : IDisposable
{
    private string? _galleryId;
    private string? _targetId;
    /// <summary>
    /// Gallery id for which _targets was last loaded, so LoadTargets reloads only when the selected
    /// gallery differs.
    /// </summary>
    private string? _targetsOfGalleryId;

    private List<FaceSwapGalleryLocalEntity> _galleries = [];
    private List<FaceSwapTargetLocalEntity> _targets = [];
    /// <summary>
    /// A null id means nothing is selected and is not missing; a set id absent from the loaded list
    /// is missing.
    /// </summary>
    private bool IsGalleryMissing => _galleryId != null && !_galleries.Any(g => g.CloudId == _galleryId);
    private bool IsTargetMissing => _targetId != null && !_targets.Any(t => t.CloudId == _targetId);

    [Parameter]
    public string? SettingsJson { get; set; }
    [Parameter]
    public EventCallback<string> SettingsJsonChanged { get; set; }

    [Inject]
    private SettingsL10n L10n { get; set; } = null!;
    [Inject]
    private BlazorMediaHelperService MediaHelper { get; set; } = null!;
    [Inject]
    private FaceSwapTargetService Targets { get; set; } = null!;
    [Inject]
    private FaceSwapGalleryService Galleries { get; set; } = null!;

    protected override void OnInitialized()
    {
        Galleries.GalleriesOfCurrentEvent.CollectionChanged += OnGalleriesChanged;
    }

    protected override void OnParametersSet()
    {
        (_galleryId, _targetId) = FaceSwapLayerSettings.Read(SettingsJson);
        _galleries = BuildGalleries();
        LoadTargets();
    }

    private List<FaceSwapGalleryLocalEntity> BuildGalleries() =>
        Galleries.GalleriesOfCurrentEvent.ToList().Select(x => x.GalleryEntity)
            .Where(g => g != null && !string.IsNullOrWhiteSpace(g.CloudId)).ToList();

    private void LoadTargets()
    {
        // Both ids start null, so with no gallery selected the first call returns early and
        // _targets stays empty.
        if (_galleryId == _targetsOfGalleryId) return;
        _targetsOfGalleryId = _galleryId;
        var gallery = _galleries.FirstOrDefault(g => g.CloudId == _galleryId);
        // A gallery id not found in _galleries gives an empty list; targets need
        // IsCloudObjectExist and a non-blank CloudId.
        _targets = gallery == null ? [] : Targets.GetTargetsOfGallery(gallery).Where(t => t.IsCloudObjectExist && !string.IsNullOrWhiteSpace(t.CloudId)).ToList();
    }

    private Task OnGalleryChangedAsync(ChangeEventArgs e)
    {
        // Passing null as the target clears it whenever the gallery changes, and re-reading the
        // written JSON keeps the fields equal to what is emitted.
        var json = FaceSwapLayerSettings.Write(SettingsJson, e.Value?.ToString(), null);
        (_galleryId, _targetId) = FaceSwapLayerSettings.Read(json);
        LoadTargets();
        return SettingsJsonChanged.InvokeAsync(json);
    }

    private Task SelectTargetAsync(string? targetCloudId)
    {
        var json = FaceSwapLayerSettings.Write(SettingsJson, _galleryId, targetCloudId);
        (_galleryId, _targetId) = FaceSwapLayerSettings.Read(json);
        return SettingsJsonChanged.InvokeAsync(json);
    }

    private void OnGalleriesChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // The collection event may fire off the render thread, so the update is queued through
        // InvokeAsync and its task is discarded.
        _ = InvokeAsync(() =>
        {
            _galleries = BuildGalleries();
            // Clearing the marker makes LoadTargets reload even when the selected gallery id has
            // not changed.
            _targetsOfGalleryId = null;
            LoadTargets();
            StateHasChanged();
        });
    }

    private string T(string key) => L10n.Text(key, "FaceSwap");

    public void Dispose() => Galleries.GalleriesOfCurrentEvent.CollectionChanged -= OnGalleriesChanged;

    private static readonly MarkupString CheckIcon = new("<svg width=\"10\" height=\"10\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"#fff\" stroke-width=\"4\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><polyline points=\"20 6 9 17 4 12\"/></svg>");
}

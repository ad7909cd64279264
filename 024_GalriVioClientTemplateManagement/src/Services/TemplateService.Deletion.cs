/*
 * Deletes templates on this device and, where they have a cloud copy, on the server. It then asks
 * the galleries to refresh. The delete paths first clear the template's event links: links with a
 * cloud copy go through DeleteRequest, others are removed at once. The template row is removed
 * locally only once it has no cloud id and is flagged deleted. DeleteCloudAsync sets that state
 * only after a successful server call. The file also copies or clears a template's event links and
 * holds helpers for media that is still uploading or missing.
 */
using GalriVio.BaseClassLibrary.Core.Interfaces;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.MediaTransformersBaseLibrary.Core.Extensions;
using GalriVio.TemplateManagementLibrary.Core.Enums;
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.FileManagementLibrary.Models.Entities;
using GalriVio.Client.ImageProcessorLibrary.Models.Entities;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.MediaTransformersBaseLibrary.Interfaces;
using GalriVio.Client.TemplateManagementLibrary.Models;
using GalriVio.Client.TemplateManagementLibrary.Models.Entities;
using GalriVio.Client.TemplateManagementLibrary.Repositories;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.VideoProcessorLibrary.Interfaces;
using GalriVio.Client.VideoProcessorLibrary.Models.Entities;
using GalriVio.BaseClassLibrary.Core.Responses;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;

namespace GalriVio.Client.TemplateManagementLibrary.Services;
public partial class TemplateService : INotifyPropertyChanged, ITemplateLayerLookup
{
    public record UpdateRequest(int ForceChangeId);
    public record OrderChangeRequest(int FromId, int ToOrder, TemplateType Type);
    public record GetRequest(EntityDbInfo DbInfo);

    /// <summary>
    /// Fixed lookup from a template key to an image file name, built once and shared by every
    /// instance.
    /// </summary>
    private static readonly Dictionary<string, string> defaultTemplateCoverImages = new()
    {
        { "photo1", "template1.jpg" },
        { "photovideo1", "templatevideo1.jpg" },
        { "photomulti1", "template2.jpg" },
        { "photofaceswap1", "template3.jpg" },
        { "photoeffect1", "template4.jpg" },
        { "photofaceswap2", "template5.jpg" },
        { "photoeffect2", "template6.jpg" }
    };

    /// <summary>
    /// A null entity returns without doing anything. Links are cleared before the template so no
    /// link is left pointing at a removed template.
    /// </summary>
    internal async Task DeleteAsync(TemplateLocalEntity? entity)
    {

        if (entity == null)
            return;

        var junctions = TemplateEventJunctionRepository.GetListByTemplateLocalId(entity.LocalId);
        foreach (var j in junctions)
        {
            if (j.IsCloudObjectExist)
                TemplateEventJunctionRepository.DeleteRequest(j);
            else
                TemplateEventJunctionRepository.Delete(j);
        }

        // bulutta hic kaydi yoksa (henuz bulut ID'si olmadan silinmis) cloud'a sorulmaz, gereksiz hata log'u olusturmamak icin local olarak hemen silinir
        if (!entity.IsCloudObjectExist)
            TemplateRepository.Delete(entity);
        else
        {
            // The template is first marked through DeleteRequest; it is removed below only if the
            // server call succeeded.
            TemplateRepository.DeleteRequest(entity);
            await DeleteCloudAsync(entity);

            // If the user is signed out, does not own the template, or the server call fails, the
            // entity stays marked and is not removed.
            if (entity.CloudId == null && entity.Deleted)
                TemplateRepository.Delete(entity);
        }

        // Both photo and video/gif galleries are refreshed whatever the template's type.
        RequestUpdateCurrentPhotoTemplateGallery(entity.LocalId);
        RequestUpdateCurrentVideoGifTemplateGallery(entity.LocalId);
    }

    /// <summary>
    /// Returns without touching the entity when no user id is set or the template belongs to
    /// someone else.
    /// </summary>
    private async Task DeleteCloudAsync(TemplateLocalEntity entity)
    {
        if (string.IsNullOrEmpty(_auth.UserId))
            return;

        if (!entity.IsOwnedByUser(_auth.UserId))
            return;

        var request = new GalriVio.TemplateManagementLibrary.Core.Models.Api.GetTemplateRequest
        {
            CurrentServerVersion = entity.ActiveServerVersion,
            CloudId = entity.CloudId
        };

        var response = await _apiClientService.SendPostRequest<GalriVio.TemplateManagementLibrary.Core.Models.Api.GetTemplateRequest, GalriVio.TemplateManagementLibrary.Core.Models.Api.GetTemplateResponse>
        (
            "template/deletetemplate", 
            request
        );

        if (entity == null)
            return;

        // On success the entity is turned into the "cloud deleted" state the callers check for. On
        // failure it is left exactly as it was.
        if (response.Success)
        {
            entity.CloudId = null;
            entity.Deleted = true;
            entity.CurrentSyncStatus = SyncStatus.CloudDeleted;
            TemplateRepository.Update(entity, false);
        }
    }

    /// <summary>
    /// Follows the same steps as DeleteAsync, starting from a local id. Only the galleries for the
    /// template's own type are refreshed, and a type outside the three cases refreshes none.
    /// </summary>
    public async Task DeleteTemplateAsync(int localId)
    {
        var entity = TemplateRepository.GetById(localId);
        if (entity == null)
            return;

        var junctions = _templateEventJunctionRepository.GetListByTemplateLocalId(entity.LocalId);
        foreach (var j in junctions)
        {
            if (j.IsCloudObjectExist)
                _templateEventJunctionRepository.DeleteRequest(j);
            else
                _templateEventJunctionRepository.Delete(j);
        }

        // bulutta hic kaydi yoksa (henuz bulut ID'si olmadan silinmis) cloud'a sorulmaz, gereksiz hata log'u olusturmamak icin local olarak hemen silinir
        if (!entity.IsCloudObjectExist)
            _templateRepository.Delete(entity);
        else
        {
            _templateRepository.DeleteRequest(entity);
            await DeleteCloudAsync(entity);

            if (entity.CloudId == null && entity.Deleted)
                _templateRepository.Delete(entity);
        }

        switch (entity.TemplateType)
        {
            case TemplateType.Photo:
                RequestUpdateCurrentPhotoTemplateGallery(entity.LocalId);
                RequestUpdateAllLocalPhotoTemplates(entity.LocalId);
                break;
            case TemplateType.GifVideo:
                RequestUpdateCurrentVideoGifTemplateGallery(entity.LocalId);
                RequestUpdateAllLocalVideoGifTemplates(entity.LocalId);
                break;
            case TemplateType.VideoPrint:
                RequestUpdateCurrentVideoPrintTemplateGallery(entity.LocalId);
                RequestUpdateAllLocalVideoTemplates(entity.LocalId);
                break;
        } 
    }

    /// <summary>
    /// Walks the source event's links in ascending SortOrder, so the target receives the templates
    /// in the source's order. Each template is fetched by its local id and added to the target
    /// event.
    /// </summary>
    public void CopyEventJuncs(EntityDbInfo from, EntityDbInfo to)
    {
        var juncs = TemplateEventJunctionRepository
            .GetListByEventLocalId(from.LocalId)
            .OrderBy(x => x.SortOrder);

        foreach (var j in juncs)
        {
            var template = TemplateRepository
                .GetById(j.TemplateLocalId);

            AddTemplateToEvent(template, to);
        }
    }

    /// <summary>
    /// Unlike the template delete paths, every link here is removed outright, including links that
    /// have a cloud copy.
    /// </summary>
    public void DeleteEventJuncs(EntityDbInfo entityDbInfo)
    {
        var juncs = TemplateEventJunctionRepository.GetListByEventLocalId(entityDbInfo.LocalId);

        foreach (var j in juncs.OrderBy(x => x.SortOrder))
        {
            TemplateEventJunctionRepository.Delete(j);
        }
    }

    /// <summary>
    /// Public, readable, non-indexer properties of LayerRenderInput other than Media, sorted by
    /// ordinal name so that enumeration order is the same on every run; computed once per type.
    /// </summary>
    private static readonly PropertyInfo[] _layerRenderInputProps = typeof(LayerRenderInput)
        .GetProperties(BindingFlags.Instance | BindingFlags.Public)
        .Where(p => p.CanRead && p.GetIndexParameters().Length == 0 && p.Name != nameof(LayerRenderInput.Media))
        .OrderBy(p => p.Name, StringComparer.Ordinal)
        .ToArray();


    private enum PendingMediaState { Ready, Uploading, Unavailable }

    /// <summary>
    /// Passed by ref so that a waiting list created inside TrackPendingMedia is seen by the caller.
    /// </summary>
    private struct PendingMediaContext
    {
        public List<string>? waiting; public TemplateService service;
        public TemplateLocalEntity template; public bool videoCover;
    }

    /// <summary>
    /// Uploading media is added to the waiting list, which is created on first use. Unavailable
    /// media is logged only once per template and media pair: for template 7 and "cover" the key is
    /// "7:cover", and a second call with that key writes nothing. Ready does nothing.
    /// </summary>
    private void TrackPendingMedia(string what, PendingMediaState state, ref PendingMediaContext d)
    {
        if (state == PendingMediaState.Uploading)
            (d.waiting ??= new()).Add(what);
        else if (state == PendingMediaState.Unavailable)
        {
            if (_pendingMediaGiveUpLogged.TryAdd($"{d.template.LocalId}:{what}", 0))
                Trace.WriteLine($"[TPLWAIT] sablon={d.template.LocalId} '{d.template.Name}' {what} yerelde yok ya da yuklemesi kalici basarisiz → kimliksiz gidiyor");
        }
    }

    /// <summary>
    /// Looks up the local id in the video repository when videoCover is set, otherwise in the image
    /// repository.
    /// </summary>
    private CloudSyncableObject GetCoverMedia(int localId, ref PendingMediaContext d)
    {
        return d.videoCover
            ? _videoService.Repository!.GetById(localId)
            : _imageService.Repository!.GetById(localId)!;
    }
}

using System.Collections.Concurrent;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.Json;
using GalriVio.Client.ApiClientLibrary.Services;
using GalriVio.Client.AudioProcessorLibrary.Services;
using GalriVio.Client.CommonLibrary.Helpers;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.FileManagementLibrary.Models.Entities;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.LocalDatabaseLibrary.Repositories;
using GalriVio.Client.TemplateManagementLibrary.Models.Entities;
using GalriVio.Client.TemplateManagementLibrary.Repositories;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.VideoProcessorLibrary.Services;
using GalriVio.Client.SettingsLibrary.Enums;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.TemplateManagementLibrary.Core.Enums;
using TemplateDto = GalriVio.TemplateManagementLibrary.Core.Models.Dto.TemplateDto;
using System.IO.Compression;
using GalriVio.Client.TemplateManagementLibrary.Models.ViewModels;
using Microsoft.Extensions.Logging;

#if !IOS && !ANDROID
#endif

namespace GalriVio.Client.TemplateManagementLibrary.Services;

public partial class TemplateService : INotifyPropertyChanged, GalriVio.Client.MediaTransformersBaseLibrary.Interfaces.ITemplateLayerLookup
{
    private async Task ProcessUpdateAllLocalPhotoTemplatesAsync(UpdateRequest request, CancellationToken token)
    {
        if (!_auth.IsLoggedIn)
            return;

        // Taken before the templates are read; an id queued after this stays for the next pass.
        HashSet<int> forceIds = updateAllLocalPhotoTemplatesForceIds.Keys.Where(id => updateAllLocalPhotoTemplatesForceIds.TryRemove(id, out _)).ToHashSet();

        EventModeSetting eventMode = _settingsService.GetValue<EventModeSetting>("EventMode");
        IsInternetRequiredTemplatesAllowed = eventMode != EventModeSetting.Offline;

        List<TemplateEventJunctionLocalEntity> templateEventJunctions = TemplateEventJunctionRepository
            .GetListByEventLocalId(currentEventInfo?.LocalId ?? -1)
            .OrderBy(x => x.SortOrder)
            .ToList();

        List<TemplateLocalEntity> newEffectsOfCurrentEvent = TemplateRepository
            .GetByLocalIds(templateEventJunctions.Select(x => x.TemplateLocalId).ToList())
            .Where(x => !x.IsDefault && x.TemplateType == TemplateType.Photo)
            .ToList();

        List<TemplateLocalEntity> newEffectsList = TemplateRepository.GetAll()
            .Where(x => x.LocalId > 0 && !x.IsDefault
                && !x.NotReadyToUse
                && x.TemplateType == TemplateType.Photo
                && x.IsOwnedByUser(_auth.UserId)
                && TemplateLayerCatalog.IsTemplateAllowed(x))
            .OrderByDescending(x => x.UpdatedTime)
            .ThenByDescending(x => x.LocalId)
            .ToList();

        await _uiDispatcher.InvokeAsync(() =>
        {
            List<TemplatePopupViewModel> oldEffectsList = AllLocalPhotoTemplates.ToList();
            int i = 0;

            foreach (TemplateLocalEntity newEffectEntityItem in newEffectsList)
            {
                bool forceChange = forceIds.Contains(newEffectEntityItem.LocalId) || request.ForceChangeId < 0;
                if (AllLocalPhotoTemplates.Count == newEffectsList.Count && AllLocalPhotoTemplates[i].LocalId == newEffectEntityItem.LocalId)
                {
                    bool currentAddedToCurrentEvent = newEffectsOfCurrentEvent.Any(x => x.LocalId == newEffectEntityItem.LocalId);

                    if (AllLocalPhotoTemplates[i].AddedToCurrentEvent != currentAddedToCurrentEvent)
                    {
                        AllLocalPhotoTemplates[i].AddedToCurrentEvent = currentAddedToCurrentEvent;
                        AllLocalPhotoTemplates[i].SetVisualPropertiesChanged();
                    }

                    if (forceChange)
                    {
                        AllLocalPhotoTemplates[i].Template = newEffectEntityItem;
                        AllLocalPhotoTemplates[i].Title = newEffectEntityItem.Name;
                        AllLocalPhotoTemplates[i].Favorite = newEffectEntityItem.Favorite;
                        AllLocalPhotoTemplates[i].MediaLocalId = newEffectEntityItem.CoverImageLocalId;
                        AllLocalPhotoTemplates[i].SetVisualPropertiesChanged();
                    }

                    i++;
                }
                else
                {
                    TemplatePopupViewModel? oldEffectViewModel = oldEffectsList.FirstOrDefault(x => x.LocalId == newEffectEntityItem.LocalId);
                    if (oldEffectViewModel is not null)
                    {
                        int oldIndex = AllLocalPhotoTemplates.IndexOf(oldEffectViewModel);

                        if (oldIndex >= 0)
                        {
                            AllLocalPhotoTemplates.Move(oldIndex, i);
                        }

                        AllLocalPhotoTemplates[i].Template = newEffectEntityItem;
                        AllLocalPhotoTemplates[i].Title = newEffectEntityItem.Name;
                        AllLocalPhotoTemplates[i].Favorite = newEffectEntityItem.Favorite;
                        AllLocalPhotoTemplates[i].MediaLocalId = newEffectEntityItem.CoverImageLocalId;
                        AllLocalPhotoTemplates[i].AddedToCurrentEvent = newEffectsOfCurrentEvent.Any(x => x.LocalId == newEffectEntityItem.LocalId);

                        AllLocalPhotoTemplates[i].SetVisualPropertiesChanged();

                        i++;
                    }
                    else
                    {
                        TemplatePopupViewModel newEffectViewModel = new TemplatePopupViewModel(newEffectEntityItem);
                        newEffectViewModel.AddedToCurrentEvent = newEffectsOfCurrentEvent.Any(x => x.LocalId == newEffectEntityItem.LocalId);
                        AllLocalPhotoTemplates.Insert(Math.Min(i, AllLocalPhotoTemplates.Count), newEffectViewModel);
                        i++;
                    }
                }
            }

            while (AllLocalPhotoTemplates.Count > i)
            {
                AllLocalPhotoTemplates.RemoveAt(AllLocalPhotoTemplates.Count - 1);
            }

            OnPropertyChanged(nameof(AllLocalPhotoTemplates));
        });
    }

    private async Task ProcessUpdateEditorPhotoTemplatesAsync(UpdateRequest request, CancellationToken token)
    {
        if (!_auth.IsLoggedIn)
            return;

        // Taken before the templates are read; an id queued after this stays for the next pass.
        HashSet<int> forceIds = updateEditorPhotoTemplatesForceIds.Keys.Where(id => updateEditorPhotoTemplatesForceIds.TryRemove(id, out _)).ToHashSet();

        EventModeSetting eventMode = _settingsService.GetValue<EventModeSetting>("EventMode");
        IsInternetRequiredTemplatesAllowed = eventMode != EventModeSetting.Offline;

        List<TemplateEventJunctionLocalEntity> templateEventJunctions = TemplateEventJunctionRepository
            .GetListByEventLocalId(currentEventInfo?.LocalId ?? -1)
            .OrderBy(x => x.SortOrder)
            .ToList();

        List<TemplateLocalEntity> newEffectsOfCurrentEvent = TemplateRepository
            .GetByLocalIds(templateEventJunctions.Select(x => x.TemplateLocalId).ToList())
            .Where(x => x.TemplateType == TemplateType.Photo)
            .ToList();

        List<TemplateLocalEntity> editorTemplateEntities = TemplateRepository.GetAll()
            .Where(x => x.LocalId > 0
                && x.IsEditor
                && x.EffectiveTemplateType == TemplateType.Photo
                && IsEditorTemplateAllowed(x)
                && TemplateLayerCatalog.IsTemplateAllowed(x))
            .ToList();
        EditorPhotoTemplateTotalCount = editorTemplateEntities.Count;
        PendingEditorPhotoTemplateCount = editorTemplateEntities.Count(x => x.NotReadyToUse);

        List<TemplateLocalEntity> newEffectsList = editorTemplateEntities.Where(x => !x.NotReadyToUse)
            .OrderByDescending(x => x.UpdatedTime)
            .ThenByDescending(x => x.LocalId)
            .ToList();

        await _uiDispatcher.InvokeAsync(() =>
        {
            List<TemplatePopupViewModel> oldEffectsList = EditorPhotoTemplates.ToList();
            int i = 0;

            foreach (TemplateLocalEntity newEffectEntityItem in newEffectsList)
            {
                bool forceChange = forceIds.Contains(newEffectEntityItem.LocalId) || request.ForceChangeId < 0;
                if (EditorPhotoTemplates.Count == newEffectsList.Count && EditorPhotoTemplates[i].LocalId == newEffectEntityItem.LocalId)
                {
                    bool currentAddedToCurrentEvent = newEffectsOfCurrentEvent.Any(x => x.LocalId == newEffectEntityItem.LocalId);

                    if (EditorPhotoTemplates[i].AddedToCurrentEvent != currentAddedToCurrentEvent)
                    {
                        EditorPhotoTemplates[i].AddedToCurrentEvent = currentAddedToCurrentEvent;
                        EditorPhotoTemplates[i].SetVisualPropertiesChanged();
                    }

                    if (forceChange)
                    {
                        EditorPhotoTemplates[i].Template = newEffectEntityItem;
                        EditorPhotoTemplates[i].Title = newEffectEntityItem.Name;
                        EditorPhotoTemplates[i].Favorite = newEffectEntityItem.Favorite;
                        EditorPhotoTemplates[i].MediaLocalId = newEffectEntityItem.CoverImageLocalId;
                        EditorPhotoTemplates[i].SetVisualPropertiesChanged();
                    }

                    i++;
                }
                else
                {
                    TemplatePopupViewModel? oldEffectViewModel = oldEffectsList.FirstOrDefault(x => x.LocalId == newEffectEntityItem.LocalId);
                    if (oldEffectViewModel is not null)
                    {
                        int oldIndex = EditorPhotoTemplates.IndexOf(oldEffectViewModel);

                        if (oldIndex >= 0)
                        {
                            EditorPhotoTemplates.Move(oldIndex, i);
                        }

                        EditorPhotoTemplates[i].Template = newEffectEntityItem;
                        EditorPhotoTemplates[i].Title = newEffectEntityItem.Name;
                        EditorPhotoTemplates[i].Favorite = newEffectEntityItem.Favorite;
                        EditorPhotoTemplates[i].MediaLocalId = newEffectEntityItem.CoverImageLocalId;
                        EditorPhotoTemplates[i].AddedToCurrentEvent = newEffectsOfCurrentEvent.Any(x => x.LocalId == newEffectEntityItem.LocalId);

                        EditorPhotoTemplates[i].SetVisualPropertiesChanged();

                        i++;
                    }
                    else
                    {
                        TemplatePopupViewModel newEffectViewModel = new TemplatePopupViewModel(newEffectEntityItem);
                        newEffectViewModel.AddedToCurrentEvent = newEffectsOfCurrentEvent.Any(x => x.LocalId == newEffectEntityItem.LocalId);
                        EditorPhotoTemplates.Insert(Math.Min(i, EditorPhotoTemplates.Count), newEffectViewModel);
                        i++;
                    }
                }
            }

            while (EditorPhotoTemplates.Count > i)
            {
                EditorPhotoTemplates.RemoveAt(EditorPhotoTemplates.Count - 1);
            }

            OnPropertyChanged(nameof(EditorPhotoTemplates));
        });
    }
}

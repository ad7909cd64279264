/*
 * Keeps two UI-bound gallery collections of finished results, one for AI background removals and
 * one for chroma-key removals, on top of the shared media-transformer result base class. The
 * collections are rebuilt in full from the repository each time the user logs in. Single entries
 * are appended when the repository raises ResultCompleted with a Success code. Both paths pair
 * each result entity with its result image, skip images whose sync status is WaitingParentSync,
 * and change the collections only through the UI dispatcher. Permanent deletion of an image is
 * passed to the base class by its cloud id.
 */
using GalriVio.BackgroundRemoverLibrary.Core.Enums;
using GalriVio.BackgroundRemoverLibrary.Core.Models.Api;
using GalriVio.BackgroundRemoverLibrary.Core.Models;
using GalriVio.BackgroundRemoverLibrary.Core.Models.Dto;
using GalriVio.Client.BackgroundRemoverLibrary.Models;
using GalriVio.Client.BackgroundRemoverLibrary.Models.Entities;
using GalriVio.Client.BackgroundRemoverLibrary.Repositories;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Models;
using GalriVio.Client.FileManagementLibrary.Interfaces;
using GalriVio.Client.ImageProcessorLibrary.Models.Entities;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.MediaTransformersBaseLibrary.Interfaces;
using GalriVio.Client.MediaTransformersBaseLibrary.Services;
using GalriVio.Client.SettingsLibrary.Enums;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.UserDataLibrary.Repositories;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using Microsoft.Extensions.Logging;
using System.Collections.ObjectModel;

namespace GalriVio.Client.BackgroundRemoverLibrary.Services;

public class BackgroundRemoverResultService
    : BaseMediaTransformerResultService<
        BackgroundRemoverGenerateResultLocalEntity,
        BackgroundRemoverGenerateResultDto,
        BackgroundRemoverGenerateRunRequest,
        BackgroundRemoverResultCode,
        ChromeKeyParameters,
        BackgroundRemoverModel>, IMediaTransformerResultService
{
    private readonly BackgroundRemoverResultRepository _resultRepository;
    private readonly ImageProcessorLocalService _imageService;
    private readonly IUiDispatcher _uiDispatcher;


    /// <summary>
    /// Both collections are modified only on the UI dispatcher: LoadAllResutsFromRepository
    /// replaces their contents and AddToAllResults appends to them.
    /// </summary>
    public ObservableCollection<IGalleryItemBase> AllBgRemoverResults { get; } = new ObservableCollection<IGalleryItemBase>();
    public ObservableCollection<IGalleryItemBase> AllGreenScreenResults { get; } = new ObservableCollection<IGalleryItemBase>();
    /// <summary>
    /// These overrides give the base class this library's repository and its not-found and success
    /// result codes.
    /// </summary>
    public override BackgroundRemoverResultRepository ResultRepository => _resultRepository;
    public override BackgroundRemoverResultCode NotFoundResultCode => BackgroundRemoverResultCode.ResultNotFound;
    public override BackgroundRemoverResultCode SuccessResultCode => BackgroundRemoverResultCode.Success;
    public BackgroundRemoverResultService(
        BackgroundRemoverResultRepository resultRepository,
        ImageProcessorLocalService imageService,
        IAuthReadOnly auth,
        IUiDispatcher uiDispatcher) : base(imageService)
    {
        _resultRepository = resultRepository;
        _imageService = imageService;
        _uiDispatcher = uiDispatcher;

        _imageService.Repository.EntityLocalIdPermanantlyDeleted += (sender, e) =>
        {
            OnMediaPermanentlyDeleted(e.CloudId);
        };

        // A login triggers a full reload, while each completed result appends just one entry, so a
        // completion does not reread the whole repository.
        auth.LoginStatusChanged += Auth_LoginStatusChanged;
        ResultRepository.ResultCompleted += ResultRepository_ResultCompleted;
    }

    private void ResultRepository_ResultCompleted(object? sender, BackgroundRemoverGenerateResultLocalEntity e)
    {
        // Results with any code other than Success are ignored, so failed jobs never reach the
        // gallery collections.
        if (e.ResultCode == BackgroundRemoverResultCode.Success)
        {
            AddToAllResults(e);
        }
    }

    private void Auth_LoginStatusChanged(object? sender, bool e)
    {
        // A logout (false) leaves both collections as they are; only a login rebuilds them.
        if (e)
        {
            LoadAllResutsFromRepository();
        }
    }

    /// <summary>
    /// Entities are read and paired with images on the calling thread into plain lists, and only
    /// the clear-and-refill step runs on the dispatcher. InvokeAsync is not awaited, so this method
    /// returns before the collections actually change.
    /// </summary>
    private void LoadAllResutsFromRepository()
    {
        var bgVms = new List<BgRemoverLibraryViewModel>();
        var greenVms = new List<BgRemoverLibraryViewModel>();

        foreach (var bgremoved in _resultRepository.GetAll())
        {
            // The result image is looked up here by ResultMediaLocalId, whereas AddToAllResults
            // looks it up by ResultMediaCloudId.
            var res = _imageService.GetByLocalId(bgremoved.ResultMediaLocalId);
            if (res != null)
            {
                if (res.Success)
                {
                    // Results whose image is missing, whose lookup did not succeed, or whose image
                    // is still WaitingParentSync are left out of both lists.
                    if (res.ResponseObject!.CurrentSyncStatus != SyncStatus.WaitingParentSync)
                    {
                        // Results of any other model type go into neither list.
                        if (bgremoved.Request.Data.Type == BackgroundRemoverModelType.AiRemover)
                        {
                            bgVms.Add(new BgRemoverLibraryViewModel(bgremoved, (ImageLocalEntity)res.ResponseObject));
                        }
                        else if (bgremoved.Request.Data.Type == BackgroundRemoverModelType.ChromeKeyRemover)
                        {
                            greenVms.Add(new BgRemoverLibraryViewModel(bgremoved, (ImageLocalEntity)res.ResponseObject));
                        }
                    }
                }
            }
        }

        _uiDispatcher.InvokeAsync(() =>
        {
            AllBgRemoverResults.Clear();
            foreach (var vm in bgVms)
                AllBgRemoverResults.Add(vm);

            AllGreenScreenResults.Clear();
            foreach (var vm in greenVms)
                AllGreenScreenResults.Add(vm);
        });
    }

    /// <summary>
    /// Returns without adding anything when no image is found for the cloud id or the image is
    /// still WaitingParentSync. Otherwise the model type decides which collection receives the
    /// entry.
    /// </summary>
    private void AddToAllResults(BackgroundRemoverGenerateResultLocalEntity bgremoved)
    {
        var media = _imageService.GetFileByCloudId(bgremoved.ResultMediaCloudId);
        if (media == null || media.CurrentSyncStatus == SyncStatus.WaitingParentSync)
            return;

        if (bgremoved.Request.Data.Type == BackgroundRemoverModelType.AiRemover)
        {
            var vm = new BgRemoverLibraryViewModel(bgremoved, (ImageLocalEntity)media);
            _uiDispatcher.InvokeAsync(() =>
            {
                // The duplicate check runs inside the dispatched callback, so it sees every
                // earlier add made on the UI thread. For example, if an entry with LocalId 7 is
                // already listed, a second completion event for LocalId 7 adds nothing.
                if (!AllBgRemoverResults.Any(x => x.LocalId == bgremoved.LocalId))
                {
                    AllBgRemoverResults.Add(vm);
                }
            });
        }
        else if (bgremoved.Request.Data.Type == BackgroundRemoverModelType.ChromeKeyRemover)
        {
            var vm = new BgRemoverLibraryViewModel(bgremoved, (ImageLocalEntity)media);
            _uiDispatcher.InvokeAsync(() =>
            {
                if (!AllGreenScreenResults.Any(x => x.LocalId == bgremoved.LocalId))
                {
                    AllGreenScreenResults.Add(vm);
                }
            });
        }
    }
}

/*
 * Keeps an observable list of word-portrait results whose result image is available locally, for
 * display through the UI dispatcher. On login it rebuilds the whole list from the repository. When
 * the repository reports a completed result with code Success, it adds that one entry. View models
 * are built on the calling thread, and only the collection changes are dispatched. Any result
 * whose image is missing or RemoteOnly is left out of the list.
 */
using System.Collections.ObjectModel;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.FileManagementLibrary.Models.Entities;
using GalriVio.Client.ImageProcessorLibrary.Models.Entities;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.LocalDatabaseLibrary.Models;
using GalriVio.Client.MediaTransformersBaseLibrary.Services;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.WordPortraitLibrary.Models;
using GalriVio.Client.WordPortraitLibrary.Models.Entities;
using GalriVio.Client.WordPortraitLibrary.Repositories;
using GalriVio.WordPortraitLibrary.Core.Enums;
using GalriVio.WordPortraitLibrary.Core.Models;
using GalriVio.WordPortraitLibrary.Core.Models.Api;
using GalriVio.WordPortraitLibrary.Core.Models.Dto;
using GalriVio.Client.MediaTransformersBaseLibrary.Interfaces;

namespace GalriVio.Client.WordPortraitLibrary.Services
{
	public class WordPortraitResultService : BaseMediaTransformerResultService<
		WordPortraitGenerateResultLocalEntity,
		WordPortraitGenerateResultDto,
		WordPortraitGenerateRunRequest,
		WordPortraitResultCode,
		WordPortraitParameters,
		WordPortraitModel>, IMediaTransformerResultService
	{
		private readonly WordPortraitResultRepository _resultRepository;
		private readonly ImageProcessorLocalService _imageService;
		private readonly IUiDispatcher _uiDispatcher;

		public override WordPortraitResultRepository ResultRepository => _resultRepository;
		public override WordPortraitResultCode NotFoundResultCode => WordPortraitResultCode.GenerateResultNoWordPortraitResultFound;
		public override WordPortraitResultCode SuccessResultCode => WordPortraitResultCode.Success;
		/// <summary>
		/// Changed only inside _uiDispatcher callbacks in this class.
		/// </summary>
		public ObservableCollection<IGalleryItemBase> AllWordPortraitResults { get; } = new();

		public WordPortraitResultService( WordPortraitResultRepository resultRepository, ImageProcessorLocalService imageService, IAuthReadOnly auth, IUiDispatcher uiDispatcher ) : base(imageService)
		{
			_resultRepository = resultRepository;
			_imageService = imageService;
			_uiDispatcher = uiDispatcher;
			_imageService.Repository.EntityLocalIdPermanantlyDeleted += (sender, e) => OnMediaPermanentlyDeleted(e.CloudId); //Bir Image lokalden kalıcı silinince ilgili WordPortraitGenerateResultLocalEntity de lokalden silinecektir. Bu event de bu işi yapmaya yarar.
			auth.LoginStatusChanged += Auth_LoginStatusChanged;
			ResultRepository.ResultCompleted += ResultRepository_ResultCompleted;
		}

		private void ResultRepository_ResultCompleted( object sender, WordPortraitGenerateResultLocalEntity e )
		{
			// Only Success adds an entry. TestSuccess and the other Test codes are not added here.
			if( e.ResultCode == WordPortraitResultCode.Success)
			{
				AddToAllResults(e);
			}
		}

		private void Auth_LoginStatusChanged( object sender, bool e )
		{
			// Runs only when the status becomes logged in. Logging out leaves the list unchanged.
			if( e )
			{
				LoadAllResultsFromRepository();
			}
		}

		private void LoadAllResultsFromRepository()
		{
			List<WordPortraitLibraryViewModel> vms = [];

			foreach( WordPortraitGenerateResultLocalEntity wordPortraitResult in ResultRepository.GetAll() )
			{
				// Looks the image up by ResultMediaLocalId, whereas AddToAllResults looks it up by
				// ResultMediaCloudId.
				RepositoryResponse<MediaLocalEntity> imageResponse = _imageService.GetByLocalId(wordPortraitResult.ResultMediaLocalId);
				// Requires a non-null, successful response whose media is not RemoteOnly. The cast
				// expects the media to be an ImageLocalEntity.
				if( imageResponse != null && imageResponse.Success && imageResponse.ResponseObject.CurrentSyncStatus != GalriVio.Client.UserDataLibrary.Models.SyncStatus.RemoteOnly)
				{
					vms.Add(new WordPortraitLibraryViewModel(wordPortraitResult, (ImageLocalEntity)imageResponse.ResponseObject));
				}
			}
			// Not awaited. Clearing and re-adding in one callback replaces the whole list, so
			// entries not found in this pass disappear.
			_ = _uiDispatcher.InvokeAsync(() =>
			{
				AllWordPortraitResults.Clear();
				foreach( WordPortraitLibraryViewModel item in vms )
				{
					AllWordPortraitResults.Add(item);
				}
			});
		}

		private void AddToAllResults( WordPortraitGenerateResultLocalEntity wordPortrait )
		{
			FileLocalEntity image = _imageService.GetFileByCloudId(wordPortrait.ResultMediaCloudId);
			// A result skipped here is not retried until the next login rebuild.
			if( image == null || image.CurrentSyncStatus == GalriVio.Client.UserDataLibrary.Models.SyncStatus.RemoteOnly)
			{
				return;
			}
			WordPortraitLibraryViewModel vm = new WordPortraitLibraryViewModel(wordPortrait, (ImageLocalEntity)image);
			_ = _uiDispatcher.InvokeAsync(() =>
			{
				// Checked by LocalId inside the dispatched callback, because a login rebuild and a
				// completion event can both try to add the same result.
				if( !AllWordPortraitResults.Any(x => x.LocalId == wordPortrait.LocalId) )
				{
					AllWordPortraitResults.Add(vm);
				}
			});
		}
	}
}

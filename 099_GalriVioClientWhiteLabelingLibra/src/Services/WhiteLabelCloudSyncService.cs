/*
 * Keeps the single current white-label settings record in step with the server, driven by the base
 * class's repeating sync job. Each run loads the current record and picks one action: a first GET,
 * pulling staged server images, a PUT of local edits, or a GET that checks for a newer server
 * version. Repository upserts, login changes and feature add-on changes resume, stop or hurry that
 * cycle. On a version conflict the local modification time is compared with the server's update
 * time. Newer local data is kept for a later PUT. Newer server data is staged and then applied by
 * a forced follow-up run.
 */
using GalriVio.BaseClassLibrary.Core.Responses;
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.AuthLibrary.Services;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.UserDataLibrary.Helpers;
using GalriVio.Client.UserDataLibrary.Services;
using GalriVio.Client.WhiteLabelingLibrary.Models.Entities;
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models.Api.WhiteLabel;
using Microsoft.Extensions.Logging;
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace GalriVio.Client.WhiteLabelingLibrary.Services {
	public class WhiteLabelCloudSyncService : CloudSyncServiceBase {
		private readonly WhiteLabelService _whiteLabelService;
		private readonly IDeviceLicenseInfoManager _deviceLicenseInfoManager;
		private readonly IDeviceIdentity _deviceIdentity;

		/// <summary>
		/// Set on each successful job run and used to filter repository events; while it is null,
		/// upsert events queue nothing.
		/// </summary>
		private WhiteLabelingLocalEntity? _currentWhiteLabel;
		private readonly IAuthReadOnly _auth;

		// Önceki istek bitmeden yeni push yapılmaz.
		private int _putInFlight;

		public WhiteLabelCloudSyncService(
			IDeviceIdentity deviceIdentity,
			WhiteLabelService whiteLabelService,
			IDeviceLicenseInfoManager deviceLicenseInfoManager,
			ILogger<CloudSyncServiceBase> logger,
			IApiClientService apiClientService,
			IAuthReadOnly auth,
			TimeSpan? cpuSleepTime = null) : base(logger, apiClientService, auth, cpuSleepTime) {
			_whiteLabelService = whiteLabelService;
			_deviceLicenseInfoManager = deviceLicenseInfoManager;
			_deviceIdentity = deviceIdentity;

			// Inserts and updates share one handler, so either kind of change to the current
			// record triggers an immediate sync.
			_whiteLabelService.Repository.NewEntityInserted += Repository_NewEntityUpserted;
			_whiteLabelService.Repository.EntityUpdated += Repository_NewEntityUpserted;

			auth.LoginStatusChanged += Auth_LoginStatusChanged;
			FeatureAddOnGrants.Changed += OnFeatureAddOnsChanged;
			_auth = auth;
		}
		/// <summary>
		/// JobAsync pauses the sync when white-labeling is not allowed, so a grant change that
		/// allows it again must resume the sync as well as trigger it.
		/// </summary>
		private void OnFeatureAddOnsChanged() {
			if (_auth.IsLoggedIn && _whiteLabelService.IsWhiteLabelingAllowed) {
				ResumeSync();
				ForceSyncNow();
			}
		}
		private void Repository_NewEntityUpserted(object? sender, WhiteLabelingLocalEntity e) {
			if (_currentWhiteLabel != null && e.LocalId == _currentWhiteLabel.LocalId) {
				MainQueue.Enqueue(e.LocalId);
				ForceSyncNow();
			}
		}

		/// <summary>
		/// Logging in starts the sync loop and logging out stops it, so no requests are sent
		/// without a session.
		/// </summary>
		private void Auth_LoginStatusChanged(object? sender, bool loggedIn) {
			if (loggedIn) {
				RunSync();
			} else {
				StopSync();
			}
		}

		protected override async Task JobAsync(CancellationToken stoppingToken) {
			// Pausing here means later runs do nothing until something calls ResumeSync.
			if (!_whiteLabelService.IsWhiteLabelingAllowed) {
				PauseSync();
				return;
			}

			var resp = _whiteLabelService.GetCurrent();
			// If the current record cannot be read, this round is skipped and the next scheduled
			// run tries again.
			if (!resp.Success) {
				return;
			}
			_currentWhiteLabel = resp.ResponseObject;
			await Process(resp.ResponseObject!);
		}

		private async Task Process(WhiteLabelingLocalEntity entity) {
			if (entity == null) {
				return;
			}

			// The checks run in order. A record that never finished its first sync always does a
			// GET, even when dirty. A staged version of 7 against an active version of 5 pulls
			// images. A null or 0 staged version counts as nothing staged.
			if (!entity.InitialServerSyncCompleted) {
				await GetAsync(entity);
			} else if (entity.StagingServerVersion != null &&
					  entity.StagingServerVersion != 0 &&
					  entity.ActiveServerVersion != entity.StagingServerVersion) {
				await PullImageAsync(entity);
			} else {
				if (entity.IsDirty) {
					await PutAsync(entity);
				} else {
					await GetAsync(entity);
				}
			}
		}

		private async Task PullImageAsync(WhiteLabelingLocalEntity entity) {
			await _whiteLabelService.RunPullImageAsync(entity);
		}

		private async Task PutAsync(WhiteLabelingLocalEntity entity) {
			// Only one PUT runs at a time. A second caller returns at once and leaves the record
			// dirty, so a later run retries it.
			if (Interlocked.CompareExchange(ref _putInFlight, 1, 0) != 0) return;
			try {
			_whiteLabelService.Repository.BeginSyncing(entity.LocalId);
			var dto = entity.GetDtoModel();
			// ExpectedServerVersion lets the server reject the write with Conflict if someone else
			// has updated the record since this version.
			var request = new PutWhiteLabelingRequest() {
				Settings = dto,
				ExpectedServerVersion = entity.ActiveServerVersion,
				Changes = dto == null ? null : SyncChangeSetBuilder.AllKnownFields(dto, entity.ActiveServerVersion)
			};

			var response = await ApiClientService.SendPostRequest<PutWhiteLabelingRequest, WhiteLabelResponse>("/userdata/upsertwhitelabeling", request, 10);

			_whiteLabelService.Repository.EndSyncing(entity.LocalId);
			// IsDirty'yi yalnızca VERİ ile EŞLEŞEN push'ta temizle (device-sync semantiği).
			var localWhilePushing = _whiteLabelService.Repository.ConsumeIsDirty(entity.LocalId);

			// The record is reloaded because it may have changed during the await. All later
			// updates work on this stored copy.
			entity = _whiteLabelService.Repository.GetById(entity.LocalId)!;
			if (entity == null) {
				return;
			}
			if (!response.Success) {
				// A timeout returns with the dirty flag unchanged, so the same data is pushed
				// again on a later run.
				if (response.StatusCode == HttpStatusCode.RequestTimeout) return;
				if (response.ResultCode == UserDataResultCode.Conflict) {
					// If the record was edited locally at 12:05 and the server copy was updated at
					// 12:00, local wins. The record takes the server's version and stays dirty, so
					// the next PUT has a matching expected version.
					if (entity.LocalModifiedAtUtc!.Value.ToUniversalTime() > response.ServerUpdatedAtUtc.ToUniversalTime()) {
						entity.ActiveServerVersion = response.ServerVersion;
						_whiteLabelService.Repository.Update(entity, true);
						return;
					}
					// The server copy is newer, so it is staged and a forced run pulls it into the
					// active settings.
					entity.UpdateStagingParameters(response.WhiteLabel, response.ServerVersion, response.ServerUpdatedAtUtc.ToUniversalTime());
					_whiteLabelService.Repository.Update(entity, true);
					ForceSyncNow();
					return;
				}
				if (response.ResultCode == UserDataResultCode.WhiteLabelNotFound) {
					_whiteLabelService.ResetToDefault(entity.LocalId);
					PauseSync();
					return;
				}
				if (response.ResultCode == UserDataResultCode.RequestIsNotValid) {
					// Invalid data is not resent forever. The dirty flag is cleared unless the
					// user edited again during the push.
					if (!localWhilePushing) {
						entity.IsDirty = false;
						_whiteLabelService.Repository.Update(entity, true);
					}
					if (!string.IsNullOrWhiteSpace(response.Message)) _whiteLabelService.RaiseDomainSaveFailed(response.Message);
					return;
				}

				// Any other failure leaves the record dirty for a retry.
				return;
			}

			// On success, the server's version and timestamp become the active baseline for the
			// next conflict check.
			entity.ActiveServerVersion = response.ServerVersion;
			entity.ActiveServerUpdatedAtUtc = response.ServerUpdatedAtUtc;
			// Sunucunun döndürdüğü TXT kaydı doğrulama alanlarını yerel ayarlara al.
			bool txtChanged = false;
			if (response.WhiteLabel is not null && entity.ActiveSettings is not null) {
				if (entity.ActiveSettings.TxtRecordVerifyName != response.WhiteLabel.TxtRecordVerifyName ||
					entity.ActiveSettings.TxtRecordVerifyId != response.WhiteLabel.TxtRecordVerifyId) {
					entity.ActiveSettings.TxtRecordVerifyName = response.WhiteLabel.TxtRecordVerifyName;
					entity.ActiveSettings.TxtRecordVerifyId = response.WhiteLabel.TxtRecordVerifyId;
					txtChanged = true;
				}
			}

			// Edits made while the request was in flight keep the record dirty, so they are pushed
			// next.
			if (!localWhilePushing) entity.IsDirty = false;
			_whiteLabelService.Repository.Update(entity, true);
			_whiteLabelService.Repository.MarkAsSynced(entity.LocalId, entity.CloudId);

			// Aynı gönderimde gelen çatışma alanları: tam snapshot ile yerel koda uygula.
			if (response.Conflicts?.Count > 0 && response.WhiteLabel is not null) {
				System.Diagnostics.Trace.WriteLine($"[SYNCMERGE] WhiteLabel cakisma={response.Conflicts.Count} -> sunucu hali uygulaniyor");
				// Conflicting fields reported on a successful push are settled by staging the full
				// server snapshot and forcing another run.
				entity = _whiteLabelService.Repository.GetById(entity.LocalId)!;
				if (entity is not null) {
					entity.UpdateStagingParameters(response.WhiteLabel, response.ServerVersion, response.ServerUpdatedAtUtc.ToUniversalTime());
					_whiteLabelService.Repository.Update(entity, true);
					ForceSyncNow();
				}
				return;
			}
			// Yalnız TXT kaydı alanları değiştiyse bildir.
			if (txtChanged) _whiteLabelService.RaiseWhiteLabelChanged(entity.GetDtoModel());
			} finally {
				// Runs on every exit path, including early returns and exceptions, so the guard is
				// always released.
				Interlocked.Exchange(ref _putInFlight, 0);
			}
		}

		/// <summary>
		/// Sends the active version so the server can report whether it holds something newer.
		/// </summary>
		private async Task GetAsync(WhiteLabelingLocalEntity entity) {
			var request = new GetWhiteLabelRequest() {
				CurrentServerVersion = entity.ActiveServerVersion
			};
			var response = await ApiClientService.SendPostRequest<GetWhiteLabelRequest, WhiteLabelResponse>("/userdata/getwhitelabeling", request, 10);


			entity = _whiteLabelService.Repository.GetById(entity.LocalId)!; //Entity might changed in another thread
			if (entity == null) {
				return;
			}

			if (!response.Success) {
				if (response.ResultCode == UserDataResultCode.WhiteLabelNotFound) {
					// Sunucu kaydı yok: yerel ayarlar varsayılana döner ve senkron duraklatılır.
					_whiteLabelService.ResetToDefault(entity.LocalId);
					PauseSync();
				}
				return;
			}

			// A server version above 0 means a server record exists. It is staged silently and
			// local dirtiness is dropped. Otherwise only the first-sync flag is saved, so a dirty
			// record is PUT on the next run.
			if (!entity.InitialServerSyncCompleted) {
				entity.InitialServerSyncCompleted = true;
				if (response.ServerVersion > 0) {
					// "Yerel ayar" = sunucu ayarı (sessiz ilk yükleme, console gürültüsü yok)
					entity.UpdateStagingParameters(response.WhiteLabel, response.ServerVersion, response.ServerUpdatedAtUtc.ToUniversalTime());
					entity.IsDirty = false;
					_whiteLabelService.Repository.Update(entity, true);
					ForceSyncNow();
				} else {
					_whiteLabelService.Repository.Update(entity, true);
				}
				return;
			}

			// The versions match, so there is nothing to apply.
			if (response.ServerVersion == entity.ActiveServerVersion) {
				return;
			}

			if (entity.IsDirty) {
				// Local edits newer than the server copy are kept. Taking the server version lets
				// the next PUT pass the expected-version check.
				if (entity.LocalModifiedAtUtc!.Value.ToUniversalTime() > response.ServerUpdatedAtUtc.ToUniversalTime()) {
					entity.ActiveServerVersion = response.ServerVersion;
					entity.ActiveServerUpdatedAtUtc = response.ServerUpdatedAtUtc.ToUniversalTime();
					_whiteLabelService.Repository.Update(entity, true);
					return;
				}
			}

			// Otherwise the server copy is staged, and the forced run pulls it through
			// PullImageAsync.
			entity.UpdateStagingParameters(response.WhiteLabel, response.ServerVersion, response.ServerUpdatedAtUtc.ToUniversalTime());
			_whiteLabelService.Repository.Update(entity, true);
			ForceSyncNow();
		}
	}
}

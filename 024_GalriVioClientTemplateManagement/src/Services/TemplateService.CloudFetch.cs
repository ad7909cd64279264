/*
 * Pulls template rows from the cloud into the local template repository and reacts to login
 * changes. The own-template and editor-template fetches send the cloud ids and active versions
 * already held locally, then walk the returned templates newest first. For each one they delete,
 * skip, stage a new server version or insert a placeholder row that stays NotReadyToUse. Event
 * junctions from the API are tied to local templates, and a placeholder is created first when the
 * template is unknown. On login the handler queues the fetches and local refreshes; on logout it
 * only clears state.
 */
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Models;
using GalriVio.Client.CommonLibrary.Services;
using GalriVio.Client.FileManagementLibrary.Helpers;
using GalriVio.Client.FileManagementLibrary.Interfaces;
using GalriVio.Client.ImageProcessorLibrary.Helpers;
using GalriVio.Client.LocalDatabaseLibrary.Models;
using GalriVio.Client.LocalDatabaseLibrary.Repositories;
using GalriVio.Client.MediaTransformersBaseLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.Client.TemplateManagementLibrary.Models;
using GalriVio.Client.TemplateManagementLibrary.Models.Entities;
using GalriVio.Client.TemplateManagementLibrary.Repositories;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.UserDataLibrary.Repositories;
using GalriVio.MediaTransformersBaseLibrary.Core.Models;
using GalriVio.TemplateManagementLibrary.Core.Models.Api;
using GalriVio.TemplateManagementLibrary.Core.Models.Dto;
using GalriVio.UserDataLibrary.Core.Constants;
using GalriVio.UserDataLibrary.Core.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using SkiaSharp;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Threading;

namespace GalriVio.Client.TemplateManagementLibrary.Services
{
    public partial class TemplateService : INotifyPropertyChanged, ITemplateLayerLookup
    {
        #region REGION-TEMPLATES: cloud â†’ DB senkronizasyonu (TemplateDto protokolÃ¼)

        /// <summary>
        /// Links an API junction to an event, creating a RemoteOnly, NotReadyToUse placeholder for
        /// the template when no local row has its cloud id yet. Returns false only when the insert
        /// reports "tenant-mismatch" or when the inner AddTemplateToEvent overload fails.
        /// </summary>
        private bool AddTemplateToEvent(TemplateEventJunctionDto juncFromApi, EntityDbInfo eventDbInfo)
        {
            var templateFromDbResp = TemplateRepository.GetByCloudId(juncFromApi.TemplateCloudId);

            if (templateFromDbResp.Success)
                return AddTemplateToEvent(templateFromDbResp.ResponseObject, eventDbInfo, juncFromApi.CloudId).Success;
            else
            {
                TemplateLocalEntity newTemplateFromDb = new TemplateLocalEntity();
                newTemplateFromDb.CloudId = juncFromApi.TemplateCloudId;
                newTemplateFromDb.NotReadyToUse = true;
                newTemplateFromDb.CurrentSyncStatus = SyncStatus.RemoteOnly;
                // The insert is scoped to the repository's current tenant, so a template belonging
                // to another tenant is rejected instead of being linked.
                string myTenantId = TemplateRepository.CurrentTenant;
                var addRes = TemplateRepository.Insert(newTemplateFromDb, myTenantId);
                if (!addRes.Success && addRes.Message == "tenant-mismatch")
                {
                    return false;
                }
                // After any other insert failure the junction is still attempted with the
                // in-memory entity.
                return AddTemplateToEvent(newTemplateFromDb, eventDbInfo, juncFromApi.CloudId).Success;
            }
        }

        /// <summary>
        /// Returns the local template for a cloud id, or inserts a RemoteOnly placeholder so
        /// callers get a row to reference before the full template is fetched. Blank ids give null.
        /// </summary>
        public TemplateLocalEntity? EnsureTemplateImportedByCloudId(string templateCloudId)
        {
            if (string.IsNullOrWhiteSpace(templateCloudId))
                return null;

            var templateFromDbResp = TemplateRepository.GetByCloudId(templateCloudId);
            if (templateFromDbResp.Success)
                return templateFromDbResp.ResponseObject;

            TemplateLocalEntity newTemplateFromDb = new TemplateLocalEntity();
            newTemplateFromDb.CloudId = templateCloudId;
            newTemplateFromDb.NotReadyToUse = true;
            newTemplateFromDb.CurrentSyncStatus = SyncStatus.RemoteOnly;
            var addRes = TemplateRepository.Insert(newTemplateFromDb);
            // When the insert fails, the unsaved entity is returned, so the caller still gets an
            // object carrying the cloud id.
            if (!addRes.Success)
                return newTemplateFromDb;
            return addRes.ResponseObject;
        }

        /// <summary>
        /// Removes the junction between a template, found by cloud id, and one event. It returns
        /// quietly when either the template or the junction is absent.
        /// </summary>
        private void DeleteFromEventByTemplateCloudId(string templateCloudId, int eventLocalId)
        {
            TemplateLocalEntity template = TemplateRepository.GetByCloudId(templateCloudId).ResponseObject;
            if (template == null)
                return;

            TemplateEventJunctionLocalEntity junction = TemplateEventJunctionRepository.GetByTemplateAndEventLocalId(template.LocalId, eventLocalId);
            if (junction == null)
                return;

            DeleteFromCurrentEventByJuncId(junction.LocalId);
            // Default templates are refreshed only when a junction was actually deleted.
            RequestUpdateDefultTemplates();
        }

        public void RequestGetOwnTemplates()
        {
            // Posts a request carrying -1 rather than fetching directly, so bursts of calls can be
            // merged by the coalescer.
            _getOwnTemplatesCoalescer.Post(new UpdateRequest(-1));
        }

        private async Task ProcessGetOwnTemplagesAsync(UpdateRequest r, CancellationToken token)
        {

            // Fetching needs a logged-in user with a non-empty UserId; otherwise nothing is sent
            // and local rows stay as they are.
            if (!_auth.IsLoggedIn)
                return;
            if (string.IsNullOrEmpty(_auth.UserId))
                return;

            // ExceptIds: bizde olanlar + son sÃ¼rÃ¼mleri
            List<EntityVersionCheckModel> exceptIds = TemplateRepository.GetAll()
                .Select(x => new EntityVersionCheckModel()
                {
                    CloudId = x.CloudId,
                    VersionNumber = x.ActiveServerVersion
                })
                .ToList();

            // ExceptIds lists every local template with its active version, so the server can
            // leave out entries the client already has at that version.
            GetOwnTemplateRequest req = new GetOwnTemplateRequest
            {
                ExceptIds = exceptIds
            };

            GetOwnTemplateResponse getResponse = await _apiClientService.SendPostRequest<GetOwnTemplateRequest, GetOwnTemplateResponse>("template/getowntemplates", req);
            if (!getResponse.Success)
                return;

            // DiÄŸer repolarda olduÄŸu gibi UpdatedAtUtc ile sÄ±rala
            foreach (TemplateDto tFromApi in (getResponse.Templates ?? new List<TemplateDto>()).OrderByDescending(t => t.UpdatedAtUtc))
            {
                // Each returned template is matched by cloud id. Existing rows are reconciled, and
                // unknown ones become new NotReadyToUse rows.
                var existingRes = TemplateRepository.GetByCloudId(tFromApi.CloudId);

                if (existingRes.Success)
                {
                    var localTemplate = existingRes.ResponseObject;

                    // A deletion on either side removes the local template, but only when the sync
                    // policy allows reconciling now. Otherwise the row is skipped and left for a
                    // later pass.
                    if (localTemplate.Deleted || tFromApi.IsDeleted)
                    {
                        if (_syncPolicy.ShouldReconcileNow())
                            await DeleteAsync(localTemplate);
                        continue;
                    }

                    // A version that is already staged is not staged again. Example: Staging=4 and
                    // the server sends 4, so the row is skipped.
                    if (localTemplate.StagingServerVersion != null && localTemplate.StagingServerVersion == tFromApi.VersionNumber)
                        continue;

                    // A new server version is staged only over rows whose status is Synced or
                    // RemoteOnly, so rows with any other status keep their local state. Example:
                    // Active=3, Synced, server sends 4, so version 4 is staged.
                    if (localTemplate.ActiveServerVersion != tFromApi.VersionNumber &&
                        (localTemplate.CurrentSyncStatus == SyncStatus.Synced ||
                        localTemplate.CurrentSyncStatus == SyncStatus.RemoteOnly))
                    {
                        localTemplate.UpdateStagingParameters(tFromApi, tFromApi.VersionNumber, tFromApi.UpdatedAtUtc);
                        TemplateRepository.Update(localTemplate);
                    }
                }
                else
                {
                    TemplateLocalEntity newFromApi = new TemplateLocalEntity();
                    newFromApi.UpdateStagingParameters(tFromApi, tFromApi.VersionNumber, tFromApi.UpdatedAtUtc);
                    newFromApi.CloudId = tFromApi.CloudId;
                    newFromApi.NotReadyToUse = true;
                    newFromApi.TemplateType = tFromApi.TemplateType;
                    // Upsert is used here instead of Insert.
                    TemplateRepository.Upsert(newFromApi);
                }
            }
            // Template satÄ±rlarÄ± (muhtemelen IsActiveForCurrentEvent) deÄŸiÅŸmiÅŸ olabilir.
            if (getResponse.Templates != null && getResponse.Templates.Count > 0 && _syncPolicy.ShouldReconcileNow())
                RequestGetCurrentEventEffects();
        }

        public void RequestGetEditorTemplates()
        {
            // Editor templates use their own coalescer, separate from the own-templates fetch.
            _getEditorTemplatesCoalescer.Post(new UpdateRequest(-1));
        }

        public void RequestUpdateEditorPhotoTemplates(int forceId = -1)
        {
            // Each force id is recorded once in the set, since TryAdd ignores duplicates. The
            // debouncer is requested with that id on every call.
            updateEditorPhotoTemplatesForceIds.TryAdd(forceId, 0);
            _editorPhotoTemplatesDebouncer.Request(forceId);
        }
        public void RequestUpdateEditorVideoGifTemplates(int forceId = -1)
        {
            updateEditorVideoGifTemplatesForceIds.TryAdd(forceId, 0);
            _editorVideoGifTemplatesDebouncer.Request(forceId);
        }

        private async Task ProcessGetEditorTemplatesAsync(UpdateRequest r, CancellationToken token)
        {

            // Same login guard as the own-templates fetch.
            if (!_auth.IsLoggedIn)
                return;
            if (string.IsNullOrEmpty(_auth.UserId))
                return;

            // ExceptIds: bizde olanlar + son sÃ¼rÃ¼mleri
            List<EntityVersionCheckModel> exceptIds = TemplateRepository.GetAll()
                .Where(x => !string.IsNullOrEmpty(x.CloudId) && x.IsEditor)
                .Select(x => new EntityVersionCheckModel()
                {
                    CloudId = x.CloudId,
                    VersionNumber = x.ActiveServerVersion
                })
                .ToList();

            GetEditorTemplateRequest req = new GetEditorTemplateRequest
            {
                ExceptIds = exceptIds
            };

            GetOwnTemplateResponse getResponse = await _apiClientService.SendPostRequest<GetEditorTemplateRequest, GetOwnTemplateResponse>("template/geteditortemplates", req);
            if (!getResponse.Success)
                return;

            // A missing list is treated as empty, so the assignment below clears any earlier set.
            var _notAllowed = getResponse.NotAllowedForAppIds ?? new System.Collections.Generic.List<string>();

            // The not-allowed set is replaced wholesale on every successful response. It is not
            // merged with earlier results.
            _notAllowedEditorTemplateCloudIds = new System.Collections.Generic.HashSet<string>(_notAllowed);
            if (_notAllowed.Count > 0)
                System.Diagnostics.Trace.WriteLine($"[TPLCAT] geteditortemplates: {_notAllowed.Count} editor sablonu bu uygulamaya izinsiz -> editor penceresinde gizleniyor");

            // DiÄŸer repolarda olduÄŸu gibi UpdatedAtUtc ile sÄ±rala
            foreach (GalriVio.TemplateManagementLibrary.Core.Models.Dto.TemplateDto tFromApi in (getResponse.Templates ?? new List<TemplateDto>()).OrderByDescending(t => t.UpdatedAtUtc))
            {
                var existingRes = TemplateRepository.GetByCloudId(tFromApi.CloudId);

                if (existingRes.Success)
                {
                    TemplateLocalEntity localTemplate = existingRes.ResponseObject;

                    if (localTemplate.Deleted || tFromApi.IsDeleted)
                    {
                        if (_syncPolicy.ShouldReconcileNow())
                            await DeleteAsync(localTemplate);
                        continue;
                    }

                    if (localTemplate.StagingServerVersion != null && localTemplate.StagingServerVersion == tFromApi.VersionNumber)
                        continue;

                    if (localTemplate.ActiveServerVersion != tFromApi.VersionNumber &&
                        (localTemplate.CurrentSyncStatus == SyncStatus.Synced ||
                        localTemplate.CurrentSyncStatus == SyncStatus.RemoteOnly))
                    {
                        // IsEditor is copied only when a new version is staged. Skipped rows keep
                        // their earlier flag.
                        localTemplate.IsEditor = tFromApi.IsEditor;
                        localTemplate.UpdateStagingParameters(tFromApi, tFromApi.VersionNumber, tFromApi.UpdatedAtUtc);
                        TemplateRepository.Update(localTemplate);
                    }
                }
                else
                {
                    TemplateLocalEntity newFromApi = new TemplateLocalEntity();
                    newFromApi.UpdateStagingParameters(tFromApi, tFromApi.VersionNumber, tFromApi.UpdatedAtUtc);
                    newFromApi.CloudId = tFromApi.CloudId;
                    newFromApi.NotReadyToUse = true;
                    newFromApi.TemplateType = tFromApi.TemplateType;
                    // New rows take the server's editor flag so later editor fetches include them
                    // in ExceptIds.
                    newFromApi.IsEditor = tFromApi.IsEditor;
                    TemplateRepository.Upsert(newFromApi);
                }
            }
            // Editor list changed - recompute both AKILL sections.
            RequestUpdateEditorPhotoTemplates(-1);
            // Both the photo and the video/GIF editor lists are re-requested with -1 after every
            // successful fetch, even when no template changed.
            RequestUpdateEditorVideoGifTemplates(-1);
        }

        #endregion

        #region REGION-ACCOUNT

        /// <summary>
        /// Runs on every login-status change. The parameter e is true when the user is now logged
        /// in.
        /// </summary>
        private void _auth_LoginStatusChanged(object? sender, bool e)
        {
            // Oturum deÄŸiÅŸtiÄŸinde "import denendi" kÃ¼mesini sÄ±fÄ±rla - farklÄ± hesapta
            // tenant deÄŸiÅŸtiÄŸi iÃ§in aynÄ± Ã¼stbilgi/ÅŸablonu yeniden Ã§ekmek meÅŸrudur.
            _layerImageImportTried.Clear();
            if (e)
            {
                // On login, the own-templates fetch is queued first.
                RequestGetOwnTemplates();

                // Runs off the calling thread: for every ready template owned by the current user,
                // CheckImagesPushed is called. NotReadyToUse placeholders are skipped.
                System.Threading.Tasks.Task.Run(() =>
                {
                    foreach (var t in _templateRepository.GetAll().Where(x => x.IsOwnedByUser(_auth.UserId)))
                    {
                        if (!t.NotReadyToUse)
                        {
                            CheckImagesPushed(t);
                        }
                    }
                });

                System.Threading.Tasks.Task.Run(() =>
                {
                    // The aspect-ratio migration runs as a separate background task, with no
                    // ordering against the image check.
                    MigrateAspectRatios();
                });

                // Local photo, video/GIF and video template lists are re-requested after login.
                RequestUpdateAllLocalPhotoTemplates();
                RequestUpdateAllLocalVideoGifTemplates();
                RequestUpdateAllLocalVideoTemplates();
                return;
            }
            // Only reached on logout. The fetch and refresh requests above are not issued then.
            ClearCollections();
        }


        private void ClearCollections()
        {
            // no lazy command refs
        }

        #endregion
    }
}

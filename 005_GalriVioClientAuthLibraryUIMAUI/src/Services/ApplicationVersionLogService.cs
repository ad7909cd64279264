/*
 * Decides whether the running app version is new and whether its change log should be shown, using
 * a repository of per-version log records keyed by the version string. VersionCheck looks up the
 * current version. A missing record marks the version as updated, flags the change log and inserts
 * a new record, while an existing record that is not acknowledged only flags the change log.
 * Within this class, VersionUpdated and ShowChangeLog are only switched on by VersionCheck, so
 * callers read them after calling it. AcknowledgedVersionChangeLog passes a version to the
 * repository to be marked acknowledged.
 */
using System;
using GalriVio.Client.AppInformationLibrary.Models.Entities;
using GalriVio.Client.AppInformationLibrary.Repositories;
using GalriVio.Client.CommonLibrary.Interfaces;

namespace GalriVio.Client.AuthLibrary.UI.MAUI.Services
{
    /// <summary>
    /// Version check & action service for app
    /// </summary>
    public class ApplicationVersionLogService
    {
        #region Public Properties

        public bool FirstTimeUse { get; set; }
        public bool VersionUpdated { get; set; }
        public bool ShowChangeLog { get; set; }
        #endregion Public Properties        

        #region Declarations

        private readonly IAppIdentity _appIdentity;
        private readonly AppVersionLogRepository _appVersionLogRepository;
        #endregion Declarations

        #region Entry Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="appIdentity"></param>
        /// <param name="appVersionLogRepository"></param>
        public ApplicationVersionLogService(IAppIdentity appIdentity, AppVersionLogRepository appVersionLogRepository)
        {
            this._appIdentity = appIdentity;
            this._appVersionLogRepository = appVersionLogRepository;
            FirstTimeUse = false;
            VersionUpdated = false;

            ShowChangeLog = false;
        }


        #endregion Entry Constructor

        #region Entry Methodss

        /// <summary>
        /// Checks for version differences, and sets a new AppVersionLog item if needed.
        /// </summary>
        public void VersionCheck()
        {
            AppVersionLogEntity? appVersionLog = null;

            try
            {
                // The lookup key is the version's ToString form, such as "2.5.0" for a three-part
                // version.
                appVersionLog = _appVersionLogRepository.GetByVersion(_appIdentity.AppVersion.ToString());

                if (appVersionLog == null)
                {
                    // No record means this version has no entry yet, which counts as an update and
                    // shows the change log.
                    VersionUpdated = true;
                    ShowChangeLog = true;
                    // Both timestamps of the new record are set to the current UTC time.
                    _appVersionLogRepository.Insert(new AppVersionLogEntity()
                    {
                        AppVersion = _appIdentity.AppVersion.ToString(),
                        GeneratedTime = DateTime.UtcNow,
                        UpdatedTime = DateTime.UtcNow
                    });
                }
                else if (!appVersionLog.Acknowledged)
                    ShowChangeLog = true;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Updates database to acknowledged
        /// </summary>
        /// <param name="version"></param>
        public void AcknowledgedVersionChangeLog(Version version)
        {
            _appVersionLogRepository.SetAcknowledged(version);
        }

        #endregion Entry Methodss
    }
}

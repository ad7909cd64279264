/*
 * Ties the inactivity timer to the session lifecycle. Creating a session sets the timeout,
 * attaches the timer handlers and the platform input hooks, and starts the countdown; completing a
 * session or finalizing the object detaches them. A timeout is reported back through
 * SessionManagerService.SetTimeOut. Subclasses supply the platform part through
 * InitializeServiceInternal, DestroyInternal and Stop.
 */
using System;

using GalriVio.Client.SessionManagementLibrary.Services;

namespace GalriVio.Client.SessionManagementLibrary.UI.MAUI.Services
{
    public abstract class UserActivityMonitorBase
    {
        private readonly SessionManagerService _sessionManagerService;
        private readonly SettingsLibrary.Interfaces.ISettingsService _settingsService;
        /// <summary>
        /// One timer per monitor, created with the same settings service so it follows setting
        /// changes.
        /// </summary>
        public readonly InactivityTimer Timer;

        public UserActivityMonitorBase(SessionManagerService sessionManagerService, SettingsLibrary.Interfaces.ISettingsService settingsService)
        {
            this.Timer = new InactivityTimer(settingsService);
            this._settingsService = settingsService;
            this._sessionManagerService = sessionManagerService;
            this._sessionManagerService.SessionCreated += this.SessionManagerService_SessionCreated;
            this._sessionManagerService.SessionCompleted += this._sessionManagerService_SessionCompleted;
        }

        /// <summary>
        /// Destroy only queues its work, so the finalizer returns before any handler is removed.
        /// </summary>
        ~UserActivityMonitorBase() => this.Destroy();

        protected abstract void DestroyInternal();
        public abstract void InitializeServiceInternal();
        public abstract void Stop();

        public void NotifyActivity() => this.Timer.NotifyActivity();

        private void SessionManagerService_SessionCreated(object? sender, SessionManagementLibrary.Data.Models.Entities.SessionResultEntity e)
        {
            // Handlers are removed before they are added, so repeated SessionCreated events leave
            // each one attached only once.
            int value = this._settingsService.GetValue<int>("TimeOutSeconds");
            this.Timer.TimedOut -= this.Timer_TimedOut;
            this.Timer.WarnUserLimitExceeded -= this.Timer_WarnUserLimitExceeded;
            this.Timer.ActivyDetected -= this.Timer_ActivyDetected;

            // SetTimeout turns values below ten seconds into five minutes, so a zero setting still
            // yields a timeout.
            this.Timer.SetTimeout(TimeSpan.FromSeconds(value));
            this.Timer.TimedOut += this.Timer_TimedOut;
            this.Timer.WarnUserLimitExceeded += this.Timer_WarnUserLimitExceeded;
            this.Timer.ActivyDetected += this.Timer_ActivyDetected;

            // The platform hooks are attached before the first NotifyActivity starts the
            // countdown.
            this.InitializeServiceInternal();
            this.Timer.NotifyActivity();
            // A null session entity undoes the setup just done; Destroy is queued after the
            // countdown has already started.
            if (e == null)
            {
                this.Destroy();
                return;
            }
        }

        private void _sessionManagerService_SessionCompleted(object? sender, SessionManagementLibrary.Data.Models.Entities.SessionResultEntity e) => this.Destroy();


        /// <summary>
        /// The work is queued to the main thread and not awaited; the base handlers are removed
        /// first, then the subclass removes its platform hooks.
        /// </summary>
        protected void Destroy()
        {
            Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(() =>
            {
                this.Timer.TimedOut -= this.Timer_TimedOut;
                this.Timer.WarnUserLimitExceeded -= this.Timer_WarnUserLimitExceeded;
                this.Timer.ActivyDetected -= this.Timer_ActivyDetected;
                this.DestroyInternal();
            });

        }

        private void Timer_TimedOut(object? sender, EventArgs e) => this._sessionManagerService.SetTimeOut();

        /// <summary>
        /// Empty here; the Windows subclass subscribes its own private handlers to the warning and
        /// activity events.
        /// </summary>
        private void Timer_WarnUserLimitExceeded(object? sender, EventArgs e)
        {
        }

        private void Timer_ActivyDetected(object? sender, EventArgs e)
        {
        }
    }
}

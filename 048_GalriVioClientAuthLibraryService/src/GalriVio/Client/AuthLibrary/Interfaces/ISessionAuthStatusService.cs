using System;

namespace GalriVio.Client.AuthLibrary.Interfaces
{
    /// <summary>
    /// Callers can only read state or subscribe; nothing here changes the session.
    /// </summary>
    public interface ISessionAuthStatusService
    {
        /// <summary>
        /// Indicates whether the user is currently logged in.
        /// </summary>
        public bool IsLoggedIn { get; }

        public event EventHandler<bool> SessionLoggedOut;

        /// <summary>
        /// Indicates whether the user has started working.
        /// </summary>
        public bool IsStartedWorking { get; }
    }
}

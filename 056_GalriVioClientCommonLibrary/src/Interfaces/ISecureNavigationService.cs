/*
 * Async navigation to authentication, settings, pause and main application screens, plus logout
 * and an overlay loading indicator with a message.
 */
using GalriVio.Client.CommonLibrary.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GalriVio.Client.CommonLibrary.Interfaces
{
    public interface ISecureNavigationService
    {
        NavigationState CurrentNavigationState { get; }
        Task NavigateToAuthenticationAsync();

        Task NavigateToSettingsAsync();


        Task NavigateToPauseAsync();


        /// <summary>
        /// Callers may omit the start-parameter list, which then arrives as null.
        /// </summary>
        Task NavigateToMainApplicationAsync(List<MainApplicationParameter> appStartParameters = null);

        Task LogoutAsync();


        Task ShowOverlayLoading(string message);
        Task HideOverlayLoading();

        bool CheckReadyForApplicationRunBackground();
    }
    /// <summary>
    /// Three states, Auth, Settings and InApp, whose underlying values follow declaration order
    /// from 0 to 2.
    /// </summary>
    public enum NavigationState
    {
        Auth,
        Settings,

        InApp,
    }
}

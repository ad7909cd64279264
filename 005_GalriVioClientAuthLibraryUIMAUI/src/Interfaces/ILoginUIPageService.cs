/*
 * Defines the login-flow operations a Razor-component UI calls. These cover navigation to the
 * login, forgot-password and free-trial pages, and sign-in, trial and license-code requests. They
 * also cover password reset codes, direct login, input validation and startup handling. Loading
 * state and alerts are pushed to the UI through events. HandleStartupSequenceAsync and
 * ValidateAndLoginAsync report back through the callbacks passed to them.
 */
using GalriVio.Client.AuthLibrary.UI.MAUI.Models;
using GalriVio.Client.AppInformationLibrary.Models.Entities;

namespace GalriVio.Client.AuthLibrary.UI.MAUI.Interfaces;

/// <summary>
/// Platform-agnostic login-flow service for Blazor (MAUI Blazor Hybrid) and any Razor-component UI.
/// </summary>
public interface ILoginUIPageService
{
    event Action<bool> LoadingStateChanged;
    event Action<string, string, string> AlertRequested;

    Task NavigateToLoginPageAsync();
    Task NavigateToForgotPasswordPageAsync();
    Task NavigateToFreeTrialPageAsync();

    Task<LoginResult> LoginAsync(string email, string password, bool rememberMe);
    Task<LoginResult> StartTrialAsync(string email);
    Task<LoginResult> ResendLicenseCodeAsync(string email);

    Task<bool> SendPasswordResetCodeAsync(string email);
    Task<bool> DirectLoginAsync();

    bool IsEmailValid(string email);
    ValidationResult ValidateLoginInputs(string email, string password);

    Task HandleStartupSequenceAsync(Action<string> onShowLoading, Action onShowLoginCard);
    Task<LoginResult> ValidateAndLoginAsync(
        string email,
        string password,
        bool rememberMe,
        Action<string> onEmailError,
        Action<string> onPasswordError);

    bool IsInternetConnected { get; }

    AppInfoLocalEntity GetAppInfo();
}

/*
 * Backs the login page: input validation with localized messages from the "Auth" resource set,
 * Shell navigation to named routes, and events raised on the main thread. The login, trial,
 * resend, direct-login and reset-code methods return fixed failure results without contacting
 * anything. HandleStartupSequenceAsync just shows the login card. The constructor registers the
 * resources that the GetValue(..., "Auth") lookups depend on.
 */
using GalriVio.Client.AuthLibrary.Interfaces;
using GalriVio.Client.AuthLibrary.UI.MAUI.Interfaces;
using GalriVio.Client.AuthLibrary.UI.MAUI.Localization;
using GalriVio.Client.AuthLibrary.UI.MAUI.Pages;
using GalriVio.Client.AppInformationLibrary.Models.Entities;
using GalriVio.Client.AppInformationLibrary.Services;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.LocalizationLibrary.UI.MAUI.Services;
using GalriVio.Client.AuthLibrary.UI.MAUI.Models;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using System;
using System.Threading.Tasks;
using System.Text.RegularExpressions;

namespace GalriVio.Client.AuthLibrary.UI.MAUI.Services
{
    public class LoginUIPageService : ILoginUIPageService
    {
        private readonly IAuthService _authService;
        private readonly ApplicationInformationService _appInformationService;
        private readonly ISecureNavigationService _secureNavigationService;
        private readonly IAppIdentity _appIdentity;

        public event Action<bool> LoadingStateChanged;
        public event Action<string, string, string> AlertRequested;

        /// <summary>
        /// Read through to the auth service on every access; nothing is cached here.
        /// </summary>
        public bool IsInternetConnected => _authService.IsInternetConnected;
        public LoginUIPageService(IAuthService authService, ApplicationInformationService appInformationService, ISecureNavigationService secureNavigationService, IAppIdentity appIdentity)
        {
            _authService = authService;
            _appInformationService = appInformationService;
            _secureNavigationService = secureNavigationService;
            // Registers AuthResource under the name "Auth", which every localized lookup in this
            // class passes.
            LocalizationService.Register("Auth", AuthResource.ResourceManager);
            _appIdentity = appIdentity;
        }

        public Task NavigateToLoginPageAsync()
        {
            return Shell.Current.GoToAsync("login");
        }

        public bool IsEmailValid(string text)
        {
            string pattern = @"^[^@\s]+@[^@\s]+\.[^@\s]+$";
            return Regex.IsMatch(text ?? "", pattern);
        }

        public ValidationResult ValidateLoginInputs(string email, string password)
        {
            // Starts valid. Each failed check clears the flag, so email and password errors can
            // both be set.
            var result = new ValidationResult { IsValid = true };
            
            // Both fields empty gives both "required" messages. The checks below would give the
            // same result, because the format check skips an empty email.
            if (string.IsNullOrEmpty(email) && string.IsNullOrEmpty(password))
            {
                result.IsValid = false;
                result.EmailError = LocalizationService.GetValue("ToastEmailRequired", "Auth");
                // The password message comes from the ToastLicenseRequired key.
                result.PasswordError = LocalizationService.GetValue("ToastLicenseRequired", "Auth");
                return result;
            }

            if (string.IsNullOrEmpty(email))
            {
                result.IsValid = false;
                result.EmailError = LocalizationService.GetValue("ToastEmailRequired", "Auth");
            }

            if (string.IsNullOrEmpty(password))
            {
                result.IsValid = false;
                result.PasswordError = LocalizationService.GetValue("ToastLicenseRequired", "Auth");
            }

            // Only a non-empty email is format-checked. Example: "user@host" gets
            // ToastInvalidEmail.
            if (!string.IsNullOrEmpty(email) && !IsEmailValid(email))
            {
                result.IsValid = false;
                result.EmailError = LocalizationService.GetValue("ToastInvalidEmail", "Auth");
            }
            return result;
        }

        private void InvokeLoadingStateChanged(bool isLoading)
        {
            // Olay her zaman ana is parcaciginda tetiklenir.
            if (LoadingStateChanged != null)
            {
                try
                {
                    // Without subscribers nothing happens. On the main thread handlers run inline,
                    // otherwise through the app dispatcher. With no dispatcher, a pool task posts
                    // through MainThread. InvalidOperationException is swallowed.
                    if (MainThread.IsMainThread)
                    {
                        LoadingStateChanged?.Invoke(isLoading);
                    }
                    else if (Application.Current?.Dispatcher is not null)
                    {
                        Application.Current.Dispatcher.Dispatch(() => LoadingStateChanged?.Invoke(isLoading));
                    }
                    else
                    {
                        Task.Run(() =>
                        {
                            try { MainThread.BeginInvokeOnMainThread(() => LoadingStateChanged?.Invoke(isLoading)); }
                            catch { }
                        });
                    }
                }
                catch (InvalidOperationException)
                {
                }
            }
        }

        private void InvokeAlertRequested(string title, string message, string button)
        {
            if (AlertRequested != null)
            {
                // The task is not awaited, so off the main thread this method returns before the
                // handlers run.
                MainThread.InvokeOnMainThreadAsync(() => AlertRequested?.Invoke(title, message, button));
            }
        }


        public Task<LoginResult> LoginAsync(string email, string password, bool rememberMe)
        {
            // Always returns a failed result carrying a fixed message and never signs in.
            return Task.FromResult(new LoginResult { Success = false, Message = "Legacy login disabled. Use OAuth2 or OTP flow." });
        }

        public Task<bool> DirectLoginAsync()
        {
            return Task.FromResult(false);
        }

        public Task<bool> SendPasswordResetCodeAsync(string email)
        {
            return Task.FromResult(false);
        }

        public async Task NavigateToForgotPasswordPageAsync()
        {
            await Shell.Current.GoToAsync("ForgotTheCode");
        }

        public async Task NavigateToFreeTrialPageAsync()
        {
            await Shell.Current.GoToAsync("FreeTrial");
        }

        public Task OnSignInButtonClicked()
        {
               return Shell.Current.GoToAsync("login");
        }

        public Task NavigateToRegisterPageAsync()
        {
            // Shows a fixed Turkish alert instead of navigating.
            return Shell.Current.DisplayAlert("Kayıt Ol", "Kayıt sayfası henüz uygulanmadı.", "Tamam");
        }

        public Task NavigateToResetPasswordPageAsync()
        {
            return Shell.Current.DisplayAlert("Şifre Sıfırlama", "Şifre sıfırlama sayfası henüz uygulanmadı.", "Tamam");
        }

        public Task HandleStartupSequenceAsync(Action<string> onShowLoading, Action onShowLoginCard)
        {
            // onShowLoading is ignored. onShowLoginCard runs synchronously, and a null callback
            // throws NullReferenceException.
            onShowLoginCard();
            return Task.CompletedTask;
        }

        public Task<LoginResult> ValidateAndLoginAsync(string email, string password, bool rememberMe, Action<string> onEmailError, Action<string> onPasswordError)
        {
            return Task.FromResult(new LoginResult { Success = false, Message = "Legacy login disabled. Use OAuth2 or OTP flow." });
        }

        public AppInfoLocalEntity GetAppInfo()
        {
            // Returns the information service's current record unchanged.
            return _appInformationService.Current;
        }

        public Task<LoginResult> StartTrialAsync(string email) 
        { 
            return Task.FromResult(new LoginResult { Success = false, Message = "Legacy trial disabled. Use OTP flow." }); 
        }

        public Task<LoginResult> ResendLicenseCodeAsync(string email) 
        { 
            return Task.FromResult(new LoginResult { Success = false, Message = "Legacy resend disabled." }); 
        }
    }
}

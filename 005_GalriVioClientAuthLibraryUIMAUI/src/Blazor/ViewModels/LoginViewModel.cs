using GalriVio.AuthLibrary.Core.Enums;
using GalriVio.AuthLibrary.Core.Models.Api;
using GalriVio.AuthLibrary.Core.Models.OAuth;
using GalriVio.Client.AppInformationLibrary.Helpers;
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.AppInformationLibrary.Services;
using GalriVio.Client.AuthLibrary.Enums;
using GalriVio.Client.AuthLibrary.Interfaces;
using GalriVio.Client.AuthLibrary.Models;
using GalriVio.Client.AuthLibrary.Services;
using GalriVio.Client.AuthLibrary.UI.MAUI.Interfaces;
using GalriVio.Client.AuthLibrary.UI.MAUI.Localization;
using GalriVio.Client.AuthLibrary.UI.MAUI.Pages;
using GalriVio.Client.AuthLibrary.UI.MAUI.Services;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Models;
using GalriVio.Client.LocalizationLibrary.UI.MAUI.Services;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using GalriVio.Client.ApiClientLibrary.Interfaces;
using System.Text.RegularExpressions;

namespace GalriVio.Client.AuthLibrary.UI.MAUI.Blazor.ViewModels;

public partial class LoginViewModel : ObservableObject, IDisposable
{
	private readonly IAuthService _authService;
	private readonly IInternetConnectivityService _internetConnectivityService;
	private readonly IAppTelemetry _telemetry;
	private readonly IBrandingHelper? _branding;
	private readonly IPaywallService? _paywallService;

	// Birden fazla LoginViewModel örneği aynı anda yaşayabiliyordu (MAUI
	// AppShell CreateWindow + LazyLoad / route yeniden yaratma yolları) ve
	// her biri kendi 60 sn zamanlayıcısını, kendi iç durumunu başlatıyordu —
	// loglarda iki UUID arasında 23 ms'lik sıkı bir yarış görüldü (2026-06-21).
	// Loglarda hangi örneğin hangi olayı ürettiğini ayırt edebilmek için her
	// örneğe küçük bir numara atıyoruz.
	private static int _vmInstanceCounter;
	/// <summary>
	/// Interlocked keeps the ids distinct even when two instances are built at the same moment. The
	/// first instance gets 1.
	/// </summary>
	private readonly int _vmInstanceId = Interlocked.Increment(ref _vmInstanceCounter);

	// Client.LocalizationLibrary'ye taşındı
	private readonly GalriVio.Client.LocalizationLibrary.UI.MAUI.Services.LocalizationService _localization;
	
	[ObservablePropertyAttribute] private bool _rememberMe;
	
	public string LogoSrc => _branding?.ResolveLogoSrc(GalriVio.Client.AuthLibrary.Enums.LogoUsage.Login, GalriVio.Client.AuthLibrary.Enums.LogoOrientation.Square, null) ?? "img/app_icon_aking.png";
	public string LogoSrcExpanded => _branding?.ResolveLogoSrc(GalriVio.Client.AuthLibrary.Enums.LogoUsage.Login, GalriVio.Client.AuthLibrary.Enums.LogoOrientation.Wide, null) ?? "img/app_icon_aking.png";
	public string BrandedAppName => _branding?.GetAppName();

	/// <summary>
	/// Giriş ekranında gösterilecek uygulama adı — sadece marka ("GalriVio").
	/// Sürüm metni başlıktan kaldırıldı: referans tasarım (docs/mockups) yalnızca
	/// uygulama adını gösteriyor; sürüm ise alttaki <see cref="AppVersionText"/>
	/// satırına taşındı.
	/// </summary>
	public string DisplayAppName
	{
		get
		{
			string? branded = BrandedAppName;
			if (!string.IsNullOrWhiteSpace(branded))
			{
				return branded;
			}

			// Fallback: AppInfo.Name "Nome Prodotto: v.1.2.4-beta" biçiminde olabilir, marka kısmını ayır.
			string raw = AppInfo.Name ?? string.Empty;
			if (string.IsNullOrWhiteSpace(raw))
			{
				return null;
			}

			int colon = raw.IndexOf(':');
			return (colon > 0 ? raw.Substring(0, colon) : raw).Trim();
		}
	}

	/// <summary>"v" + AppInfo.VersionString (üç oktet) — "Giriş" ekranının altındaki
	/// gri satır (referans: "v 1.0.0.27"); boşsa hiç gösterilmiyor.</summary>
	public string AppVersionText
	{
		get
		{
			try
			{
				string raw = AppVersionFormat.ToThreeOctets(AppInfo.VersionString);
				return string.IsNullOrWhiteSpace(raw) ? string.Empty : "v" + raw;
			}
			catch
			{
				return string.Empty;
			}
		}
	}
	/// <summary>Markaya özel buton arka plan rengi — sadece varsa; boşsa XAML CSS varsayılana döner</summary>
	public string? BrandedButtonBg => _branding?.GetButtonBackgroundColor();
	/// <summary>Markaya özel buton yazı rengi — sadece varsa; boşsa XAML CSS (siyah) varsayılana döner</summary>
	public string? BrandedButtonText => _branding?.GetButtonTextColor();
	/// <summary>Markaya özel birincil/aksan metin rengi — sadece varsa; boşsa XAML CSS (açık mavi)
	/// varsayılana döner. "Hesabınıza erişemiyorsanız" gibi ikincil eylemler / tanıtım satırı bunu
	/// kullanır.</summary>
	public string? BrandedPrimaryText => _branding?.GetPrimaryTextColor();
	
	[ObservablePropertyAttribute] private bool _isLoading;
	[ObservablePropertyAttribute] private bool _showOAuthWaitHint;

	public const int OAuthWaitHintSeconds = 60;
	private CancellationTokenSource? _oauthWaitHintCts;

	[ObservablePropertyAttribute] private bool _isProcessingPurchase;

	/// <summary>
	/// Every path that clears IsLoading also stops the wait-hint timer, so the hint cannot appear
	/// after a flow has ended. CanLogin depends on IsLoading, so it is raised here too.
	/// </summary>
	partial void OnIsLoadingChanged(bool value)
	{
		OnPropertyChanged(nameof(CanLogin));
		if (!value)
		{
			StopOAuthWaitHintTimer();
		}
	}
	
	private bool _internetConnected;
	public bool InternetConnected
	{
		get => _internetConnected;
		set { if (SetProperty(ref _internetConnected, value)) { OnPropertyChanged(nameof(CanLogin)); } }
	}

	private bool _appReady;
	public bool AppReady
	{
		get => _appReady;
		set { if (SetProperty(ref _appReady, value)) { OnPropertyChanged(nameof(CanLogin)); } }
	}

	/// <summary>
	/// AppReady already implies InternetConnected and not logged in. The extra InternetConnected
	/// check covers the gap before UpdateAppReadyState runs again.
	/// </summary>
	public bool CanLogin => InternetConnected && AppReady && !IsLoading;
	
	public bool IsResendDisabled => ResendCountdownSeconds > 0;
	[ObservablePropertyAttribute] private string _email = string.Empty;
	[ObservablePropertyAttribute] private string _licenseCode = string.Empty;
	[ObservablePropertyAttribute] private string _loadingMessage = string.Empty;
	[ObservablePropertyAttribute] private string _emailError = string.Empty;
	[ObservablePropertyAttribute] private string _codeError = string.Empty;
	[ObservablePropertyAttribute] private string _generalError = string.Empty;
	[ObservablePropertyAttribute] private int _resendCountdownSeconds;
	private CancellationTokenSource? _countdownCts;
	[ObservablePropertyAttribute] private bool _isCodeInputDisabled;
	/// <summary>
	/// The code uses the values "login", "otp-email" and "otp-verify". ShowView and the telemetry
	/// funnel compare against these exact strings.
	/// </summary>
	[ObservablePropertyAttribute] private string _activeView = "login";
	private string? _appleLinkTicket;
	[ObservablePropertyAttribute] private bool _isAppleLinkMode;
	[ObservablePropertyAttribute] private bool _showSuccess;
	[ObservablePropertyAttribute] private string _successEmail = string.Empty;
	[ObservablePropertyAttribute] private string _selectedLanguage = "English (US)";
	[ObservablePropertyAttribute] private bool _isLangDropdownOpen;

	// Legal (Privacy Policy / Terms) links. These are SEO-critical: the login page is the
	// only indexable surface of the web app, and Google verifies the publishing brand /
	// hosting origin against the page that serves the central per-brand sitemap — see
	// docs/operations/SeoWebHosting/seo.md. Kept in one place so a URL change can never
	// leave the login page linking somewhere stale.
	public const string PrivacyPolicyUrl = "https://legal.example/privacy-policy/";
	public const string TermsUrl = "https://legal.example/terms-and-conditions/";

	// iOS ve Mac Catalyst'te policy linkleri uygulama içi WebView'de açılıyor (InAppWebViewPage).
	public bool OpensPolicyLinksInApp => DeviceInfo.Platform == DevicePlatform.MacCatalyst || DeviceInfo.Platform == DevicePlatform.iOS;
	
	public LoginViewModel(
		IAuthService authService,
		IInternetConnectivityService internetConnectivityService,
		IAppTelemetry telemetry,
		IBrandingHelper? branding = null,
		IPaywallService? paywallService = null,
		GalriVio.Client.LocalizationLibrary.UI.MAUI.Services.LocalizationService? localization = null,
		ISecureNavigationService? secureNavigation = null)
	{
		_localization = localization;
		_secureNavigation = secureNavigation;
		_authService = authService;
		_internetConnectivityService = internetConnectivityService;
		_telemetry = telemetry;
		_branding = branding;
		_paywallService = paywallService;
		// Every subscription added here must be removed in Dispose. The static CultureChanged
		// event in particular would otherwise keep this instance alive.
		_internetConnectivityService.ConnectivityChanged += _internetConnectivityService_ConnectivityChanged;

		_authService.OpenAuthorizePage += OnOpenAuthorizePage;

		// Giriş olmuş bir kullanıcı giriş ekranına geri dönülürse statünün yeniden hesaplanması için.
		_authService.AutoLoginProgress += OnAutoLoginProgress;
		_authService.LoginStatusChanged += OnLoginStatusChangedForAppReady;

		if (_paywallService != null)
		{
			_paywallService.PurchaseProcessingStarted += OnPurchaseProcessingStarted;
			_paywallService.PaywallCompleted += OnPaywallCompleted;
			_paywallService.PaywallDismissed += OnPaywallDismissed;
		}

		if (_branding is not null)
			_branding.BrandingChanged += OnBrandingChanged;

		// Auth kaynaklarını "Auth" adıyla yerelleştirme servisine kaydet (tek doğruluk noktası).
		GalriVio.Client.LocalizationLibrary.UI.MAUI.Services.LocalizationService.Register(
			"Auth", GalriVio.Client.AuthLibrary.UI.MAUI.Localization.AuthResource.ResourceManager);

		// Kültür değişimi ANLIK yansısın diye: XAML bağlamalı VM özellikleri kültürü kendiliğinden
		// dinlemiyor — bu event ile tüm özellikler yeniden bildiriliyor.
		GalriVio.Client.LocalizationLibrary.UI.MAUI.Services.LocalizationService.CultureChanged += OnCultureChanged;
	}

	private void OnAutoLoginProgress(object? sender, AutoLoginProgressEventArgs e)
	{
		if (e.Outcome == null)
		{
			// A null Outcome means a progress step, and only "conn_init" is logged. "ui_released"
			// is reported as stuck, and any other outcome counts as finished.
			if (e.Stage == "conn_init") _telemetry.Log("auto_login_started");
			return;
		}
		if (e.Outcome == "ui_released")
		{
			_telemetry.Event("auto_login_stuck");
			_telemetry.Log("auto_login_stuck", ("stage", e.Stage), ("elapsed_ms", e.ElapsedMs));
			return;
		}
		_telemetry.Log("auto_login_finished", ("outcome", e.Outcome), ("stage", e.Stage), ("elapsed_ms", e.ElapsedMs));
	}

	private void OnPurchaseProcessingStarted(object? sender, EventArgs e)
	{
		_telemetry.Event("paywall_purchase_processing");
		_telemetry.Log("paywall_purchase_processing");
		MainThread.BeginInvokeOnMainThread(() =>
		{
			IsProcessingPurchase = true;
		});
	}

	private void OnPaywallCompleted(object? sender, EventArgs e)
	{
		_telemetry.Event("paywall_purchased");
		_telemetry.Log("paywall_purchased");
	}

	private void OnPaywallDismissed(object? sender, EventArgs e)
	{
		_telemetry.Event("paywall_dismissed");
		_telemetry.Log("paywall_dismissed");
		MainThread.BeginInvokeOnMainThread(() =>
		{
			IsProcessingPurchase = false;
		});
	}

	private void OnBrandingChanged(object? sender, EventArgs e)
	{
		// UI bildirimleri ana thread'de
		MainThread.BeginInvokeOnMainThread(() =>
		{
			OnPropertyChanged(nameof(LogoSrc));
			OnPropertyChanged(nameof(LogoSrcExpanded));
			OnPropertyChanged(nameof(BrandedAppName));
			OnPropertyChanged(nameof(DisplayAppName));
			OnPropertyChanged(nameof(BrandedButtonBg));
			OnPropertyChanged(nameof(BrandedButtonText));
			OnPropertyChanged(nameof(BrandedPrimaryText));
		});
	}

	private void OnOpenAuthorizePage(string url)
	{
		TryExtractStateForLog(url);
		// The lock and the active URL are static, so the duplicate check spans every live
		// instance. If several instances receive the same authorize URL, only one opens the
		// browser. A different URL replaces the stored one.
		lock (_oauthModalLock)
		{
			if (string.Equals(_oauthModalActiveUrl, url, StringComparison.Ordinal))
				return;
			_oauthModalActiveUrl = url;
		}

		MainThread.BeginInvokeOnMainThread(async () =>
		{
			try
			{
				// A launch failure is reported through the same callback path as a cancel. The
				// pending LoginInitAsync then returns and IsLoading can be cleared.
				await Browser.Default.OpenAsync(new Uri(url), BrowserLaunchMode.External);
			}
			catch (Exception)
			{
				// Tarayıcı açılamazsa bekleyen akışı hemen sonlandır → kaynaklar boşalsın,
				// Yeniden Dene geçerli olsun.
				AuthService.HandleOAuthCallback(null, "browser-launch-failed");
			}
		});
	}

	/// <summary>
	/// This never throws. It returns at most the first 12 characters of the state value plus "…": a
	/// 40-character state gives 12 characters and the ellipsis, and a 5-character state comes back
	/// whole. It returns "&lt;unknown&gt;" when there is no state or the URL does not parse.
	/// </summary>
	private static string TryExtractStateForLog(string url)
	{
		try
		{
			Match m = Regex.Match(new Uri(url).Query, @"[?&]state=([^&]+)");
			if (m.Success)
			{
				string s = m.Groups[1].Value;
				return s.Length > 12 ? s[..12] + "…" : s;
			}
		}
		catch
		{
			/* ignore */
		}
		return "<unknown>";
	}

	private void _internetConnectivityService_ConnectivityChanged(object? sender, bool e)
	{
		InternetConnected = e;
		UpdateAppReadyState();
	}

	private void UpdateAppReadyState()
	{
		// AppReady stays false while the startup flow runs or while a user is logged in. CanLogin
		// is raised by hand because the AppReady setter only notifies when its own value changes.
		AppReady = InternetConnected && _authService.IsAppStartupFlowEnded && !_authService.IsLoggedin;
		OnPropertyChanged(nameof(CanLogin));
	}

	private void OnLoginStatusChangedForAppReady(object? sender, bool isLoggedIn)
	{
		// The login status event is marshalled to the main thread before bound properties are
		// touched.
		MainThread.BeginInvokeOnMainThread(UpdateAppReadyState);
	}

	private void StartOAuthWaitHintTimer()
	{
		// Stopping first cancels any earlier delay, so at most one pending hint task exists.
		StopOAuthWaitHintTimer();
		CancellationTokenSource cts = new();
		_oauthWaitHintCts = cts;
		_ = ShowOAuthWaitHintLaterAsync(cts.Token);
	}

	private void StopOAuthWaitHintTimer()
	{
		_oauthWaitHintCts?.Cancel();
		_oauthWaitHintCts = null;
		if (ShowOAuthWaitHint)
		{
			ShowOAuthWaitHint = false;
		}
	}

	private async Task ShowOAuthWaitHintLaterAsync(CancellationToken ct)
	{
		try
		{
			await Task.Delay(TimeSpan.FromSeconds(OAuthWaitHintSeconds), ct);
		}
		catch (OperationCanceledException)
		{
			return;
		}

		MainThread.BeginInvokeOnMainThread(() =>
		{
			// Callback hâlâ gelmediyse kullanıcıya kurtarma ipucunu göster.
			if (ct.IsCancellationRequested || !IsLoading) return;
			ShowOAuthWaitHint = true;
			Trace.WriteLine($"[OAuthFlow] wait hint shown after {OAuthWaitHintSeconds}s (no callback yet)");
			_telemetry.Log("login_wait_hint_shown", ("method", "oauth"));
		});
	}

	/// <summary>E-posta kodu ile giriş yap ile de telemetri + ClearErrors akışından geçsin.</summary>
	public void SwitchToEmailCodeLogin()
	{
		Trace.WriteLine($"[OAuthFlow] SwitchToEmailCodeLogin VM#{_vmInstanceId}");
		_telemetry.Log("login_switch_to_otp", ("method", "oauth"));
		// The pending browser flow is cancelled first. Its result then ends silently through the
		// cancel flag instead of putting an error on the e-mail view.
		CancelOAuthLogin();
		ShowView("otp-email");
	}

	/// <summary>Culture değiştiğinde tüm localize özellikleri yeniden hesaplatır (ANLIK dil yansıması).</summary>
	private void OnCultureChanged(object? sender, EventArgs e) => OnPropertyChanged(string.Empty);

	// Yerelleştirilmiş string'ler Client.LocalizationLibrary içindeki native LocalizationService
	// ile sağlanır.
	private string L(string key) => GalriVio.Client.LocalizationLibrary.UI.MAUI.Services.LocalizationService.GetValue(key, "Auth");

	/// <summary>
	/// Bir yetkilendirme hatasını kullanıcıya gösterilecek metne çözümler:
	/// <see cref="AuthResultCode.PendingAccountDeletion"/> önceliklidir; <paramref name="message"/>
	/// boşsa <paramref name="fallbackKey"/> kullanılır; <paramref name="messageIsKey"/> ise
	/// <paramref name="message"/> kaynak anahtarı olarak çözülür, değilse olduğu gibi gösterilir.
	/// </summary>
	private string ServerErrorText(AuthResultCode code, string? message, string fallbackKey, bool messageIsKey = false)
	{
		if (code == AuthResultCode.PendingAccountDeletion)
			return L(nameof(AuthResource.AccountDeletionPending));

		if (string.IsNullOrEmpty(message))
			return L(fallbackKey);

		return messageIsKey ? L(message) : message;
	}

	public async Task InitializeAsync()
	{
		StartupTimer.Log("LoginViewModel.InitializeAsync basladi");
		// Giriş anında startup akışı bitmiş miydi — zaten giriş yapmış kullanıcıyı yönlendirmek için.
		bool startupFlowEndedAtEntry = _authService.IsAppStartupFlowEnded;
		// Giriş ekranı gösterildi.
		_telemetry.Event("login_screen_shown");

		// Load saved language (Client.LocalizationLibrary)
		string savedCulture = Preferences.Get("AppLanguage", "en-US");
		// This switch and the one in SetLanguage must list the same pairs. A language added to
		// only one of them falls back to English (US) / en-US.
		SelectedLanguage = savedCulture switch
		{
			"de-DE" => "Deutsch",
			"es-ES" => "Español",
			"fr-FR" => "Français",
			"it-IT" => "Italiano",
			"pt-PT" => "Português",
			"ro-RO" => "Română",
			"tr-TR" => "Türkçe",
			"pl-PL" => "Polski",
			"ru-RU" => "Русский",
			"cs-CZ" => "Čeština",
			_ => "English (US)"
		};

		(_localization ?? GalriVio.Client.LocalizationLibrary.UI.MAUI.Services.LocalizationService.Instance).Culture = new CultureInfo(savedCulture);

		_telemetry.Log("login_screen_shown", ("language", savedCulture));

		InternetConnected = _internetConnectivityService.IsConnected;

		// İlk ekran açılırken buton tıklanamaz kalmayacak.
		IsLoading = false;

		// AutoLogin UI thread'ini bloklamasın diye Task.Run içinde.
		Task.Run(() => _authService.AutoLoginAsync());

		Stopwatch swSpin = Stopwatch.StartNew();
		Trace.WriteLine($"[AUTHCP] vm_spin_enter IsAppStartupFlowEnded={_authService.IsAppStartupFlowEnded} InternetConnected={InternetConnected} AppReady={AppReady}");
		// Polls every 200 ms with no timeout, so InitializeAsync stays pending for as long as the
		// startup flag stays false. Connectivity is re-read each pass because the changed event
		// only reports transitions.
		while (!_authService.IsAppStartupFlowEnded)
		{
			await Task.Delay(200);
			InternetConnected = _internetConnectivityService.IsConnected;
			UpdateAppReadyState();
		}

		Trace.WriteLine($"[AUTHCP] vm_spin_exit InternetConnected={InternetConnected} AppReady={AppReady} (AppReady=false ise banner takılı kalır → nav sorunu)");
		swSpin.Stop();

		// Loop'tan çıktığımızda son UpdateAppReadyState çağrılmamış olabilir
		UpdateAppReadyState();

		// Kullanıcı zaten giriş yapmış olarak bu sayfaya geldiyse ana uygulamaya yönlendir.
		if (startupFlowEndedAtEntry && _authService.IsLoggedin && _secureNavigation is not null)
			_ = ResumeLoggedInWindowAsync();

		StartupTimer.Log("LoginViewModel.InitializeAsync tamamlandi");
	}

	private readonly GalriVio.Client.CommonLibrary.Interfaces.ISecureNavigationService? _secureNavigation;

	private async Task ResumeLoggedInWindowAsync()
	{
		try
		{
			// KISA gecikme — Blazor LoginPage'in ilk render'ı geride kalsın diye.
			await Task.Delay(800);
			if (!_authService.IsLoggedin)
				return;

			// A navigation service that can resume the logged-in window is preferred. Otherwise
			// the main application is opened on the main thread.
			if (_secureNavigation is IResumeLoggedInWindow resume)
			{
				Trace.WriteLine("[AUTHCP] resume_window IsLoggedin=True startupFlowEnded=True -> giris sonrasi yolu (#1110/#1236)");
				await resume.ResumeLoggedInWindowAsync();
				return;
			}

			Trace.WriteLine("[AUTHCP] resume_window IsLoggedin=True startupFlowEnded=True -> NavigateToMainApplicationAsync (#1110)");
			await MainThread.InvokeOnMainThreadAsync(() => _secureNavigation!.NavigateToMainApplicationAsync(null));
		}
		catch (Exception ex)
		{
			Trace.WriteLine($"[AUTHCP] resume_window hata: {ex.GetType().Name}: {ex.Message}");
		}
	}

	/// <summary>
	/// On success IsLoading is left set, with the wait-hint timer still running, unless a
	/// subscription is required.
	/// </summary>
	public async Task LoginAsync()
	{
		ClearErrors();
		// Clearing the flag stops a cancel from an earlier attempt from swallowing this attempt's
		// error.
		_oauthCancelledByUser = false;
		IsLoading = true;
		LoadingMessage = L(nameof(AuthResource.Authenticating));
		StartOAuthWaitHintTimer();
		// Giriş butonu tıklandı.
		_telemetry.Log("login_submit", ("method", "oauth"));

		try
		{
			Stopwatch sw = Stopwatch.StartNew();
			OAuthTokenResponse result = await _authService.LoginInitAsync();

			if (result.Success)
			{
				// Yeni hesap: signup + deneme başlangıcı telemetrisi.
				if (result.IsNewUser)
				{
					// Server-side authoritative — istemci telemetri sadece dedup.
					_telemetry.Event("signup");
					_telemetry.Log("signup", ("method", "oauth"));
					_telemetry.Event("trial_started");
					_telemetry.Log("trial_started", ("method", "oauth"));
				}
				// Giriş başarılı ama abonelik zorunlu: kod adımından çık.
				if (result.PaywallRequired)
				{
					_telemetry.Log("login_paywall_required", ("method", "oauth"));
					LeaveCodeStepForSubscription("oauth");
				}
				return;
			}

			IsLoading = false;
			// RetryOAuthLogin aborts the pending flow with a null callback, so LoginInitAsync
			// returns unsuccessful and lands here. The flag is cleared before recursing, so each
			// retry request starts exactly one new flow.
			if (_oauthRetryRequested)
			{
				// Kullanıcı yeniden denemeyi istedi: yeni OAuth akışı başlat.
				_oauthRetryRequested = false;
				await LoginAsync();
				return;
			}

			// Kullanıcı iptal etti: hata gösterme.
			if (_oauthCancelledByUser)
			{
				_oauthCancelledByUser = false;
				return;
			}

			// Kodlu yanıtta (ResultCode) yerelleştirilmiş metin; aksi hâlde Message ya da fallback.
			GeneralError = ServerErrorText(result.ResultCode, result.Message, nameof(AuthResource.LoginFailed), messageIsKey: true);
			_telemetry.Log("login_failed", ("method", "oauth"), ("reason", result.Message ?? "unknown"));
		}
		catch (Exception ex)
		{
			IsLoading = false;
			GeneralError = L(nameof(AuthResource.LoginFailed)) + ": " + ex.Message;
			_telemetry.Log("login_failed", ("method", "oauth"), ("reason", "exception"));
		}
	}

	public void CancelOAuthLogin()
	{
		// The flag is set before aborting so the returning LoginInitAsync already sees it.
		_oauthCancelledByUser = true;
		_telemetry.Event("login_cancelled");
		_telemetry.Log("login_cancelled", ("method", "oauth"));
		AbortPendingOAuth("user-cancel");
	}

	public void RetryOAuthLogin()
	{
		// Bekleyen akış sonlanınca LoginAsync yeni bir akış başlatır.
		_oauthRetryRequested = true;
		_telemetry.Log("login_retry", ("method", "oauth"));
		AbortPendingOAuth("user-retry");
	}

	private static void AbortPendingOAuth(string callbackSource)
	{
		AuthService.HandleOAuthCallback(null, callbackSource);
	}

	// --- Email OTP Methods ---

	public async Task SendOtpAsync()
	{
		ClearErrors();

		if (string.IsNullOrWhiteSpace(Email))
		{
			EmailError = L(nameof(AuthResource.PleaseEnterEmail));
			return;
		}

		IsLoading = true;
		LoadingMessage = L(nameof(AuthResource.Sending));
		_telemetry.Event("otp_requested");
		// A whitespace-only address is rejected above. Both the request and the telemetry use the
		// trimmed value.
		_telemetry.Log("login_submit", ("method", "otp"), ("email", Email.Trim()));

		try
		{
			SendOtpResponse result = await _authService.SendOtpAsync(Email.Trim());

			if (result.Success)
			{
				// ShowView clears errors and LicenseCode, so the verify step starts empty.
				ShowView("otp-verify");
				return;
			}

			GeneralError = ServerErrorText(result.ResultCode, result.Message, nameof(AuthResource.OtpSendFailed));
			_telemetry.Log("otp_send_failed", ("reason", result.Message ?? ""), ("email", Email.Trim()));

			// A countdown starts only for a positive retry delay. It is not awaited, so the
			// finally clears IsLoading right away.
			if (result.RetryAfterSeconds.HasValue && result.RetryAfterSeconds.Value > 0)
			{
				_ = StartResendCountdownAsync(result.RetryAfterSeconds.Value);
			}
		}
		catch (Exception ex)
		{
			GeneralError = L(nameof(AuthResource.OtpSendFailed)) + ": " + ex.Message;
			_telemetry.Log("otp_send_failed", ("reason", "exception"), ("email", Email.Trim()));
		}
		finally
		{
			// IsLoading is cleared on every path here, including success, unlike the OAuth and
			// verify flows.
			IsLoading = false;
		}
	}

	public bool ShowAppleSignIn => false;

	public async Task SignInWithAppleAsync()
	{
		if (AppDistribution.IsMacDeveloperId) return;
		await Task.CompletedTask;
	}

	private bool _appleSignInActive;
	private bool _appleRetryRequested;
	private bool _oauthCancelledByUser;
	private bool _oauthRetryRequested;

	private static readonly object _oauthModalLock = new();
	private static string? _oauthModalActiveUrl;

	public async Task VerifyOtpAsync()
	{
		ClearErrors();

		if (string.IsNullOrWhiteSpace(LicenseCode))
		{
			CodeError = L(nameof(AuthResource.PleaseEnterOtpCode));
			return;
		}

		// Apple link mode needs both the flag and a non-empty ticket. Otherwise a normal code
		// check runs.
		if (IsAppleLinkMode && !string.IsNullOrEmpty(_appleLinkTicket))
		{
			await VerifyAppleLinkAsync();
			return;
		}

		IsLoading = true;
		LoadingMessage = L(nameof(AuthResource.Verifying));
		_telemetry.Event("otp_submit");

		try
		{
			Stopwatch sw = Stopwatch.StartNew();
			OAuthTokenResponse result = await _authService.VerifyOtpAsync(Email.Trim(), LicenseCode.Trim());

			if (result.Success)
			{
				// Yeni hesap raporu (OAuth ile aynı kural).
				if (result.IsNewUser)
				{
					ReportNewUser(result, "otp");
				}
				// Giriş başarılı ama abonelik zorunlu: kod adımından çık.
				if (result.PaywallRequired)
				{
					_telemetry.Log("login_paywall_required", ("method", "otp"));
					LeaveCodeStepForSubscription("otp");
				}
				return;
			}

			IsLoading = false;
			// Başarısızlık sebebi (ör. yanlış kod).
			_telemetry.Log("login_failed", ("method", "otp"), ("reason", result.Message ?? ""), ("email", Email.Trim()));

			// A count of zero or less locks code input. A positive count is appended to the
			// message, with the count filling the OtpAttemptsRemaining format. When the server
			// sends no count, ServerErrorText picks the text.
			if (result.RemainingAttempts.HasValue)
			{
				int remaining = result.RemainingAttempts.Value;
				if (remaining <= 0)
				{
					IsCodeInputDisabled = true;
					GeneralError = L(nameof(AuthResource.OtpAttemptsExceeded));
				}
				else
				{
					IsCodeInputDisabled = false;
					string msg = !string.IsNullOrEmpty(result.Message) ? result.Message : L(nameof(AuthResource.OtpVerifyFailed));
					GeneralError = msg + " (" + string.Format(L(nameof(AuthResource.OtpAttemptsRemaining)), remaining) + ")";
				}
			}
			else
			{
				GeneralError = ServerErrorText(result.ResultCode, result.Message, nameof(AuthResource.OtpVerifyFailed));
			}
		}
		catch (Exception ex)
		{
			IsLoading = false;
			GeneralError = L(nameof(AuthResource.OtpVerifyFailed)) + ": " + ex.Message;
			_telemetry.Log("login_failed", ("method", "otp"), ("reason", "exception"), ("email", Email.Trim()));
		}
	}

	/// <summary>OTP akışındaki "yeni hesap" raporu: analitik signup/deneme olayları + telemetri.</summary>
	private void ReportNewUser(OAuthTokenResponse response, string method)
	{
		AppAnalytics.LogSignUp("otp");
		AppAnalytics.LogBeginTrial("otp");
		// Server-side authoritative; istemci telemetri sadece dedup.
		_telemetry.Log("signup", ("method", method));
		_telemetry.Event("trial_started");
		_telemetry.Log("trial_started", ("method", method));
	}

	private async Task VerifyAppleLinkAsync()
	{
		await Task.CompletedTask;
	}

	public async Task ResendOtpAsync()
	{
		// While the countdown runs, the resend is ignored entirely.
		if (IsResendDisabled) return;
		ClearErrors();
		// A resend unlocks code input that was locked after the attempts ran out.
		IsCodeInputDisabled = false;
		_telemetry.Event("otp_resent");
		_telemetry.Log("otp_resent");
		await SendOtpAsync();
	}

	private async Task StartResendCountdownAsync(int seconds)
	{
		// Cancelling the previous countdown leaves a single loop decrementing the counter.
		_countdownCts?.Cancel();
		_countdownCts = new CancellationTokenSource();
		CancellationToken ct = _countdownCts.Token;

		ResendCountdownSeconds = seconds;
		// IsResendDisabled is computed and not raised by the generated setter. Its value only
		// flips at the start and end, which is where it is raised.
		OnPropertyChanged(nameof(IsResendDisabled));

		try
		{
			// Ticks once per second: a value of 30 reaches 0 after about 30 s.
			while (ResendCountdownSeconds > 0 && !ct.IsCancellationRequested)
			{
				await Task.Delay(1000, ct);
				ResendCountdownSeconds--;
			}
		}
		catch (OperationCanceledException)
		{
			// Cancelled
		}
		finally
		{
			// The error text is cleared on finish or cancel, so the rate-limit message goes away
			// with the countdown.
			ResendCountdownSeconds = 0;
			OnPropertyChanged(nameof(IsResendDisabled));
			GeneralError = string.Empty;
		}
	}

	/// <summary>
	/// Giriş başarılı, ancak abonelik yok — kod adımından çık ve abonelik gerektiğini göster.
	/// Eski girdi/hata kalmasın.
	/// </summary>
	private void LeaveCodeStepForSubscription(string method)
	{
		// Stopping the loading state here also stops the wait-hint timer.
		IsLoading = false;
		Trace.WriteLine("[PAYWALL] giris basarili ama abonelik yok (PaywallRequired) method=" + method + " -> kod adimindan cikildi");
		LicenseCode = string.Empty;
		_appleLinkTicket = null;
		IsAppleLinkMode = false;

		// Only the verify step falls back to the e-mail step. Any other view is kept.
		if (ActiveView == "otp-verify")
			ActiveView = "otp-email";

		// Errors are cleared before the notice is set, so the subscription notice is the only
		// message shown. "otp" selects one text; any other method selects the sign-in variant.
		ClearErrors();
		GeneralError = L(method == "otp" ? nameof(AuthResource.LoginSubscriptionRequired) : nameof(AuthResource.LoginSubscriptionRequiredSignIn));
	}

	public void ShowView(string view)
	{
		// The previous view is captured before anything changes, because the funnel telemetry
		// below compares old and new views. The Apple link state is only reset on the way back to
		// login.
		string previousView = ActiveView;
		ClearErrors();
		ShowSuccess = false;
		SuccessEmail = string.Empty;
		LicenseCode = string.Empty;
		ActiveView = view;
		if (view == "login")
		{
			_appleLinkTicket = null;
			IsAppleLinkMode = false;
		}
		// OTP hunisi telemetrisi
		try
		{
			if (view == "otp-email" && previousView == "login")
			{
				_telemetry.Event("otp_view_opened");
				_telemetry.Log("otp_view_opened");
			}
			else if (view == "otp-email" && previousView == "otp-verify")
			{
				_telemetry.Event("otp_back_to_email");
				_telemetry.Log("otp_back_to_email");
			}
			else if (view == "login" && (previousView == "otp-email" || previousView == "otp-verify"))
			{
				_telemetry.Event("otp_abandoned");
				_telemetry.Log("otp_abandoned", ("from", previousView));
			}
		}
		catch
		{
			/* telemetri ASLA akışı crash etmesin */
		}
	}
	

	public void ToggleLangDropdown() => IsLangDropdownOpen = !IsLangDropdownOpen;
	public void CloseLangDropdown() => IsLangDropdownOpen = false;

	/// <summary>Legal link tıklama telemetrisi (SEO/uyumluluk için hangi belge açıldı). which = "privacy" | "terms".
	/// iOS/Mac Catalyst'te belge uygulama içi WebView'de açılır.</summary>
	public void OnPolicyLinkClick(string which)
	{
		// Any value other than "terms" is treated as the privacy policy, both here and for the URL
		// below.
		try { _telemetry.Event(which == "terms" ? "terms_link_opened" : "privacy_link_opened"); } catch { }
		if (OpensPolicyLinksInApp)
		{
			// On other platforms this method only records the click.
			InAppWebViewPage.ShowAsync(which == "terms" ? TermsUrl : PrivacyPolicyUrl, "GalriVio");
		}
	}

	public void SetLanguage(string lang)
	{
		SelectedLanguage = lang;
		IsLangDropdownOpen = false;
		
		string culture = lang switch
		{
			"Deutsch" => "de-DE",
			"English (US)" => "en-US",
			"Español" => "es-ES",
			"Français" => "fr-FR",
			"Italiano" => "it-IT",
			"Português" => "pt-PT",
			"Română" => "ro-RO",
			"Türkçe" => "tr-TR",
			"Polski" => "pl-PL",
			"Русский" => "ru-RU",
			"Čeština" => "cs-CZ",
			_ => "en-US"
		};
		
		(_localization ?? GalriVio.Client.LocalizationLibrary.UI.MAUI.Services.LocalizationService.Instance).Culture = new CultureInfo(culture);
		// InitializeAsync reads this "AppLanguage" value back on the next visit.
		Preferences.Set("AppLanguage", culture);

		// Telemetride dil, iki harfli ISO koduyla ayarlanır (ör. "en", "tr").
		try
		{
			// For example, "tr-TR" becomes "tr" and "en-US" becomes "en".
			var lang2 = new CultureInfo(culture).TwoLetterISOLanguageName;
			_telemetry.Set("language", lang2);
			_telemetry.Event("language_changed");
			_telemetry.Log("language_changed", ("to", culture));
		}
		catch { }
	}

	private void ClearErrors()
	{
		EmailError = string.Empty;
		CodeError = string.Empty;
		GeneralError = string.Empty;
	}

	private bool _disposed;

	public void Dispose()
	{
		// Dispose can be called more than once. It cancels pending timers and removes every
		// handler added in the constructor.
		if (_disposed)
			return;
		_disposed = true;

		_oauthWaitHintCts?.Cancel();
		_oauthWaitHintCts = null;
		_countdownCts?.Cancel();
		_countdownCts?.Dispose();

		_internetConnectivityService.ConnectivityChanged -= _internetConnectivityService_ConnectivityChanged;
		_authService.LoginStatusChanged -= OnLoginStatusChangedForAppReady;
		_authService.OpenAuthorizePage -= OnOpenAuthorizePage;
		_authService.AutoLoginProgress -= OnAutoLoginProgress;
		GalriVio.Client.LocalizationLibrary.UI.MAUI.Services.LocalizationService.CultureChanged -= OnCultureChanged;

		if (_branding is not null)
			_branding.BrandingChanged -= OnBrandingChanged;

		if (_paywallService != null)
		{
			_paywallService.PurchaseProcessingStarted -= OnPurchaseProcessingStarted;
			_paywallService.PaywallCompleted -= OnPaywallCompleted;
			_paywallService.PaywallDismissed -= OnPaywallDismissed;
		}
	}
}

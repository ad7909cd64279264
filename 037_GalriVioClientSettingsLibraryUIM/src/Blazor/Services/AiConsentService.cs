/*
 * Decides, for each account, whether to show the third-party AI consent prompt. It runs only on
 * iOS and Mac Catalyst, and only when the options enable it. Acceptance is stored in Preferences
 * under a key built from the account's email or user id, and is compared with ConsentVersion.
 * Evaluate runs on login and on user info refresh, and Request opens the prompt on demand for a
 * named source. Accept stores the current version and hides the prompt, while Decline only hides
 * it. StateChanged tells the UI to redraw.
 */
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.AuthLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Interfaces;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;

/// <summary>
/// Üçüncü taraf AI açık izni ayarları. Her ürün kendi
/// <see cref="AiConsentOptions"/> nesnesini geçirir; paylaşılan SDK'da ürün adı sabitlenmez.
/// </summary>
public sealed class AiConsentOptions
{
    public bool Enabled { get; init; }
    public string ProductName { get; init; } = string.Empty;
}

public class AiConsentService
{
    /// <summary>
    /// The stored version is compared with &gt;=. Raising this value to 2 makes accounts that
    /// accepted version 1 see the prompt again.
    /// </summary>
    public const int ConsentVersion = 1;
    private const string PrefKeyPrefix = "AiConsentAcceptedVersion:";

    private readonly IAuthService _authService;
    private readonly IAccountInfoManager _accountInfoManager;
    private readonly IAppTelemetry _telemetry;
    private readonly AiConsentOptions _options;
    private bool _isVisible;

    /// <summary>
    /// When this is false, IsAccepted reports true and the prompt is never shown.
    /// </summary>
    private bool IsConsentPlatform =>
        _options.Enabled && (DeviceInfo.Platform == DevicePlatform.iOS ||
                             DeviceInfo.Platform == DevicePlatform.MacCatalyst);

    public string ProductName => _options.ProductName;

    public AiConsentService(IAuthService authService, IAccountInfoManager accountInfoManager, IAppTelemetry telemetry, AiConsentOptions options)
    {
        _authService = authService;
        _accountInfoManager = accountInfoManager;
        _telemetry = telemetry;
        _options = options;

        _telemetry.Log("ai_consent_scope", ("enabled", _options.Enabled), ("product", _options.ProductName));

        _authService.LoginStatusChanged += OnLoginStatusChanged;
        // AccountKey depends on the account's email or user id, so the check runs again after user
        // info is refreshed.
        _authService.UserInfoRefreshed += Evaluate;
    }

    private void OnLoginStatusChanged(object sender, bool loggedIn)
    {
        if (!loggedIn)
        {
            // Logging out hides a prompt that is open.
            SetVisible(false);
            return;
        }

        Evaluate();
    }

    private string AccountKey
    {
        get
        {
            var account = _accountInfoManager.Current;
            var email = account?.Email;
            if (!string.IsNullOrWhiteSpace(email))
                return email.Trim().ToLowerInvariant();

            var userId = account?.UserId;
            if (!string.IsNullOrWhiteSpace(userId))
                return "uid:" + userId.Trim();

            return null;
        }
    }

    /// <summary>Hesap için kabul edilmiş izin sürümü; okunamazsa 0.</summary>
    private static int ReadAcceptedVersion(string accountKey)
    {
        try
        {
            // A key that is missing reads as 0, which counts as not accepted.
            return Preferences.Default.Get(PrefKeyPrefix + accountKey, 0);
        }
        catch
        {
            return 0;
        }
    }

    public void Evaluate()
    {
        EvaluateCore();
        // StateChanged is raised even when EvaluateCore returned early.
        StateChanged?.Invoke();
    }

    private void EvaluateCore()
    {
        // If the prompt is already showing, nothing happens, so "shown" is not logged twice.
        if (_isVisible)
            return;

        if (!IsConsentPlatform)
            return;

        if (!_authService.IsLoggedin)
            return;

        var account = AccountKey;
        if (account == null)
            return;

        if (ReadAcceptedVersion(account) >= ConsentVersion)
            return;

        _telemetry.Event("ai_consent_shown");
        _telemetry.Log("ai_consent_shown", ("consent_version", ConsentVersion), ("source", "startup"));
        SetVisible(true);
    }

    public void Accept()
    {
        var account = AccountKey;
        // Without an account key nothing is stored, and the acceptance lasts only as the hidden
        // prompt.
        if (account != null)
        {
            try
            {
                // A failed write is ignored. The prompt hides, but the stored version still reads
                // as older, so a later Evaluate can show it again.
                Preferences.Default.Set(PrefKeyPrefix + account, ConsentVersion);
            }
            catch
            {
            }
        }

        _telemetry.Event("ai_consent_accepted");
        _telemetry.Log("ai_consent_accepted", ("consent_version", ConsentVersion));
        SetVisible(false);
        StateChanged?.Invoke();
    }

    public void NotifyPolicyOpened()
    {
        _telemetry.Event("ai_consent_policy_opened");
        _telemetry.Log("ai_consent_policy_opened", ("consent_version", ConsentVersion));
    }

    public void Decline()
    {
        _telemetry.Event("ai_consent_declined");
        _telemetry.Log("ai_consent_declined", ("consent_version", ConsentVersion));
        // Nothing is stored, so the next Evaluate or Request shows the prompt again.
        SetVisible(false);
    }

    /// <summary>İzin henüz verilmemişse verilen kaynak adına izin penceresini açar.</summary>
    public void Request(string source)
    {
        // IsAccepted is already true on platforms without consent, so this check also covers them.
        if (IsAccepted)
            return;

        if (!IsConsentPlatform)
            return;

        if (_isVisible)
            return;

        _telemetry.Event("ai_consent_shown");
        _telemetry.Log("ai_consent_shown", ("consent_version", ConsentVersion), ("source", source));
        SetVisible(true);
    }

    private void SetVisible(bool value)
    {
        // A call that changes nothing raises no event.
        if (_isVisible == value)
            return;
        _isVisible = value;
        StateChanged?.Invoke();
    }

    public event Action StateChanged;

    public bool IsVisible => _isVisible;
    public bool IsAccepted
    {
        get
        {
            if (!IsConsentPlatform)
                return true;

            var account = AccountKey;
            // Without an account key the consent counts as not accepted.
            return account != null && ReadAcceptedVersion(account) >= ConsentVersion;
        }
    }
}

using Microsoft.Extensions.Logging;
using GalriVio.Client.AuthLibrary.Interfaces;
using GalriVio.Client.RevenueCatLibrary.Interfaces;
using GalriVio.Client.RevenueCatLibrary.Models;
using static System.Diagnostics.Trace;

namespace GalriVio.Client.AuthLibrary.Services;

/// <summary>
/// RevenueCat yönetim servisi.
/// RevenueCat SDK sarmalı ve uygulama lisans yönetimiyle entegrasyonu sağlar.
/// </summary>
public class RevenueCatService : IRevenueCatService
{
    private readonly IRevenueCatBilling _revenueCatBilling;
    private readonly object _loginLock = new();
    private readonly object _initGate = new();
    /// <summary>
    /// Set only in InitializeCore while holding _initGate. Once it is true it never goes back to
    /// false, so the unlocked reads in the other methods only ever see false turn into true.
    /// </summary>
    private bool _isInitialized;
    private string? _currentAppUserId;

    /// <summary>
    /// The user the latest LoginAsync asked for, or null after LogoutAsync. Login results and retry
    /// loops compare against it, so a stale attempt cannot overwrite a newer request.
    /// </summary>
    private string? _desiredAppUserId;
    private CancellationTokenSource? _loginRetryCts;

    /// <summary>
    /// Login yeniden deneme aralıkları (saniye). Son değer, iptal edilene kadar tekrarlanır.
    /// </summary>
    private static readonly int[] LoginRetryDelaysSeconds = [2, 5, 10, 30, 60, 120];

    /// <summary>
    /// Mevcut RevenueCat AppUserId'si (login yapılmışsa). Bilmiyorsa null.
    /// </summary>
    public string? CurrentAppUserId => _currentAppUserId;

    /// <summary>
    /// SDK başlatılmış ve verilen kullanıcı ile login yapılmışsa true döner.
    /// </summary>
    public bool IsLoggedIn(string? appUserId)
    {
        // A null or empty id never matches. The comparison is ordinal and case-sensitive.
        return _isInitialized
               && !string.IsNullOrEmpty(_currentAppUserId)
               && string.Equals(_currentAppUserId, appUserId, StringComparison.Ordinal);
    }

    /// <summary>
    /// Login retry arka planda sürüyorken true (desired != current).
    /// </summary>
    public bool HasPendingLogin
    {
        get
        {
            lock (_loginLock)
            {
                // After LogoutAsync this is false even if _currentAppUserId still holds the old
                // user.
                return _desiredAppUserId != null && _desiredAppUserId != _currentAppUserId;
            }
        }
    }

    public RevenueCatService(IRevenueCatBilling revenueCatBilling)
    {
        _revenueCatBilling = revenueCatBilling ?? throw new ArgumentNullException(nameof(revenueCatBilling));
    }

    /// <summary>
    /// RevenueCat SDK'yı API key ile başlatır (asenkron).
    /// </summary>
    /// <param name="apiKey">RevenueCat API key</param>
    public Task<bool> InitializeAsync(string apiKey)
    {
        if (string.IsNullOrWhiteSpace(apiKey))
            return Task.FromResult(false);

        lock (_initGate)
        {
            // A later call with a different key still returns true and keeps the first
            // initialization.
            if (_isInitialized)
                return Task.FromResult(true);

            // Initialization runs synchronously while holding _initGate. The Task is already
            // completed when it is returned.
            return Task.FromResult(InitializeCore(apiKey));
        }
    }

    private bool InitializeCore(string apiKey)
    {
        try
        {
            _revenueCatBilling.Initialize(apiKey);
            _isInitialized = true;
            return true;
        }
        catch (Exception ex)
        {
            WriteLine($"[REVENUECAT] Initialize hatasi: {ex.GetType().Name}: {ex.Message}");
            _isInitialized = false;
            return false;
        }
    }

    /// <summary>
    /// RevenueCat'te yapılandırılmış offering'leri (teklifleri) getirir.
    /// </summary>
    public async Task<List<OfferingDto>?> GetOfferingsAsync()
    {
        if (!_isInitialized)
        {
            return null;
        }

        try
        {
            var offerings = await _revenueCatBilling.GetOfferings();
            return offerings;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Belirtilen package'ı satın alır.
    /// </summary>
    public async Task<(bool Success, CustomerInfoDto? CustomerInfo, string? TransactionId, string? Error)> PurchasePackageAsync(PackageDto package)
    {
        if (!_isInitialized)
            return (false, null, null, "SDK not initialized");

        if (package == null)
            return (false, null, null, "Package is null");

        try
        {
            var result = await _revenueCatBilling.PurchaseProduct(package);

            if (result.IsSuccess)
            {
                var customerInfo = await _revenueCatBilling.GetCustomerInfo();
                var transactionId = result.Transaction?.TransactionIdentifier;
                return (true, customerInfo, transactionId, null);
            }

            return (false, null, null, $"Purchase failed: {result.ErrorStatus}");
        }
        catch (Exception ex)
        {
            return (false, null, null, ex.Message);
        }
    }

    /// <summary>
    /// Previous transactions'ları restore eder.
    /// </summary>
    public async Task<CustomerInfoDto?> RestorePurchasesAsync()
    {
        if (!_isInitialized)
            return null;

        try
        {
            var customerInfo = await _revenueCatBilling.RestoreTransactions();
            return customerInfo;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Mevcut müşteri bilgisini getirir.
    /// </summary>
    public async Task<CustomerInfoDto?> GetCustomerInfoAsync()
    {
        if (!_isInitialized)
            return null;

        try
        {
            return await _revenueCatBilling.GetCustomerInfo();
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Belirtilen entitlement kullanıcıda aktifse true döner.
    /// </summary>
    public async Task<bool> IsUserSubscribedAsync(string entitlementId)
    {
        if (!_isInitialized)
            return false;

        if (string.IsNullOrWhiteSpace(entitlementId))
            return false;

        try
        {
            var customerInfo = await GetCustomerInfoAsync();
            if (customerInfo?.Entitlements == null)
                return false;

            // The identifier must match exactly, because string == is ordinal. An inactive
            // entitlement with the same id does not count.
            return customerInfo.Entitlements.Any(e => e.Identifier == entitlementId && e.IsActive);
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Kullanıcı hesabıyla RevenueCat'te login yapar.
    /// Bu login işlemi yapılmadığında anonymous kullanıcı olarak kalır.
    /// </summary>
    /// <param name="appUserId">Uygulama tarafından kullanılan benzersiz kullanıcı kimliği</param>
    public async Task<CustomerInfoDto?> LoginAsync(string appUserId)
    {
        if (!_isInitialized)
        {
            return null;
        }

        lock (_loginLock)
        {
            // The new desired user is recorded before the attempt. An older retry loop then exits
            // at its next check, and Cancel also wakes it from its delay.
            _desiredAppUserId = appUserId;
            _loginRetryCts?.Cancel();
            _loginRetryCts = null;
        }

        // The first attempt is awaited inline. Only a failure moves on to background retries, and
        // the caller still gets null.
        var (customerInfo, loginSucceeded) = await TryLoginOnceAsync(appUserId);
        if (!loginSucceeded)
        {
            StartLoginRetry(appUserId);
        }
        return customerInfo;
    }

    /// <summary>
    /// Tek sefer login eder. Başarılıysa CurrentAppUserId'ye yazar (desired hâlâ bu user'sa).
    /// Exception fırlatmaz; başarısızsa CustomerInfo null + success false.
    /// </summary>
    private async Task<(CustomerInfoDto? CustomerInfo, bool Success)> TryLoginOnceAsync(string appUserId)
    {
        try
        {
            var customerInfo = await _revenueCatBilling.Login(appUserId);
            lock (_loginLock)
            {
                // A Login that finishes after another LoginAsync or LogoutAsync has changed the
                // desired user does not become current. It still reports success to its caller.
                if (_desiredAppUserId == appUserId)
                {
                    _currentAppUserId = appUserId;
                }
            }
            return (customerInfo, true);
        }
        catch
        {
            return (null, false);
        }
    }

    /// <summary>
    /// Login başarısız olduğunda fire-and-forget artan beklemeli yeniden deneme başlatır.
    /// Cancel: LoginAsync/LogoutAsync çağrıldığında eski retry loop'u iptal edilir.
    /// </summary>
    private void StartLoginRetry(string appUserId)
    {
        CancellationToken token;
        lock (_loginLock)
        {
            // If another LoginAsync or LogoutAsync ran during the first attempt, no retry is
            // started for this user.
            if (_desiredAppUserId != appUserId)
                return;
            _loginRetryCts?.Cancel();
            _loginRetryCts = new CancellationTokenSource();
            token = _loginRetryCts.Token;
        }

        _ = Task.Run(async () =>
        {
            var attempt = 0;
            while (!token.IsCancellationRequested)
            {
                // The wait grows 2, 5, 10, 30, 60 seconds and then stays at 120 for every later
                // attempt. For example, the seventh try comes 227 s after the first failure. There
                // is no attempt limit.
                var delay = LoginRetryDelaysSeconds[Math.Min(attempt, LoginRetryDelaysSeconds.Length - 1)];
                attempt++;

                try { await Task.Delay(TimeSpan.FromSeconds(delay), token); }
                catch (OperationCanceledException) { break; }

                lock (_loginLock)
                {
                    // The loop stops if the desired user changed or this user already became
                    // current through another call.
                    if (_desiredAppUserId != appUserId || _currentAppUserId == appUserId)
                        break;
                }

                var (_, success) = await TryLoginOnceAsync(appUserId);
                if (success) return;
            }
        });
    }

    /// <summary>
    /// Mevcut kullanıcı oturumunu kapatır ve anonymous kullanıcı olarak yapılandırır.
    /// </summary>
    public async Task<CustomerInfoDto?> LogoutAsync()
    {
        if (!_isInitialized)
            return null;

        lock (_loginLock)
        {
            _desiredAppUserId = null;
            _loginRetryCts?.Cancel();
            _loginRetryCts = null;
        }

        try
        {
            var customerInfo = await _revenueCatBilling.Logout();
            // The current user is cleared only if the SDK logout succeeds. On failure it stays
            // set, but the desired user is already null.
            _currentAppUserId = null;
            return customerInfo;
        }
        catch
        {
            return null;
        }
    }
}

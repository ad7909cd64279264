/*
 * Resolves branding for the UI (logo sources, colours, company and app names) from white-label
 * settings, serving the UI through `IBrandingHelper`. Two settings snapshots are cached for 3
 * seconds: the active one from the current white-label response, and the login one from the last
 * known settings. A third cache holds resolved logo sources per usage and orientation. The first
 * read of a snapshot is computed synchronously; later stale reads return at once while a single
 * background worker recomputes. White-label, login, user-info and product-icon change events clear
 * every cache and raise BrandingChanged.
 */
using GalriVio.Client.AuthLibrary.Enums;
using GalriVio.Client.AuthLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.FoundationLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.ImageProcessorLibrary.Models.Entities;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.WhiteLabelingLibrary.Services;
using GalriVio.UserDataLibrary.Core.Models;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using GalriVio.UserDataLibrary.Core.Models.SettingsEntry;

namespace GalriVio.Client.WhiteLabelingLibrary.UI.MAUI.Services
{
    /// <summary>
    /// MAUI implementation of IBrandingHelper.
    /// Fetches WhiteLabelParameters via WhiteLabelService
    /// and resolves logo paths via ImageProcessorLocalService.
    /// </summary>
    public class BrandingHelper : IBrandingHelper
    {
        readonly WhiteLabelService               _whiteLabel;
        readonly IAuthReadOnly                   _auth;
        readonly IAuthService?                   _authService;
        readonly ImageProcessorLocalService      _imageService;
        readonly BlazorMediaHelperService        _mediaServer;

        /// <summary>
        /// Raised outside the lock after any subscribed change, and after a background refresh that
        /// followed an invalidation, so listeners can re-query.
        /// </summary>
        public event EventHandler? BrandingChanged;

        /// <summary>
        /// One TTL, in milliseconds of Environment.TickCount64, shared by both settings snapshots
        /// and the logo cache.
        /// </summary>
        const int BrandingCacheTtlMs = 3_000;

        /// <summary>
        /// Guards stamps, snapshots, ever-computed flags and the logo cache; the white-label
        /// service and event handlers are always called after the lock is released.
        /// </summary>
        readonly object _brandingCacheLock = new();

        // -1 = "bos cache" (henuz cache'lenmedi veya invalidate edildi).
        long   _activeStampMs = -1;
        long   _loginStampMs  = -1;

        // Snapshot'lar — yalnizca _brandingCacheLock altinda yazilir/okunur.
        WhiteLabelParameters? _cachedActive;
        /// <summary>
        /// Null means either "not computed" or "computed, nothing enabled"; the matching stamp
        /// tells them apart.
        /// </summary>
        WhiteLabelParameters? _cachedLogin;

        /// <summary>Sıfırla; sonraki cagri snapshot'i yeniden hesaplar.</summary>
        void InvalidateBrandingCache()
        {
            // The ever-computed flags are left set, so the next read after invalidation takes the
            // background path, gets null, and is followed by a BrandingChanged.
            lock (_brandingCacheLock)
            {
                _activeStampMs = -1;
                _loginStampMs  = -1;
                _cachedActive  = null;
                _cachedLogin   = null;
                // Logo cache'i de dusur — settings degisti, logo src yeni
                // CloudId'ye isaret ediyor olabilir.
                _logoStampMs   = -1;
                _logoSrcCache.Clear();
            }
        }

        // Active ve Login icin ayri yenileme flag'leri.
        int _activeRefreshing;
        /// <summary>
        /// 0 = idle, 1 = a worker is running; switched with Interlocked and reset by the worker
        /// itself.
        /// </summary>
        int _loginRefreshing;

        /// <summary>
        /// Stay true once set; they choose between the synchronous first computation and background
        /// refresh.
        /// </summary>
        bool _activeEverComputed;
        bool _loginEverComputed;

        /// <summary>
        /// Arka planda tek bir worker baslatir; flag zaten set ise hicbir sey yapmaz.
        /// Flag'i sifirlamak <paramref name="work"/>'un isidir.
        /// </summary>
        static void RefreshInBackground(ref int flag, Action work)
        {
            // Exchange stores 1 and returns the old value; an old value of 1 means a worker
            // already runs, so this call starts none.
            if (Interlocked.Exchange(ref flag, 1) == 1)
                return;

            Task.Run(() =>
            {
                try
                {
                    // Both callers reset their flag in a finally inside work, so the flag is
                    // cleared even when the exception is swallowed here.
                    work();
                }
                catch (Exception)
                {
                }
            });
        }

        /// <summary>Notify UI (BrandingChanged) — logo cache da dusur ki
        /// image'lar yeni CloudId'yi cozdugunde gorunur.</summary>
        void NotifyBrandingRefreshed()
        {
            lock (_brandingCacheLock)
            {
                // Settings were just recomputed, so logo sources resolved from the old snapshot
                // are dropped before listeners re-query.
                _logoStampMs = -1;
                _logoSrcCache.Clear();
            }
            BrandingChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Optional dependencies may be null; then their events are not observed and the logo
        /// fallback skips them.
        /// </summary>
        public BrandingHelper(
            WhiteLabelService whiteLabel,
            IAuthReadOnly auth,
            ImageProcessorLocalService imageService,
            BlazorMediaHelperService mediaServer,
            IAuthService? authService = null,
            ProductLogo? productLogo = null,
            GalriVio.Client.FoundationLibrary.UI.MAUI.Services.ProductIconCache? productIcon = null)
        {
            _whiteLabel          = whiteLabel;
            _auth                = auth;
            _authService         = authService;
            _imageService        = imageService;
            _mediaServer         = mediaServer;
            _productLogo         = productLogo;
            _productIcon         = productIcon;

            // Urun ikonu degistiginde cache dus + notify.
            if (_productIcon != null)
            {
                _productIcon.Changed += (_, _) =>
                {
                    InvalidateBrandingCache();
                    BrandingChanged?.Invoke(this, EventArgs.Empty);
                };
            }

            // All three handlers below do the same: clear every cache, then notify.
            _whiteLabel.WhiteLabelChanged += OnWhiteLabelChanged;
            _auth.LoginStatusChanged += OnLoginStatusChanged;
            if (_authService != null)
                _authService.UserInfoRefreshed += OnUserInfoRefreshed;
        }

        void OnWhiteLabelChanged(object? sender, WhiteLabelingDtoModel e)
        {
            InvalidateBrandingCache();
            BrandingChanged?.Invoke(this, EventArgs.Empty);
        }

        void OnLoginStatusChanged(object? sender, bool loggedIn)
        {
            InvalidateBrandingCache();
            BrandingChanged?.Invoke(this, EventArgs.Empty);
        }

        void OnUserInfoRefreshed()
        {
            InvalidateBrandingCache();
            BrandingChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Can read false right after an invalidation even when settings exist, until the
        /// background refresh ends and BrandingChanged fires.
        /// </summary>
        public bool IsWhiteLabelActive => GetActiveSettings() != null;

        public bool IsWhiteLabelActiveForLogin => GetLoginSettings() != null;

        /// <summary>
        /// An EventField logo passed by the caller wins over everything and is not cached.
        /// </summary>
        public string ResolveLogoSrc(LogoUsage usage, LogoOrientation orient, string? eventLogoSrc = null)
        {
            // Event-specific logo — priority above WhiteLabelParameters.
            if (usage == LogoUsage.EventField && !string.IsNullOrEmpty(eventLogoSrc))
                return eventLogoSrc;

            // Enum values 2 and 1 give the key "2|1", one entry per usage and orientation pair.
            string cacheKey = ((int)usage).ToString() + "|" + ((int)orient).ToString();

            lock (_brandingCacheLock)
            {
                // Logo cache stale (3 sn TTL) ise dusur.
                if (_logoStampMs >= 0 &&
                    Environment.TickCount64 - _logoStampMs >= BrandingCacheTtlMs)
                {
                    _logoStampMs = -1;
                    _logoSrcCache.Clear();
                }

                if (_logoStampMs >= 0 && _logoSrcCache.TryGetValue(cacheKey, out var cachedSrc))
                    return cachedSrc;
            }

            // Computed outside the lock; this may run the first settings computation
            // synchronously.
            var settings = GetEffectiveSettings(usage);
            // Horizontal takes AppLogo; any other orientation takes AppSquareLogo.
            var logoMedia = orient == LogoOrientation.Horizontal
                ? settings?.AppLogo
                : settings?.AppSquareLogo;
            var mediaSrc = TryResolveMediaSrc(logoMedia);

            // Fallback zinciri:
            //   1) Brend logosu
            //   2) EventField: booth default logo (img/defaultlogo.png)
            //   3) Diger: urun ikonu (ProductIconCache.Src) -> ProductLogo
            //      -> AKDefaultLogoSrc
            string resolved;
            // A resolved brand logo wins; otherwise EventField falls to the booth default and
            // every other usage to the product chain.
            if (!string.IsNullOrEmpty(mediaSrc))
            {
                resolved = mediaSrc;
            }
            else if (usage == LogoUsage.EventField)
            {
                resolved = BoothDefaultLogoSrc;
            }
            else
            {
                // Product icon source first, then the registered ProductLogo, then the built-in
                // default; null dependencies are skipped.
                resolved = _productIcon?.Src
                    ?? _productLogo?.SquareLogoSrc
                    ?? AKDefaultLogoSrc;
            }

            lock (_brandingCacheLock)
            {
                // Only the first entry after a clear sets the stamp, which starts the 3-second
                // window.
                if (_logoStampMs < 0)
                    _logoStampMs = Environment.TickCount64;
                _logoSrcCache[cacheKey] = resolved;
            }
            return resolved;
        }

        long _logoStampMs = -1;
        readonly Dictionary<string, string> _logoSrcCache = new();

        public string AKDefaultLogoSrc => "img/app_icon_aking.png";
        const string BoothDefaultLogoSrc  = "img/defaultlogo.png";

        // ── Ürün Default Ikon (DI tarafindan baglanir) ──
        readonly ProductLogo? _productLogo;
        readonly GalriVio.Client.FoundationLibrary.UI.MAUI.Services.ProductIconCache? _productIcon;

        /// <summary>
        /// Colour and text getters use Toolbar, so they fall back to the login snapshot when no
        /// active settings exist.
        /// </summary>
        public string? GetPrimaryTextColor() =>
            Color1Of(GetEffectiveSettings(LogoUsage.Toolbar)?.PrimaryTextColor);

        public string? GetButtonBackgroundColor() =>
            Color1Of(GetEffectiveSettings(LogoUsage.Toolbar)?.ButtonBackgroundColor);

        public string? GetButtonTextColor() =>
            Color1Of(GetEffectiveSettings(LogoUsage.Toolbar)?.ButtonTextColor);

        public string? GetQRBackgroundColor() =>
            Color1Of(GetEffectiveSettings(LogoUsage.Toolbar)?.QRBackgroundColor);

        public string? GetCompanyNameText() =>
            NonEmpty(GetEffectiveSettings(LogoUsage.Toolbar)?.CompanyNameText);

        public string? GetAppName() =>
            NonEmpty(GetEffectiveSettings(LogoUsage.Toolbar)?.AppName);

        public ColorSettingEntry? GetBackgroundColorEntry() =>
            GetEffectiveSettings(LogoUsage.Toolbar)?.BackgroundColor;

        public ColorSettingEntry? GetButtonBackgroundColorEntry() =>
            GetEffectiveSettings(LogoUsage.Toolbar)?.ButtonBackgroundColor;

        static string? NonEmpty(string? v) => string.IsNullOrWhiteSpace(v) ? null : v;

        /// <summary>
        /// A blank or whitespace Color1 becomes null so callers can apply their own default.
        /// </summary>
        static string? Color1Of(ColorSettingEntry? entry) =>
            string.IsNullOrWhiteSpace(entry?.Color1) ? null : entry!.Color1;

        /// <summary>
        /// For non-Toolbar usages, no active settings means null; for example, EventField then
        /// resolves to the booth default logo.
        /// </summary>
        WhiteLabelParameters? GetEffectiveSettings(LogoUsage usage)
        {
            // 1) Aktif white-label ayarlari varsa onlar kullanilir.
            var active = GetActiveSettings();
            if (active != null) return active;

            // 2) Yoksa yalniz Toolbar icin son bilinen ayarlara dusulur.
            return usage == LogoUsage.Toolbar ? GetLoginSettings() : null;
        }

        WhiteLabelParameters? GetActiveSettings()
        {
            bool hasStamp, isFresh, everComputed;
            WhiteLabelParameters? cached;
            lock (_brandingCacheLock)
            {
                hasStamp     = _activeStampMs >= 0;
                // Fresh while less than 3000 ms have passed since the stamp; a stamp of -1 is
                // never fresh.
                isFresh      = hasStamp && Environment.TickCount64 - _activeStampMs < BrandingCacheTtlMs;
                cached       = _cachedActive;
                everComputed = _activeEverComputed;
            }

            if (isFresh)
                return cached;

            // Daha once hesaplandiysa eski deger hemen doner, yenileme arka planda
            // yapilir; invalidate edilmisse bittiginde UI'a notify atilir.
            if (hasStamp | everComputed)
            {
                // A notification follows only after an invalidation; a refresh of a merely stale
                // snapshot raises no event even if the value changes.
                bool notify = !hasStamp;
                RefreshInBackground(ref _activeRefreshing, () =>
                {
                    try
                    {
                        ComputeActiveSettings();
                        if (notify)
                            NotifyBrandingRefreshed();
                    }
                    finally
                    {
                        Volatile.Write(ref _activeRefreshing, 0);
                    }
                });
                return hasStamp ? cached : null;
            }

            // İlk hesaplama senkron.
            return ComputeActiveSettings();
        }

        /// <summary>
        /// Settings owned by the WhiteLabel library (event branding).
        /// Null when white-labeling is not allowed or event branding is disabled.
        /// </summary>
        WhiteLabelParameters? ComputeActiveSettings()
        {
            WhiteLabelParameters? result = null;
            // When white-labeling is not allowed, null is cached and stamped like any other
            // result.
            if (_whiteLabel.IsWhiteLabelingAllowed)
            {
                var fresh = _whiteLabel.GetCurrent()?.ResponseObject?.ActiveSettings;
                // Only settings with Enabled exactly true are kept; false or null yields null.
                result = fresh?.Enabled == true ? fresh : null;
            }

            lock (_brandingCacheLock)
            {
                _cachedActive       = result;
                _activeStampMs      = Environment.TickCount64;
                _activeEverComputed = true;
            }
            return result;
        }

        /// <summary>Login screen fallback — WhiteLabel snapshot (persisted).</summary>
        WhiteLabelParameters? GetLoginSettings()
        {
            bool hasStamp, isFresh, everComputed;
            WhiteLabelParameters? cached;
            lock (_brandingCacheLock)
            {
                hasStamp     = _loginStampMs >= 0;
                isFresh      = hasStamp && Environment.TickCount64 - _loginStampMs < BrandingCacheTtlMs;
                cached       = _cachedLogin;
                everComputed = _loginEverComputed;
            }

            if (isFresh)
                return cached;

            // Same stale/invalidated handling as the active snapshot, using its own flag and
            // stamp.
            if (hasStamp | everComputed)
            {
                bool notify = !hasStamp;
                RefreshInBackground(ref _loginRefreshing, () =>
                {
                    try
                    {
                        ComputeLoginSettings();
                        if (notify)
                            NotifyBrandingRefreshed();
                    }
                    finally
                    {
                        Volatile.Write(ref _loginRefreshing, 0);
                    }
                });
                return hasStamp ? cached : null;
            }

            return ComputeLoginSettings();
        }

        WhiteLabelParameters? ComputeLoginSettings()
        {
            // Last known settings from the white-label service, so login screens can show branding
            // when there is no current active response.
            var last = _whiteLabel.GetLastKnownActiveSettings();
            var result = last?.Enabled == true ? last : null;

            lock (_brandingCacheLock)
            {
                _cachedLogin       = result;
                _loginStampMs      = Environment.TickCount64;
                _loginEverComputed = true;
            }
            return result;
        }

        /// <summary>
        /// Resolves a MediaInfoDtoModel (cloud identity) to a loadable local URI.
        /// </summary>
        string? TryResolveMediaSrc(MediaInfoDtoModel? media)
        {
            // A media entry counts only when it is non-null and toggled on.
            if (media is not { IsToggled: true }) return null;
            if (string.IsNullOrEmpty(media.CloudId)) return null;

            var resp = _imageService.Repository.GetByCloudId(media.CloudId);
            // A failed lookup, a missing entity or a non-positive LocalId yields null, which sends
            // the caller down the fallback chain.
            if (resp?.Success != true || resp.ResponseObject is not { } entity) return null;
            if (entity.LocalId <= 0) return null;

            // Converts the local image id into a source the UI can load.
            return _mediaServer.GetMediaSrc(entity.LocalId, MediaType.Image);
        }
    }
}

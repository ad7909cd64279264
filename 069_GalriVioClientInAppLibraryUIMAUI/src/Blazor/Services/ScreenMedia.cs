/*
 * Turns file-type settings into media-server URLs for the logo and per-screen backgrounds. An
 * entry is read by key and ignored unless toggled on; a background falls back to the default
 * background key. The file is looked up through the mapper's processor for the entry's type,
 * checked to exist on disk, and registered with the media helper under the cache key with a MIME
 * type. Results, including null ones, are cached per cache key, and any settings change clears the
 * whole cache. The lock covers lookup and store separately, so two concurrent misses on one key
 * can both resolve it.
 */
using GalriVio.Client.FileManagementLibrary.Helpers;
using GalriVio.Client.FileManagementLibrary.UI.MAUI.Helpers;
using GalriVio.Client.InAppLibrary.Models;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models.SettingsEntry;
using Microsoft.Extensions.Logging;

namespace GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Services;

public sealed class ScreenMediaOptions
{
    public string LogoKey { get; init; } = "UIDefaultLogo";

    public string DefaultBackgroundKey { get; init; } = "UIDefaultBackground";
}

/// <summary>
/// InApp Görsel/Video ekranlarının medya anahtarlarından toggle-aware, MIME-duyarlı URL çözücüsü.
/// Logo (UIDefaultLogo) ve ekran arka planı için tek akış: ayar → dosya yolu →
/// toggle + MIME → media-server. Sonuçlar önbelleğe alınır; herhangi bir ayar
/// değişince bir sonraki çağrı yeniden üretir.
/// </summary>
public sealed class ScreenMedia
{
    private readonly ISettingsService _settings;
    private readonly FileTypeMauiMapper _mapper;
    private readonly BlazorMediaHelperService _media;
    private readonly ScreenMediaOptions _options;
    private readonly ILogger<ScreenMedia> _log;
    /// <summary>
    /// Stores null results too, so a missing or broken asset is not retried until some setting
    /// changes.
    /// </summary>
    private readonly Dictionary<string, ScreenAsset?> _cache = new();

    public ScreenMedia(
        ISettingsService settings,
        FileTypeMauiMapper mapper,
        BlazorMediaHelperService media,
        ILogger<ScreenMedia> log,
        ScreenMediaOptions? options = null)
    {
        _settings = settings;
        _mapper = mapper;
        _media = media;
        _log = log;
        _options = options ?? new ScreenMediaOptions();
        // Every change event from the settings service empties the cache, whichever key changed.
        _settings.AnyValueChanged += OnAnySettingChanged;
    }

    private void OnAnySettingChanged(object? sender, EventArgs e)
    {
        lock (_cache) _cache.Clear();
    }

    public ScreenAsset? Logo() => Resolve(_options.LogoKey, fallbackKey: null, cacheKey: "logo_rt");

    /// <summary>
    /// The screen key is part of the cache key, so each screen caches separately.
    /// </summary>
    public ScreenAsset? Background(string screenKey)
        => Resolve(screenKey, fallbackKey: _options.DefaultBackgroundKey, cacheKey: $"bg_{screenKey}_rt");

    /// <summary>
    /// Ayar kaydından doğrudan medya kartı üretir. Ekran dışından seçilen kayıtlar
    /// için — logo/bg anahtarı gerektirmez.
    /// </summary>
    public ScreenAsset? FromEntry(FileSettingEntry? entry, string cacheKey)
    {
        // Rejects untoggled entries and non-positive ids before the cache is consulted. A reused
        // cacheKey returns the earlier asset even if a different entry is passed.
        if (entry == null || !entry.IsToggled || entry.LocalId <= 0) return null;

        lock (_cache)
        {
            if (_cache.TryGetValue(cacheKey, out var cached)) return cached;
        }

        var src = ToSrc(entry, cacheKey);
        ScreenAsset? asset = !string.IsNullOrWhiteSpace(src) ? new ScreenAsset(src, IsVideo(entry)) : null;
        lock (_cache) _cache[cacheKey] = asset;
        return asset;
    }

    private ScreenAsset? Resolve(string key, string? fallbackKey, string cacheKey)
    {
        lock (_cache)
        {
            if (_cache.TryGetValue(cacheKey, out var cached)) return cached;
        }

        var asset = ResolveUncached(key, fallbackKey, cacheKey);
        lock (_cache) _cache[cacheKey] = asset;
        return asset;
    }

    private ScreenAsset? ResolveUncached(string key, string? fallbackKey, string cacheKey)
    {
        // Read returns null for both absent and toggled-off entries, so the fallback key is used
        // in either case; the logo passes no fallback.
        var entry = Read(key) ?? (fallbackKey == null ? null : Read(fallbackKey));
        if (entry == null) return null;

        var src = ToSrc(entry, cacheKey);
        if (string.IsNullOrWhiteSpace(src))
        {
            _log.LogWarning("[ScreenMedia] kayit var ama src uretilemedi. key={Key} type={Type} localId={LocalId}",
                key, entry.Type, entry.LocalId);
            return null;
        }

        return new ScreenAsset(src, IsVideo(entry));
    }

    private FileSettingEntry? Read(string key)
    {
        var entry = _settings.GetValue<FileSettingEntry?>(key);
        return entry is { IsToggled: true } ? entry : null;
    }

    private string? ToSrc(FileSettingEntry entry, string cacheKey)
    {
        // A file type with no processor yields null here and is logged the same way as a missing
        // file.
        var file = _mapper.GetFileProcessorService(entry.Type)?.GetFile(entry.LocalId);
        if (file == null || !FileHelper.Exists(file.LocalPath))
        {
            _log.LogWarning("[ScreenMedia] dosya bulunamadi. localId={LocalId} type={Type} path={Path}",
                entry.LocalId, entry.Type, file?.LocalPath);
            return null;
        }

        // Without a stored MIME type, video entries default to "video/mp4" and all others to
        // "image/jpeg".
        var mime = file.MimeType ?? (IsVideo(entry) ? "video/mp4" : "image/jpeg");
        // The cache key also serves as the registration key with the media helper.
        return _media.RegisterFile(cacheKey, file.LocalPath!, mime);
    }

    private static bool IsVideo(FileSettingEntry entry) => entry.Type == FileType.Video;
}

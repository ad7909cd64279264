using System;
using System.Collections.Concurrent;

namespace GalriVio.Client.AuthLibrary.Services;

/// <summary>
/// OAuth authorization-code redirect URI — custom URL scheme.
/// Scheme <see cref="OAuthCallback.Configure"/> ile ayarlanır; redirect host'u <c>callback</c>.
/// </summary>
public static class OAuthCallback
{
    /// <summary>
    /// Varsayılan custom scheme.
    /// </summary>
    private const string DefaultScheme = "photobooth";

    /// <summary>
    /// Stripe Connect dönüşü için kullanılan path.
    /// </summary>
    public const string StripeConnectPath = "stripe-connect";

    /// <summary>
    /// Ayarlı custom URL scheme. Uygulama başlangıcında bir kez ayarlanır.
    /// </summary>
    private static string _scheme = DefaultScheme;
    /// <summary>Path → handler eşlemesi; büyük/küçük harf duyarsız.</summary>
    private static readonly ConcurrentDictionary<string, Action<string>> _pathHandlers =
        new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Ayarlı scheme.
    /// </summary>
    public static string Scheme => _scheme;

    /// <summary>Beklenen redirect öneki — <c>"{scheme}://"</c>.</summary>
    public static string SchemePrefix => _scheme + "://";

    /// <summary>
    /// Redirect URI — <c>"{scheme}://callback"</c>.
    /// </summary>
    public static string Uri => _scheme + "://callback";

    /// <summary>
    /// Bir URL path'i için handler kaydeder. <c>path</c> baştaki/sondaki <c>/</c>
    /// karakterlerinden arındırılır; handler tam URL ile çağrılır.
    /// </summary>
    public static void RegisterPathHandler(string path, Action<string> handler)
    {
        if (string.IsNullOrWhiteSpace(path) || handler is null) return;
        // Stored trimmed, so "/stripe-connect/" and "stripe-connect" share one entry; a later
        // registration for the same path replaces the earlier one.
        _pathHandlers[path.Trim('/')] = handler;
    }

    /// <summary>
    /// URL'nin path'ine kayıtlı bir handler varsa onu çağırır; çağrıldıysa true döner.
    /// </summary>
    internal static bool TryDispatchToPathHandler(string url)
    {
        if (string.IsNullOrEmpty(url) || !System.Uri.TryCreate(url, UriKind.Absolute, out var u))
            return false;
        var path = u.AbsolutePath.Trim('/');
        if (path.Length == 0 || !_pathHandlers.TryGetValue(path, out var handler))
            return false;
        // The handler gets the full URL, query included, and its exceptions reach the caller.
        handler(url);
        return true;
    }

    /// <summary>Başlangıçta bir kez çağrılır. <c>"photobooth://"</c> gibi tam protokol
    /// string'lerini de kabul eder; yalnızca scheme adı alınır ve küçük harfe çevrilir.</summary>
    public static void Configure(string scheme)
    {
        if (string.IsNullOrWhiteSpace(scheme)) return;
        var normalized = scheme.Trim();
        var sep = normalized.IndexOf("://", StringComparison.Ordinal);
        if (sep > 0) normalized = normalized[..sep];
        normalized = normalized.Trim().TrimEnd(':').ToLowerInvariant();
        // Input such as ":" reduces to nothing and leaves the current scheme unchanged.
        if (normalized.Length == 0) return;
        _scheme = normalized;
    }
}

using GalriVio.MediaTransformersBaseLibrary.Core.Models;

namespace GalriVio.AiEffectLibrary.Core.Models;

/// <summary>
///     AI efektlerine özel uygulama kapsam kuralları; generic yetenek <see cref="AppScope" />'tadır.
/// </summary>
public static class AiEffectAppScope
{
    /// <inheritdoc cref="AppScope.IsAllowedForApp" />
    public static bool IsAllowedForApp(List<string> allowedApps, string appIdentifier) =>
        AppScope.IsAllowedForApp(allowedApps, appIdentifier);
}

/// <summary>
///     AI efekt DTO'su için kapsam erişicisi.
/// </summary>
public static class AiEffectAppScopeExtensions
{
    /// <summary>
    /// A null effect is never allowed for any app. Otherwise the effect's AllowedApps list decides,
    /// by the same rules as AppScope.IsAllowedForApp.
    /// </summary>
    public static bool IsAllowedForApp(this Dto.AiEffectDtoModel? effect, string appIdentifier)
    {
        if (effect == null)
        {
            return false;
        }

        return AiEffectAppScope.IsAllowedForApp(effect.AllowedApps, appIdentifier);
    }
}

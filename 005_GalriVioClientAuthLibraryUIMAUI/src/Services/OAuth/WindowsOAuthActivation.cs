using GalriVio.Client.FoundationLibrary.UI.MAUI.Diagnostics;

namespace GalriVio.Client.AuthLibrary.UI.MAUI.Services.OAuth;

/// <summary>
/// Windows'ta OAuth dönüşü için şemayı kaydeder, tek-kopya sahipliğini alır ve
/// açılış argümanındaki callback'i işler. Sahiplik alınamazsa false döner.
/// </summary>
public static class WindowsOAuthActivation
{
    public static bool Initialize(string productKey, string scheme, string protocolDisplayName)
    {
        // Registration runs before the ownership check, so every launch rewrites the registry
        // entry, including a copy that only forwards.
        WindowsProtocolRegistrar.EnsureRegistered(scheme, protocolDisplayName);

        if (!SingleInstanceCallbackRelay.TryClaimOwnership(productKey, scheme))
        {
            return false;
        }

        // Only the owner handles its own launch argument here, because a second copy has already
        // forwarded it.
        OAuthCallbackDispatcher.Dispatch(
            OAuthCallbackDispatcher.FindCallbackInCommandLine(scheme),
            "acilis-argumani");
        return true;
    }
}

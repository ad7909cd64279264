/*
 * Shows an informational dialog when an asset linked to the current event was deleted on the
 * server, but only while navigation reports the settings state. Title and message come from
 * localized resources, and the dialog task is not awaited, so the call returns at once.
 */
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.UserDataLibrary.Interfaces;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Services;

public class DeletedAssetAnnouncer : IDeletedAssetAnnouncer
{
    private readonly IUserDialogNotifier _dialog;
    private readonly ISecureNavigationService _navigation;
    private readonly SettingsL10n _l10n;

    public DeletedAssetAnnouncer(IUserDialogNotifier dialog, ISecureNavigationService navigation, SettingsL10n l10n)
    {
        _dialog = dialog;
        _navigation = navigation;
        _l10n = l10n;
    }

    public void AnnounceServerDeleted(string assetTypeKey, string? displayName, bool linkedToCurrentEvent)
    {
        if (!linkedToCurrentEvent)
            return;

        // Announce only while the user is in the settings UI, so the dialog never
        // fires while the user is in an unrelated feature.
        if (_navigation?.CurrentNavigationState != NavigationState.Settings)
            return;

        var title = _l10n["AssetDeletedOnServer_Title"];
        // A null, empty or whitespace-only name selects the generic text; otherwise the name is
        // formatted into the message.
        var message = string.IsNullOrWhiteSpace(displayName)
            ? _l10n["AssetDeletedOnServer_MessageGeneric"]
            : _l10n.F("AssetDeletedOnServer_Message", displayName);

        // The task is discarded, so the caller is not blocked and any failure of the dialog is not
        // observed here.
        _ = _dialog.ShowDialogMessageAsync(
            UserDialogNotifierType.Info,
            message,
            title,
            "OK");
    }
}

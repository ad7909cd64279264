namespace GalriVio.Client.RemoteControlLibrary.Constants;

/// <summary>
/// Indexer-local configuration for the guest section of the remote-control
/// surface (slice 4e): what the kiosk shows to a phone visitor. Values live in
/// the client database indexer (ISettingsService), not in the cloud, because
/// they are per-kiosk/per-venue presentation text with fallbacks; the mobile
/// gets a resolved view through the existing guest screen_port.
/// </summary>
public static class RemoteControlClientSettingsKeys
{
    /// <summary>QR caption while waiting for the guest: "{0}" is replaced with
    /// the remote UI token in view mode and with the join code in QR+PIN mode.
    /// Never instructional/urgent copy — a phone user scanned, not arrived.</summary>
    public const string GuestQrText = "RemoteGuestQrText";

    /// <summary>
    /// The values are the indexer setting names, so changing a string disconnects the values
    /// already stored under it.
    /// </summary>
    public const string GuestWaitingPhotoText = "RemoteGuestWaitingPhotoText";
    public const string GuestWaitingVideoText = "RemoteGuestWaitingVideoText";
    public const string GuestPayOnPhoneText = "RemoteGuestPayOnPhoneText";
    public const string GuestUploadFromPhoneText = "RemoteGuestUploadFromPhoneText";
    public const string SharedUploadQrText = "RemoteSharedUploadQrText";
}

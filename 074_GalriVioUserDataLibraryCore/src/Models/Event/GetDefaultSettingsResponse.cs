using GalriVio.UserDataLibrary.Core.Models.Api;

namespace GalriVio.UserDataLibrary.Core.Models.Event;

/// <summary>
/// The account's stored settings: event defaults in Settings, account file settings in
/// AccountSettings. VersionNumber is what a following save sends as ExpectedVersion.
/// </summary>
public class GetDefaultSettingsResponse : UserDataResponse
{
    public List<SettingEntry>? Settings { get; set; }

    public List<SettingEntry>? AccountSettings { get; set; }

    public long VersionNumber { get; set; }
}

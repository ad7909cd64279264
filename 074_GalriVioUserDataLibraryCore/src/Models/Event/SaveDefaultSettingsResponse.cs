using GalriVio.UserDataLibrary.Core.Models.Api;

namespace GalriVio.UserDataLibrary.Core.Models.Event;

public class SaveDefaultSettingsResponse : UserDataResponse
{
    public long VersionNumber { get; set; }

    // Entries the server refused, each with the reason.
    public List<SettingProblem>? Problems { get; set; }
}

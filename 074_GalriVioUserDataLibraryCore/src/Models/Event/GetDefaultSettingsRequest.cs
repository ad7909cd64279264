/*
 * Carries a single AppIdentifier string; it is null until set.
 */
namespace GalriVio.UserDataLibrary.Core.Models.Event;

public class GetDefaultSettingsRequest
{
    public string AppIdentifier { get; set; }
}

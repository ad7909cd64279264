// Stands in for Windows.Security.Authorization.AppCapabilityAccess.AppCapabilityAccessStatus of
// the Windows SDK projection.
namespace Windows.Security.Authorization.AppCapabilityAccess;

public enum AppCapabilityAccessStatus
{
    DeniedBySystem = 0,
    NotDeclaredByApp = 1,
    DeniedByUser = 2,
    UserPromptRequired = 3,
    Allowed = 4,
}

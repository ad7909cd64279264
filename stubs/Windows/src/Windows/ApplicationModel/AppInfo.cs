// Stands in for Windows.ApplicationModel.AppInfo of the Windows SDK projection. The stand-in host
// runs the app unpackaged, so, as on Windows without package identity, AppInfo.Current throws.
namespace Windows.ApplicationModel;

public sealed class AppInfo
{
    private AppInfo()
    {
    }

    public static AppInfo Current => throw Package.NoPackage();

    public string AppUserModelId { get; } = string.Empty;
}

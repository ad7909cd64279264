// Stands in for Windows.ApplicationModel.PackageId of the Windows SDK projection: a package's identity.
namespace Windows.ApplicationModel;

public sealed class PackageId
{
    private PackageId()
    {
    }

    public string Name { get; } = string.Empty;
}

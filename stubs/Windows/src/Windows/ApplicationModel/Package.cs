// Stands in for Windows.ApplicationModel.Package of the Windows SDK projection. The stand-in host
// runs the app unpackaged, so, as on Windows for an app without package identity, Package.Current
// throws InvalidOperationException (APPMODEL_ERROR_NO_PACKAGE).
namespace Windows.ApplicationModel;

public sealed class Package
{
    private Package()
    {
    }

    public static Package Current => throw NoPackage();

    public PackageId Id { get; } = null!;

    internal static InvalidOperationException NoPackage() =>
        new("The process has no package identity. (0x80073D54)") { HResult = unchecked((int)0x80073D54) };
}

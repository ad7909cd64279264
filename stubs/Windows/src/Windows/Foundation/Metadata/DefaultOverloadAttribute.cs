// Stands in for Windows.Foundation.Metadata.DefaultOverloadAttribute of the Windows SDK projection:
// marks the overload that WinRT callers see by default. It changes nothing at run time.
namespace Windows.Foundation.Metadata;

[AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
public sealed class DefaultOverloadAttribute : Attribute
{
}

// Stands in for Windows.System.Profile.SystemIdentificationInfo of the Windows SDK projection: a
// system id and where it came from.
using Windows.Storage.Streams;

namespace Windows.System.Profile;

public sealed class SystemIdentificationInfo
{
    private SystemIdentificationInfo()
    {
    }

    public IBuffer Id { get; } = null!;
}

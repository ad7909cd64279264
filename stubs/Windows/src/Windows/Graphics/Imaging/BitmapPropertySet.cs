// Stands in for Windows.Graphics.Imaging.BitmapPropertySet of the Windows SDK projection: encoder
// options by name.
namespace Windows.Graphics.Imaging;

public sealed class BitmapPropertySet : Dictionary<string, BitmapTypedValue>
{
}

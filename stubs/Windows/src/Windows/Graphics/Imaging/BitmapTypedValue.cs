// Stands in for Windows.Graphics.Imaging.BitmapTypedValue of the Windows SDK projection: a value
// with its WinRT property type, as encoder options take it.
using Windows.Foundation;

namespace Windows.Graphics.Imaging;

public sealed class BitmapTypedValue
{
    public BitmapTypedValue(object value, PropertyType type)
    {
        Value = value;
        Type = type;
    }

    public object Value { get; }

    public PropertyType Type { get; }
}

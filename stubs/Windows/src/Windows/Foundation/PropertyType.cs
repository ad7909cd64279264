// Stands in for Windows.Foundation.PropertyType of the Windows SDK projection: the type of a
// property value (the members the code uses, with the SDK's numbers).
namespace Windows.Foundation;

public enum PropertyType
{
    Empty = 0,
    Single = 8,
    Double = 9,
}

// Stands in for SharpIpp.Protocol.Models.IppAttribute: one attribute (or further value) as it came on the wire.
// Value is an int (integer, enum), bool, string (the text kinds; ranges as "lower-upper", resolutions as
// "300x300dpi"), DateTimeOffset, or null for an out-of-band value (unsupported, unknown, no-value) and for the
// collection delimiters.
namespace SharpIpp.Protocol.Models;

public class IppAttribute
{
    public IppAttribute(string name, object? value)
    {
        Name = name;
        Value = value;
    }

    public string Name { get; }

    public object? Value { get; }
}

// Part of the SharpIpp stand-in: one decoded value of an attribute, or a collection with its members by name.
namespace SharpIpp.Protocol;

sealed class IppValue
{
    internal IppValue(object? value)
    {
        Value = value;
    }

    internal object? Value { get; }

    /// <summary>The members of a collection value (begCollection … endCollection); null for other values.</summary>
    internal Dictionary<string, List<IppValue>>? Members { get; set; }
}

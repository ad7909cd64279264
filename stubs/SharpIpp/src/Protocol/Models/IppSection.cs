// Stands in for SharpIpp.Protocol.Models.IppSection: one attribute group of an IPP message, its attributes in
// wire order (a further value of an attribute has an empty name).
namespace SharpIpp.Protocol.Models;

public class IppSection
{
    public List<IppAttribute> Attributes { get; set; } = new();
}

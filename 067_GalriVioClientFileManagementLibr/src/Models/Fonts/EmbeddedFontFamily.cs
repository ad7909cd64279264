namespace GalriVio.Client.FileManagementLibrary.Models.Fonts;

/// <summary>
/// An embedded font family and the faces the package ships for it.
/// </summary>
public sealed record EmbeddedFontFamily(string Family, IReadOnlyList<EmbeddedFontFace> Faces);

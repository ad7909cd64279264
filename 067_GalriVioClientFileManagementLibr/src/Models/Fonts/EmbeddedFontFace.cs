using GalriVio.Client.FileManagementLibrary.Enums;

namespace GalriVio.Client.FileManagementLibrary.Models.Fonts;

/// <summary>
/// One face of an embedded font family: its style key, the packaged file name and the
/// PostScript name of the face inside that file.
/// </summary>
public sealed record EmbeddedFontFace(FontFaceKey Key, string FileName, string PostScriptName);

/*
 * Names the four style faces a font family can offer; the font registry keys its faces by these
 * values and orders its fallback with them.
 */
namespace GalriVio.Client.FileManagementLibrary.Enums;

public enum FontFaceKey
{
    Regular,
    Bold,
    Italic,
    BoldItalic
}

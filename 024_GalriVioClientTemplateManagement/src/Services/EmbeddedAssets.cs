/*
 * Finds resources embedded in this assembly by a case-insensitive name suffix built from a folder
 * and file name, then opens or fully reads the first match.
 */
using System.IO;
using System.Linq;
using System.Reflection;

namespace GalriVio.Client.TemplateManagementLibrary.Services;

internal static class EmbeddedAssets
{
    private static readonly System.Reflection.Assembly Asm = typeof(EmbeddedAssets).Assembly;
    public static Stream? Open(string folder, string file)
    {
        var suffix = folder + "." + file;
        // Any manifest name ending in "folder.file" matches, ignoring case, and the first one in
        // manifest order is taken.
        var name = Asm.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith(suffix, System.StringComparison.OrdinalIgnoreCase));
        return name == null ? null : Asm.GetManifestResourceStream(name);
    }
    public static bool Exists(string folder, string file) =>
        Asm.GetManifestResourceNames().Any(n => n.EndsWith(folder + "." + file, System.StringComparison.OrdinalIgnoreCase));
    public static byte[]? ReadBytes(string folder, string file)
    {
        using var s = Open(folder, file); if (s is null) return null;
        // The whole stream is copied into memory, so the returned array outlives the disposed
        // resource stream.
        using var ms = new MemoryStream(); s.CopyTo(ms); return ms.ToArray();
    }
}

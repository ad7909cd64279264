// Stands in for MAUI Essentials' Windows FileBase (what a FileResult reads): plain net10.0 MAUI throws from the
// platform part of FileBase, which has no setter to hand an implementation to. Install() patches those platform
// methods at run time (Lib.Harmony): a file opens from its FullPath, and, with no content-type registry on this
// host, the platform reports no content type (empty), as the callers allow.
using System.Reflection;
using HarmonyLib;
using Microsoft.Maui.Storage;

namespace Microsoft.Maui.Essentials.Windows;

static class FileBaseImplementation
{
    static int _installed;

    internal static void Install()
    {
        if (Interlocked.Exchange(ref _installed, 1) != 0) return;
        var harmony = new Harmony("Microsoft.Maui.Essentials.Windows");
        const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        harmony.Patch(typeof(FileBase).GetMethod("PlatformOpenReadAsync", flags)!,
            prefix: new HarmonyMethod(typeof(FileBaseImplementation).GetMethod(nameof(OpenRead), flags)));
        harmony.Patch(typeof(FileBase).GetMethod("PlatformGetContentType", flags)!,
            prefix: new HarmonyMethod(typeof(FileBaseImplementation).GetMethod(nameof(NoContentType), flags)));
    }

    static bool OpenRead(FileBase __instance, ref Task<Stream> __result)
    {
        __result = Task.FromResult<Stream>(File.OpenRead(__instance.FullPath));
        return false;
    }

    static bool NoContentType(ref string __result)
    {
        __result = string.Empty;
        return false;
    }
}

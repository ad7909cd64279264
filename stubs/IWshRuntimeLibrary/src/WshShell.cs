// Stands in for the Windows Script Host shell object (IWshRuntimeLibrary.WshShell, COM class
// 72C24DD5-D70A-438B-8A42-98424B88AFB8): only CreateShortcut, which the code calls.
namespace IWshRuntimeLibrary;

public class WshShell
{
    /// <summary>Returns a shortcut object for the .lnk path; nothing is written until Save.</summary>
    public object CreateShortcut(string pathLink) => new IWshShortcut { FullName = pathLink };
}

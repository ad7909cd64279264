using System.Diagnostics;

// Stands in for the Windows Script Host shortcut object (IWshRuntimeLibrary.IWshShortcut): the
// properties the code sets and Save. There is no Windows shell here, so Save writes no .lnk file.
namespace IWshRuntimeLibrary;

public class IWshShortcut
{
    public string FullName { get; init; } = "";
    public string TargetPath { get; set; } = "";
    public string Arguments { get; set; } = "";
    public string WorkingDirectory { get; set; } = "";
    public string Description { get; set; } = "";
    public string IconLocation { get; set; } = "";

    public void Save() =>
        Trace.WriteLine($"[IWshRuntimeLibrary stand-in] no Windows shell here: shortcut {FullName} -> {TargetPath} {Arguments} not written");
}

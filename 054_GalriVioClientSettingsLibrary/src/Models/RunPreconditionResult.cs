namespace GalriVio.Client.SettingsLibrary.Models;

/// <summary>
/// Answer of an IRunPrecondition check. No caller reads a member of it yet.
/// </summary>
public class RunPreconditionResult
{
}

/*
 * Startup precondition check with a sort Order and the start-mode ids it applies to.
 */
using GalriVio.Client.SettingsLibrary.Models;

namespace GalriVio.Client.SettingsLibrary.Interfaces;

public interface IRunPrecondition
{
    int Order { get; }

    /// <summary>Boş ise tüm başlangıç modlarında.</summary>
    IReadOnlyCollection<string> AppliesToModeIds { get; }

    Task<RunPreconditionResult> CheckAsync();
}

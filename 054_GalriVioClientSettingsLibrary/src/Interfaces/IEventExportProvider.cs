/*
 * Builds an export file for a local event; HasData defaults to true.
 */
using GalriVio.Client.SettingsLibrary.Models;

namespace GalriVio.Client.SettingsLibrary.Interfaces;

public interface IEventExportProvider
{
    Task<EventExportFile> BuildAsync(int eventLocalId, CancellationToken cancellationToken = default);

    bool HasData(int eventLocalId) => true;
}

/*
 * Per-event counters and successful result media, looked up by local event id; server AI credits
 * default to a null result unless an implementer overrides that member.
 */
using GalriVio.Client.FileManagementLibrary.Models;

namespace GalriVio.Client.SettingsLibrary.Interfaces;


public interface IEventStatistics
{
    event EventHandler<int> StatisticsChanged;

    List<MediaDbInfo> GetSuccessfullResultMedias(int eventLocalId);
    int GetMediaCount(int eventLocalId);
    int GetSharesCount(int eventLocalId);
    int GetPrintsCount(int eventLocalId);
    int GetAiCredits(int eventLocalId);
    Task<int?> GetServerAiCreditsAsync(string eventCloudId) => Task.FromResult<int?>(null);
}

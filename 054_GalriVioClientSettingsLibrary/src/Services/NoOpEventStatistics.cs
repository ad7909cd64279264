using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.FileManagementLibrary.Models;
using System;
using System.Collections.Generic;

namespace GalriVio.Client.SettingsLibrary.Services;

/// <summary>
/// İstatistiği olmayan platformlar için <see cref="IEventStatistics"/> karşılığı:
/// her sorgu boş liste ya da 0 döner, olay hiç tetiklenmez.
/// </summary>
public sealed class NoOpEventStatistics : IEventStatistics
{
    /// <summary>
    /// This is declared to satisfy the interface. Nothing in this class raises it, so handlers are
    /// never called.
    /// </summary>
    public event EventHandler<int>? StatisticsChanged;

    /// <summary>
    /// A new list is returned on every call, so callers may change it freely.
    /// </summary>
    public List<MediaDbInfo> GetSuccessfullResultMedias(int eventLocalId)
        => new();

    public int GetMediaCount(int eventLocalId) => 0;

    public int GetSharesCount(int eventLocalId) => 0;

    public int GetPrintsCount(int eventLocalId) => 0;

    public int GetAiCredits(int eventLocalId) => 0;
}

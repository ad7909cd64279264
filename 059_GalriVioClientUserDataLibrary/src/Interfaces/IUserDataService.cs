using GalriVio.Client.UserDataLibrary.Models.Entities;
using GalriVio.UserDataLibrary.Core.Models.Api;

namespace GalriVio.Client.UserDataLibrary.Interfaces;

/// <summary>Tüm platformlar için bulut tabanlı kullanıcı verisi işlemleri.</summary>
public interface IUserDataService
{
    UserDataEntity Current { get; }

    /// <summary>AI kredi bakiyesini okur.</summary>
    Task<GetAiCreditsResponse> GetAiCreditsAsync();
}

/// <summary>
/// Values are implicit from zero, so reordering members changes their integer values.
/// </summary>
public enum SyncServiceStatus
{
    Starting,
    Working,
    Paused,
    Stopping,
    Stopped,
}

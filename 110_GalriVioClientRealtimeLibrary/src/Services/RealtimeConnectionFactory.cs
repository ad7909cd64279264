using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.RealtimeLibrary.Interfaces;
using GalriVio.Client.RealtimeLibrary.Models;

namespace GalriVio.Client.RealtimeLibrary.Services;

/// <summary>
/// Creates <see cref="RealtimeConnection"/>s on the API client, whose active host and standard
/// headers every connection uses.
/// </summary>
public sealed class RealtimeConnectionFactory : IRealtimeConnectionFactory
{
    private readonly IApiClientService _api;

    public RealtimeConnectionFactory(IApiClientService api)
    {
        _api = api;
    }

    public IRealtimeConnection Create(string path, RealtimeConnectionOptions options)
    {
        return new RealtimeConnection(_api, path, options);
    }
}

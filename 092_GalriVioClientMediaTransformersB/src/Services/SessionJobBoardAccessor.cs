using GalriVio.Client.MediaTransformersBaseLibrary.Interfaces;

namespace GalriVio.Client.MediaTransformersBaseLibrary.Services;

/// <summary>
/// <see cref="ISessionJobBoard"/>'un tek çözüm noktası. Board servis sağlayıcıdan
/// tembel çözülür (ilk erişimde) ve saklanır; kayıtlı değilse
/// <see cref="InvalidOperationException"/> fırlatılır.
/// </summary>
public sealed class SessionJobBoardAccessor
{
    private readonly IServiceProvider _services;
    private ISessionJobBoard _board;

    public SessionJobBoardAccessor(IServiceProvider services)
    {
        _services = services;
    }

    /// <summary>
    /// Resolved on first access and kept in _board. If ISessionJobBoard is not registered, every
    /// access throws InvalidOperationException again, since nothing is stored on failure.
    /// </summary>
    public ISessionJobBoard Board =>
        _board ?? (_board = (ISessionJobBoard)_services.GetService(typeof(ISessionJobBoard))
                            ?? throw new InvalidOperationException(
                                "ISessionJobBoard DI'a kayitli degil. Urun head'inde SessionManagerService'i ISessionJobBoard olarak da kaydedin: services.AddSingleton<ISessionJobBoard>(sp => sp.GetRequiredService<SessionManagerService>())."));
}

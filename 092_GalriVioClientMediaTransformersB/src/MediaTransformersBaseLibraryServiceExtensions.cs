using GalriVio.Client.MediaTransformersBaseLibrary.Extensions;
using GalriVio.Client.MediaTransformersBaseLibrary.Services;
using Microsoft.Extensions.DependencyInjection;

namespace GalriVio.Client.MediaTransformersBaseLibrary;

public static class MediaTransformersBaseLibraryServiceExtensions
{
    /// <summary>
    /// Registers the shared services of the media transformers base library: the session job
    /// board accessor the session transformers share (added once, as AddSessionMediaTransformer does).
    /// </summary>
    public static IServiceCollection AddMediaTransformersBaseLibraryUI(this IServiceCollection services)
        => services.TryAddSingletonService<SessionJobBoardAccessor>();
}

using GalriVio.Client.AiMotionVideoLibrary.Repositories;
using GalriVio.Client.AiMotionVideoLibrary.Services;
using GalriVio.Client.CommonLibrary.Helpers;

namespace GalriVio.Client.AiMotionVideoLibrary.Tasks;

/// <summary>
/// Pulls the staged media of one motion from the cloud. The motion is read again from the
/// repository when the task runs, and nothing is pulled when it is gone or its cloud id has
/// changed since the task was created.
/// </summary>
public class AiMotionVideoPullMediasTask
{
    private readonly string? _cloudId;
    private readonly int _localId;
    private readonly AiMotionVideoRepository _repository;

    public AiMotionVideoPullMediasTask(string? cloudId, int localId, AiMotionVideoRepository repository)
    {
        _cloudId = cloudId;
        _localId = localId;
        _repository = repository;
    }

    public async Task RunAsync()
    {
        var entity = _repository.GetById(_localId);
        if (entity == null || entity.CloudId != _cloudId)
            return;

        // The imports go through the motion service, which attaches the download handlers that swap
        // the staged settings in once every media is on disk.
        // Before the service provider is set up there is no service to pull with.
        if (ServiceHelper.Services?.GetService(typeof(AiMotionVideoService)) is not AiMotionVideoService service)
            return;

        await service.ConfirmStagedImagesAsync(entity);
    }
}

using GalriVio.Client.ImageProcessorLibrary.Models.Entities;
using GalriVio.Client.ImageProcessorLibrary.Repositories;
using GalriVio.Client.LocalDatabaseLibrary.Services;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.Client.UserDataLibrary.Interfaces;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.VideoProcessorLibrary.Interfaces;
using GalriVio.Client.VideoProcessorLibrary.Models.Entities;
using GalriVio.Tests.Auth;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;

namespace GalriVio.Tests.ClientFoundation;

[Collection(ProgramServices.Collection), ProgramServices.StopsBooths]
public class CloudSyncableRepositoryTests
{
    [Fact]
    public void Unsynced_image_is_found_again_after_a_restart_until_it_is_synced()
    {
        var folder = Path.Combine(Path.GetTempPath(), "galrivio-tests", Guid.NewGuid().ToString("N"));
        // Sets up the local database in this test's own folder before either repository below is
        // built on it.
        LocalDatabaseContext.Initialize("", folder);
        var auth = new ProgramServices.SignedIn("user-" + Guid.NewGuid().ToString("N"));

        var repository = new ImageFileRepository(NullLogger<ImageFileRepository>.Instance, folder, auth);
        // Insert answers with a response whose ResponseObject is the stored entity; its LocalId is
        // what the second repository must report back.
        var image = repository.Insert(new ImageLocalEntity { FileName = "shot1.jpg" }).ResponseObject!;

        // A second repository reads the database afresh, as after a restart.
        var afterRestart = new ImageFileRepository(NullLogger<ImageFileRepository>.Instance, folder, auth);
        // Assert.Single fails on zero or on more than one pending entity, so the fresh folder must
        // hold only this image.
        var pending = Assert.Single(afterRestart.GetNotSyncedEntities());
        Assert.Equal(image.LocalId, pending.LocalId);

        // The cloud id recorded here both takes the image out of the unsynced list and makes it
        // findable through GetByCloudId.
        afterRestart.MarkAsSynced(pending, "cloud-1");
        Assert.Empty(afterRestart.GetNotSyncedEntities());
        Assert.Equal(image.LocalId, afterRestart.GetByCloudId("cloud-1").ResponseObject!.LocalId);
    }

    [Fact]
    public async Task An_event_made_after_signing_out_and_straight_back_in_still_reaches_the_cloud()
    {
        await using var api = await ApiStandInServer.StartAsync();
        var op = await Operator.SignInAsync(api);
        var sp = await op.StartAsync(ProgramServices.NewFolder());
        await op.NewEventAsync(sp, "Before");
        var sync = sp.GetRequiredService<EventCloudSyncService>();

        // As the sync's sign-out and sign-in handlers do, while its loop still finishes its turn; the event is made
        // once that turn has ended.
        sync.StopSync();
        sync.RunSync();
        // Polls every 100 ms for up to 30 s, so the next event is only made once the status has
        // left Stopping and cannot fall into the ending turn.
        await Operator.Until(() => sync.ServiceStatus != SyncServiceStatus.Stopping, 30, "the loop's turn to end");

        var after = await op.NewEventAsync(sp, "After");
        Assert.False(string.IsNullOrEmpty(after.CloudId));
    }

    [Fact]
    public async Task A_video_whose_file_is_gone_from_the_library_fails_its_upload_instead_of_retrying_for_ever()
    {
        await using var api = await ApiStandInServer.StartAsync();
        var op = await Operator.SignInAsync(api);
        var sp = await op.StartAsync(ProgramServices.NewFolder());
        var videos = sp.GetRequiredService<IVideoProcessorService>().Repository;

        // The path lies inside the repository's storage folder, but no file is ever written there.
        var clip = videos.Insert(new VideoLocalEntity { FileName = "gone.mp4", LocalPath = Path.Combine(videos.LocalStoragePath, "gone.mp4") }).ResponseObject!;

        // Passes only if the status reaches SyncFailed within 60 s; an upload that keeps retrying
        // in another status times out instead.
        await Operator.Until(() => videos.GetById(clip.LocalId)?.CurrentSyncStatus == SyncStatus.SyncFailed, 60, "the upload to fail");
    }
}

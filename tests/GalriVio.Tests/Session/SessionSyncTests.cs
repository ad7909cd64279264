using System.Text.Json.Nodes;
using GalriVio.Client.SessionManagementLibrary.Data.Models.Entities;
using GalriVio.Client.SessionManagementLibrary.Data.Repositories;
using GalriVio.Client.SessionManagementLibrary.Data.Services;
using GalriVio.Client.SessionManagementLibrary.Services;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.Client.SharingLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.SessionManagementLibrary.Core.Models.Dto;
using GalriVio.Tests.Auth;
using Microsoft.Extensions.DependencyInjection;

namespace GalriVio.Tests.Session;

/// <summary>A finished session synced to the API stand-in with its media, and edited afterwards.</summary>
[Collection(ProgramServices.Collection), ProgramServices.StopsBooths]
public class SessionSyncTests
{
    [Fact]
    public async Task A_finished_session_reaches_the_stand_in_with_its_media_and_an_edit_goes_up_with_its_version_or_takes_the_server_s_copy_on_a_conflict()
    {
        await using var api = await ApiStandInServer.StartAsync();
        var op = await Operator.SignInAsync(api);
        var booth = await op.StartBoothAsync();
        var sessions = booth.GetRequiredService<SessionRepository>();
        int localId = (await Operator.RunSessionAsync(booth, SessionStartModeFormat.Photo)).LocalId;
        // All three cloud ids must exist before going on, because the server lookups below use the
        // session's, the media's and the capture's.
        await Operator.Until(() => sessions.GetById(localId) is { CurrentSyncStatus: SyncStatus.Synced } s
            && s.ResultMedias[0].CloudId is { Length: > 0 } && s.CaptureResultCloudIds?.FirstOrDefault() is { Length: > 0 });

        var local = sessions.GetById(localId);
        // The answer's "session" node is the server's copy; it carries the event's cloud id, the
        // media list, the hidden flag and the version.
        var stored = (await op.PostAsync("session/getsession", new { cloudId = local.CloudId }))["session"]!;
        Assert.Equal(booth.GetRequiredService<EventManagementService>().CurrentEvent!.CloudId, (string?)stored["eventCloudId"]);
        string mediaCloudId = Assert.Single(local.ResultMedias).CloudId;
        Assert.Equal(mediaCloudId, (string?)stored["resultMedias"]![0]!["cloudId"]);
        Assert.True((bool)(await op.PostAsync("userdata/pullimage", new { cloudId = mediaCloudId }))["success"]!);
        string captureCloudId = Assert.Single(local.CaptureResultCloudIds);
        Assert.True(File.Exists(Path.Combine(api.Folder, "records", op.UserId, "capture", captureCloudId + ".json")));

        // The operator hides it in the event's gallery: the edit goes up as the next version.
        long version = local.ActiveServerVersion;
        booth.GetRequiredService<EventGalleryPageViewModel>().HideSession(localId);
        // The session was already Synced before the hide, so only the version rising above the
        // earlier one shows that the edit went up.
        await Operator.Until(() => sessions.GetById(localId) is { CurrentSyncStatus: SyncStatus.Synced, HiddenOnDevice: true } s && s.ActiveServerVersion > version);
        version = sessions.GetById(localId).ActiveServerVersion;
        stored = (await op.PostAsync("session/getsession", new { cloudId = local.CloudId }))["session"]!;
        Assert.Equal((true, version), ((bool)stored["hiddenOnDevice"]!, (long)stored["versionNumber"]!));

        // Edited on the booth (its sync held meanwhile, as while offline) after another install changed it on the
        // server: the booth's update meets the conflict answer, and the booth takes the server's copy.
        var sync = booth.GetRequiredService<SessionCloudSyncService>();
        // The pause keeps the local edit below from going up before the server-side edit is in
        // place.
        sync.PauseSync();
        // A turn that was already past the pause check when it was asked for ends first.
        await Task.Delay(TimeSpan.FromSeconds(3));
        var edited = sessions.GetById(localId);
        edited.HiddenOnDevice = false;
        sessions.Update(edited);
        // The server's last copy (hidden, at version) with only its message changed; posted with
        // that expected version, the server accepts it and moves to version + 1 while the booth
        // still holds version.
        var elsewhere = (JsonObject)stored.DeepClone();
        elsewhere["message"] = "Edited on another install";
        Assert.True((bool)(await op.PostAsync("session/updatesession", new { session = elsewhere, expectedServerVersion = version }))["success"]!);
        sync.ResumeSync();
        // The wait ends once the booth has taken the server's copy: at version + 1, with the
        // server's message, and hidden again, though the booth had set it visible.
        await Operator.Until(() => sessions.GetById(localId) is { CurrentSyncStatus: SyncStatus.Synced } s && s.ActiveServerVersion == version + 1);
        local = sessions.GetById(localId);
        Assert.Equal(("Edited on another install", true), (local.Message, local.HiddenOnDevice));
        stored = (await op.PostAsync("session/getsession", new { cloudId = local.CloudId }))["session"]!;
        // The server stays at version + 1, so the booth's refused update added no version of its
        // own.
        Assert.Equal(version + 1, (long)stored["versionNumber"]!);
    }

    [Fact]
    public async Task The_newest_successful_session_is_the_last_one_that_succeeded_not_a_later_one_that_failed()
    {
        // An offline booth: only the local repository is involved.
        var sp = await Operator.Offline().StartAsync(ProgramServices.NewFolder());
        var sessions = sp.GetRequiredService<SessionRepository>();
        int succeeded = sessions.Insert(new SessionResultEntity { ProcessStatus = SessionProcessStatus.Completed, ResultCode = SessionResultCode.Success }).ResponseObject!.LocalId;
        // The pause puts the failed session clearly after the successful one.
        await Task.Delay(50);
        // The next guest's session ended with a camera error.
        sessions.Insert(new SessionResultEntity { ProcessStatus = SessionProcessStatus.Completed, ResultCode = SessionResultCode.CameraError });

        // The camera-error session is newer, yet the successful one must be returned; a null
        // result also fails this equality.
        Assert.Equal(succeeded, sp.GetRequiredService<SessionManagerService>().GetNewestSuccessfullResult()?.LocalId);
    }
}

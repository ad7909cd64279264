using GalriVio.Client.AiEffectLibrary.Models.ViewModels;
using GalriVio.Client.AiEffectLibrary.Services;
using GalriVio.Client.AiMotionVideoLibrary.Models.ViewModels;
using GalriVio.Client.AiMotionVideoLibrary.Services;
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.FaceSwapLibrary.Services;
using GalriVio.Client.MediaTransformersBaseLibrary.Interfaces;
using GalriVio.Client.MediaTransformersBaseLibrary.Models.Session;
using GalriVio.Client.SessionManagementLibrary.Services;
using GalriVio.Client.SettingsLibrary.Enums;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.Models.Api;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.TemplateManagementLibrary.Services;
using GalriVio.Client.UserDataLibrary.Services;
using GalriVio.Client.VideoToAiVideoLibrary.Models.ViewModels;
using GalriVio.Client.VideoToAiVideoLibrary.Services;
using GalriVio.Client.WordPortraitLibrary.Extensions;
using GalriVio.Client.WordPortraitLibrary.Models;
using GalriVio.Client.WordPortraitLibrary.UI.MAUI.Extensions;
using GalriVio.LicensingLibrary.Core;
using GalriVio.SessionManagementLibrary.Core.Models.Dto;
using GalriVio.Tests.Auth;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using Microsoft.Extensions.DependencyInjection;
using SkiaSharp;

namespace GalriVio.Tests.AiJobs;

/// <summary>The AI jobs of guest sessions against the API stand-in (which completes a job with its input as the
/// result), the operator signed in with the plan's AI feature and the webcam stand-in showing one teal picture.</summary>
[Collection(ProgramServices.Collection), ProgramServices.StopsBooths]
public class AiJobTests
{
    /// <summary>A booth mode's event, with what the operator gives it (an effect, a motion, an AI video; the face-swap
    /// targets the program seeds at the sign-in; a word portrait layer in the editor), and one guest session: its AI
    /// job takes the uploaded capture through generate, poll and import to the result the session shows.</summary>
    [Theory]
    [InlineData(nameof(EventTypeSelection.AiEffect), "aieffect")]
    [InlineData(nameof(EventTypeSelection.AiFaceSwap), "faceswap")]
    [InlineData(nameof(EventTypeSelection.AiBgRemoval), "backgroundremover")]
    [InlineData(nameof(EventTypeSelection.GreenScreen), "backgroundremover")]
    [InlineData(nameof(EventTypeSelection.AiVideo), "aimotionvideo")]
    [InlineData(nameof(EventTypeSelection.VideoToAiVideo), "videotoaivideo")]
    [InlineData("WordPortrait", "wordportrait")]
    public async Task A_session_s_AI_job_takes_its_capture_through_the_API_to_the_session_s_result(string mode, string step)
    {
        await using var api = await ApiStandInServer.StartAsync();
        var sp = await SignedInAsync(api, mode == "WordPortrait" ? s => s.AddWordPortraitServices().AddWordPortraitSettingsUi() : null);
        if (mode == nameof(EventTypeSelection.AiFaceSwap))
        {
            // The default gallery the program makes at the sign-in, with its target on the server.
            var (galleries, targets) = (sp.GetRequiredService<FaceSwapGalleryService>(), sp.GetRequiredService<FaceSwapTargetService>());
            await Operator.Until(() => galleries.GalleryRepository.GetDefault() is { } g && targets.GetTargetsOfGallery(g).Any(t => t.IsCloudObjectExist), 180);
        }
        var modes = new EventTypeSelection { ClassicPhoto = mode == "WordPortrait" };
        typeof(EventTypeSelection).GetProperty(mode)?.SetValue(modes, true);
        NewEvent(sp, modes);
        await (mode switch
        {
            nameof(EventTypeSelection.AiEffect) => AddedAsync(sp.GetRequiredService<AiEffectService>().GenerateNewAiEffectAsync(new AiEffectCreateEditViewModel { Name = "Comic", Prompt = "a comic drawing" }),
                () => sp.GetRequiredService<AiEffectService>().AiEffectsOfCurrentEvent.Count == 1),
            nameof(EventTypeSelection.AiVideo) => AddedAsync(sp.GetRequiredService<AiMotionVideoService>().GenerateNewAiMotionVideoAsync(new AiMotionVideoCreateEditViewModel { Name = "Waves", Prompt = "waves roll in" }),
                () => sp.GetRequiredService<AiMotionVideoService>().AiMotionVideosOfCurrentEvent.Count == 1),
            nameof(EventTypeSelection.VideoToAiVideo) => AddedAsync(sp.GetRequiredService<VideoToAiVideoService>().GenerateNewVideoToAiVideoAsync(new VideoToAiVideoCreateEditViewModel { Name = "Anime", Prompt = "anime style" }),
                () => sp.GetRequiredService<VideoToAiVideoService>().VideoToAiVideosOfCurrentEvent.Count == 1),
            "WordPortrait" => AddWordPortraitLayerAsync(sp),
            _ => Task.CompletedTask,
        });

        var result = await Operator.RunSessionAsync(sp, mode == nameof(EventTypeSelection.VideoToAiVideo) ? SessionStartModeFormat.Video : SessionStartModeFormat.Photo, 180);

        var entry = Assert.Single(result.TransformerResults);
        var transformer = sp.GetServices<ISessionMediaTransformer>().Single(t => t.Key == step);
        await Operator.Until(() => transformer.Load(entry.LocalId).ProcessStatus == ProcessLocalResultStatus.Completed, 60);
        var job = transformer.Load(entry.LocalId);
        Assert.Equal(SessionJobOutcomeKind.Success, transformer.Evaluate(job).Kind);
        // The result the API named is imported into the booth, and the session's result shows it.
        Assert.Equal(job.ResultMediaCloudId, transformer.ResolveResultMedia(job)?.CloudId);
        Assert.Contains(result.ResultMedias, m => m.MediaType == (mode is nameof(EventTypeSelection.AiVideo) or nameof(EventTypeSelection.VideoToAiVideo) ? MediaType.Video : MediaType.Image));
    }

    /// <summary>With the sketch video shared, a photo session's result is drawn again from the line-art AI effect the
    /// program asks for, once the photo is uploaded, and the clip joins the session.</summary>
    [Fact]
    public async Task A_photo_session_gets_its_sketch_video_from_the_line_art_effect()
    {
        await using var api = await ApiStandInServer.StartAsync();
        var sp = await SignedInAsync(api);
        NewEvent(sp, new EventTypeSelection { ClassicPhoto = true });
        // As the session settings' sketch video tab saves it.
        await sp.GetRequiredService<ISettingsService>().SaveSettingAsync("sketchvideo.share", true);

        var result = await Operator.RunSessionAsync(sp, SessionStartModeFormat.Photo, 180);

        await Operator.Until(() => result.ResultMedias.Any(m => m.MediaType == MediaType.Video), 180);
        var lineArt = Assert.Single(sp.GetRequiredService<AiEffectService>().AiEffectResultRepository.GetAll());
        Assert.True(lineArt.IsSuccess);
        Assert.Equal("6a99fec65e28762bcc5eb1ea", lineArt.Request!.MediaTransformerEntityCloudId);
    }

    /// <summary>The guest's capture is uploaded, then the booth loses its connection before the guest picks one of the
    /// event's two effects, and is restarted: the job is sent from the restarted booth, after the operator opened the
    /// session from its gallery, and the session's result entry gets the job's cloud id.</summary>
    [Fact]
    public async Task A_job_sent_only_after_a_restart_gets_its_cloud_id_in_the_reopened_session()
    {
        await using var api = await ApiStandInServer.StartAsync();
        Environment.SetEnvironmentVariable("STUB_WEBCAM_FOLDER", ProgramServices.PictureFolder(SKColors.Teal));
        var (op, folder) = (await Operator.SignInAsync(api), ProgramServices.NewFolder());
        var before = await op.StartAsync(folder, LicenseFeatureKeys.AiFeatures);
        await Operator.OpenWebcamAsync(before);
        NewEvent(before, new EventTypeSelection { AiEffect = true });
        var effects = before.GetRequiredService<AiEffectService>();
        await effects.GenerateNewAiEffectAsync(new AiEffectCreateEditViewModel { Name = "Comic", Prompt = "a comic drawing" });
        await AddedAsync(effects.GenerateNewAiEffectAsync(new AiEffectCreateEditViewModel { Name = "Oil", Prompt = "an oil painting" }),
            () => effects.AiEffectsOfCurrentEvent.Count == 2);
        var (templates, session) = (before.GetRequiredService<TemplateService>(), before.GetRequiredService<SessionManagerService>());
        await Operator.Until(() => templates.PhotoCaptureTemplatesOfCurrentEvent.Count > 0);
        session.StartNewSession(SessionStartModeFormat.Photo);
        session.SetTemplateByJuncId(Assert.Single(templates.TemplateEventJunctionRepository.GetAll()).LocalId);
        while (session.CaptureResultToComplete != null) await session.CaptureAsync();
        session.AcceptCapture();
        var selection = before.GetRequiredService<AiEffectSessionSelection>();
        await Operator.Until(() => selection.JobToSelect?.Request?.InputImageCloudId is { Length: > 0 });
        var (job, sessionId) = (selection.JobToSelect!, session.CurrentResult!.LocalId);
        Environment.SetEnvironmentVariable("GALRIVIO_CONNECTIVITY_URL", LoopbackSettings.Nowhere);
        await Operator.Until(() => !before.GetRequiredService<IInternetConnectivityService>().IsConnected, 30);
        // The guest's pick on the effect page: the job is ready, and not sent while offline.
        selection.SelectByJunction(effects.AiEffectsOfCurrentEvent[1].LocalId);
        Assert.Equal(ProcessLocalResultStatus.ReadyToStart, job.ProcessStatus);
        // The booth is closed, its sync loops drained as its window's close drains them.
        await CloudSyncServiceBase.DrainAllAsync(TimeSpan.FromSeconds(5));

        var sp = await op.StartAsync(folder, LicenseFeatureKeys.AiFeatures);
        await sp.GetRequiredService<SessionManagerService>().ChangeCurrentSessionToOldSessionByLocalId(sessionId);

        var transformer = sp.GetServices<ISessionMediaTransformer>().Single(t => t.Key == "aieffect");
        await Operator.Until(() => transformer.Load(job.LocalId).ProcessStatus == ProcessLocalResultStatus.Completed, 90);
        var entry = Assert.Single(sp.GetRequiredService<SessionManagerService>().Repository.GetById(sessionId).TransformerResults);
        Assert.Equal(transformer.Load(job.LocalId).CloudId, entry.CloudId);
    }

    /// <summary>The operator signed in against the stand-in with the AI feature, the webcam stand-in open.</summary>
    private static async Task<IServiceProvider> SignedInAsync(ApiStandInServer api, Action<IServiceCollection>? library = null)
    {
        Environment.SetEnvironmentVariable("STUB_WEBCAM_FOLDER", ProgramServices.PictureFolder(SKColors.Teal));
        var sp = await (await Operator.SignInAsync(api)).StartAsync(ProgramServices.NewFolder(), library, LicenseFeatureKeys.AiFeatures);
        await Operator.OpenWebcamAsync(sp);
        return sp;
    }

    private static void NewEvent(IServiceProvider sp, EventTypeSelection modes)
    {
        var events = sp.GetRequiredService<EventManagementService>();
        events.SetCurrentEvent(events.CreateNewEvent(new CreateNewEventInput { EventInformation = new EventInfo { EventName = "AI party" }, EventTypeSelection = modes }, "")!.LocalId);
    }

    private static async Task AddedAsync<T>(Task<T> created, Func<bool> inEvent)
    {
        await created;
        await Operator.Until(inEvent);
    }

    /// <summary>The event's template in the editor with a word portrait layer on the capture, its words typed in the
    /// layer's panel, saved.</summary>
    private static async Task AddWordPortraitLayerAsync(IServiceProvider sp)
    {
        var templates = sp.GetRequiredService<TemplateService>();
        await Operator.Until(() => templates.PhotoCaptureTemplatesOfCurrentEvent.Count > 0);
        var editor = ActivatorUtilities.CreateInstance<TemplateEditorViewModel>(sp);
        editor.Initialize();
        editor.LoadTemplateForEditing(Assert.Single(templates.TemplateEventJunctionRepository.GetAll()).TemplateLocalId);
        editor.AddLayer("WordPortrait");
        var layer = editor.SelectedLayer!;
        layer.LayerSettingsJsonRaw = WordPortraitLayerSettingsJson.Serialize(WordPortraitLayerSettingsJson.Deserialize(layer.LayerSettingsJsonRaw), "sun, sea, sky");
        editor.SaveToService(false);
    }
}

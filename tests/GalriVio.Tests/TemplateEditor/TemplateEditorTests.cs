using Bunit;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.Models.Api;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.TemplateManagementLibrary.Models.Entities;
using GalriVio.Client.TemplateManagementLibrary.Services;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.VideoProcessorLibrary.Interfaces;
using GalriVio.Client.VideoProcessorLibrary.Models.Entities;
using GalriVio.SessionManagementLibrary.Core.Models.Dto;
using GalriVio.TemplateManagementLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using SkiaSharp;
using System.Text.Json;

namespace GalriVio.Tests.TemplateEditor;

[Collection(ProgramServices.Collection), ProgramServices.StopsBooths]
public class TemplateEditorTests
{
    [Fact]
    public void A_new_template_is_saved_with_its_moved_layer_and_opens_again_after_a_restart()
    {
        var (folder, user) = (ProgramServices.NewFolder(), "user-" + Guid.NewGuid().ToString("N"));
        var sp = ProgramServices.Build(folder, user);
        sp.GetRequiredService<TemplateService>().SetCurrentEvent(new EntityDbInfo(1, ""));

        var editor = ActivatorUtilities.CreateInstance<TemplateEditorViewModel>(sp);
        editor.Initialize();
        editor.TemplateName = "Party";
        editor.AddLayer("text", "Title");
        editor.SaveToService(false);
        // Moved and resized as the canvas does, then saved over the stored template.
        var layer = editor.SelectedLayer!;
        (layer.X, layer.Y, layer.Width, layer.Height) = (120, 80, 400, 90);
        editor.SaveToService(false);

        var reopened = ActivatorUtilities.CreateInstance<TemplateEditorViewModel>(ProgramServices.Build(folder, user));
        reopened.LoadTemplateForEditing(int.Parse(editor.EditingTemplateId!));

        Assert.Equal("Party", reopened.TemplateName);
        var back = Assert.Single(reopened.Layers);
        Assert.Equal(("Title", "text", 120d, 80d, 400d, 90d), (back.Name, back.Type, back.X, back.Y, back.Width, back.Height));
    }

    /// <summary>A template stored before it had an aspect ratio, its cover a portrait video: the migration gives it
    /// the video's shape.</summary>
    [Fact]
    public void A_template_whose_cover_is_a_video_takes_the_videos_aspect_ratio_in_the_migration()
    {
        var sp = ProgramServices.Build(ProgramServices.NewFolder(), "user-" + Guid.NewGuid().ToString("N"));
        var templates = sp.GetRequiredService<TemplateService>();
        var video = new VideoLocalEntity { Width = 1080, Height = 1920 };
        Assert.True(sp.GetRequiredService<IVideoProcessorService>().Repository.Insert(video).Success);
        var template = new TemplateLocalEntity { Name = "Reel", CoverMediaType = MediaType.Video, CoverImageLocalId = video.LocalId };
        Assert.True(templates.TemplateRepository.Insert(template).Success);

        templates.MigrateAspectRatios();

        Assert.Equal(1080d / 1920d, templates.TemplateRepository.GetById(template.LocalId)!.AspectRatio, 3);
    }

    /// <summary>A photo template made with the templates page's wizard (6×4, the 2×2 grid, the Neon style): the editor
    /// opens on its four photo slots and the style's glow border, a rectangle without fill, drawn as its border alone;
    /// saved by the back button it is one of the event's templates, and a guest's photos show inside that border.</summary>
    [Fact]
    public async Task A_template_made_with_the_wizard_opens_in_the_editor_and_composes_the_events_photos_inside_its_border()
    {
        Environment.SetEnvironmentVariable("STUB_WEBCAM_FOLDER", ProgramServices.PictureFolder(SKColors.Teal));
        var sp = ProgramServices.Build(ProgramServices.NewFolder(), "user-" + Guid.NewGuid().ToString("N"));
        var events = sp.GetRequiredService<EventManagementService>();
        var eventId = events.CreateNewEvent(new CreateNewEventInput { EventInformation = new EventInfo { EventName = "Grid" }, EventTypeSelection = new EventTypeSelection { ClassicPhoto = true } }, "")!.LocalId;
        events.SetCurrentEvent(eventId);
        var editor = sp.GetRequiredService<TemplateEditorViewModel>();

        using var web = ProgramServices.Web(sp);
        web.JSInterop.Setup<int>("eval", "window.innerWidth").SetResult(1280);
        var page = web.Render<Templates>();
        await page.InvokeAsync(() => page.Find(".te-create-template").Click());
        await page.InvokeAsync(() => page.FindAll(".te-type-card")[0].Click());                // Photo
        await page.InvokeAsync(() => page.Find(".te-wizard-next").Click());
        await page.InvokeAsync(() => page.Find(".te-wizard-next").Click());                    // no library template to start from
        await page.InvokeAsync(() => page.Find("[data-format-id='6x4']").Click());
        await page.InvokeAsync(() => page.Find(".te-wizard-next").Click());
        await page.InvokeAsync(() => page.FindAll(".te-layout-card")[8].Click());              // Grid 2×2
        await page.InvokeAsync(() => page.Find(".te-wizard-next").Click());
        await page.InvokeAsync(() => page.FindAll(".te-style-section .te-type-card").Single(c => c.TextContent == "Neon").Click());
        await page.InvokeAsync(() => page.Find(".te-wizard-create").Click());

        Assert.EndsWith("/templateeditor", web.Services.GetRequiredService<NavigationManager>().Uri);
        var canvas = web.Render<GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Blazor.Components.TemplateEditor>();
        Assert.Equal((1800, 1200), (editor.CanvasWidth, editor.CanvasHeight));
        Assert.Equal(4, canvas.FindAll(".te-layer").Count(e => editor.FindLayer(e.GetAttribute("data-layer-id")!)?.Type == "capture"));
        var glow = canvas.Find("#layer-" + editor.Layers.Single(l => l.Name == "Glow Border").Id);
        Assert.Empty(glow.Children);
        Assert.Contains("box-shadow", glow.GetAttribute("style"));
        await canvas.InvokeAsync(() => canvas.Find(".te-toolbar button").ClickAsync(new MouseEventArgs()));

        var saved = int.Parse(editor.EditingTemplateId!);
        var junction = Assert.Single(sp.GetRequiredService<TemplateService>().TemplateEventJunctionRepository.GetAll(), j => j.EventLocalId == eventId && j.TemplateLocalId == saved);

        await Operator.OpenWebcamAsync(sp);
        var session = await Operator.RunSessionAsync(sp, SessionStartModeFormat.Photo, junctionId: junction.LocalId);
        using var image = SKBitmap.Decode(sp.GetRequiredService<ImageProcessorLocalService>().GetByLocalId(Assert.Single(session.ResultMedias).LocalId).ResponseObject!.LocalPath);
        // The middle of each photo slot, at the output's scale, is the teal capture.
        double scale = (double)image.Width / editor.CanvasWidth;
        foreach (var slot in editor.Layers.Where(l => l.Type == "capture"))
            Assert.True(image.GetPixel((int)((slot.X + slot.Width / 2) * scale), (int)((slot.Y + slot.Height / 2) * scale)) is var p && p.Red < 40 && p.Green > 100 && p.Blue > 100,
                $"{slot.Name} shows {image.GetPixel((int)((slot.X + slot.Width / 2) * scale), (int)((slot.Y + slot.Height / 2) * scale))}");
    }

    /// <summary>The templates page's library lists the first event's photo template for a second event; chosen and
    /// added, it is one of the second event's templates.</summary>
    [Fact]
    public async Task A_template_of_the_library_is_added_to_the_event_from_the_templates_page()
    {
        var sp = ProgramServices.Build(ProgramServices.NewFolder(), "user-" + Guid.NewGuid().ToString("N"));
        var events = sp.GetRequiredService<EventManagementService>();
        var templates = sp.GetRequiredService<TemplateService>();
        events.SetCurrentEvent(events.CreateNewEvent(new CreateNewEventInput { EventInformation = new EventInfo { EventName = "First" }, EventTypeSelection = new EventTypeSelection { ClassicPhoto = true } }, "")!.LocalId);
        await Operator.Until(() => templates.PhotoCaptureTemplatesOfCurrentEvent.Count > 0);
        var template = Assert.Single(templates.TemplateEventJunctionRepository.GetAll()).TemplateLocalId;
        var second = events.CreateNewEvent(new CreateNewEventInput { EventInformation = new EventInfo { EventName = "Second" } }, "")!.LocalId;
        events.SetCurrentEvent(second);

        using var web = ProgramServices.Web(sp);
        var page = web.Render<Templates>();
        // The page's library loads the local templates once it is on screen.
        await Operator.Until(() => templates.AllLocalPhotoTemplates.Count > 0);
        await page.InvokeAsync(() => page.Find(".te-browse-library").Click());
        page.WaitForElement(".template-card:not(.browse-added)", TimeSpan.FromSeconds(20));
        await page.InvokeAsync(() => page.Find(".template-card:not(.browse-added)").Click());
        // Added before the page offers to switch on the photo mode that the second event lacks.
        await page.InvokeAsync(() => page.FindAll(".modal-footer .btn-update-now")[^1].Click());

        Assert.Contains(templates.TemplateEventJunctionRepository.GetAll(), j => j.EventLocalId == second && j.TemplateLocalId == template);
    }

    /// <summary>The event's photo template opened from the templates page, a text layer added from the canvas's add
    /// menu, its text, fill, size and place set in the properties panel, saved by the back button; a guest's
    /// session then draws the text over the capture.</summary>
    [Fact]
    public async Task A_text_layer_added_in_the_canvas_is_saved_and_drawn_into_a_guest_session()
    {
        Environment.SetEnvironmentVariable("STUB_WEBCAM_FOLDER", ProgramServices.PictureFolder(SKColors.Teal));
        var sp = ProgramServices.Build(ProgramServices.NewFolder(), "user-" + Guid.NewGuid().ToString("N"));
        await Operator.OpenWebcamAsync(sp);
        var events = sp.GetRequiredService<EventManagementService>();
        events.SetCurrentEvent(events.CreateNewEvent(new CreateNewEventInput { EventInformation = new EventInfo { EventName = "Words" }, EventTypeSelection = new EventTypeSelection { ClassicPhoto = true } }, "")!.LocalId);
        var templates = sp.GetRequiredService<TemplateService>();
        await Operator.Until(() => templates.PhotoCaptureTemplatesOfCurrentEvent.Count > 0);
        var editor = sp.GetRequiredService<TemplateEditorViewModel>();
        editor.LoadTemplateForEditing(Assert.Single(templates.TemplateEventJunctionRepository.GetAll()).TemplateLocalId);

        using var web = ProgramServices.Web(sp);
        web.JSInterop.Setup<int>("eval", "window.innerWidth").SetResult(1280);
        var canvas = web.Render<TemplateEditorCanvas>();
        await canvas.InvokeAsync(() => canvas.Find(".te-add-btn").Click());
        await canvas.InvokeAsync(() => canvas.Find(".te-add-menu [data-layer-type=text]").Click());
        await canvas.InvokeAsync(() => canvas.Find("textarea.te-text-content").Change("HHHH"));
        await canvas.InvokeAsync(() => canvas.Find("input.te-text-color").Change("#ff0000"));
        await canvas.InvokeAsync(() => canvas.Find("input.te-font-size").Change("160"));
        await canvas.InvokeAsync(() => canvas.Find("input.te-x").Change("100"));
        await canvas.InvokeAsync(() => canvas.Find("input.te-y").Change("300"));
        await canvas.InvokeAsync(() => canvas.Find("input.te-w").Change("800"));
        await canvas.InvokeAsync(() => canvas.Find("input.te-h").Change("300"));
        await canvas.InvokeAsync(() => canvas.Find(".te-toolbar button").ClickAsync(new MouseEventArgs()));

        var session = await Operator.RunSessionAsync(sp, SessionStartModeFormat.Photo);
        using var image = SKBitmap.Decode(sp.GetRequiredService<ImageProcessorLocalService>().GetByLocalId(Assert.Single(session.ResultMedias).LocalId).ResponseObject!.LocalPath);
        // The text's red, inside the layer's box at the output's scale, over the teal capture.
        double scale = (double)image.Width / editor.CanvasWidth;
        int red = 0;
        for (int x = (int)(100 * scale); x < (int)(900 * scale); x++)
            for (int y = (int)(300 * scale); y < (int)(600 * scale); y++)
                if (image.GetPixel(x, y) is var p && p.Red > 200 && p.Green < 60 && p.Blue < 60) red++;
        Assert.True(red > 100, $"{red} red pixels in the text layer's box");
    }

    /// <summary>Two of the user's video templates in the library; while the library's refresh for the older one runs,
    /// past the newer one, the newer one is renamed and saved: the library then shows its new name.</summary>
    [Fact]
    public async Task A_video_template_saved_while_the_library_refreshes_shows_its_new_name_there()
    {
        var sp = ProgramServices.Build(ProgramServices.NewFolder(), "user-" + Guid.NewGuid().ToString("N"));
        var templates = sp.GetRequiredService<TemplateService>();
        templates.SetCurrentEvent(new EntityDbInfo(1, ""));
        templates.SetGalleriesActive(true);
        // With their covers, so that no cover is drawn for them while the test runs.
        var cover = sp.GetRequiredService<ImageProcessorLocalService>().ImportFromLocalPath(Path.Combine(ProgramServices.PictureFolder(SKColors.Teal), "frame.png")).Image!.LocalId;
        var older = new TemplateLocalEntity { Name = "Older", TemplateType = TemplateType.VideoPrint, CoverImageLocalId = cover };
        var newer = new TemplateLocalEntity { Name = "Newer", TemplateType = TemplateType.VideoPrint, CoverImageLocalId = cover };
        Assert.True(templates.TemplateRepository.Insert(older).Success && templates.TemplateRepository.Insert(newer).Success);
        templates.RequestUpdateAllLocalVideoTemplates();
        await Operator.Until(() => templates.AllLocalVideoTemplates.Select(t => t.Title).SequenceEqual(["Newer", "Older"]), 30);

        var saved = false;
        templates.AllLocalVideoTemplates[1].PropertyChanged += (_, _) =>
        {
            if (saved) return;
            saved = true;
            var copy = JsonSerializer.Deserialize<TemplateLocalEntity>(JsonSerializer.Serialize(templates.TemplateRepository.GetById(newer.LocalId)))!;
            copy.Name = "Renamed";
            templates.SaveTemplate(copy, noRender: true);
        };
        templates.RequestUpdateAllLocalVideoTemplates(older.LocalId);

        await Operator.Until(() => saved, 30, "the refresh of the older template");
        await Operator.Until(() => templates.AllLocalVideoTemplates[0].Title == "Renamed", 15, "the library to show the new name");
    }

    /// <summary>Two editor GIF templates; while the editor list's refresh for the older one runs, past the newer one,
    /// the newer one is renamed and its refresh asked for: the editor list then shows its new name.</summary>
    [Fact]
    public async Task An_editor_gif_template_renamed_while_the_editor_list_refreshes_shows_its_new_name_there()
    {
        var sp = ProgramServices.Build(ProgramServices.NewFolder(), "user-" + Guid.NewGuid().ToString("N"));
        var templates = sp.GetRequiredService<TemplateService>();
        templates.SetGalleriesActive(true);
        var older = new TemplateLocalEntity { Name = "Older", TemplateType = TemplateType.GifVideo, IsEditor = true };
        var newer = new TemplateLocalEntity { Name = "Newer", TemplateType = TemplateType.GifVideo, IsEditor = true };
        Assert.True(templates.TemplateRepository.Insert(older).Success && templates.TemplateRepository.Insert(newer).Success);
        templates.RequestUpdateEditorVideoGifTemplates();
        await Operator.Until(() => templates.EditorVideoGifTemplates.Select(t => t.Title).SequenceEqual(["Newer", "Older"]), 30);

        var renamed = false;
        templates.EditorVideoGifTemplates[1].PropertyChanged += (_, _) =>
        {
            if (renamed) return;
            renamed = true;
            var copy = JsonSerializer.Deserialize<TemplateLocalEntity>(JsonSerializer.Serialize(templates.TemplateRepository.GetById(newer.LocalId)))!;
            copy.Name = "Renamed";
            templates.TemplateRepository.Update(copy);
            templates.RequestUpdateEditorVideoGifTemplates(newer.LocalId);
        };
        templates.RequestUpdateEditorVideoGifTemplates(older.LocalId);

        await Operator.Until(() => renamed, 30, "the refresh of the older template");
        await Operator.Until(() => templates.EditorVideoGifTemplates[0].Title == "Renamed", 15, "the editor list to show the new name");
    }
}

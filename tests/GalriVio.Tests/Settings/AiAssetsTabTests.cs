using Bunit;
using GalriVio.Client.AiEffectLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.FaceSwapLibrary.Services;
using GalriVio.Client.FaceSwapLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using Microsoft.Extensions.DependencyInjection;

namespace GalriVio.Tests.Settings;

/// <summary>The AI-assets tabs' controls, through the program's services and the tabs as bUnit renders them.</summary>
[Collection(ProgramServices.Collection), ProgramServices.StopsBooths]
public class AiAssetsTabTests
{
    [Fact]
    public async Task The_face_swap_gallery_s_delete_asks_and_once_confirmed_deletes_the_gallery()
    {
        var op = Operator.Offline();
        var sp = await op.StartWithOwnSignInAsync(ProgramServices.NewFolder());
        await op.NewEventAsync(sp, "Launch party");
        var l10n = sp.GetRequiredService<SettingsL10n>();
        var galleries = sp.GetRequiredService<FaceSwapGalleryService>();
        using var web = ProgramServices.Web(sp);
        var tab = web.Render<AiFaceSwapTab>();

        // Button texts come from SettingsL10n, so the clicks match the program's current language
        // rather than fixed words.
        await Click(tab, l10n["CreateNewGallery"]);
        await tab.InvokeAsync(() => tab.Find(".modal .form-input").Input("Pirates"));
        await Click(tab, l10n["CreateGallery"]);
        // The heading appears only after the gallery has been saved and the tab drawn again, hence
        // the 30 s wait.
        tab.WaitForAssertion(() => Assert.Contains(tab.FindAll("h2"), h => h.TextContent == "Pirates"), TimeSpan.FromSeconds(30));
        // The id is taken from the service, so the checks below are on stored galleries and not on
        // what the page shows.
        var id = galleries.GalleriesOfCurrentEvent.Single(g => g.Title == "Pirates").LocalId;

        await Click(tab, l10n["DeleteGallery"]);
        // Nothing is deleted before the answer; Cancel keeps the gallery.
        tab.WaitForElement(".modal-overlay");
        await Click(tab, l10n["Cancel"]);
        Assert.Contains(galleries.GalleriesOfCurrentEvent, g => g.LocalId == id);
        await Click(tab, l10n["DeleteGallery"]);
        // The purple button in the modal's footer is the one that confirms the deletion.
        tab.WaitForElement(".modal-footer .btn-purple");
        await tab.InvokeAsync(() => tab.Find(".modal-footer .btn-purple").Click());

        tab.WaitForAssertion(() => Assert.DoesNotContain(galleries.GalleriesOfCurrentEvent, g => g.LocalId == id), TimeSpan.FromSeconds(30));
        // The question's overlay must close once the deletion has gone through.
        tab.WaitForAssertion(() => Assert.Empty(tab.FindAll(".modal-overlay")), TimeSpan.FromSeconds(10));
    }

    /// <summary>A face-swap gallery deleted from the list of all galleries, as the list's delete button deletes it.</summary>
    [Fact]
    public async Task A_face_swap_gallery_deleted_from_the_list_of_all_galleries_is_gone()
    {
        var op = Operator.Offline();
        var sp = await op.StartWithOwnSignInAsync(ProgramServices.NewFolder());
        var launch = await op.NewEventAsync(sp, "Launch party");
        var galleries = sp.GetRequiredService<FaceSwapGalleryService>();
        // The gallery is created under the service's current parent, so the new event must have
        // become that parent first.
        await Operator.Until(() => galleries.CurrentParent?.LocalId == launch.LocalId);
        var id = (await galleries.GenerateNewGalleryAsync(galleries.CurrentParent!, "Pirates")).ResponseObject!.LocalId;

        await galleries.DeleteGallery(id);

        // Checked in the repository itself: a deleted gallery's id returns null.
        Assert.Null(galleries.GalleryRepository.GetById(id));
    }

    [Fact]
    public async Task The_effect_form_s_background_image_is_picked_with_its_upload_button_and_removed_with_its_remove_button()
    {
        var op = Operator.Offline();
        var sp = await op.StartWithOwnSignInAsync(ProgramServices.NewFolder());
        await op.NewEventAsync(sp, "Launch party");
        var l10n = sp.GetRequiredService<SettingsL10n>();
        Environment.SetEnvironmentVariable("STUB_FILE_PICKER_FOLDER", ProgramServices.PictureFolder(SkiaSharp.SKColors.Navy));
        try
        {
            using var web = ProgramServices.Web(sp);
            var tab = web.Render<AiEffectsTab>();
            await Click(tab, l10n["CreateNew"]);
            tab.WaitForElement("[data-tour=ae-background] select");
            // Choosing UploadImage makes the section show its upload button.
            await tab.InvokeAsync(() => tab.Find("[data-tour=ae-background] select").Change("UploadImage"));

            tab.WaitForElement("[data-tour=ae-background] button");
            await tab.InvokeAsync(() => tab.Find("[data-tour=ae-background] button").Click());
            var image = tab.WaitForElement("[data-tour=ae-background] img", TimeSpan.FromSeconds(30));
            Assert.False(string.IsNullOrEmpty(image.GetAttribute("src")));
            // The Remove button is sought only among the background section's buttons, since the
            // tab holds other buttons too.
            await Click(tab, l10n["Remove"], "[data-tour=ae-background] button");
            tab.WaitForAssertion(() => Assert.Empty(tab.FindAll("[data-tour=ae-background] img")));
        }
        finally
        {
            Environment.SetEnvironmentVariable("STUB_FILE_PICKER_FOLDER", null);
        }
    }

    /// <summary>Finds the button by its text and clicks it in one turn of the renderer, which draws the tab again
    /// as its data loads.</summary>
    private static Task Click<T>(IRenderedComponent<T> c, string text, string buttons = "button") where T : Microsoft.AspNetCore.Components.IComponent
        => c.InvokeAsync(() => c.FindAll(buttons).Single(b => b.TextContent == text).Click());
}

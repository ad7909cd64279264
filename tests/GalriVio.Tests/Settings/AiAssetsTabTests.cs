using Bunit;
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

        Button(tab, l10n["CreateNewGallery"]).Click();
        tab.Find(".modal .form-input").Input("Pirates");
        Button(tab, l10n["CreateGallery"]).Click();
        tab.WaitForAssertion(() => Assert.Contains(tab.FindAll("h2"), h => h.TextContent == "Pirates"), TimeSpan.FromSeconds(30));
        var id = galleries.GalleriesOfCurrentEvent.Single(g => g.Title == "Pirates").LocalId;

        Button(tab, l10n["DeleteGallery"]).Click();
        // Nothing is deleted before the answer; Cancel keeps the gallery.
        tab.WaitForElement(".modal-overlay");
        Button(tab, l10n["Cancel"]).Click();
        Assert.Contains(galleries.GalleriesOfCurrentEvent, g => g.LocalId == id);
        Button(tab, l10n["DeleteGallery"]).Click();
        tab.WaitForElement(".modal-footer .btn-purple").Click();

        tab.WaitForAssertion(() => Assert.DoesNotContain(galleries.GalleriesOfCurrentEvent, g => g.LocalId == id), TimeSpan.FromSeconds(30));
        Assert.Empty(tab.FindAll(".modal-overlay"));
    }

    private static AngleSharp.Dom.IElement Button<T>(IRenderedComponent<T> c, string text) where T : Microsoft.AspNetCore.Components.IComponent
        => c.FindAll("button").Single(b => b.TextContent == text);
}

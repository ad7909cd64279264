using GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.TemplateManagementLibrary.Services;
using GalriVio.Client.UserDataLibrary.Models;
using Microsoft.Extensions.DependencyInjection;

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
}

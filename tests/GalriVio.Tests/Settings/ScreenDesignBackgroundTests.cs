/*
 * Covers three screen-design settings behaviours. The first test uploads a default background
 * through the file-picker component. The second resets the capture screen while the preview is
 * fullscreen. The third reloads the booth palette after the background colour changes. Each test
 * builds its own services over a fresh folder and user, and makes a new event current before it
 * touches a setting. The nested Page renderer runs the picker component on its own dispatcher and
 * finds the Upload button in the root component's render frames. It then dispatches that button's
 * onclick handler, much as a browser click would.
 */
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.Models.Api;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels.Design.Screen;
using GalriVio.Client.AuthLibrary.UI.MAUI.Blazor.Services;
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models.SettingsEntry;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.RenderTree;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using SkiaSharp;

namespace GalriVio.Tests.Settings;

[Collection(ProgramServices.Collection), ProgramServices.StopsBooths]
public class ScreenDesignBackgroundTests
{
    [Fact]
    public async Task A_background_picked_with_the_upload_button_becomes_the_screen_designs_background_image()
    {
        // A fresh folder that will hold exactly one PNG. The environment variable set below names
        // this folder, and the upload button's picker is expected to take its file from it.
        var chosen = Directory.CreateDirectory(ProgramServices.NewFolder()).FullName;
        // The 80×45 size is checked again on the stored image. Matching it shows the saved
        // background is this bitmap, not some default.
        using (var backdrop = new SKBitmap(80, 45))
        using (var file = File.Create(Path.Combine(chosen, "backdrop.png")))
        {
            backdrop.Erase(SKColors.Navy);
            // Encoding happens inside both using blocks, so the file is written and closed before
            // the picker reads it.
            backdrop.Encode(file, SKEncodedImageFormat.Png, 100);
        }
        // The variable is process-wide. xUnit runs the tests of one collection one at a time, so
        // clearing it in the finally block keeps it away from later tests.
        Environment.SetEnvironmentVariable("STUB_FILE_PICKER_FOLDER", chosen);
        try
        {
            // A unique user name and a new folder mean no settings or events carry over from
            // another test.
            var sp = ProgramServices.Build(ProgramServices.NewFolder(), "user-" + Guid.NewGuid().ToString("N"));
            var events = sp.GetRequiredService<EventManagementService>();
            events.SetCurrentEvent(events.CreateNewEvent(new CreateNewEventInput { EventInformation = new EventInfo { EventName = "Design" } }, "")!.LocalId);
            var settings = sp.GetRequiredService<ISettingsService>();
            using var page = new Page(sp);

            // The screen design tab's default background picker (ScreenSettingsMainTab), its upload button clicked.
            await page.RenderAsync<FilePickerSettingComponent>(new()
            {
                ["SettingKey"] = "UIDefaultBackground", ["AllowedFileTypes"] = "Image,Video", ["ShowToggle"] = true, ["DefaultOn"] = true,
            });
            // The click only starts the upload, and the setting is saved afterwards, so the loop
            // below polls for it.
            await page.ClickButtonAsync("Upload");
            FileSettingEntry? entry = null;
            // Polls every 100 ms, up to 100 times (about ten seconds). It stops as soon as an
            // entry with a positive LocalId has been saved.
            for (var waited = 0; entry is not { LocalId: > 0 } && waited < 100; waited++)
            {
                await Task.Delay(100);
                entry = settings.GetValue<FileSettingEntry>("UIDefaultBackground");
            }

            Assert.NotNull(entry);
            // The file is expected to be recorded as an image and toggled on, matching DefaultOn =
            // true above.
            Assert.Equal((FileType.Image, true), (entry.Type, entry.IsToggled));
            // The entry's LocalId leads to the image processor's record, whose LocalPath is
            // decoded to compare sizes.
            var image = sp.GetRequiredService<ImageProcessorLocalService>().GetByLocalId(entry.LocalId).ResponseObject!;
            using var stored = SKBitmap.Decode(image.LocalPath);
            Assert.Equal((80, 45), (stored.Width, stored.Height));
        }
        finally
        {
            // Runs even when an assertion fails, so the picker folder never leaks into later
            // tests.
            Environment.SetEnvironmentVariable("STUB_FILE_PICKER_FOLDER", null);
        }
    }

    [Fact]
    public async Task Resetting_the_capture_screen_while_the_preview_is_fullscreen_puts_the_preview_back_in_the_middle()
    {
        var sp = ProgramServices.Build(ProgramServices.NewFolder(), "user-" + Guid.NewGuid().ToString("N"));
        var events = sp.GetRequiredService<EventManagementService>();
        events.SetCurrentEvent(events.CreateNewEvent(new CreateNewEventInput { EventInformation = new EventInfo { EventName = "Design" } }, "")!.LocalId);
        var settings = sp.GetRequiredService<ISettingsService>();
        var capture = sp.GetRequiredService<ScreenSettingsCaptureViewModel>();
        // Loads the stored capture settings before they are changed, so the reset starts from a
        // known state.
        capture.LoadSettings();

        // The preview moved to the top left, then made fullscreen; the reset is then confirmed.
        capture.SetPreviewGridIndex(0);
        capture.SetPvFillMode("Fullscreen");
        // Not awaited yet: the reset waits on a confirmation dialog, so its task is held while the
        // dialog is answered.
        var reset = capture.OpenResetModalAsync();
        var dialogs = sp.GetRequiredService<BlazorUserDialogService>();
        // Polls until the dialog service reports an open dialog. Confirming earlier would have
        // nothing to act on.
        await Operator.Until(() => dialogs.Active is not null, 10);
        await dialogs.ConfirmPrimaryAsync();
        // Bounds the reset at ten seconds; WaitAsync throws a TimeoutException if it never
        // finishes.
        await reset.WaitAsync(TimeSpan.FromSeconds(10));

        // The reset must undo both steps: the fill mode goes back to "Fit" and the grid index goes
        // from 0 to 4.
        Assert.Equal(("Fit", 4), (capture.PvFillMode, capture.PreviewPos.ActiveIndex));
        // The reset index is also expected in the stored CapturePvPos setting, not only on the
        // view model.
        Assert.Equal(4, settings.GetValue<int?>("CapturePvPos"));
    }

    [Fact]
    public async Task A_dark_background_chosen_after_a_light_one_gives_the_booth_light_text_again()
    {
        var sp = ProgramServices.Build(ProgramServices.NewFolder(), "user-" + Guid.NewGuid().ToString("N"));
        var events = sp.GetRequiredService<EventManagementService>();
        events.SetCurrentEvent(events.CreateNewEvent(new CreateNewEventInput { EventInformation = new EventInfo { EventName = "Design" } }, "")!.LocalId);
        var settings = sp.GetRequiredService<ISettingsService>();

        // The screen design's background colour set to white, then to a dark navy; the booth's palette reloads on each.
        await settings.SaveSettingAsync("UIColorsBackground", new ColorSettingEntry { Color1 = "#FFFFFF", FillType = ColorFillType.Solid });
        // The palette reads the saved background when it is constructed, so creating it after the
        // white save yields dark text.
        var palette = new BoothPalette(settings);
        Assert.Equal("#0A0A0A", palette.TextPrimary);
        await settings.SaveSettingAsync("UIColorsBackground", new ColorSettingEntry { Color1 = "#101030", FillType = ColorFillType.Solid });
        // The palette does not follow setting changes by itself; LoadColors must be called again
        // after each save.
        palette.LoadColors();

        // After the dark background, text is expected in lowercase white, and the card background
        // in white at 6% opacity.
        Assert.Equal(("#ffffff", "rgba(255,255,255,0.06)"), (palette.TextPrimary, palette.CardBg));
    }

    /// <summary>Renders one component with the program's services and clicks its buttons, as the page's browser would.</summary>
    private sealed class Page(IServiceProvider services) : Renderer(services, NullLoggerFactory.Instance)
    {
        /// <summary>
        /// Id of the component rendered by the last RenderAsync. ClickButtonAsync searches only
        /// this component's frames, so RenderAsync must come first.
        /// </summary>
        private int _root;

        /// <summary>
        /// All rendering and event dispatch go through InvokeAsync on this dispatcher, so they
        /// never run concurrently.
        /// </summary>
        public override Microsoft.AspNetCore.Components.Dispatcher Dispatcher { get; } = Microsoft.AspNetCore.Components.Dispatcher.CreateDefault();

        public Task RenderAsync<T>(Dictionary<string, object?> parameters) where T : IComponent => Dispatcher.InvokeAsync(() =>
        {
            // InstantiateComponent creates the component through the renderer, so its injected
            // services come from the provider given to Page.
            _root = AssignRootComponentId(InstantiateComponent(typeof(T)));
            return RenderRootComponentAsync(_root, ParameterView.FromDictionary(parameters));
        });

        /// <summary>Clicks the button whose text (its tooltip) is <paramref name="text"/>.</summary>
        public Task ClickButtonAsync(string text) => Dispatcher.InvokeAsync(() =>
        {
            // Holds only the root component's own frames. A button rendered inside a child
            // component would not be found here.
            var frames = GetCurrentRenderTreeFrames(_root);
            for (var i = 0; i < frames.Count; i++)
            {
                // Loops to frames.Count, not the array's length, because the backing array can be
                // longer than the frames in use.
                if (frames.Array[i].FrameType != RenderTreeFrameType.Element || frames.Array[i].ElementName != "button") continue;
                // ElementSubtreeLength counts the element frame and all its descendants, so the
                // slice is exactly the button's attributes and content.
                var button = frames.Array.Skip(i).Take(frames.Array[i].ElementSubtreeLength).ToList();
                // Only Markup frames are searched, for text that sits wholly between two tags (for
                // example ">Upload<"). Plain Text frames are not matched.
                if (!button.Any(f => f.FrameType == RenderTreeFrameType.Markup && f.MarkupContent.Contains($">{text}<"))) continue;
                // First throws if the matching button has no onclick attribute.
                var click = button.First(f => f.FrameType == RenderTreeFrameType.Attribute && f.AttributeName == "onclick");
                return DispatchEventAsync(click.AttributeEventHandlerId, null, new MouseEventArgs());
            }
            // Thrown inside InvokeAsync, so the returned task faults and the awaiting test fails
            // with this message.
            throw new InvalidOperationException($"No '{text}' button is shown.");
        });

        /// <summary>
        /// Rethrows component errors so they fail the test instead of being swallowed by the
        /// renderer.
        /// </summary>
        protected override void HandleException(Exception exception) => throw exception;

        /// <summary>
        /// Nothing is displayed; each render batch is discarded once the frames are updated.
        /// </summary>
        protected override Task UpdateDisplayAsync(in RenderBatch renderBatch) => Task.CompletedTask;
    }
}

/*
 * Builds the create/edit/clone modal for a video-to-AI-video effect directly in BuildRenderTree,
 * with no Razor markup. Almost all displayed state is read from the ViewModel parameter, and the
 * component keeps only two busy flags of its own. Clicks, inputs and file picks go to handlers
 * that call ViewModel methods or set its properties, then re-render. After each render while the
 * modal is open, JavaScript interop sizes the preview row and wires hover sound on the preview
 * videos. The test-result lightbox is rendered beside the modal and opened or closed through a
 * ViewModel flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalriVio.Client.AiEffectLibrary.UI.MAUI.Blazor.Components.InteractivePrompt;
using GalriVio.Client.AiEffectLibrary.UI.MAUI.Models;
using GalriVio.Client.AuthLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.FoundationLibrary.UI.MAUI.Models;
using GalriVio.Client.FileManagementLibrary.UI.MAUI.Services;
using GalriVio.Client.FoundationLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.VideoToAiVideoLibrary.Services;
using GalriVio.MediaTransformersBaseLibrary.Core.Models;
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.VideoToAiVideoLibrary.Core.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using GalriVio.Client.VideoToAiVideoLibrary.UI.MAUI.Blazor.ViewModels;

namespace GalriVio.Client.VideoToAiVideoLibrary.UI.MAUI.Blazor.Components;

/// <summary>
/// The component stores no form data itself: names, prompt, model, quality, duration, cover and
/// test results all live on ViewModel, so other views bound to the same ViewModel see the same
/// values.
/// </summary>
public class VideoToAiVideoCreateModal : ComponentBase
{
    /// <summary>
    /// Must be set by the parent before the first render, because BuildRenderTree and
    /// OnAfterRenderAsync dereference it at once and the default! initializer leaves it null.
    /// </summary>
    [Parameter]
    public VideoToAiVideoViewModel ViewModel { get; set; } = default!;

    /// <summary>
    /// Each token becomes one chip button under the prompt, in this order, and clicking a chip
    /// inserts that exact token into the prompt textarea at the cursor.
    /// </summary>
    private static readonly string[] PromptVariables =
        { "{Name}", "{Number}", "{Color}", "{Interest}", "{Scene}", "{Weather}", "{CustomPrompt}" };

    /// <summary>
    /// These SVG strings are fixed literals passed to AddMarkupContent, so Blazor inserts them as
    /// raw markup rather than as escaped text.
    /// </summary>
    private const string SparkleSvg = "<svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"var(--purple-500)\" stroke-width=\"2\"><path d=\"M11.017 2.814a1 1 0 0 1 1.966 0l1.051 5.558a2 2 0 0 0 1.594 1.594l5.558 1.051a1 1 0 0 1 0 1.966l-5.558 1.051a2 2 0 0 0-1.594 1.594l-1.051 5.558a1 1 0 0 1-1.966 0l-1.051-5.558a2 2 0 0 0-1.594-1.594l-5.558-1.051a1 1 0 0 1 0-1.966l5.558-1.051a2 2 0 0 0 1.594-1.594z\"></path></svg>";
    private const string CoinSvg = "<svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"var(--purple-500)\" stroke-width=\"2\"><circle cx=\"12\" cy=\"12\" r=\"10\"></circle><path d=\"M16 8h-6a2 2 0 1 0 0 4h4a2 2 0 0 1 0 4H8\"></path><path d=\"M12 18V6\"></path></svg>";
    private const string ClockSvg = "<svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"var(--purple-500)\" stroke-width=\"2\"><circle cx=\"12\" cy=\"12\" r=\"10\"></circle><polyline points=\"12 6 12 12 16 14\"></polyline></svg>";
    private const string CloseSvg = "<svg width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\"><line x1=\"18\" y1=\"6\" x2=\"6\" y2=\"18\"></line><line x1=\"6\" y1=\"6\" x2=\"18\" y2=\"18\"></line></svg>";
    private const string SpinnerSvg = "<svg class=\"ae-spinner-svg\" viewBox=\"0 0 24 24\" xmlns=\"http://www.w3.org/2000/svg\"><circle class=\"ae-spinner-track\" cx=\"12\" cy=\"12\" r=\"9\" fill=\"none\" stroke-width=\"3\"></circle><path class=\"ae-spinner-arc\" d=\"M12 3 A9 9 0 0 1 21 12\" fill=\"none\" stroke-width=\"3\" stroke-linecap=\"round\"><animateTransform attributeName=\"transform\" attributeType=\"XML\" type=\"rotate\" from=\"0 12 12\" to=\"360 12 12\" dur=\"0.7s\" repeatCount=\"indefinite\"></animateTransform></path></svg>";
    private const string InputVideoSvg = "<svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.5\" stroke-linecap=\"round\" width=\"32\" height=\"32\"><polygon points=\"23 7 16 12 23 17 23 7\"></polygon><rect x=\"1\" y=\"5\" width=\"15\" height=\"14\" rx=\"2\"></rect></svg>";
    private const string OutputVideoSvg = "<svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.5\" stroke-linecap=\"round\"><polygon points=\"23 7 16 12 23 17 23 7\"></polygon><rect x=\"1\" y=\"5\" width=\"15\" height=\"14\" rx=\"2\"></rect></svg>";
    private const string EyeSvg = "<svg width=\"14\" height=\"14\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><path d=\"M1 12s4-8 11-8 11 8 11 8-4 8-11 8-11-8-11-8z\"></path><circle cx=\"12\" cy=\"12\" r=\"3\"></circle></svg>";
    private const string DownloadSvg = "<svg width=\"14\" height=\"14\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\"><path d=\"M21 15v4a2 2 0 01-2 2H5a2 2 0 01-2-2v-4\"></path><polyline points=\"7 10 12 15 17 10\"></polyline><line x1=\"12\" y1=\"15\" x2=\"12\" y2=\"3\"></line></svg>";
    private const string ErrorSvg = "<svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.5\" stroke-linecap=\"round\" width=\"32\" height=\"32\"><circle cx=\"12\" cy=\"12\" r=\"10\"></circle><line x1=\"15\" y1=\"9\" x2=\"9\" y2=\"15\"></line><line x1=\"9\" y1=\"9\" x2=\"15\" y2=\"15\"></line></svg>";
    private const string ImageSvg = "<svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\"><rect x=\"3\" y=\"3\" width=\"18\" height=\"18\" rx=\"2\" ry=\"2\"></rect><circle cx=\"8.5\" cy=\"8.5\" r=\"1.5\"></circle><polyline points=\"21 15 16 10 5 21\"></polyline></svg>";
    /// <summary>
    /// Absolutely positioned over its parent, so it only covers the cover preview because that
    /// container is given position:relative where it is rendered.
    /// </summary>
    private const string CoverImportingOverlay = "<div style=\"position:absolute;inset:0;background:rgba(255,255,255,0.7);display:flex;align-items:center;justify-content:center;border-radius:8px;\">" + SpinnerSvg + "</div>";

    /// <summary>
    /// The id is concatenated into the markup as given, so callers pass fixed ids; the two ids used
    /// match the selectors that OnAfterRenderAsync hands to bindCoverHoverSound.
    /// </summary>
    private static string PlayIconMarkup(string id) =>
        "<div class=\"video-play-icon\" id=\"" + id + "\"><svg width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"white\" stroke=\"none\"><polygon points=\"6 4 20 12 6 20 6 4\"></polygon></svg></div>";

    /// <summary>
    /// True only while PickInputVideo imports a user-picked file; it switches the input box to the
    /// loading placeholder, disables the upload button and hides the save-as-default button.
    /// </summary>
    private bool _inputVideoImporting;
    /// <summary>
    /// True only while OnSaveInputAsDefault waits on the ViewModel save; it disables the
    /// save-as-default button so a second click cannot start another save.
    /// </summary>
    private bool _savingDefaultInput;

    /// <summary>
    /// Injected services; ToastService reports the save-as-default result, UserDialogs asks for
    /// confirmation, FilePicker supplies input and cover files, JS runs the layout and media
    /// helpers, L10n gives every localized label.
    /// </summary>
    [Inject] ToastService ToastService { get; set; } = default!;
    [Inject] BlazorUserDialogService UserDialogs { get; set; } = default!;
    [Inject] FilePickerService FilePicker { get; set; } = default!;
    [Inject] IJSRuntime JS { get; set; } = default!;
    [Inject] SettingsL10n L10n { get; set; } = default!;

    /// <summary>
    /// Each section uses its own block of sequence numbers (header 100s, preview 300s, form 500s to
    /// 600s, footer 800s, lightbox 900s) so Blazor's diff can match the same element across renders
    /// even when conditional branches appear or vanish.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The early return also skips the MediaLightbox, so the lightbox can only be shown while
        // the create modal itself is open.
        if (!ViewModel.ShowCreateModal) return;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "modal-overlay open");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "modal ae-create-modal");
        // Clicks inside the modal box are stopped here, so they do not bubble out to the overlay
        // or any handler above it.
        builder.AddEventStopPropagationAttribute(4, "onclick", true);
        RenderHeader(builder);
        // The body holds the preview row and form; the footer is added after the body closes, so
        // the action buttons sit outside the body.
        builder.OpenElement(200, "div");
        builder.AddAttribute(201, "class", "modal-body");
        RenderPreviewRow(builder);
        RenderForm(builder);
        builder.CloseElement();
        RenderFooter(builder);
        builder.CloseElement();
        builder.CloseElement();

        // Visibility follows ViewModel.ShowResultLightbox, which OpenResultPreview and
        // CloseResultPreview toggle, and its download action calls the same OnDownloadResult
        // handler as the inline download button.
        builder.OpenComponent<MediaLightbox>(900);
        builder.AddComponentParameter(901, "Visible", ViewModel.ShowResultLightbox);
        builder.AddComponentParameter(902, "Src", ViewModel.TestVideoResultUrl);
        builder.AddComponentParameter(903, "IsVideo", true);
        builder.AddComponentParameter(904, "OnClose", EventCallback.Factory.Create(this, CloseResultPreview));
        builder.AddComponentParameter(905, "OnDownload", EventCallback.Factory.Create(this, OnDownloadResult));
        builder.CloseComponent();
    }

    /// <summary>
    /// Renders the title, subtitle, three info badges and the close button; the text changes with
    /// the edit and clone flags, and the badges show the ViewModel's current credit and time
    /// figures.
    /// </summary>
    private void RenderHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(100, "div");
        builder.AddAttribute(101, "class", "modal-header");

        builder.OpenElement(102, "div");
        builder.AddAttribute(103, "class", "modal-header-left");
        builder.OpenElement(104, "div");
        builder.AddAttribute(105, "class", "modal-title");
        // Edit mode is checked before clone mode, so if both flags are true the edit title wins;
        // only create mode uses the two-argument L10n.Text lookup.
        builder.AddContent(106, ViewModel.IsEditMode ? L10n["EditAndCustomize"]
            : ViewModel.IsCloneMode ? L10n["CloneAndCustomize"]
            : L10n.Text("CreateAVideoToAiVideo", "VideoToAiVideo"));
        builder.CloseElement();
        builder.OpenElement(107, "div");
        builder.AddAttribute(108, "class", "modal-subtitle");
        builder.AddContent(109, ViewModel.IsEditMode ? L10n["EditAndCustomizeDesc"]
            : ViewModel.IsCloneMode ? L10n["CloneAndCustomizeDesc"]
            : L10n.Text("CreateAVideoToAiVideoDesc", "VideoToAiVideo"));
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(110, "div");
        builder.AddAttribute(111, "class", "ae-info-badges");
        // The badge label is a literal string written straight into the markup, not a value looked
        // up through L10n.
        builder.AddMarkupContent(112, "<div class=\"ae-info-badge\">" + SparkleSvg + " <span class=\"ae-info-badge-val\">Video to AI Video</span></div>");
        builder.OpenElement(113, "div");
        builder.AddAttribute(114, "class", "ae-info-badge");
        builder.AddMarkupContent(115, CoinSvg + " ");
        builder.OpenElement(116, "span");
        builder.AddAttribute(117, "class", "ae-info-badge-val");
        // Shows the same RequiredCredits value as the duration hint, so a duration change is
        // reflected in both places on the next render.
        builder.AddContent(118, ViewModel.RequiredCredits);
        builder.CloseElement();
        builder.AddContent(119, " ");
        builder.AddContent(120, L10n["Credits"]);
        builder.CloseElement();
        builder.OpenElement(121, "div");
        builder.AddAttribute(122, "class", "ae-info-badge");
        // Renders as tilde, number, "s"; for example an estimate of 45 seconds appears as "~45s".
        builder.AddMarkupContent(123, ClockSvg + " ~");
        builder.AddContent(124, ViewModel.EstimatedGenerationTimeSeconds);
        builder.AddContent(125, "s");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(126, "button");
        builder.AddAttribute(127, "class", "modal-close");
        // CloseCreateModal is wrapped in an EventCallback created for this component, so after it
        // runs this component re-renders and the early return hides the modal if the ViewModel
        // cleared ShowCreateModal.
        builder.AddAttribute(128, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ViewModel.CloseCreateModal));
        builder.AddMarkupContent(129, CloseSvg);
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Renders the two preview boxes side by side: the test input video with its upload and
    /// save-as-default actions, and the test result with its test and use-as-cover actions.
    /// </summary>
    private void RenderPreviewRow(RenderTreeBuilder builder)
    {
        builder.OpenElement(300, "div");
        builder.AddAttribute(301, "class", "ae-preview-row");
        // The input video's orientation and aspect style are applied to the whole row container,
        // so both preview boxes share them.
        builder.AddAttribute(302, "data-orient", ViewModel.PreviewInputOrientation);
        builder.AddAttribute(303, "style", ViewModel.PreviewInputAspectStyle);

        // Test input video
        builder.OpenElement(304, "div");
        builder.AddAttribute(305, "class", "ae-preview-box");
        builder.OpenElement(306, "div");
        builder.AddAttribute(307, "class", "ae-preview-box-img");
        builder.AddAttribute(308, "style", "position:relative;");
        // The loading placeholder takes priority over any existing URL, covering both a local
        // import in progress and the ViewModel resolving a default test input.
        if (_inputVideoImporting || ViewModel.IsResolvingDefaultTestInput)
        {
            builder.OpenElement(309, "div");
            builder.AddAttribute(310, "class", "ae-placeholder");
            builder.AddMarkupContent(311, SpinnerSvg + " ");
            builder.AddContent(312, L10n["Loading"]);
            builder.CloseElement();
        }
        else if (!string.IsNullOrEmpty(ViewModel.NewVideoInputVideoUrl))
        {
            // The id vtaInputVideo is the selector OnAfterRenderAsync uses to bind the hover
            // sound, so changing it requires changing that call too.
            builder.OpenElement(313, "video");
            builder.AddAttribute(314, "id", "vtaInputVideo");
            builder.AddAttribute(315, "src", ViewModel.NewVideoInputVideoUrl);
            builder.AddAttribute(316, "loop");
            builder.AddAttribute(317, "muted");
            builder.AddAttribute(318, "playsinline");
            builder.AddAttribute(319, "preload", "metadata");
            // An image cover becomes the poster; with no cover, or with a video cover, the input's
            // own poster URL is used instead.
            builder.AddAttribute(320, "poster", ViewModel.HasCoverMedia && !ViewModel.NewVideoCoverIsVideo
                ? ViewModel.NewVideoCoverUrl
                : ViewModel.NewVideoInputPosterUrl);
            builder.AddAttribute(321, "style", "width:100%;height:100%;object-fit:contain;");
            builder.CloseElement();
            // The play icon is drawn next to the video with the id vtaInputPlayIcon, which is
            // passed to bindCoverHoverSound alongside the video selector.
            builder.AddMarkupContent(322, PlayIconMarkup("vtaInputPlayIcon"));
        }
        else
        {
            builder.OpenElement(323, "div");
            builder.AddAttribute(324, "class", "ae-placeholder");
            builder.AddMarkupContent(325, InputVideoSvg + " ");
            builder.AddContent(326, L10n["InputVideo"]);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(327, "div");
        builder.AddAttribute(328, "class", "ae-preview-box-footer");
        builder.AddAttribute(329, "style", "display:flex;gap:8px;");
        builder.OpenElement(330, "button");
        builder.AddAttribute(331, "class", "ae-upload-btn");
        builder.AddAttribute(332, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PickInputVideo));
        // Disabling the button during an import keeps a second pick from starting while the first
        // file is still being copied.
        builder.AddAttribute(333, "disabled", _inputVideoImporting);
        builder.AddAttribute(334, "style", "flex:1;min-width:0;");
        builder.AddContent(335, L10n.Text("UploadYourOwnVideo", "VideoToAiVideo"));
        builder.CloseElement();
        // Offered only when the ViewModel allows it and no local import is running, so a
        // half-imported input cannot be saved as the default.
        if (ViewModel.CanSaveTestInputAsDefault && !_inputVideoImporting)
        {
            builder.OpenElement(336, "button");
            builder.AddAttribute(337, "class", "ae-cover-btn");
            builder.AddAttribute(338, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSaveInputAsDefault));
            builder.AddAttribute(339, "disabled", _savingDefaultInput);
            builder.AddAttribute(340, "style", "flex:1;min-width:0;");
            builder.AddContent(341, L10n["SaveAsDefaultInput"]);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        // Test result
        builder.OpenElement(342, "div");
        builder.AddAttribute(343, "class", "ae-preview-box");
        builder.OpenElement(344, "div");
        // TestVideoState is compared as a plain string; only "done" adds the glow class, and the
        // branches below pick generating, done with a URL, error, or the placeholder for any other
        // value.
        builder.AddAttribute(345, "class", "ae-preview-box-img " + (ViewModel.TestVideoState == "done" ? "ae-result-glow" : ""));
        // While generating, the placeholder shows a spinner and ViewModel.TestVideoElapsedSeconds
        // with a " s" suffix; the count changes on screen only when this component re-renders.
        if (ViewModel.TestVideoState == "generating")
        {
            builder.OpenElement(346, "div");
            builder.AddAttribute(347, "class", "ae-placeholder");
            builder.AddMarkupContent(348, SpinnerSvg + " ");
            builder.AddContent(349, L10n["Generating"]);
            builder.OpenElement(350, "div");
            builder.AddAttribute(351, "style", "font-size:0.85em;color:var(--neutral-500);margin-top:4px;font-variant-numeric:tabular-nums;");
            builder.AddContent(352, ViewModel.TestVideoElapsedSeconds);
            builder.AddContent(353, " s");
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (ViewModel.TestVideoState == "done" && !string.IsNullOrEmpty(ViewModel.TestVideoResultUrl))
        {
            builder.OpenElement(354, "video");
            // The id vtaTestVideoResult is the selector OnTestVideo passes to
            // AiAssetsUtils.stopVideo before a new test run.
            builder.AddAttribute(355, "id", "vtaTestVideoResult");
            builder.AddAttribute(356, "src", ViewModel.TestVideoResultUrl);
            builder.AddAttribute(357, "poster", ViewModel.TestVideoResultPosterUrl);
            builder.AddAttribute(358, "data-ak-preview-video");
            builder.AddAttribute(359, "autoplay");
            builder.AddAttribute(360, "loop");
            builder.AddAttribute(361, "muted");
            builder.AddAttribute(362, "playsinline");
            builder.AddAttribute(363, "style", "width:100%;height:100%;object-fit:contain;");
            builder.CloseElement();
            builder.OpenElement(364, "button");
            builder.AddAttribute(365, "class", "ae-download-btn");
            // Both buttons share the ae-download-btn class; the inline right offset moves the
            // preview button so it sits beside the download button instead of on top of it.
            builder.AddAttribute(366, "style", "right:38px;");
            builder.AddAttribute(367, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenResultPreview));
            builder.AddAttribute(368, "title", L10n["Preview"]);
            builder.AddMarkupContent(369, EyeSvg);
            builder.CloseElement();
            builder.AddContent(370, " ");
            builder.OpenElement(371, "button");
            builder.AddAttribute(372, "class", "ae-download-btn");
            builder.AddAttribute(373, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnDownloadResult));
            builder.AddAttribute(374, "title", L10n["Download"]);
            builder.AddMarkupContent(375, DownloadSvg);
            builder.CloseElement();
        }
        else if (ViewModel.TestVideoState == "error")
        {
            builder.OpenElement(376, "div");
            builder.AddAttribute(377, "class", "ae-placeholder");
            builder.AddAttribute(378, "style", "color:var(--red-500)");
            builder.AddMarkupContent(379, ErrorSvg + " ");
            builder.AddContent(380, L10n["TestFailed"]);
            // The localized error text and the provider-detail line appear only when an error key
            // is set; the provider line also needs TestVideoErrorShowsProviderDetail.
            if (!string.IsNullOrEmpty(ViewModel.TestVideoErrorKey))
            {
                builder.OpenElement(381, "div");
                builder.AddAttribute(382, "style", "font-size:12px;line-height:1.4;margin-top:8px;padding:0 12px;text-align:center;");
                builder.AddContent(383, L10n[ViewModel.TestVideoErrorKey]);
                builder.CloseElement();
                if (ViewModel.TestVideoErrorShowsProviderDetail)
                {
                    builder.OpenElement(384, "div");
                    builder.AddAttribute(385, "style", "font-size:11px;line-height:1.35;opacity:.8;margin-top:4px;padding:0 12px;text-align:center;");
                    builder.AddContent(386, L10n["AiErrorProviderDetail"]);
                    builder.CloseElement();
                }
            }
            // The raw error message is shown as plain text without localization, in small faded
            // type, and word-break lets long unbroken messages wrap inside the box.
            if (!string.IsNullOrEmpty(ViewModel.TestVideoErrorMessage))
            {
                builder.OpenElement(387, "div");
                builder.AddAttribute(388, "style", "font-size:10px;line-height:1.35;opacity:.6;margin-top:6px;padding:0 12px;text-align:center;word-break:break-word;");
                builder.AddContent(389, ViewModel.TestVideoErrorMessage);
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(390, "div");
            builder.AddAttribute(391, "class", "ae-placeholder");
            builder.AddMarkupContent(392, OutputVideoSvg + " ");
            builder.AddContent(393, L10n["EffectOutput"]);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(394, "div");
        builder.AddAttribute(395, "class", "ae-preview-box-footer");
        builder.AddAttribute(396, "style", "display:flex;gap:8px;");
        // Busy follows the "generating" state, and the child content is a separate RenderFragment,
        // so its sequence numbers start again at 0 without clashing with the outer builder.
        builder.OpenComponent<BusyButton>(397);
        builder.AddComponentParameter(398, "Class", "ae-test-btn");
        builder.AddComponentParameter(399, "OnClick", EventCallback.Factory.Create(this, OnTestVideo));
        builder.AddComponentParameter(400, "Busy", ViewModel.TestVideoState == "generating");
        builder.AddComponentParameter(401, "Style", "flex:1;min-width:0;");
        builder.AddComponentParameter(402, "ChildContent", (RenderFragment)(content =>
        {
            content.AddContent(0, L10n["TestEffect"]);
            content.AddContent(1, " ");
            content.OpenElement(2, "span");
            content.AddAttribute(3, "style", "opacity:0.85;font-weight:600;");
            content.AddContent(4, "(");
            content.AddContent(5, ViewModel.RequiredTestCredits);
            content.AddContent(6, " ");
            content.AddContent(7, L10n["Credits"]);
            content.AddContent(8, ")");
            content.CloseElement();
        }));
        builder.CloseComponent();
        // Shown only when the ViewModel reports that a test result can become the cover; the click
        // calls ViewModel.UseTestResultAsCover through OnUseTestResultAsCover.
        if (ViewModel.CanUseTestResultAsCover)
        {
            builder.OpenElement(403, "button");
            builder.AddAttribute(404, "class", "ae-test-btn");
            builder.AddAttribute(405, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnUseTestResultAsCover));
            builder.AddAttribute(406, "style", "flex:1;min-width:0;background:var(--purple-50);color:var(--purple-700);border:1px solid var(--purple-300);");
            builder.AddContent(407, L10n["UseAsCover"]);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Renders the name, optional model, resolution and duration fields, the prompt with variable
    /// chips and test values, and the cover media picker; every field reads from and writes to
    /// ViewModel.
    /// </summary>
    private void RenderForm(RenderTreeBuilder builder)
    {
        builder.OpenElement(500, "div");
        builder.AddAttribute(501, "class", "modal-form");
        builder.AddAttribute(502, "style", "padding:0;");

        // Effect name
        builder.OpenElement(503, "div");
        // When there is no error the class is "form-group " with a trailing space, which has no
        // effect on styling.
        builder.AddAttribute(504, "class", "form-group " + (ViewModel.NewVideoNameError ? "input-error" : ""));
        builder.OpenElement(505, "label");
        builder.AddAttribute(506, "class", "form-label");
        builder.AddContent(507, L10n["EffectName"]);
        builder.AddContent(508, " ");
        builder.AddMarkupContent(509, "<span class=\"required\">*</span>");
        builder.CloseElement();
        builder.AddContent(510, " ");
        builder.OpenElement(511, "input");
        builder.AddAttribute(512, "type", "text");
        builder.AddAttribute(513, "class", "form-input");
        builder.AddAttribute(514, "placeholder", L10n["EffectNamePlaceholder"]);
        builder.AddAttribute(515, "value", BindConverter.FormatValue(ViewModel.NewVideoName));
        // The binder assigns NewVideoName on the change event, when the field is committed, not on
        // each keystroke; SetUpdatesAttributeName tells Blazor that this event updates the value
        // attribute.
        builder.AddAttribute(516, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => ViewModel.NewVideoName = value, ViewModel.NewVideoName));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        if (ViewModel.NewVideoNameError)
        {
            builder.OpenElement(517, "div");
            builder.AddAttribute(518, "class", "form-error-msg");
            builder.AddContent(519, L10n["RequiredFieldMessage"]);
            builder.CloseElement();
        }
        builder.CloseElement();

        // AI model
        if (ViewModel.AvailableModels.Count() > 1)
        {
            builder.OpenElement(520, "div");
            builder.AddAttribute(521, "class", "form-group");
            builder.OpenElement(522, "label");
            builder.AddAttribute(523, "class", "form-label");
            builder.AddContent(524, L10n["AIModel"]);
            builder.CloseElement();
            builder.AddContent(525, " ");
            builder.OpenElement(526, "select");
            builder.AddAttribute(527, "class", "form-input");
            builder.AddAttribute(528, "value", BindConverter.FormatValue(ViewModel.NewVideoModelType));
            builder.AddAttribute(529, "onchange", EventCallback.Factory.CreateBinder<VideoToAiVideoModelType>(this, value => ViewModel.NewVideoModelType = value, ViewModel.NewVideoModelType));
            builder.SetUpdatesAttributeName("value");
            // Each option's value is the enum member, which Blazor writes as its name so the
            // binder can parse it back; the label reads like "Display name — 40 Credits" when
            // GetModelCredits returns 40.
            foreach (var model in ViewModel.AvailableModels)
            {
                builder.OpenElement(530, "option");
                builder.AddAttribute(531, "value", model);
                builder.AddContent(532, VideoToAiVideoViewModel.GetModelDisplayName(model));
                builder.AddMarkupContent(533, " — ");
                builder.AddContent(534, ViewModel.GetModelCredits(model));
                builder.AddContent(535, " ");
                builder.AddContent(536, L10n["Credits"]);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        // Resolution
        if (ViewModel.HasQualityOptions)
        {
            builder.OpenElement(540, "div");
            builder.AddAttribute(541, "class", "form-group");
            builder.OpenElement(542, "label");
            builder.AddAttribute(543, "class", "form-label");
            builder.AddContent(544, L10n["Resolution"]);
            builder.CloseElement();
            builder.AddContent(545, " ");
            builder.OpenElement(546, "select");
            builder.AddAttribute(547, "class", "form-input");
            builder.AddAttribute(548, "value", BindConverter.FormatValue(ViewModel.NewVideoQuality));
            builder.AddAttribute(549, "onchange", EventCallback.Factory.CreateBinder<VideoToAiVideoQuality>(this, value => ViewModel.NewVideoQuality = value, ViewModel.NewVideoQuality));
            builder.SetUpdatesAttributeName("value");
            foreach (var quality in ViewModel.AvailableQualities)
            {
                builder.OpenElement(550, "option");
                builder.AddAttribute(551, "value", quality);
                builder.AddContent(552, VideoToAiVideoViewModel.GetQualityDisplayName(quality));
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        // Duration
        if (ViewModel.IsDurationSelectable)
        {
            builder.OpenElement(560, "div");
            builder.AddAttribute(561, "class", "form-group");
            builder.OpenElement(562, "label");
            builder.AddAttribute(563, "class", "form-label");
            builder.AddContent(564, L10n["VideoDuration"]);
            builder.AddContent(565, " ");
            builder.OpenElement(566, "span");
            builder.AddAttribute(567, "style", "font-weight:700;color:var(--purple-700);");
            builder.AddContent(568, "+");
            builder.AddContent(569, ViewModel.NewVideoDuration);
            builder.AddContent(570, " ");
            builder.AddContent(571, L10n["SecondsShort"]);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddContent(572, " ");
            builder.OpenComponent<FilledRangeSlider>(573);
            // Min, max and value are cast to double because the slider parameters take doubles,
            // with a step of 1 so the slider moves in whole seconds.
            builder.AddComponentParameter(574, "Min", (double)ViewModel.MinDurationSeconds);
            builder.AddComponentParameter(575, "Max", (double)ViewModel.MaxDurationSeconds);
            builder.AddComponentParameter(576, "Step", 1d);
            builder.AddComponentParameter(577, "Value", (double)ViewModel.NewVideoDuration);
            builder.AddComponentParameter(578, "ValueChanged", EventCallback.Factory.Create<double>(this, OnDurationChanged));
            builder.AddComponentParameter(579, "Label", "video_to_ai_video_duration");
            builder.CloseComponent();
            builder.OpenElement(580, "div");
            builder.AddAttribute(581, "style", "display:flex;justify-content:space-between;font-size:0.8em;color:var(--neutral-500);margin-top:4px;");
            builder.OpenElement(582, "span");
            builder.AddContent(583, ViewModel.MinDurationSeconds);
            builder.AddContent(584, L10n["SecondsShort"]);
            builder.CloseElement();
            builder.AddContent(585, " ");
            builder.OpenElement(586, "span");
            builder.AddContent(587, ViewModel.MaxDurationSeconds);
            builder.AddContent(588, L10n["SecondsShort"]);
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(589, "div");
            builder.AddAttribute(590, "class", "form-hint");
            // The localized template receives two arguments, the displayed input limit as {0} and
            // the total output limit as {1}; a template that refers to an index above {1} makes
            // string.Format throw during rendering.
            builder.AddContent(591, string.Format(L10n.Text("ExtendDurationHint", "VideoToAiVideo"),
                ViewModel.MaxInputVideoSecondsDisplay, ViewModel.MaxTotalOutputSeconds));
            builder.AddContent(592, " ");
            builder.OpenElement(593, "strong");
            builder.AddContent(594, ViewModel.RequiredCredits);
            builder.AddContent(595, " ");
            builder.AddContent(596, L10n["Credits"]);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        // Prompt
        builder.OpenElement(600, "div");
        builder.AddAttribute(601, "class", "form-group " + (ViewModel.NewVideoPromptError ? "input-error" : ""));
        builder.OpenElement(602, "label");
        builder.AddAttribute(603, "class", "form-label");
        builder.AddContent(604, L10n["Prompt"]);
        builder.AddContent(605, " ");
        builder.AddMarkupContent(606, "<span class=\"required\">*</span>");
        builder.CloseElement();
        builder.AddContent(607, " ");
        builder.OpenElement(608, "textarea");
        builder.AddAttribute(609, "id", "vtaVideoPromptInput");
        builder.AddAttribute(610, "class", "form-input ae-auto-grow");
        // Eight rows and a minimum height set the starting size; AiAssetsUtils.autoGrow, called
        // from OnPromptInput, resizes the textarea as text is typed.
        builder.AddAttribute(611, "rows", "8");
        builder.AddAttribute(612, "style", "min-height: 11.5rem;");
        builder.AddAttribute(613, "placeholder", L10n["PromptPlaceholder"]);
        builder.AddAttribute(614, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnPromptInput));
        builder.AddAttribute(615, "value", BindConverter.FormatValue(ViewModel.NewVideoPrompt));
        builder.AddAttribute(616, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => ViewModel.NewVideoPrompt = value, ViewModel.NewVideoPrompt));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        if (ViewModel.NewVideoPromptError)
        {
            builder.OpenElement(617, "div");
            builder.AddAttribute(618, "class", "form-error-msg");
            builder.AddContent(619, L10n["RequiredFieldMessage"]);
            builder.CloseElement();
        }
        builder.OpenElement(620, "div");
        builder.AddAttribute(621, "class", "prompt-variables");
        builder.OpenElement(622, "span");
        builder.AddAttribute(623, "class", "prompt-variables-label");
        builder.AddContent(624, L10n["AvailablePersonalizationVariables"]);
        builder.CloseElement();
        builder.OpenElement(625, "div");
        builder.AddAttribute(626, "class", "prompt-variables-chips");
        // The foreach variable is new on each pass, so each chip's lambda captures its own token
        // rather than the last one in the list.
        foreach (var variable in PromptVariables)
        {
            builder.OpenElement(627, "button");
            builder.AddAttribute(628, "type", "button");
            builder.AddAttribute(629, "class", "prompt-var-chip");
            // The assign lambda writes the text returned from JavaScript into NewVideoPrompt,
            // because inserting at the cursor changes the textarea outside Blazor's bound value.
            builder.AddAttribute(630, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                () => InsertVariableInto("vtaVideoPromptInput", variable, value => ViewModel.NewVideoPrompt = value)));
            builder.AddContent(631, variable);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        // The panel receives the ViewModel's current prompt needs and test values; its OnChanged
        // callback only re-renders this component.
        builder.OpenComponent<InteractivePromptTestValuesPanel>(632);
        builder.AddComponentParameter(633, "Needs", ViewModel.TestPromptNeeds);
        builder.AddComponentParameter(634, "Values", ViewModel.TestValues);
        builder.AddComponentParameter(635, "OnChanged", EventCallback.Factory.Create(this, StateHasChanged));
        builder.CloseComponent();
        builder.CloseElement();

        // Cover media
        builder.OpenElement(650, "div");
        builder.AddAttribute(651, "class", "form-group");
        builder.OpenElement(652, "label");
        builder.AddAttribute(653, "class", "form-label");
        builder.AddContent(654, L10n["CoverMedia"]);
        builder.CloseElement();
        builder.OpenElement(655, "div");
        builder.AddAttribute(656, "class", "newgallery-cover-upload");
        builder.OpenElement(657, "div");
        builder.AddAttribute(658, "class", "newgallery-cover-preview");
        builder.AddAttribute(659, "style", "cursor:default; position:relative;");
        // A preview is drawn only when a cover is set and its URL is non-empty; otherwise the
        // generic image icon fills the box.
        if (ViewModel.HasCoverMedia && !string.IsNullOrEmpty(ViewModel.NewVideoCoverUrl))
        {
            if (ViewModel.NewVideoCoverIsVideo)
            {
                builder.OpenElement(660, "video");
                // The id vtaCoverVideo and the icon id vtaCoverPlayIcon are the selectors
                // OnAfterRenderAsync uses for the cover hover sound.
                builder.AddAttribute(661, "id", "vtaCoverVideo");
                builder.AddAttribute(662, "src", ViewModel.NewVideoCoverUrl);
                builder.AddAttribute(663, "poster", ViewModel.NewVideoCoverPosterUrl);
                builder.AddAttribute(664, "preload", "metadata");
                builder.AddAttribute(665, "loop");
                builder.AddAttribute(666, "muted");
                builder.AddAttribute(667, "playsinline");
                builder.AddAttribute(668, "style", "width:100%;height:100%;object-fit:cover;border-radius:8px;");
                builder.CloseElement();
                builder.AddMarkupContent(669, PlayIconMarkup("vtaCoverPlayIcon"));
            }
            else
            {
                builder.OpenElement(670, "img");
                builder.AddAttribute(671, "src", ViewModel.NewVideoCoverUrl);
                builder.AddAttribute(672, "alt", "Cover");
                builder.AddAttribute(673, "style", "width:100%;height:100%;object-fit:cover;border-radius:8px;");
                builder.CloseElement();
            }
        }
        else
        {
            builder.AddMarkupContent(674, ImageSvg);
        }
        // The overlay is added after whatever preview was drawn, so it covers the old cover or the
        // icon while a new cover is importing.
        if (ViewModel.IsCoverMediaImporting)
        {
            builder.AddMarkupContent(675, CoverImportingOverlay);
        }
        builder.CloseElement();

        builder.OpenElement(676, "div");
        builder.AddAttribute(677, "class", "newgallery-cover-info");
        builder.OpenElement(678, "div");
        builder.AddAttribute(679, "class", "cover-label");
        // The importing text takes priority; otherwise the label shows whether a cover is set or
        // optional.
        if (ViewModel.IsCoverMediaImporting)
            builder.AddContent(680, L10n["LoadingContent"]);
        else
            builder.AddContent(681, ViewModel.HasCoverMedia ? L10n["CoverImageSet"] : L10n["OptionalCoverMedia"]);
        builder.CloseElement();
        builder.OpenElement(682, "div");
        builder.AddAttribute(683, "class", "cover-hint");
        builder.AddContent(684, L10n["RecommendedSize640"]);
        builder.CloseElement();
        builder.OpenElement(685, "div");
        builder.AddAttribute(686, "style", "display:flex;gap:8px;margin-top:6px;flex-wrap:wrap;");
        builder.OpenElement(687, "button");
        builder.AddAttribute(688, "class", "edit-cover-change");
        builder.AddAttribute(689, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PickCoverMedia));
        // The same element gets both the click handler and stopPropagation, so the picker opens
        // but the click does not bubble to the modal's own handlers.
        builder.AddEventStopPropagationAttribute(690, "onclick", true);
        // Disabled plus pointer-events:none while importing prevents a second cover pick from
        // starting before the first finishes.
        builder.AddAttribute(691, "disabled", ViewModel.IsCoverMediaImporting);
        builder.AddAttribute(692, "style", ViewModel.IsCoverMediaImporting ? "opacity:0.5;cursor:not-allowed;pointer-events:none;" : "");
        builder.AddContent(693, L10n["PickCoverMedia"]);
        builder.CloseElement();
        // Remove is offered only for an existing cover and never during an import, and it calls
        // ViewModel.RemoveCoverMedia directly.
        if (ViewModel.HasCoverMedia && !ViewModel.IsCoverMediaImporting)
        {
            builder.OpenElement(694, "button");
            builder.AddAttribute(695, "class", "edit-cover-change");
            builder.AddAttribute(696, "style", "color:var(--error-500);");
            builder.AddAttribute(697, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ViewModel.RemoveCoverMedia));
            builder.AddEventStopPropagationAttribute(698, "onclick", true);
            builder.AddContent(699, L10n["RemoveCover"]);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Renders Cancel, which closes through the ViewModel like the header's close button, and the
    /// Save BusyButton whose label follows the edit and clone flags.
    /// </summary>
    private void RenderFooter(RenderTreeBuilder builder)
    {
        builder.OpenElement(800, "div");
        builder.AddAttribute(801, "class", "modal-footer");
        builder.OpenElement(802, "button");
        builder.AddAttribute(803, "class", "btn-update-later");
        builder.AddAttribute(804, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ViewModel.CloseCreateModal));
        builder.AddContent(805, L10n["Cancel"]);
        builder.CloseElement();
        builder.AddContent(806, " ");
        // No Busy parameter is passed to this BusyButton, unlike the test button.
        builder.OpenComponent<BusyButton>(807);
        builder.AddComponentParameter(808, "Class", "btn-update-now");
        builder.AddComponentParameter(809, "OnClick", EventCallback.Factory.Create(this, OnSave));
        // As in the header, edit mode is checked before clone mode, so the label is Save Changes,
        // Save As New Effect or Save Effect in that order.
        builder.AddComponentParameter(810, "ChildContent", (RenderFragment)(content =>
            content.AddContent(0, ViewModel.IsEditMode ? L10n["SaveChanges"]
                : ViewModel.IsCloneMode ? L10n["SaveAsNewEffect"]
                : L10n["SaveEffect"])));
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// Math.Round uses banker's rounding by default, so 4.5 becomes 4 and 5.5 becomes 6 before the
    /// int cast; with a step of 1 the slider normally sends whole numbers anyway.
    /// </summary>
    private void OnDurationChanged(double seconds) =>
        ViewModel.NewVideoDuration = (int)Math.Round(seconds);

    /// <summary>
    /// Runs after every render while the modal is open, not only the first, so these JS calls
    /// repeat on every re-render; each one is wrapped so that any failure is ignored and the
    /// component keeps working.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!ViewModel.ShowCreateModal) return;

        // Fit both previews inside the modal-body so everything fits without internal scroll.
        try { await JS.InvokeVoidAsync("AiAssetsUtils.fitPreviewRow"); } catch { }

        // Wire hover sound for the Test Input video
        if (!string.IsNullOrEmpty(ViewModel.NewVideoInputVideoUrl))
        {
            try { await JS.InvokeVoidAsync("AiAssetsUtils.bindCoverHoverSound", "#vtaInputVideo", "#vtaInputPlayIcon"); } catch { }
        }

        // Wire hover sound for cover video preview (if any)
        if (ViewModel.HasCoverMedia && ViewModel.NewVideoCoverIsVideo)
        {
            try { await JS.InvokeVoidAsync("AiAssetsUtils.bindCoverHoverSound", "#vtaCoverVideo", "#vtaCoverPlayIcon"); } catch { }
        }
    }

    /// <summary>
    /// The Save button's callback is the only code that sets confirmed, so Cancel or any other way
    /// of closing the dialog leaves it false and the method returns with nothing saved.
    /// </summary>
    private async Task OnSaveInputAsDefault()
    {
        var confirmed = false;
        await UserDialogs.ShowDialogMessageAsync(
            UserDialogNotifierType.Warning,
            L10n["SaveAsDefaultInputVideoMessage"],
            L10n["SaveAsDefaultInputTitle"],
            L10n["Save"], () => { confirmed = true; return Task.CompletedTask; },
            L10n["Cancel"], null);
        if (!confirmed) return;

        // The flag is set and rendered before the save starts so the button shows as disabled; the
        // finally block clears it even if SaveTestInputAsDefaultAsync throws, and the exception
        // still propagates.
        _savingDefaultInput = true;
        await InvokeAsync(StateHasChanged);
        try
        {
            // The boolean result only picks which toast to show; both toasts stay for 5000 ms.
            var ok = await ViewModel.SaveTestInputAsDefaultAsync();
            if (ok)
            {
                ToastService.Show(L10n["DefaultInputSaved"], type: ToastType.Success, durationMs: 5000);
            }
            else
            {
                ToastService.Show(L10n["DefaultInputSaveFailed"], type: ToastType.Error, durationMs: 5000);
            }
        }
        finally
        {
            _savingDefaultInput = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    private async Task PickInputVideo()
    {
        // A cancelled or failed pick, or an empty result list, returns before any state changes;
        // when several files come back only the first is imported.
        var response = await FilePicker.PickAsync(FileType.Video);
        if (!response.Success || response.FileResults == null || response.FileResults.Count == 0) return;

        // The importing flag is rendered first so the loading placeholder and disabled button
        // appear while the file is being imported.
        _inputVideoImporting = true;
        await InvokeAsync(StateHasChanged);
        try
        {
            // Run the import on the thread pool.
            var newPath = await Task.Run(() => ViewModel.ImportTestInputVideoAsync(response.FileResults[0].FullPath));
            if (!string.IsNullOrEmpty(newPath)) ViewModel.NewVideoInputVideoUrl = newPath;
        }
        finally
        {
            _inputVideoImporting = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    private async Task PickCoverMedia()
    {
        // Images and videos are both accepted here, and the file extension then decides which
        // ViewModel import runs.
        var response = await FilePicker.PickAsync(new List<FileType> { FileType.Image, FileType.Video });
        if (!response.Success || response.FileResults == null || response.FileResults.Count == 0) return;

        String path = response.FileResults[0].FullPath;
        // The extension is lower-cased before matching, so "Clip.MOV" counts as video; "photo.png"
        // or a path with no extension gets a non-matching result and goes to the image import.
        bool isVideo =
            (System.IO.Path.GetExtension(path)?.ToLowerInvariant() is ".mp4" or ".mov" or ".webm" or ".mkv" or ".avi" or ".m4v");

        if (isVideo)
            await ViewModel.ImportCoverVideoAsync(path);
        else
            await ViewModel.ImportCoverImageAsync(path);

        // No local busy flag is used for the cover; the ViewModel's IsCoverMediaImporting drives
        // the overlay and disabled state, and this final render shows the imported cover.
        await InvokeAsync(StateHasChanged);
    }

    // Stop the current result video before a new test run starts.
    private async Task OnTestVideo()
    {
        // Any JS failure is ignored, so a missing result video does not block the test run.
        try { await JS.InvokeVoidAsync("AiAssetsUtils.stopVideo", "#vtaTestVideoResult"); } catch { }
        // RunTestVideo is given no arguments; the test reads its settings from the ViewModel,
        // which holds every form value.
        await ViewModel.RunTestVideo();
    }

    private async Task OnSave()
    {
        // A false result leaves the modal open and calls scrollToError by its bare name, not under
        // AiAssetsUtils; unlike the other JS calls here, this one is not wrapped in try/catch.
        var saved = await ViewModel.SaveNewVideo();
        if (!saved)
            await JS.InvokeVoidAsync("scrollToError");
    }

    private void OnUseTestResultAsCover()
    {
        // The cover change happens on the ViewModel, and the event callback's re-render then shows
        // the new cover in the form.
        ViewModel.UseTestResultAsCover();
    }

    /// <summary>
    /// Opens the test result in the MediaLightbox.
    /// </summary>
    private void OpenResultPreview()
    {
        // Setting the flag is enough: the click callback re-renders this component, which passes
        // Visible true to the MediaLightbox.
        ViewModel.ShowResultLightbox = true;
    }

    private void CloseResultPreview()
    {
        // Called through the lightbox's OnClose callback; clearing the flag hides the lightbox on
        // the next render.
        ViewModel.ShowResultLightbox = false;
    }

    private async Task OnDownloadResult()
    {
        // Used by both the inline download button and the lightbox's OnDownload, so both download
        // the same test result.
        await ViewModel.DownloadTestResultAsync();
    }

    private async Task OnPromptInput(ChangeEventArgs e)
    {
        // A null event value is treated as an empty prompt, which still gets its needs computed
        // and compared.
        var val = e.Value?.ToString() ?? "";
        var needs = InteractivePromptNeeds.GetNeeds(val);
        // The ViewModel is only updated mid-typing when the computed needs signature changes, for
        // example when a keystroke adds or removes a variable; other keystrokes reach
        // NewVideoPrompt only through the onchange binder.
        if (InteractivePromptTestValues.Signature(needs) != InteractivePromptTestValues.Signature(ViewModel.TestPromptNeeds))
        {
            ViewModel.NewVideoPrompt = val;
        }
        // Resizing runs on every input event, whether or not the ViewModel was updated.
        await JS.InvokeVoidAsync("AiAssetsUtils.autoGrow", "vtaVideoPromptInput");
    }

    // Variable chips — insert token at cursor position (not just append)
    // and push via the provided assign lambda so ViewModel two-way sync is intact.
    private async Task InsertVariableInto(string textareaId, string variable, Action<string> assign)
    {
        // The JS helper returns the textarea's new text; a null result leaves the prompt unchanged
        // and nothing is assigned.
        var result = await JS.InvokeAsync<string>("AiAssetsUtils.insertAtCursor", textareaId, variable);
        if (result != null) assign(result);
    }
}

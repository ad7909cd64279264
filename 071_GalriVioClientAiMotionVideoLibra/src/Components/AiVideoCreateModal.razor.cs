/*
 * Renders the create, edit and clone dialog for an AI motion video effect by building a Blazor
 * render tree by hand. It reads every visible value from the AiVideoViewModel parameter and writes
 * user edits back through binders and event callbacks. BuildRenderTree draws the modal only while
 * ViewModel.ShowCreateModal is true and hands each form section to a Render helper in a fixed
 * order; the AI effect browse modal is rendered in every case. Handlers open file pickers, check
 * extensions, pass paths to the view model's import methods, and then ask for a re-render through
 * InvokeAsync(StateHasChanged). Two local flags track work this component owns, while the other
 * busy states live on the view model. JavaScript helpers under AiAssetsUtils are called after
 * render and from handlers to fit the preview row, bind cover hover sound, stop the test video,
 * grow the prompt box and insert text at the caret.
 */
using System.IO;
using GalriVio.AiMotionVideoLibrary.Core.Models;
using GalriVio.AiMotionVideoLibrary.Core.Models.Dto;
using GalriVio.Client.AiEffectLibrary.UI.MAUI.Models;
using GalriVio.Client.AiEffectLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.AiEffectLibrary.UI.MAUI.Blazor.Components.InteractivePrompt;
using GalriVio.Client.AiEffectLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.AiMotionVideoLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.AuthLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.FileManagementLibrary.UI.MAUI.Services;
using GalriVio.Client.FoundationLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.FoundationLibrary.UI.MAUI.Models;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.MediaTransformersBaseLibrary.Core.Models;
using GalriVio.UserDataLibrary.Core.Enums;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MediaType = GalriVio.UserDataLibrary.Core.Models.Dto.MediaType;

namespace GalriVio.Client.AiMotionVideoLibrary.UI.MAUI.Blazor.Components;

/// <summary>
/// Produces all of its output in BuildRenderTree and keeps almost no state of its own. Apart from
/// the two import and save flags, every value it shows or changes lives on ViewModel or on the
/// injected services, so logic changes usually belong in the view model rather than here.
/// </summary>
public class AiVideoCreateModal : ComponentBase
{
    /// <summary>
    /// The null-forgiving initializer only silences nullable warnings. BuildRenderTree reads
    /// ShowCreateModal on its first line, so the parent must always pass this parameter or the
    /// first render throws.
    /// </summary>
    [Parameter] public AiVideoViewModel ViewModel { get; set; } = null!;

    [Inject] private ToastService ToastService { get; set; } = null!;
    [Inject] private BlazorUserDialogService UserDialogs { get; set; } = null!;
    [Inject] private BlazorMediaHelperService MediaHelper { get; set; } = null!;
    /// <summary>
    /// Shared browse-modal view model. It is passed to AiEffectsBrowseModal at the end of
    /// BuildRenderTree and is also used by both AI effect pickers, which register a callback
    /// through OpenBrowseModalForPick.
    /// </summary>
    [Inject] private AiEffectsViewModel _aiEffectsVm { get; set; } = null!;
    [Inject] private FilePickerService FilePicker { get; set; } = null!;
    [Inject] private IJSRuntime JS { get; set; } = null!;
    /// <summary>
    /// Shared keys are read through the indexer. Keys belonging to this feature go through
    /// Text(key, "AiMotionVideo"), so a new string must be added to the table that matches how it
    /// is looked up.
    /// </summary>
    [Inject] private SettingsL10n L10n { get; set; } = null!;

    /// <summary>
    /// Compared against Path.GetExtension after ToLowerInvariant, so entries must be lowercase and
    /// include the leading dot. PickReferenceVideo and PickMotionReferenceVideo use this array, but
    /// PickCoverMedia repeats the same six extensions inline, so adding a format means editing both
    /// places.
    /// </summary>
    private static readonly string[] ReferenceVideoExtensions = { ".mp4", ".mov", ".webm", ".mkv", ".avi", ".m4v" };
    /// <summary>
    /// Inserted into prompts exactly as written, braces included, by PromptVariableChips through
    /// InsertVariableInto. The same list serves the main prompt and the generative image prompt.
    /// </summary>
    private static readonly string[] PromptVariables = { "{Name}", "{Number}", "{Color}", "{Interest}", "{Scene}", "{Weather}", "{CustomPrompt}" };

    /// <summary>
    /// Added with AddMarkupContent, so it goes out as raw markup rather than escaped text. The
    /// rotation is a declarative SVG animation, so no script is needed to keep it spinning.
    /// </summary>
    private const string SpinnerSvg = "<svg class=\"ae-spinner-svg\" viewBox=\"0 0 24 24\" xmlns=\"http://www.w3.org/2000/svg\"><circle class=\"ae-spinner-track\" cx=\"12\" cy=\"12\" r=\"9\" fill=\"none\" stroke-width=\"3\"></circle><path class=\"ae-spinner-arc\" d=\"M12 3 A9 9 0 0 1 21 12\" fill=\"none\" stroke-width=\"3\" stroke-linecap=\"round\"><animateTransform attributeName=\"transform\" attributeType=\"XML\" type=\"rotate\" from=\"0 12 12\" to=\"360 12 12\" dur=\"0.7s\" repeatCount=\"indefinite\"></animateTransform></path></svg>";
    /// <summary>
    /// Built at compile time by const concatenation with SpinnerSvg. It is absolutely positioned
    /// with inset 0, so it covers only a parent that is itself positioned; both cover-style
    /// previews set position:relative for this reason.
    /// </summary>
    private const string SpinnerOverlay = "<div style=\"position:absolute;inset:0;background:rgba(255,255,255,0.7);display:flex;align-items:center;justify-content:center;border-radius:8px;\">" + SpinnerSvg + "</div>";
    private const string ErrorCircleSvg = "<svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.5\" stroke-linecap=\"round\" width=\"32\" height=\"32\"><circle cx=\"12\" cy=\"12\" r=\"10\"></circle><line x1=\"15\" y1=\"9\" x2=\"9\" y2=\"15\"></line><line x1=\"9\" y1=\"9\" x2=\"15\" y2=\"15\"></line></svg>";
    private const string VideoIconSvg = "<svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\"><polygon points=\"23 7 16 12 23 17 23 7\"></polygon><rect x=\"1\" y=\"5\" width=\"15\" height=\"14\" rx=\"2\"></rect></svg>";
    /// <summary>
    /// Always paired with a real disabled attribute. pointer-events:none also stops clicks on the
    /// wrapper styling, and the opacity shows the state for buttons whose class has no disabled
    /// style.
    /// </summary>
    private const string DisabledButtonStyle = "opacity:0.5;cursor:not-allowed;pointer-events:none;";
    private const string CoverMediaStyle = "width:100%;height:100%;object-fit:cover;border-radius:8px;";

    /// <summary>
    /// True only while PickInputPhoto is importing a picked file. During that time it shows the
    /// spinner in the input box, disables the upload button and hides the save-as-default button.
    /// </summary>
    private bool _inputPhotoImporting;
    /// <summary>
    /// Set by OnSaveInputAsDefault only after the user confirms, and cleared in its finally block,
    /// so the save-as-default button stays disabled for exactly the length of the save call.
    /// </summary>
    private bool _savingDefaultInput;

    /// <summary>
    /// Sequence numbers here and in the helpers are fixed constants that rise through the file, so
    /// each source position keeps its own number. Blazor's diff matches frames by these numbers, so
    /// reusing a number at a different position or making it depend on data would break matching
    /// between renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // When this is false, the only output is the browse modal below, and OnAfterRenderAsync
        // also returns early.
        if (ViewModel.ShowCreateModal)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "modal-overlay open");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "modal ae-create-modal");
            // Stops clicks inside the dialog from bubbling to the overlay div and anything above
            // it.
            builder.AddEventStopPropagationAttribute(4, "onclick", true);
            RenderHeader(builder);

            builder.OpenElement(41, "div");
            builder.AddAttribute(42, "class", "modal-body");
            RenderPreviewRow(builder);

            builder.OpenElement(158, "div");
            builder.AddAttribute(159, "class", "modal-form");
            builder.AddAttribute(160, "style", "padding:0;");
            RenderNameAndModel(builder);
            // The same flag also picks the duration-hint branch in RenderOutputOptions, so
            // reference-video mode changes two places in the form.
            if (ViewModel.RequiresReferenceVideo)
                RenderReferenceVideo(builder);
            if (ViewModel.HasMotionInputSections)
                RenderMotionInputs(builder);
            RenderOutputOptions(builder);
            RenderPrompt(builder);
            RenderGenerativeSource(builder);
            RenderCoverAndVisibility(builder);
            // Closes modal-form and then modal-body. Open and close calls must stay balanced in
            // the same order as in the helpers, or later elements end up nested in the wrong
            // parent.
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(754, "div");
            builder.AddAttribute(755, "class", "modal-footer");
            builder.OpenElement(756, "button");
            builder.AddAttribute(757, "class", "btn-update-later");
            // Binds the view model method directly. Because the callback is created with this as
            // receiver, the component re-renders after it runs, which removes the modal when
            // ShowCreateModal becomes false.
            builder.AddAttribute(758, "onclick", EventCallback.Factory.Create(this, ViewModel.CloseCreateModal));
            builder.AddContent(759, L10n["Cancel"]);
            builder.CloseElement();
            // Save goes through BusyButton with OnSave. The label checks IsEditMode before
            // IsCloneMode, so if both were true the edit wording would win.
            builder.OpenComponent<BusyButton>(761);
            builder.AddComponentParameter(762, "Class", "btn-update-now");
            builder.AddComponentParameter(763, "OnClick", EventCallback.Factory.Create(this, OnSave));
            builder.AddAttribute(764, "ChildContent", (RenderFragment)(child =>
            {
                child.AddContent(765, ViewModel.IsEditMode ? L10n["SaveChanges"] : ViewModel.IsCloneMode ? L10n["SaveAsNewEffect"] : L10n["SaveEffect"]);
            }));
            builder.CloseComponent();
            // Closes the footer, the modal and the overlay, in that order.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Sits inside the ShowCreateModal branch, so closing the dialog also removes the
            // lightbox. Its visibility is read from ShowResultLightbox, which OpenResultPreview
            // and CloseResultPreview toggle.
            builder.OpenComponent<MediaLightbox>(766);
            builder.AddComponentParameter(767, "Visible", ViewModel.ShowResultLightbox);
            builder.AddComponentParameter(768, "Src", ViewModel.TestVideoResultUrl);
            builder.AddComponentParameter(769, "IsVideo", true);
            builder.AddComponentParameter(770, "OnClose", EventCallback.Factory.Create(this, CloseResultPreview));
            builder.AddComponentParameter(771, "OnDownload", EventCallback.Factory.Create(this, OnDownloadResult));
            builder.CloseComponent();
        }

        // Rendered outside the ShowCreateModal check, so the browse modal stays in the tree
        // whether or not the form is open.
        builder.OpenComponent<AiEffectsBrowseModal>(772);
        builder.AddComponentParameter(773, "ViewModel", _aiEffectsVm);
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds the title and subtitle for the current mode, three info badges, and a close button.
    /// The badges show total credits, a "+" when extra credits are unknown, and the estimated time
    /// written as "~" then the number then "s", for example "~45s".
    /// </summary>
    private void RenderHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "modal-header");
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "modal-header-left");
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "modal-title");
        // Edit and clone modes use shared keys, while create mode uses feature-specific keys
        // through Text, so the three wordings come from two tables.
        builder.AddContent(11, ViewModel.IsEditMode ? L10n["EditAndCustomize"] : ViewModel.IsCloneMode ? L10n["CloneAndCustomize"] : L10n.Text("CreateAnAIVideo", "AiMotionVideo"));
        builder.CloseElement();
        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "modal-subtitle");
        builder.AddContent(15, ViewModel.IsEditMode ? L10n["EditAndCustomizeDesc"] : ViewModel.IsCloneMode ? L10n["CloneAndCustomizeDesc"] : L10n.Text("CreateAnAIVideoDesc", "AiMotionVideo"));
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "ae-info-badges");
        builder.AddMarkupContent(19, "<div class=\"ae-info-badge\"><svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"var(--purple-500)\" stroke-width=\"2\"><path d=\"M11.017 2.814a1 1 0 0 1 1.966 0l1.051 5.558a2 2 0 0 0 1.594 1.594l5.558 1.051a1 1 0 0 1 0 1.966l-5.558 1.051a2 2 0 0 0-1.594 1.594l-1.051 5.558a1 1 0 0 1-1.966 0l-1.051-5.558a2 2 0 0 0-1.594-1.594l-5.558-1.051a1 1 0 0 1 0-1.966l5.558-1.051a2 2 0 0 0 1.594-1.594z\"></path></svg> <span class=\"ae-info-badge-val\">AI Motion Video</span></div>");
        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "ae-info-badge");
        builder.AddMarkupContent(22, "<svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"var(--purple-500)\" stroke-width=\"2\"><circle cx=\"12\" cy=\"12\" r=\"10\"></circle><path d=\"M16 8h-6a2 2 0 1 0 0 4h4a2 2 0 0 1 0 4H8\"></path><path d=\"M12 18V6\"></path></svg> ");
        builder.OpenElement(23, "span");
        builder.AddAttribute(24, "class", "ae-info-badge-val");
        builder.AddContent(25, ViewModel.TotalCreditsDisplay);
        // For example, TotalCreditsDisplay "120" with unknown extra credits renders "120+" before
        // the localized credits word.
        builder.AddContent(26, ViewModel.HasUnknownExtraCredits ? "+" : "");
        builder.CloseElement();
        builder.AddContent(27, " ");
        builder.AddContent(28, L10n["Credits"]);
        builder.CloseElement();
        builder.OpenElement(30, "div");
        builder.AddAttribute(31, "class", "ae-info-badge");
        builder.AddMarkupContent(32, "<svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"var(--purple-500)\" stroke-width=\"2\"><circle cx=\"12\" cy=\"12\" r=\"10\"></circle><polyline points=\"12 6 12 12 16 14\"></polyline></svg> ~");
        builder.AddContent(33, ViewModel.EstimatedGenerationTimeSeconds);
        builder.AddMarkupContent(34, "s");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(36, "button");
        builder.AddAttribute(37, "class", "modal-close");
        builder.AddAttribute(38, "onclick", EventCallback.Factory.Create(this, ViewModel.CloseCreateModal));
        builder.AddMarkupContent(39, "<svg width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\"><line x1=\"18\" y1=\"6\" x2=\"6\" y2=\"18\"></line><line x1=\"6\" y1=\"6\" x2=\"18\" y2=\"18\"></line></svg>");
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Lays out two side-by-side boxes: the test input photo with upload and save-default buttons,
    /// and the test result with its state display and test button. The row's orientation attribute
    /// and aspect style come from the view model.
    /// </summary>
    private void RenderPreviewRow(RenderTreeBuilder builder)
    {
        builder.OpenElement(43, "div");
        builder.AddAttribute(44, "class", "ae-preview-row");
        builder.AddAttribute(45, "data-orient", ViewModel.PreviewInputOrientation);
        builder.AddAttribute(46, "style", ViewModel.PreviewInputAspectStyle);

        // Input photo
        builder.OpenElement(47, "div");
        // The box shows exactly one of three things. The spinner wins if either the local import
        // flag or the view model's default-input resolution is active; otherwise the photo is
        // shown if a URL exists; otherwise a red "no input" placeholder appears.
        builder.AddAttribute(48, "class", "ae-preview-box");
        builder.OpenElement(49, "div");
        builder.AddAttribute(50, "class", "ae-preview-box-img");
        if (_inputPhotoImporting || ViewModel.IsResolvingDefaultTestInput)
        {
            builder.OpenElement(51, "div");
            builder.AddAttribute(52, "class", "ae-placeholder");
            builder.AddMarkupContent(53, SpinnerSvg);
            builder.AddContent(54, L10n["Loading"]);
            builder.CloseElement();
        }
        else if (!string.IsNullOrEmpty(ViewModel.NewVideoInputPhotoUrl))
        {
            builder.OpenElement(55, "img");
            builder.AddAttribute(56, "src", ViewModel.NewVideoInputPhotoUrl);
            builder.AddAttribute(57, "alt", "Input Photo");
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(58, "div");
            builder.AddAttribute(59, "class", "ae-placeholder");
            builder.AddAttribute(60, "style", "color:var(--red-500)");
            builder.AddMarkupContent(61, ErrorCircleSvg);
            builder.AddContent(62, L10n["NoInput"]);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.OpenElement(64, "div");
        builder.AddAttribute(65, "class", "ae-preview-box-footer");
        builder.AddAttribute(66, "style", "display:flex;gap:8px;");
        builder.OpenElement(67, "button");
        builder.AddAttribute(68, "class", "ae-upload-btn");
        builder.AddAttribute(69, "onclick", EventCallback.Factory.Create(this, PickInputPhoto));
        // The upload button is disabled during a local import so that a second pick cannot start
        // while the first is still running.
        builder.AddAttribute(70, "disabled", _inputPhotoImporting);
        builder.AddAttribute(71, "style", "flex:1;min-width:0;");
        builder.AddContent(72, L10n["UploadYourOwnPhoto"]);
        builder.CloseElement();
        // Hidden rather than disabled while a photo is importing, and shown only when the view
        // model allows saving the current input as the default.
        if (ViewModel.CanSaveTestInputAsDefault && !_inputPhotoImporting)
        {
            builder.OpenElement(73, "button");
            builder.AddAttribute(74, "class", "ae-cover-btn");
            builder.AddAttribute(75, "onclick", EventCallback.Factory.Create(this, OnSaveInputAsDefault));
            builder.AddAttribute(76, "disabled", _savingDefaultInput);
            builder.AddAttribute(77, "style", "flex:1;min-width:0;");
            builder.AddContent(78, L10n["SaveAsDefaultInput"]);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        // Test result
        builder.OpenElement(80, "div");
        builder.AddAttribute(81, "class", "ae-preview-box");
        builder.OpenElement(82, "div");
        // TestVideoState is compared with the literal strings "generating", "done" and "error".
        // Any other value, including an idle state, falls through to the placeholder branch, so
        // new states need a branch here.
        builder.AddAttribute(83, "class", "ae-preview-box-img " + (ViewModel.TestVideoState == "done" ? "ae-result-glow" : ""));
        if (ViewModel.TestVideoState == "generating")
        {
            builder.OpenElement(84, "div");
            builder.AddAttribute(85, "class", "ae-placeholder");
            builder.AddMarkupContent(86, SpinnerSvg);
            builder.AddContent(87, L10n["Generating"]);
            builder.OpenElement(89, "div");
            builder.AddAttribute(90, "style", "font-size:0.85em;color:var(--neutral-500);margin-top:4px;font-variant-numeric:tabular-nums;");
            // The elapsed counter appears only as fresh as the last render, so it updates on
            // screen only when something triggers a re-render of this component.
            builder.AddContent(91, ViewModel.TestVideoElapsedSeconds);
            builder.AddContent(92, " s");
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (ViewModel.TestVideoState == "done" && !string.IsNullOrEmpty(ViewModel.TestVideoResultUrl))
        {
            builder.OpenElement(93, "video");
            // OnTestVideo uses this id to stop playback before a new test starts, so the id and
            // that selector must match.
            builder.AddAttribute(94, "id", "aiTestVideoResult");
            builder.AddAttribute(95, "src", ViewModel.TestVideoResultUrl);
            builder.AddAttribute(96, "data-ak-preview-video");
            builder.AddAttribute(97, "autoplay");
            builder.AddAttribute(98, "loop");
            // Browsers usually allow autoplay only for muted video, and playsinline keeps mobile
            // browsers from switching to fullscreen.
            builder.AddAttribute(99, "muted");
            builder.AddAttribute(100, "playsinline");
            builder.AddAttribute(101, "style", "width:100%;height:100%;object-fit:contain;");
            builder.CloseElement();
            builder.OpenElement(102, "button");
            builder.AddAttribute(103, "class", "ae-download-btn");
            // Both buttons use the ae-download-btn class. The inline right offset moves the
            // preview button left so it does not sit on top of the download button.
            builder.AddAttribute(104, "style", "right:38px;");
            builder.AddAttribute(105, "onclick", EventCallback.Factory.Create(this, OpenResultPreview));
            builder.AddAttribute(106, "title", L10n["Preview"]);
            builder.AddMarkupContent(107, "<svg width=\"14\" height=\"14\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><path d=\"M1 12s4-8 11-8 11 8 11 8-4 8-11 8-11-8-11-8z\"></path><circle cx=\"12\" cy=\"12\" r=\"3\"></circle></svg>");
            builder.CloseElement();
            builder.OpenElement(109, "button");
            builder.AddAttribute(110, "class", "ae-download-btn");
            builder.AddAttribute(111, "onclick", EventCallback.Factory.Create(this, OnDownloadResult));
            builder.AddAttribute(112, "title", L10n["Download"]);
            builder.AddMarkupContent(113, "<svg width=\"14\" height=\"14\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\"><path d=\"M21 15v4a2 2 0 01-2 2H5a2 2 0 01-2-2v-4\"></path><polyline points=\"7 10 12 15 17 10\"></polyline><line x1=\"12\" y1=\"15\" x2=\"12\" y2=\"3\"></line></svg>");
            builder.CloseElement();
        }
        else if (ViewModel.TestVideoState == "error")
        {
            // The error view stacks up to four lines: a generic failure label, a localized message
            // for TestVideoErrorKey, a provider-detail note if the view model asks for one, and
            // the raw error text.
            builder.OpenElement(114, "div");
            builder.AddAttribute(115, "class", "ae-placeholder");
            builder.AddAttribute(116, "style", "color:var(--red-500)");
            builder.AddMarkupContent(117, ErrorCircleSvg);
            builder.AddContent(118, L10n["TestFailed"]);
            if (!string.IsNullOrEmpty(ViewModel.TestVideoErrorKey))
            {
                builder.OpenElement(119, "div");
                builder.AddAttribute(120, "style", "font-size:12px;line-height:1.4;margin-top:8px;padding:0 12px;text-align:center;");
                // The key comes from the view model and is used directly as a localization key.
                builder.AddContent(121, L10n[ViewModel.TestVideoErrorKey]);
                builder.CloseElement();
                if (ViewModel.TestVideoErrorShowsProviderDetail)
                {
                    builder.OpenElement(122, "div");
                    builder.AddAttribute(123, "style", "font-size:11px;line-height:1.35;opacity:.8;margin-top:4px;padding:0 12px;text-align:center;");
                    builder.AddContent(124, L10n["AiErrorProviderDetail"]);
                    builder.CloseElement();
                }
            }
            // Checked separately from the key, so raw error text appears even when no localized
            // key is set.
            if (!string.IsNullOrEmpty(ViewModel.TestVideoErrorMessage))
            {
                builder.OpenElement(125, "div");
                builder.AddAttribute(126, "style", "font-size:10px;line-height:1.35;opacity:.6;margin-top:6px;padding:0 12px;text-align:center;word-break:break-word;");
                builder.AddContent(127, ViewModel.TestVideoErrorMessage);
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(128, "div");
            builder.AddAttribute(129, "class", "ae-placeholder");
            builder.AddMarkupContent(130, VideoIconSvg);
            builder.AddContent(131, L10n["EffectOutput"]);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.OpenElement(133, "div");
        builder.AddAttribute(134, "class", "ae-preview-box-footer");
        builder.AddAttribute(135, "style", "display:flex;gap:8px;");
        // Busy follows the "generating" state, so the button's busy look tracks the view model
        // rather than this handler's own await.
        builder.OpenComponent<BusyButton>(136);
        builder.AddComponentParameter(137, "Class", "ae-test-btn");
        builder.AddComponentParameter(138, "OnClick", EventCallback.Factory.Create(this, OnTestVideo));
        builder.AddComponentParameter(139, "Busy", ViewModel.TestVideoState == "generating");
        builder.AddComponentParameter(140, "Style", "flex:1;min-width:0;");
        // The label reads the test button text, then a parenthesised credit count. For example,
        // TotalTestCreditsDisplay "40" with unknown extra credits renders "(40+ " followed by the
        // localized credits word and ")".
        builder.AddAttribute(141, "ChildContent", (RenderFragment)(child =>
        {
            child.AddContent(142, L10n["TestEffect"]);
            child.AddContent(143, " ");
            child.OpenElement(144, "span");
            child.AddAttribute(145, "style", "opacity:0.85;font-weight:600;");
            child.AddContent(146, "(");
            child.AddContent(147, ViewModel.TotalTestCreditsDisplay);
            child.AddContent(148, ViewModel.HasUnknownExtraCredits ? "+" : "");
            child.AddContent(149, " ");
            child.AddContent(150, L10n["Credits"]);
            child.AddContent(151, ")");
            child.CloseElement();
        }));
        builder.CloseComponent();
        // Shown only when the view model allows promoting the current test result to the cover.
        if (ViewModel.CanUseTestResultAsCover)
        {
            builder.OpenElement(152, "button");
            builder.AddAttribute(153, "class", "ae-test-btn");
            builder.AddAttribute(154, "onclick", EventCallback.Factory.Create(this, OnUseTestResultAsCover));
            builder.AddAttribute(155, "style", "flex:1;min-width:0;background:var(--purple-50);color:var(--purple-700);border:1px solid var(--purple-300);");
            builder.AddContent(156, L10n["UseAsCover"]);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Renders the required effect name input and the AI model select, plus an optional
    /// extra-credits hint under the select.
    /// </summary>
    private void RenderNameAndModel(RenderTreeBuilder builder)
    {
        builder.OpenElement(161, "div");
        // Adds the input-error class when the view model marks the name as invalid. The message
        // under the input depends on the same flag.
        builder.AddAttribute(162, "class", "form-group " + (ViewModel.NewVideoNameError ? "input-error" : ""));
        builder.OpenElement(163, "label");
        builder.AddAttribute(164, "class", "form-label");
        builder.AddContent(165, L10n["EffectName"]);
        builder.AddContent(166, " ");
        builder.AddMarkupContent(167, "<span class=\"required\">*</span>");
        builder.CloseElement();
        builder.OpenElement(169, "input");
        builder.AddAttribute(170, "type", "text");
        builder.AddAttribute(171, "class", "form-input");
        builder.AddAttribute(172, "placeholder", L10n["EffectNamePlaceholder"]);
        // This value, onchange binder and SetUpdatesAttributeName set is the expanded form of
        // two-way binding. Because it listens to onchange, the name reaches the view model when
        // the field commits, not on every keystroke.
        builder.AddAttribute(173, "value", BindConverter.FormatValue(ViewModel.NewVideoName));
        builder.AddAttribute(174, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => ViewModel.NewVideoName = value, ViewModel.NewVideoName));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        if (ViewModel.NewVideoNameError)
        {
            builder.OpenElement(175, "div");
            builder.AddAttribute(176, "class", "form-error-msg");
            builder.AddContent(177, L10n["RequiredFieldMessage"]);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(179, "div");
        builder.AddAttribute(180, "class", "form-group");
        builder.OpenElement(181, "label");
        builder.AddAttribute(182, "class", "form-label");
        builder.AddContent(183, L10n["AIModel"]);
        builder.CloseElement();
        builder.OpenElement(185, "select");
        builder.AddAttribute(186, "class", "form-input");
        builder.AddAttribute(187, "value", BindConverter.FormatValue(ViewModel.NewVideoModelType));
        // The binder parses the chosen option back into AiMotionModelType. Each option's value is
        // the enum value itself, written as its text, so the two sides agree.
        builder.AddAttribute(188, "onchange", EventCallback.Factory.CreateBinder<AiMotionModelType>(this, value => ViewModel.NewVideoModelType = value, ViewModel.NewVideoModelType));
        builder.SetUpdatesAttributeName("value");
        foreach (var model in ViewModel.AvailableModels)
        {
            builder.OpenElement(189, "option");
            builder.AddAttribute(190, "value", model);
            builder.AddContent(191, ViewModel.GetModelDisplayName(model));
            builder.AddMarkupContent(192, " — ");
            builder.AddContent(193, ViewModel.GetModelCreditsDisplay(model));
            builder.AddContent(194, " ");
            builder.AddContent(195, L10n["Credits"]);
            builder.CloseElement();
        }
        builder.CloseElement();
        // The hint formats ExtraAiCredits into a feature-specific template. When extra credits are
        // also unknown, an extra span with the "unknown" wording is appended inside the same hint.
        if (ViewModel.HasExtraAiCredits)
        {
            builder.OpenElement(196, "div");
            builder.AddAttribute(197, "class", "form-hint");
            builder.AddContent(198, string.Format(L10n.Text("MotionExtraCreditsHint", "AiMotionVideo"), ViewModel.ExtraAiCredits));
            if (ViewModel.HasUnknownExtraCredits)
            {
                builder.OpenElement(199, "span");
                builder.AddContent(200, L10n.Text("MotionExtraCreditsUnknown", "AiMotionVideo"));
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Renders the required reference video picker: a preview or icon, a loading overlay during
    /// import, duration and billed-seconds text, pick and remove buttons, and a formatted error
    /// line.
    /// </summary>
    private void RenderReferenceVideo(RenderTreeBuilder builder)
    {
        builder.OpenElement(201, "div");
        builder.AddAttribute(202, "class", "form-group " + (ViewModel.HasReferenceVideoError ? "input-error" : ""));
        builder.OpenElement(203, "label");
        builder.AddAttribute(204, "class", "form-label");
        builder.AddContent(205, L10n.Text("ReferenceVideo", "AiMotionVideo"));
        builder.AddContent(206, " ");
        builder.AddMarkupContent(207, "<span class=\"required\">*</span>");
        builder.CloseElement();
        builder.OpenElement(209, "div");
        builder.AddAttribute(210, "class", "newgallery-cover-upload");
        builder.OpenElement(211, "div");
        builder.AddAttribute(212, "class", "newgallery-cover-preview");
        builder.AddAttribute(213, "style", "cursor:default; position:relative;");
        // A preview needs both the has-video flag and a non-empty URL. Otherwise the generic video
        // icon is shown.
        if (ViewModel.HasReferenceVideo && !string.IsNullOrEmpty(ViewModel.ReferenceVideoUrl))
        {
            builder.OpenElement(214, "video");
            builder.AddAttribute(215, "id", "aiReferenceVideoPreview");
            builder.AddAttribute(216, "src", ViewModel.ReferenceVideoUrl);
            builder.AddAttribute(217, "poster", ViewModel.ReferenceVideoPosterUrl);
            builder.AddAttribute(218, "preload", "metadata");
            builder.AddAttribute(219, "loop");
            builder.AddAttribute(220, "muted");
            builder.AddAttribute(221, "playsinline");
            builder.AddAttribute(222, "style", CoverMediaStyle);
            builder.CloseElement();
            builder.AddMarkupContent(224, "<div class=\"video-play-icon\" id=\"aiReferencePlayIcon\"><svg width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"white\" stroke=\"none\"><polygon points=\"6 4 20 12 6 20 6 4\"></polygon></svg></div>");
        }
        else
        {
            builder.AddMarkupContent(225, VideoIconSvg);
        }
        // The overlay is added on top of whatever is in the preview, so an existing video stays
        // visible but dimmed while a new one imports.
        if (ViewModel.IsReferenceVideoImporting)
        {
            builder.AddMarkupContent(226, SpinnerOverlay);
        }
        builder.CloseElement();
        builder.OpenElement(228, "div");
        builder.AddAttribute(229, "class", "newgallery-cover-info");
        builder.OpenElement(230, "div");
        builder.AddAttribute(231, "class", "cover-label");
        // The label prefers loading text, then the duration, then the plain section name.
        // Importing wins even when a previous video is still set.
        if (ViewModel.IsReferenceVideoImporting)
        {
            builder.AddContent(232, L10n["LoadingContent"]);
        }
        else if (ViewModel.HasReferenceVideo)
        {
            // "0.#" keeps at most one decimal and drops a trailing zero: 12.34 becomes "12.3" and
            // 8.0 becomes "8". The billed seconds come straight from the view model.
            builder.AddContent(233, ViewModel.ReferenceVideoSeconds.ToString("0.#") + " " + L10n["SecondsShort"]);
            builder.OpenElement(234, "span");
            builder.AddAttribute(235, "style", "opacity:0.75;");
            builder.AddContent(236, " · ");
            builder.AddContent(237, L10n["Billed"]);
            builder.AddContent(238, ": ");
            builder.AddContent(239, ViewModel.ReferenceVideoBilledSeconds);
            builder.AddContent(240, " ");
            builder.AddContent(241, L10n["SecondsShort"]);
            builder.CloseElement();
        }
        else
        {
            builder.AddContent(242, L10n.Text("ReferenceVideo", "AiMotionVideo"));
        }
        builder.CloseElement();
        builder.OpenElement(244, "div");
        builder.AddAttribute(245, "class", "cover-hint");
        builder.AddContent(246, L10n.Text("ReferenceVideoHint", "AiMotionVideo"));
        builder.CloseElement();
        builder.OpenElement(248, "div");
        builder.AddAttribute(249, "style", "display:flex;gap:8px;margin-top:6px;flex-wrap:wrap;");
        builder.OpenElement(250, "button");
        builder.AddAttribute(251, "class", "edit-cover-change");
        builder.AddAttribute(252, "onclick", EventCallback.Factory.Create(this, PickReferenceVideo));
        // Both the change and the remove buttons stop click propagation, like the other buttons
        // inside cover-style containers.
        builder.AddEventStopPropagationAttribute(253, "onclick", true);
        builder.AddAttribute(254, "disabled", ViewModel.IsReferenceVideoImporting);
        builder.AddAttribute(255, "style", ViewModel.IsReferenceVideoImporting ? DisabledButtonStyle : "");
        builder.AddContent(256, L10n["PickReferenceVideo"]);
        builder.CloseElement();
        // Remove is hidden during an import, so the video cannot be removed while a replacement is
        // still being processed.
        if (ViewModel.HasReferenceVideo && !ViewModel.IsReferenceVideoImporting)
        {
            builder.OpenElement(257, "button");
            builder.AddAttribute(258, "class", "edit-cover-change");
            builder.AddAttribute(259, "style", "color:var(--error-500);");
            builder.AddAttribute(260, "onclick", EventCallback.Factory.Create(this, ViewModel.RemoveReferenceVideo));
            builder.AddEventStopPropagationAttribute(261, "onclick", true);
            builder.AddContent(262, L10n["Remove"]);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        if (ViewModel.HasReferenceVideoError)
        {
            builder.OpenElement(263, "div");
            builder.AddAttribute(264, "class", "form-error-msg");
            builder.AddContent(265, ReferenceVideoErrorText());
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// The range error is the only key that gets arguments: the rejected length,
    /// EffectiveMinReferenceSeconds and MaxDurationSeconds. For example, 2.46 s rejected with a
    /// minimum of 3 and a maximum of 30 fills the placeholders with "2.5", 3 and 30. Any other key
    /// is looked up as is.
    /// </summary>
    private string ReferenceVideoErrorText() => ViewModel.ReferenceVideoErrorKey == "ReferenceVideoRangeError"
        ? string.Format(
            L10n["ReferenceVideoRangeError"],
            ViewModel.RejectedReferenceVideoSeconds.ToString("0.#"),
            ViewModel.EffectiveMinReferenceSeconds,
            ViewModel.MaxDurationSeconds)
        : L10n[ViewModel.ReferenceVideoErrorKey];

    /// <summary>
    /// Renders the motion input sections the model supports: middle frames, end frame, reference
    /// images and reference videos, each gated by its own Supports flag. A loading line and an
    /// error line are added at the end.
    /// </summary>
    private void RenderMotionInputs(RenderTreeBuilder builder)
    {
        builder.OpenElement(266, "div");
        builder.AddAttribute(267, "class", "form-group " + (ViewModel.HasMotionInputError ? "input-error" : ""));
        builder.OpenElement(268, "div");
        builder.AddAttribute(269, "style", "display:flex;justify-content:space-between;align-items:baseline;gap:8px;");
        builder.OpenElement(270, "label");
        builder.AddAttribute(271, "class", "form-label");
        builder.AddContent(272, L10n.Text("MotionInputsTitle", "AiMotionVideo"));
        builder.CloseElement();
        builder.OpenElement(274, "span");
        builder.AddAttribute(275, "style", "font-size:0.85em;font-weight:600;color:var(--purple-700);font-variant-numeric:tabular-nums;white-space:nowrap;");
        // The counter fills its template with the current operator image count and the maximum, in
        // that order.
        builder.AddContent(276, string.Format(L10n.Text("MotionImageSlotsRemaining", "AiMotionVideo"), ViewModel.OperatorImageCount, ViewModel.MaxOperatorImages));
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(278, "div");
        builder.AddAttribute(279, "class", "form-hint");
        // The limit hint is given MaxOperatorImages plus one, so a maximum of 3 passes 4 to the
        // template.
        builder.AddContent(280, string.Format(L10n.Text("MotionImageLimitHint", "AiMotionVideo"), ViewModel.MaxOperatorImages + 1));
        builder.CloseElement();

        // Middle frames need both SupportsKeyframes and SupportsMiddleFrames, while the end frame
        // section appears whenever keyframes are supported.
        if (ViewModel.SupportsKeyframes)
        {
            if (ViewModel.SupportsMiddleFrames)
            {
                builder.OpenElement(281, "div");
                builder.AddAttribute(282, "style", "margin-top:12px;");
                builder.OpenElement(283, "div");
                builder.AddAttribute(284, "class", "cover-label");
                builder.AddAttribute(285, "style", "font-weight:600;");
                builder.AddContent(286, L10n.Text("MotionMiddleFrames", "AiMotionVideo"));
                builder.CloseElement();
                builder.OpenElement(288, "div");
                builder.AddAttribute(289, "class", "form-hint");
                builder.AddAttribute(290, "style", "margin-top:2px;");
                builder.AddContent(291, L10n.Text("MotionMiddleFramesHint", "AiMotionVideo"));
                builder.CloseElement();
                for (var i = 0; i < ViewModel.MiddleImages.Count; i++)
                {
                    // Copies the loop counter first because a C# for-loop has one shared variable.
                    // Lambdas capturing i directly would all see the final value,
                    // MiddleImages.Count, when clicked.
                    var index = i;
                    // Move-up is passed only when index is above 0, and move-down only when it is
                    // not the last. With three frames, frame 0 gets down only, frame 1 gets both,
                    // and frame 2 gets up only. Captions are numbered from 1.
                    builder.AddContent(292, FrameRow(
                        MotionInputImageSlot.Middle,
                        index,
                        ViewModel.MiddleImages[index],
                        string.Format(L10n.Text("PromptTokenMiddleFrame", "AiMotionVideo"), index + 1),
                        () => ViewModel.RemoveMiddleImage(index),
                        index > 0 ? () => ViewModel.MoveMiddleImage(index, -1) : (Action?)null,
                        index < ViewModel.MiddleImages.Count - 1 ? () => ViewModel.MoveMiddleImage(index, 1) : (Action?)null));
                }
                builder.OpenElement(293, "div");
                builder.AddAttribute(294, "style", "display:flex;gap:16px;flex-wrap:wrap;");
                // Both add buttons for middle frames use CanAddMiddleFrame. AddButton also
                // disables them while any motion input is importing.
                builder.AddContent(295, AddButton(L10n.Text("MotionAddImage", "AiMotionVideo"),
                    () => PickMotionInputImages(MotionInputImageSlot.Middle), ViewModel.CanAddMiddleFrame));
                // AddGeneratedFrame is synchronous, so it is wrapped in a lambda that returns a
                // completed task to fit AddButton's Func<Task> parameter.
                builder.AddContent(297, AddButton(L10n.Text("MotionAddGeneratedFrame", "AiMotionVideo"), () =>
                {
                    ViewModel.AddGeneratedFrame(MotionInputImageSlot.Middle);
                    return Task.CompletedTask;
                }, ViewModel.CanAddMiddleFrame));
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(298, "div");
            builder.AddAttribute(299, "style", "margin-top:12px;");
            builder.OpenElement(300, "div");
            builder.AddAttribute(301, "class", "cover-label");
            builder.AddAttribute(302, "style", "font-weight:600;");
            builder.AddContent(303, L10n.Text("MotionEndFrame", "AiMotionVideo"));
            builder.CloseElement();
            builder.OpenElement(305, "div");
            builder.AddAttribute(306, "class", "form-hint");
            builder.AddAttribute(307, "style", "margin-top:2px;");
            builder.AddContent(308, L10n.Text("MotionEndFrameHint", "AiMotionVideo"));
            builder.CloseElement();
            // With an end image set, one row is shown with index 0 and no move callbacks. Without
            // one, the two add buttons are shown instead, gated by CanAddMotionInputImage rather
            // than the middle-frame flag.
            if (ViewModel.EndImage != null)
            {
                builder.AddContent(309, FrameRow(MotionInputImageSlot.End, 0, ViewModel.EndImage,
                    L10n.Text("MotionEndFrame", "AiMotionVideo"), ViewModel.RemoveEndImage, null, null));
            }
            else
            {
                builder.OpenElement(310, "div");
                builder.AddAttribute(311, "style", "display:flex;gap:16px;flex-wrap:wrap;");
                builder.AddContent(312, AddButton(L10n.Text("MotionSetEndFrame", "AiMotionVideo"),
                    () => PickMotionInputImages(MotionInputImageSlot.End), ViewModel.CanAddMotionInputImage));
                builder.AddContent(314, AddButton(L10n.Text("MotionAddGeneratedFrame", "AiMotionVideo"), () =>
                {
                    ViewModel.AddGeneratedFrame(MotionInputImageSlot.End);
                    return Task.CompletedTask;
                }, ViewModel.CanAddMotionInputImage));
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        if (ViewModel.SupportsReferenceImages)
        {
            builder.OpenElement(315, "div");
            builder.AddAttribute(316, "style", "margin-top:12px;");
            builder.OpenElement(317, "div");
            builder.AddAttribute(318, "class", "cover-label");
            builder.AddAttribute(319, "style", "font-weight:600;");
            builder.AddContent(320, L10n.Text("MotionReferenceImages", "AiMotionVideo"));
            builder.CloseElement();
            builder.OpenElement(322, "div");
            builder.AddAttribute(323, "class", "form-hint");
            builder.AddAttribute(324, "style", "margin-top:2px;");
            builder.AddContent(325, L10n.Text("MotionReferenceImagesHint", "AiMotionVideo"));
            builder.CloseElement();
            builder.OpenElement(327, "div");
            builder.AddAttribute(328, "style", "display:flex;flex-wrap:wrap;gap:10px;margin-top:8px;");
            // Reference images use the smaller tile layout with only a remove action. The same
            // captured-index copy keeps each remove lambda bound to its own position.
            for (var i = 0; i < ViewModel.ReferenceImages.Count; i++)
            {
                var index = i;
                builder.AddContent(329, MotionInputTile(
                    ViewModel.ReferenceImages[index],
                    string.Format(L10n.Text("PromptTokenReferenceImage", "AiMotionVideo"), index + 1),
                    () => ViewModel.RemoveReferenceImage(index),
                    null, null));
            }
            builder.CloseElement();
            builder.AddContent(331, AddButton(L10n.Text("MotionAddImage", "AiMotionVideo"),
                () => PickMotionInputImages(MotionInputImageSlot.Reference), ViewModel.CanAddReferenceImage));
            builder.CloseElement();
        }

        if (ViewModel.SupportsReferenceVideos)
        {
            builder.OpenElement(332, "div");
            builder.AddAttribute(333, "style", "margin-top:12px;");
            builder.OpenElement(334, "div");
            builder.AddAttribute(335, "class", "cover-label");
            builder.AddAttribute(336, "style", "font-weight:600;");
            builder.AddContent(337, L10n.Text("MotionReferenceVideos", "AiMotionVideo"));
            builder.CloseElement();
            builder.OpenElement(339, "div");
            builder.AddAttribute(340, "class", "form-hint");
            builder.AddAttribute(341, "style", "margin-top:2px;");
            // A minimum of zero or less selects the max-only template. Otherwise both limits are
            // formatted, minimum first.
            builder.AddContent(342, ViewModel.MinReferenceVideoSeconds <= 0
                ? string.Format(L10n.Text("MotionReferenceVideosHintMaxOnly", "AiMotionVideo"), ViewModel.MaxReferenceVideoSeconds)
                : string.Format(L10n.Text("MotionReferenceVideosHint", "AiMotionVideo"), ViewModel.MinReferenceVideoSeconds, ViewModel.MaxReferenceVideoSeconds));
            builder.CloseElement();
            builder.OpenElement(344, "div");
            builder.AddAttribute(345, "style", "display:flex;flex-wrap:wrap;gap:10px;margin-top:8px;");
            for (var i = 0; i < ViewModel.ReferenceVideos.Count; i++)
            {
                var index = i;
                var item = ViewModel.ReferenceVideos[index];
                var caption = string.Format(L10n.Text("PromptTokenReferenceVideo", "AiMotionVideo"), index + 1);
                // Adds the length only when it is known and positive. For example, a 4.5-second
                // second video gets its numbered caption, then " · 4.5 " and the short seconds
                // word.
                if (item.Seconds > 0)
                    caption = $"{caption} · {item.Seconds.ToString("0.#")} {L10n["SecondsShort"]}";
                builder.AddContent(346, MotionInputTile(item, caption, () => ViewModel.RemoveReferenceVideoAt(index), null, null));
            }
            builder.CloseElement();
            // The total and the credits summary appear only once at least one reference video
            // exists.
            if (ViewModel.ReferenceVideos.Count > 0)
            {
                builder.OpenElement(347, "div");
                builder.AddAttribute(348, "class", "form-hint");
                builder.AddAttribute(349, "style", "margin-top:6px;");
                builder.AddContent(350, string.Format(L10n.Text("MotionReferenceVideoTotal", "AiMotionVideo"), ViewModel.TotalReferenceVideoSeconds.ToString("0.#")));
                builder.AddMarkupContent(351, " &middot; ");
                builder.AddContent(352, RequiredCreditsSummary());
                builder.CloseElement();
            }
            // PickMotionReferenceVideo is passed as a method group, which already matches
            // Func<Task>.
            builder.AddContent(366, AddButton(L10n.Text("MotionAddVideo", "AiMotionVideo"), PickMotionReferenceVideo, ViewModel.CanAddReferenceVideo));
            builder.CloseElement();
        }

        // Shows a single loading line for the whole motion section while the view model reports an
        // import in progress.
        if (ViewModel.IsMotionInputImporting)
        {
            builder.OpenElement(367, "div");
            builder.AddAttribute(368, "class", "form-hint");
            builder.AddAttribute(369, "style", "margin-top:8px;");
            builder.AddContent(370, L10n["LoadingContent"]);
            builder.CloseElement();
        }
        // The message comes from MotionInputErrorText, which formats the three limit and range
        // keys and looks up any other key under the feature table.
        if (ViewModel.HasMotionInputError)
        {
            builder.OpenElement(371, "div");
            builder.AddAttribute(372, "class", "form-error-msg");
            builder.AddContent(373, MotionInputErrorText());
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Renders optional resolution, aspect ratio and audio controls, then at most one duration
    /// block. The duration block is a hint in reference-video mode, otherwise a fixed-value select,
    /// otherwise a slider, and nothing if none of these apply.
    /// </summary>
    private void RenderOutputOptions(RenderTreeBuilder builder)
    {
        if (ViewModel.HasQualityOptions)
        {
            builder.OpenElement(374, "div");
            builder.AddAttribute(375, "class", "form-group");
            builder.OpenElement(376, "label");
            builder.AddAttribute(377, "class", "form-label");
            builder.AddContent(378, L10n["Resolution"]);
            builder.CloseElement();
            builder.OpenElement(380, "select");
            builder.AddAttribute(381, "class", "form-input");
            builder.AddAttribute(382, "value", BindConverter.FormatValue(ViewModel.NewVideoQuality));
            builder.AddAttribute(383, "onchange", EventCallback.Factory.CreateBinder<AiMotionQuality>(this, value => ViewModel.NewVideoQuality = value, ViewModel.NewVideoQuality));
            builder.SetUpdatesAttributeName("value");
            foreach (var quality in ViewModel.AvailableQualities)
            {
                builder.OpenElement(384, "option");
                builder.AddAttribute(385, "value", quality);
                // Quality names come from a static helper on the view model type, so they do not
                // depend on this component's localization.
                builder.AddContent(386, AiVideoViewModel.GetQualityDisplayName(quality));
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        if (ViewModel.SupportsAspectRatio)
        {
            builder.OpenElement(387, "div");
            builder.AddAttribute(388, "class", "form-group");
            builder.OpenElement(389, "label");
            builder.AddAttribute(390, "class", "form-label");
            builder.AddContent(391, L10n.Text("MotionAspectRatio", "AiMotionVideo"));
            builder.CloseElement();
            builder.OpenElement(393, "select");
            builder.AddAttribute(394, "class", "form-input");
            builder.AddAttribute(395, "value", BindConverter.FormatValue(ViewModel.NewVideoAspectRatio));
            builder.AddAttribute(396, "onchange", EventCallback.Factory.CreateBinder<AiMotionAspectRatio>(this, value => ViewModel.NewVideoAspectRatio = value, ViewModel.NewVideoAspectRatio));
            builder.SetUpdatesAttributeName("value");
            // The ratio list is static on the view model type, while the labels come from
            // AspectRatioLabel in this file.
            foreach (var ratio in AiVideoViewModel.AspectRatioOptions)
            {
                builder.OpenElement(397, "option");
                builder.AddAttribute(398, "value", ratio);
                builder.AddContent(399, AspectRatioLabel(ratio));
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.OpenElement(401, "div");
            builder.AddAttribute(402, "class", "form-hint");
            builder.AddContent(403, L10n.Text("MotionAspectRatioHint", "AiMotionVideo"));
            builder.CloseElement();
            builder.CloseElement();
        }

        if (ViewModel.SupportsAudio)
        {
            builder.OpenElement(404, "div");
            builder.AddAttribute(405, "class", "form-group");
            builder.OpenElement(406, "label");
            builder.AddAttribute(407, "class", "form-label");
            builder.AddContent(408, L10n["GenerateAudio"]);
            builder.CloseElement();
            builder.OpenElement(410, "div");
            builder.AddAttribute(411, "class", "toggle-row");
            builder.OpenElement(412, "label");
            builder.AddAttribute(413, "class", "toggle-switch");
            builder.OpenElement(414, "input");
            builder.AddAttribute(415, "type", "checkbox");
            builder.AddAttribute(416, "checked", ViewModel.NewVideoGenerateAudio);
            // Casts the checkbox value to bool and treats a null value as false. The same pattern
            // is used for the public toggle.
            builder.AddAttribute(417, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => ViewModel.NewVideoGenerateAudio = (bool)(e.Value ?? false)));
            builder.CloseElement();
            builder.AddMarkupContent(418, "<span class=\"toggle-slider\"></span>");
            builder.CloseElement();
            builder.OpenElement(420, "span");
            builder.AddAttribute(421, "class", "toggle-text");
            builder.AddContent(422, ViewModel.NewVideoGenerateAudio ? L10n["Enabled"] : L10n["Disabled"]);
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(424, "div");
            builder.AddAttribute(425, "class", "form-hint");
            builder.AddContent(426, L10n["GenerateAudioCreditHint"]);
            builder.CloseElement();
            builder.CloseElement();
        }

        // Reference-video mode shows only the credit hint and summary and offers no duration
        // control.
        if (ViewModel.RequiresReferenceVideo)
        {
            builder.OpenElement(427, "div");
            builder.AddAttribute(428, "class", "form-group");
            builder.OpenElement(429, "div");
            builder.AddAttribute(430, "class", "form-hint");
            builder.AddContent(431, L10n.Text("VideoDurationCreditHint", "AiMotionVideo"));
            builder.AddMarkupContent(432, " ");
            builder.AddContent(433, RequiredCreditsSummary());
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (ViewModel.ShowDurationOptions)
        {
            builder.OpenElement(447, "div");
            builder.AddAttribute(448, "class", "form-group");
            builder.OpenElement(449, "label");
            builder.AddAttribute(450, "class", "form-label");
            builder.AddContent(451, L10n["VideoDuration"]);
            builder.CloseElement();
            builder.OpenElement(453, "select");
            builder.AddAttribute(454, "class", "form-input");
            builder.AddAttribute(455, "value", BindConverter.FormatValue(ViewModel.NewVideoDuration));
            // The int binder parses the chosen option back into NewVideoDuration. The option
            // values are the AllowedDurations entries, so the parsed value is always one of them.
            builder.AddAttribute(456, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => ViewModel.NewVideoDuration = value, ViewModel.NewVideoDuration));
            builder.SetUpdatesAttributeName("value");
            foreach (var seconds in ViewModel.AllowedDurations)
            {
                builder.OpenElement(457, "option");
                builder.AddAttribute(458, "value", seconds);
                builder.AddContent(459, seconds);
                builder.AddContent(460, " ");
                builder.AddContent(461, L10n["SecondsShort"]);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.OpenElement(463, "div");
            builder.AddAttribute(464, "class", "form-hint");
            builder.AddContent(465, L10n.Text("VideoDurationCreditHint", "AiMotionVideo"));
            builder.AddMarkupContent(466, " ");
            builder.AddContent(467, RequiredCreditsSummary());
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (ViewModel.ShowDurationSlider)
        {
            builder.OpenElement(481, "div");
            builder.AddAttribute(482, "class", "form-group");
            builder.OpenElement(483, "label");
            builder.AddAttribute(484, "class", "form-label");
            builder.AddContent(485, L10n["VideoDuration"]);
            builder.AddMarkupContent(486, " ");
            builder.OpenElement(487, "span");
            builder.AddAttribute(488, "style", "font-weight:700;color:var(--purple-700);");
            builder.AddContent(489, ViewModel.NewVideoDuration);
            builder.AddContent(490, " ");
            builder.AddContent(491, L10n["SecondsShort"]);
            builder.CloseElement();
            builder.CloseElement();
            // The slider works in doubles. The int bounds and value are widened here, and
            // OnDurationChanged rounds the reported value back to an int.
            builder.OpenComponent<FilledRangeSlider>(493);
            builder.AddComponentParameter(494, "Min", (double)ViewModel.MinDurationSeconds);
            builder.AddComponentParameter(495, "Max", (double)ViewModel.MaxDurationSeconds);
            builder.AddComponentParameter(496, "Step", 1d);
            builder.AddComponentParameter(497, "Value", (double)ViewModel.NewVideoDuration);
            builder.AddComponentParameter(498, "ValueChanged", EventCallback.Factory.Create<double>(this, OnDurationChanged));
            builder.AddComponentParameter(499, "Label", "ai_motion_duration");
            builder.CloseComponent();
            builder.OpenElement(501, "div");
            builder.AddAttribute(502, "style", "display:flex;justify-content:space-between;font-size:0.8em;color:var(--neutral-500);margin-top:4px;");
            builder.OpenElement(503, "span");
            builder.AddContent(504, ViewModel.MinDurationSeconds);
            builder.AddContent(505, L10n["SecondsShort"]);
            builder.CloseElement();
            builder.OpenElement(507, "span");
            builder.AddContent(508, ViewModel.MaxDurationSeconds);
            builder.AddContent(509, L10n["SecondsShort"]);
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(511, "div");
            builder.AddAttribute(512, "class", "form-hint");
            builder.AddContent(513, L10n.Text("VideoDurationCreditHint", "AiMotionVideo"));
            builder.AddMarkupContent(514, " ");
            builder.AddContent(515, RequiredCreditsSummary());
            builder.CloseElement();
            builder.CloseElement();
        }
    }

    /// <summary>
    /// Renders the required prompt textarea, the personalization chips, optional motion token
    /// chips, and the panel for entering test values for the prompt's needs.
    /// </summary>
    private void RenderPrompt(RenderTreeBuilder builder)
    {
        builder.OpenElement(529, "div");
        builder.AddAttribute(530, "class", "form-group " + (ViewModel.NewVideoPromptError ? "input-error" : ""));
        builder.OpenElement(531, "label");
        builder.AddAttribute(532, "class", "form-label");
        builder.AddContent(533, L10n["Prompt"]);
        builder.AddContent(534, " ");
        builder.AddMarkupContent(535, "<span class=\"required\">*</span>");
        builder.CloseElement();
        builder.OpenElement(537, "textarea");
        builder.AddAttribute(538, "id", "videoPromptInput");
        builder.AddAttribute(539, "class", "form-input ae-auto-grow");
        builder.AddAttribute(540, "rows", "8");
        builder.AddAttribute(541, "style", "min-height: 11.5rem;");
        builder.AddAttribute(542, "placeholder", L10n["PromptPlaceholder"]);
        // The textarea has both handlers. oninput runs OnPromptInput on every keystroke for
        // auto-grow and need detection, while the onchange binder commits the final text when the
        // field loses focus.
        builder.AddAttribute(543, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnPromptInput));
        builder.AddAttribute(544, "value", BindConverter.FormatValue(ViewModel.NewVideoPrompt));
        builder.AddAttribute(545, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => ViewModel.NewVideoPrompt = value, ViewModel.NewVideoPrompt));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        if (ViewModel.NewVideoPromptError)
        {
            builder.OpenElement(546, "div");
            builder.AddAttribute(547, "class", "form-error-msg");
            builder.AddContent(548, L10n["RequiredFieldMessage"]);
            builder.CloseElement();
        }
        // The chips target the element id given here, which must match the textarea's id attribute
        // or the JavaScript insert cannot find it.
        builder.AddContent(549, PromptVariableChips("videoPromptInput", x => ViewModel.NewVideoPrompt = x));

        if (ViewModel.HasMotionInputSections)
        {
            builder.OpenElement(562, "div");
            builder.AddAttribute(563, "class", "prompt-variables");
            builder.OpenElement(564, "span");
            builder.AddAttribute(565, "class", "prompt-variables-label");
            builder.AddContent(566, L10n.Text("MotionPromptTokensTitle", "AiMotionVideo"));
            builder.CloseElement();
            builder.OpenElement(568, "div");
            builder.AddAttribute(569, "class", "prompt-variables-chips");
            foreach (var token in ViewModel.MotionPromptTokens)
            {
                builder.OpenElement(570, "button");
                builder.AddAttribute(571, "type", "button");
                builder.AddAttribute(572, "class", "prompt-var-chip");
                // The foreach variable is scoped to each iteration in current C#, so capturing
                // token directly is enough, unlike the for loops above that need a copy.
                builder.AddAttribute(573, "onclick", EventCallback.Factory.Create(this, () => InsertVariableInto("videoPromptInput", token.Token, x => ViewModel.NewVideoPrompt = x)));
                builder.AddContent(574, token.Token);
                builder.AddContent(575, " · ");
                builder.AddContent(576, TokenLabel(token));
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.OpenElement(578, "div");
            builder.AddAttribute(579, "class", "form-hint");
            builder.AddContent(580, L10n.Text("MotionPromptTokensHint", "AiMotionVideo"));
            builder.CloseElement();
            builder.CloseElement();
        }

        // Both test value panels share ViewModel.TestValues but get different needs lists.
        // OnChanged only triggers a re-render of this component.
        builder.OpenComponent<InteractivePromptTestValuesPanel>(581);
        builder.AddComponentParameter(582, "Needs", ViewModel.MotionTestPromptNeeds);
        builder.AddComponentParameter(583, "Values", ViewModel.TestValues);
        builder.AddComponentParameter(584, "OnChanged", EventCallback.Factory.Create(this, StateHasChanged));
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// Renders the generative source select and then one of three bodies: an optional prompt with
    /// its own chips and test panel when the source is Prompt, a note when it is None, and
    /// otherwise the AI effect picker card.
    /// </summary>
    private void RenderGenerativeSource(RenderTreeBuilder builder)
    {
        builder.OpenElement(586, "div");
        builder.AddAttribute(587, "class", "form-group");
        builder.OpenElement(588, "label");
        builder.AddAttribute(589, "class", "form-label");
        builder.AddContent(590, L10n["GenerativeImageSourceLabel"]);
        builder.CloseElement();
        builder.OpenElement(592, "select");
        builder.AddAttribute(593, "class", "form-input");
        builder.AddAttribute(594, "value", BindConverter.FormatValue(ViewModel.NewVideoGenerativeSourceType));
        builder.AddAttribute(595, "onchange", EventCallback.Factory.CreateBinder<GenerativeImageSourceType>(this, value => ViewModel.NewVideoGenerativeSourceType = value, ViewModel.NewVideoGenerativeSourceType));
        builder.SetUpdatesAttributeName("value");
        foreach (var sourceType in ViewModel.AvailableGenerativeSourceTypes)
        {
            builder.OpenElement(596, "option");
            builder.AddAttribute(597, "value", sourceType);
            builder.AddContent(598, SourceTypeLabel(sourceType));
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        if (ViewModel.IsGenerativeSourcePrompt)
        {
            builder.OpenElement(599, "div");
            builder.AddAttribute(600, "class", "form-group");
            builder.OpenElement(601, "label");
            builder.AddAttribute(602, "class", "form-label");
            builder.AddContent(603, L10n["GenerativeImagePrompt"]);
            builder.AddContent(604, " ");
            builder.OpenElement(605, "span");
            builder.AddAttribute(606, "style", "color:var(--neutral-400);font-weight:400;");
            builder.AddContent(607, "(");
            builder.AddContent(608, L10n["Optional"]);
            builder.AddContent(609, ")");
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(611, "textarea");
            builder.AddAttribute(612, "id", "videoGenPromptInput");
            builder.AddAttribute(613, "class", "form-input");
            builder.AddAttribute(614, "rows", "3");
            builder.AddAttribute(615, "placeholder", L10n["GenerativeImagePromptPlaceholder"]);
            builder.AddAttribute(616, "value", BindConverter.FormatValue(ViewModel.NewVideoGenerativePrompt));
            builder.AddAttribute(617, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => ViewModel.NewVideoGenerativePrompt = value, ViewModel.NewVideoGenerativePrompt));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.OpenElement(619, "div");
            builder.AddAttribute(620, "class", "form-hint");
            builder.AddContent(621, L10n["GenerativeImagePromptDesc"]);
            builder.CloseElement();
            builder.AddContent(623, PromptVariableChips("videoGenPromptInput", x => ViewModel.NewVideoGenerativePrompt = x));
            builder.OpenComponent<InteractivePromptTestValuesPanel>(637);
            builder.AddComponentParameter(638, "Needs", ViewModel.GenerativeTestPromptNeeds);
            builder.AddComponentParameter(639, "Values", ViewModel.TestValues);
            builder.AddComponentParameter(640, "OnChanged", EventCallback.Factory.Create(this, StateHasChanged));
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (ViewModel.IsGenerativeSourceNone)
        {
            builder.OpenElement(641, "div");
            builder.AddAttribute(642, "class", "form-group");
            builder.OpenElement(643, "div");
            builder.AddAttribute(644, "class", "form-hint");
            builder.AddContent(645, L10n["GenerativeSourceNoneDesc"]);
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(646, "div");
            builder.AddAttribute(647, "class", "form-group");
            builder.OpenElement(648, "label");
            builder.AddAttribute(649, "class", "form-label");
            builder.AddContent(650, L10n.Text("GenerativeSourceAiEffect", "AiMotionVideo"));
            builder.CloseElement();
            // A cover image URL is requested only when the local id is positive. Otherwise a
            // gradient square stands in for the thumbnail.
            if (ViewModel.HasSelectedSourceAiEffect)
            {
                var coverSrc = ViewModel.SelectedSourceAiEffectCoverLocalId > 0
                    ? MediaHelper.GetMediaSrc(ViewModel.SelectedSourceAiEffectCoverLocalId, MediaType.Image)
                    : null;
                builder.OpenElement(651, "div");
                builder.AddAttribute(652, "style", "display:flex; align-items:center; gap:12px; padding:10px 12px; border:1px solid var(--neutral-200,#e6e7eb); border-radius:12px; cursor:pointer;");
                // The whole card opens the picker, so the "Change" text is only a label and not a
                // separate button.
                builder.AddAttribute(653, "onclick", EventCallback.Factory.Create(this, OpenAiEffectPicker));
                if (!string.IsNullOrEmpty(coverSrc))
                {
                    builder.OpenElement(654, "img");
                    builder.AddAttribute(655, "src", coverSrc);
                    builder.AddAttribute(656, "alt", ViewModel.SelectedSourceAiEffectName);
                    builder.AddAttribute(657, "style", "width:48px; height:48px; border-radius:8px; object-fit:cover; flex-shrink:0;");
                    builder.CloseElement();
                }
                else
                {
                    builder.AddMarkupContent(658, "<div style=\"width:48px; height:48px; border-radius:8px; background:linear-gradient(135deg,#E9D5FF,#7F56D9); flex-shrink:0;\"></div>");
                }
                builder.OpenElement(659, "div");
                builder.AddAttribute(660, "style", "flex:1; min-width:0; font-weight:600; color:var(--neutral-800,#1f2937); white-space:nowrap; overflow:hidden; text-overflow:ellipsis;");
                builder.AddContent(661, ViewModel.SelectedSourceAiEffectName);
                builder.CloseElement();
                builder.OpenElement(663, "span");
                builder.AddAttribute(664, "style", "font-size:13px; font-weight:600; color:#7c3aed; white-space:nowrap;");
                builder.AddContent(665, L10n["Change"]);
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(666, "button");
                builder.AddAttribute(667, "type", "button");
                builder.AddAttribute(668, "class", "form-input");
                builder.AddAttribute(669, "style", "text-align:center; cursor:pointer; font-weight:600; color:#7c3aed;");
                builder.AddAttribute(670, "onclick", EventCallback.Factory.Create(this, OpenAiEffectPicker));
                builder.AddContent(671, L10n["SelectAIEffect"]);
                builder.CloseElement();
            }
            builder.OpenElement(672, "div");
            builder.AddAttribute(673, "class", "form-hint");
            builder.AddContent(674, L10n.Text("GenerativeSourceAiEffectDesc", "AiMotionVideo"));
            builder.CloseElement();
            builder.CloseElement();
        }
    }

    /// <summary>
    /// Renders the optional cover media picker with an image or video preview, loading overlay and
    /// remove action, followed by the public toggle.
    /// </summary>
    private void RenderCoverAndVisibility(RenderTreeBuilder builder)
    {
        builder.OpenElement(675, "div");
        builder.AddAttribute(676, "class", "form-group");
        builder.OpenElement(677, "label");
        builder.AddAttribute(678, "class", "form-label");
        builder.AddContent(679, L10n["CoverMedia"]);
        builder.CloseElement();
        builder.OpenElement(681, "div");
        builder.AddAttribute(682, "class", "newgallery-cover-upload");
        builder.OpenElement(683, "div");
        builder.AddAttribute(684, "class", "newgallery-cover-preview");
        builder.AddAttribute(685, "style", "cursor:default; position:relative;");
        if (ViewModel.HasCoverMedia && !string.IsNullOrEmpty(ViewModel.NewVideoCoverUrl))
        {
            if (ViewModel.NewVideoCoverIsVideo)
            {
                builder.OpenElement(686, "video");
                // The ids here are the selectors that OnAfterRenderAsync passes to
                // bindCoverHoverSound, so renaming one requires changing both.
                builder.AddAttribute(687, "id", "aiCoverPreviewVideo");
                builder.AddAttribute(688, "src", ViewModel.NewVideoCoverUrl);
                builder.AddAttribute(689, "poster", ViewModel.NewVideoCoverPosterUrl);
                builder.AddAttribute(690, "preload", "metadata");
                builder.AddAttribute(691, "loop");
                builder.AddAttribute(692, "muted");
                builder.AddAttribute(693, "playsinline");
                builder.AddAttribute(694, "style", CoverMediaStyle);
                builder.CloseElement();
                builder.AddMarkupContent(695, "<div class=\"video-play-icon\" id=\"aiCoverPlayIcon\"><svg width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"white\" stroke=\"none\"><polygon points=\"6 4 20 12 6 20 6 4\"></polygon></svg></div>");
            }
            else
            {
                builder.OpenElement(696, "img");
                builder.AddAttribute(697, "src", ViewModel.NewVideoCoverUrl);
                builder.AddAttribute(698, "alt", "Cover");
                builder.AddAttribute(699, "style", CoverMediaStyle);
                builder.CloseElement();
            }
        }
        else
        {
            builder.AddMarkupContent(700, "<svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\"><rect x=\"3\" y=\"3\" width=\"18\" height=\"18\" rx=\"2\" ry=\"2\"></rect><circle cx=\"8.5\" cy=\"8.5\" r=\"1.5\"></circle><polyline points=\"21 15 16 10 5 21\"></polyline></svg>");
        }
        if (ViewModel.IsCoverMediaImporting)
        {
            builder.AddMarkupContent(701, SpinnerOverlay);
        }
        builder.CloseElement();
        builder.OpenElement(703, "div");
        builder.AddAttribute(704, "class", "newgallery-cover-info");
        builder.OpenElement(705, "div");
        builder.AddAttribute(706, "class", "cover-label");
        // Loading text wins over the set and unset labels while an import is running.
        if (ViewModel.IsCoverMediaImporting)
            builder.AddContent(707, L10n["LoadingContent"]);
        else
            builder.AddContent(708, ViewModel.HasCoverMedia ? L10n["CoverImageSet"] : L10n["OptionalCoverMedia"]);
        builder.CloseElement();
        builder.OpenElement(710, "div");
        builder.AddAttribute(711, "class", "cover-hint");
        builder.AddContent(712, L10n["RecommendedSize640"]);
        builder.CloseElement();
        builder.OpenElement(714, "div");
        builder.AddAttribute(715, "style", "display:flex;gap:8px;margin-top:6px;flex-wrap:wrap;");
        builder.OpenElement(716, "button");
        builder.AddAttribute(717, "class", "edit-cover-change");
        builder.AddAttribute(718, "onclick", EventCallback.Factory.Create(this, PickCoverMedia));
        builder.AddEventStopPropagationAttribute(719, "onclick", true);
        builder.AddAttribute(720, "disabled", ViewModel.IsCoverMediaImporting);
        builder.AddAttribute(721, "style", ViewModel.IsCoverMediaImporting ? DisabledButtonStyle : "");
        builder.AddContent(722, L10n["PickCoverMedia"]);
        builder.CloseElement();
        if (ViewModel.HasCoverMedia && !ViewModel.IsCoverMediaImporting)
        {
            builder.OpenElement(723, "button");
            builder.AddAttribute(724, "class", "edit-cover-change");
            builder.AddAttribute(725, "style", "color:var(--error-500);");
            builder.AddAttribute(726, "onclick", EventCallback.Factory.Create(this, ViewModel.RemoveCoverMedia));
            builder.AddEventStopPropagationAttribute(727, "onclick", true);
            builder.AddContent(728, L10n["RemoveCover"]);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(730, "div");
        builder.AddAttribute(731, "class", "form-group");
        builder.OpenElement(732, "label");
        builder.AddAttribute(733, "class", "form-label");
        builder.AddContent(734, L10n["MakeItPublic"]);
        builder.CloseElement();
        builder.OpenElement(736, "div");
        builder.AddAttribute(737, "class", "toggle-row");
        builder.OpenElement(738, "label");
        builder.AddAttribute(739, "class", "toggle-switch");
        builder.OpenElement(740, "input");
        builder.AddAttribute(741, "type", "checkbox");
        builder.AddAttribute(742, "checked", ViewModel.NewVideoIsPublic);
        builder.AddAttribute(743, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => ViewModel.NewVideoIsPublic = (bool)(e.Value ?? false)));
        builder.CloseElement();
        builder.AddMarkupContent(744, "<span class=\"toggle-slider\"></span>");
        builder.CloseElement();
        builder.OpenElement(746, "span");
        builder.AddAttribute(747, "class", "toggle-text");
        builder.AddContent(748, ViewModel.NewVideoIsPublic ? L10n["Enabled"] : L10n["Disabled"]);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(750, "div");
        builder.AddAttribute(751, "class", "form-hint");
        builder.AddContent(752, L10n["MakeItPublicDesc"]);
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Shared by the three duration branches and the reference-video total. Its sequence numbers
    /// sit in their own range because the fragment builds its frames separately from the code that
    /// embeds it.
    /// </summary>
    private RenderFragment RequiredCreditsSummary() => builder =>
    {
        builder.OpenElement(916, "strong");
        builder.AddContent(917, ViewModel.RequiredCreditsDisplay);
        builder.AddContent(918, " ");
        builder.AddContent(919, L10n["Credits"]);
        builder.CloseElement();
        builder.AddMarkupContent(920, " ");
        builder.OpenElement(921, "span");
        builder.AddAttribute(922, "style", "opacity:0.75;");
        builder.AddContent(923, "(");
        builder.AddContent(924, L10n["TestEffect"]);
        builder.AddContent(925, ": ");
        builder.AddContent(926, ViewModel.RequiredTestCreditsDisplay);
        builder.AddContent(927, " ");
        builder.AddContent(928, L10n["Credits"]);
        builder.AddContent(929, ")");
        builder.CloseElement();
    };

    /// <summary>
    /// Used for both the main prompt and the generative prompt. The textarea id tells JavaScript
    /// where to insert, and assign writes the returned text back to the matching view model
    /// property.
    /// </summary>
    private RenderFragment PromptVariableChips(string textareaId, Action<string> assign) => builder =>
    {
        builder.OpenElement(930, "div");
        builder.AddAttribute(931, "class", "prompt-variables");
        builder.OpenElement(932, "span");
        builder.AddAttribute(933, "class", "prompt-variables-label");
        builder.AddContent(934, L10n["AvailablePersonalizationVariables"]);
        builder.CloseElement();
        builder.OpenElement(935, "div");
        builder.AddAttribute(936, "class", "prompt-variables-chips");
        foreach (var variable in PromptVariables)
        {
            builder.OpenElement(937, "button");
            builder.AddAttribute(938, "type", "button");
            builder.AddAttribute(939, "class", "prompt-var-chip");
            builder.AddAttribute(940, "onclick", EventCallback.Factory.Create(this, () => InsertVariableInto(textareaId, variable, assign)));
            builder.AddContent(941, variable);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    };

    /// <summary>
    /// Math.Round defaults to rounding halves to even, so 6.5 becomes 6 and 7.5 becomes 8. Values
    /// that are not halves round to the nearest whole number.
    /// </summary>
    private void OnDurationChanged(double seconds)
    {
        ViewModel.NewVideoDuration = (int)Math.Round(seconds);
    }

    /// <summary>
    /// Any value other than Prompt or AiEffect, including values added to the enum later, gets the
    /// None label.
    /// </summary>
    private string SourceTypeLabel(GenerativeImageSourceType st) => st switch
    {
        GenerativeImageSourceType.Prompt => L10n["GenerativeSourcePrompt"],
        GenerativeImageSourceType.AiEffect => L10n.Text("GenerativeSourceAiEffect", "AiMotionVideo"),
        _ => L10n["GenerativeSourceNone"]
    };

    /// <summary>
    /// The callback may run after the browse modal closes and outside the render context, so the
    /// re-render goes through InvokeAsync. The returned task is discarded. A null AiEffect passes a
    /// null cloud id.
    /// </summary>
    private void OpenAiEffectPicker()
    {
        _aiEffectsVm.OpenBrowseModalForPick(picked =>
        {
            ViewModel.SetSourceAiEffect(
                picked.AiEffect?.CloudId,
                picked.Title,
                picked.MediaLocalId);
            _ = InvokeAsync(StateHasChanged);
        });
    }

    /// <summary>
    /// Runs after every render while the modal is open, not only the first. JavaScript failures are
    /// caught and ignored so that a missing helper cannot break rendering.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!ViewModel.ShowCreateModal)
            return;
        try { await JS.InvokeVoidAsync("AiAssetsUtils.fitPreviewRow"); } catch { }

        // Hover/tap-to-play sound for a video cover preview.
        if (ViewModel.HasCoverMedia && ViewModel.NewVideoCoverIsVideo)
        {
            try { await JS.InvokeVoidAsync("AiAssetsUtils.bindCoverHoverSound", "#aiCoverPreviewVideo", "#aiCoverPlayIcon"); } catch { }
        }
    }

    /// <summary>
    /// Asks for confirmation first. The save runs only if the primary button callback has set
    /// confirmed by the time the dialog call returns. The result is shown as a success or error
    /// toast for 5000 ms.
    /// </summary>
    private async Task OnSaveInputAsDefault()
    {
        bool confirmed = false;
        await UserDialogs.ShowDialogMessageAsync(
            UserDialogNotifierType.Info,
            L10n["SaveAsDefaultInputPhotoMessage"],
            L10n["SaveAsDefaultInputTitle"],
            primaryButtonText: L10n["Save"],
            onPrimary: () => { confirmed = true; return Task.CompletedTask; },
            secondaryButtonText: L10n["Cancel"]);
        if (!confirmed) return;

        // Sets the flag and re-renders before the long call so the button is shown disabled during
        // the save.
        _savingDefaultInput = true;
        await InvokeAsync(StateHasChanged);
        try
        {
            if (await ViewModel.SaveTestInputAsDefaultAsync())
                ToastService.Show(L10n["DefaultInputSaved"], null, ToastType.Success, 5000);
            else
                ToastService.Show(L10n["DefaultInputSaveFailed"], null, ToastType.Error, 5000);
        }
        finally
        {
            // Reset in finally, so an exception from the save still re-enables the button.
            _savingDefaultInput = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// A cancelled or empty pick only logs through the view model and changes nothing. Otherwise
    /// the first file is imported off the UI thread with Task.Run, and the photo URL is replaced
    /// only when the import returns a non-empty URL.
    /// </summary>
    private async Task PickInputPhoto()
    {
        var filePickerResponse = await FilePicker.PickAsync(FileType.Image);
        if (!filePickerResponse.Success || filePickerResponse.FileResults == null || filePickerResponse.FileResults.Count == 0)
        {
            ViewModel.LogTestInputPickerCancelled();
            return;
        }

        _inputPhotoImporting = true;
        await InvokeAsync(StateHasChanged);
        try
        {
            var path = filePickerResponse.FileResults[0].FullPath;
            // Task.Run moves the import onto the thread pool. That is why the flag reset and
            // re-render afterwards go through InvokeAsync.
            var webUrl = await Task.Run(() => ViewModel.ImportTestInputImageAsync(path));
            if (!string.IsNullOrEmpty(webUrl)) ViewModel.NewVideoInputPhotoUrl = webUrl;
        }
        finally
        {
            _inputPhotoImporting = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Only the first picked file is used. Exceptions from the picker or the import are swallowed,
    /// so a failure simply leaves the form as it was.
    /// </summary>
    private async Task PickReferenceVideo()
    {
        try
        {
            var fr = await FilePicker.PickAsync(FileType.Video);
            if (fr == null || !fr.Success || fr.FileResults == null || fr.FileResults.Count == 0)
            {
                return;
            }

            var filePath = fr.FileResults[0].FullPath;
            // GetExtension returns an empty string for a file with no extension, which is not in
            // the list and so is rejected. ".MOV" is lowercased to ".mov" and accepted.
            var ext = Path.GetExtension(filePath)?.ToLowerInvariant();
            if (ext == null || Array.IndexOf(ReferenceVideoExtensions, ext) < 0)
            {
                ViewModel.RejectReferenceVideoFormat();
                await InvokeAsync(StateHasChanged);
                return;
            }

            await ViewModel.ImportReferenceVideoAsync(filePath);
            await InvokeAsync(StateHasChanged);
        }
        catch (Exception) { }
    }

    /// <summary>Multi-select for every slot except the end frame, which takes a single image.</summary>
    private async Task PickMotionInputImages(MotionInputImageSlot slot)
    {
        // Exceptions are caught around the whole loop, and a re-render still follows afterwards,
        // so partial imports before a failure stay visible.
        try
        {
            var fr = await FilePicker.PickAsync(FileType.Image, multipleAllowed: slot != MotionInputImageSlot.End);
            if (fr == null || !fr.Success || fr.FileResults == null || fr.FileResults.Count == 0)
                return;
            // Files are imported one at a time. The loop stops at the first file after which the
            // view model reports a motion input error, so later files are skipped. After each
            // successful file the view re-renders, so tiles appear as they are added.
            foreach (var file in fr.FileResults)
            {
                await ViewModel.ImportMotionInputImageAsync(slot, file.FullPath);
                if (ViewModel.HasMotionInputError)
                    break;
                await InvokeAsync(StateHasChanged);
            }
        }
        catch (Exception) { }
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Same extension check as PickReferenceVideo, but it reports rejections and imports through
    /// the motion-section methods. It re-renders once at the end whether the file was accepted,
    /// rejected or an exception was swallowed.
    /// </summary>
    private async Task PickMotionReferenceVideo()
    {
        try
        {
            var fr = await FilePicker.PickAsync(FileType.Video);
            if (fr == null || !fr.Success || fr.FileResults == null || fr.FileResults.Count == 0)
                return;
            var filePath = fr.FileResults[0].FullPath;
            var ext = Path.GetExtension(filePath)?.ToLowerInvariant();
            if (ext == null || Array.IndexOf(ReferenceVideoExtensions, ext) < 0)
                ViewModel.RejectMotionReferenceVideoFormat();
            else
                await ViewModel.ImportMotionReferenceVideoAsync(filePath);
        }
        catch (Exception) { }
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Only the two fixed ratios get literal labels. Every other value shows the localized
    /// automatic label.
    /// </summary>
    private string AspectRatioLabel(AiMotionAspectRatio ar) => ar switch
    {
        AiMotionAspectRatio.Landscape16x9 => "16:9",
        AiMotionAspectRatio.Portrait9x16 => "9:16",
        _ => L10n.Text("MotionAspectRatioAuto", "AiMotionVideo"),
    };

    /// <summary>
    /// Unlike ReferenceVideoErrorText, the range case uses MinReferenceVideoSeconds. A null
    /// MaxReferenceVideos is shown as 0, and any other key is looked up under the feature table.
    /// </summary>
    private string MotionInputErrorText() => ViewModel.MotionInputErrorKey switch
    {
        "MotionReferenceVideoRangeError" => string.Format(
            L10n.Text("ReferenceVideoRangeError", "AiMotionVideo"),
            ViewModel.RejectedMotionVideoSeconds.ToString("0.#"),
            ViewModel.MinReferenceVideoSeconds,
            ViewModel.MaxReferenceVideoSeconds),
        "MotionInputImageLimitError" => string.Format(
            L10n.Text("MotionInputImageLimitError", "AiMotionVideo"),
            ViewModel.MaxOperatorImages),
        "MotionReferenceVideoLimitError" => string.Format(
            L10n.Text("MotionReferenceVideoLimitError", "AiMotionVideo"),
            ViewModel.MaxReferenceVideos ?? 0),
        _ => L10n.Text(ViewModel.MotionInputErrorKey, "AiMotionVideo"),
    };

    /// <summary>
    /// Anything other than Prompt or AiEffect is labelled as an image source.
    /// </summary>
    private string FrameSourceLabel(AiMotionFrameSourceType t) => t switch
    {
        AiMotionFrameSourceType.Prompt => L10n["GenerativeSourcePrompt"],
        AiMotionFrameSourceType.AiEffect => L10n.Text("GenerativeSourceAiEffect", "AiMotionVideo"),
        _ => L10n.Text("MotionFrameSourceImage", "AiMotionVideo"),
    };

    /// <summary>
    /// slot and index are captured when the picker opens, so the choice is applied to that frame
    /// position. A missing AiEffect passes an empty string here, where the source-level picker
    /// passes null.
    /// </summary>
    private void OpenFrameAiEffectPicker(MotionInputImageSlot slot, int index)
    {
        _aiEffectsVm.OpenBrowseModalForPick(picked =>
        {
            ViewModel.SetFrameAiEffect(slot, index, picked.AiEffect?.CloudId ?? string.Empty,
                picked.Title, picked.MediaLocalId);
            _ = InvokeAsync(StateHasChanged);
        });
    }

    /// <summary>Picks the image for a single frame row whose source is Image.</summary>
    private async Task PickFrameImage(MotionInputImageSlot slot, int index)
    {
        // Marks the frame as the target before the picker opens so the import below lands in that
        // frame. The finally block clears the mark whether the pick succeeded, was cancelled or
        // threw.
        ViewModel.BeginFrameImagePick(slot, index);
        try
        {
            var fr = await FilePicker.PickAsync(FileType.Image);
            if (fr != null && fr.Success && fr.FileResults != null && fr.FileResults.Count > 0)
                await ViewModel.ImportMotionInputImageAsync(slot, fr.FileResults[0].FullPath);
        }
        catch (Exception) { }
        finally { ViewModel.CancelFrameImagePick(); }
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// The thumbnail URL is resolved once when the fragment is created during the parent render.
    /// Callers decide which move actions exist by passing null callbacks, and a null callback hides
    /// that button.
    /// </summary>
    private RenderFragment FrameRow(MotionInputImageSlot slot, int index, MotionInputMediaItem item,
        string caption, Action onRemove, Action? onMoveUp, Action? onMoveDown)
    {
        var thumb = ViewModel.GetFrameThumbnailUrl(item);
        return builder =>
        {
            builder.OpenElement(774, "div");
            builder.AddAttribute(775, "style", "display:flex;gap:12px;align-items:flex-start;padding:10px;margin-top:8px;border:1px solid var(--neutral-200,#e6e7eb);border-radius:12px;");
            // Thumbnail: the frame's image when one resolves, otherwise a type icon for Prompt/AiEffect/Image frames.
            builder.OpenElement(776, "div");
            builder.AddAttribute(777, "style", "width:72px;height:72px;flex-shrink:0;border-radius:8px;overflow:hidden;background:var(--neutral-50,#f9fafb);display:flex;align-items:center;justify-content:center;color:var(--neutral-400);");
            if (!string.IsNullOrEmpty(thumb))
            {
                builder.OpenElement(778, "img");
                builder.AddAttribute(779, "src", thumb);
                builder.AddAttribute(780, "alt", caption);
                builder.AddAttribute(781, "style", "width:100%;height:100%;object-fit:cover;pointer-events:none;");
                builder.CloseElement();
            }
            else if (item.FrameSourceType == AiMotionFrameSourceType.Prompt)
            {
                builder.AddMarkupContent(782, """<svg width="26" height="26" viewBox="0 0 24 24" fill="none" stroke="currentColor" stroke-width="2" stroke-linecap="round"><line x1="4" y1="6" x2="20" y2="6"></line><line x1="4" y1="12" x2="20" y2="12"></line><line x1="4" y1="18" x2="14" y2="18"></line></svg>""");
            }
            else if (item.FrameSourceType == AiMotionFrameSourceType.AiEffect)
            {
                builder.AddMarkupContent(783, "<div style=\"width:100%;height:100%;background:linear-gradient(135deg,#E9D5FF,#7F56D9);\"></div>");
            }
            else
            {
                builder.AddMarkupContent(784, """<svg width="26" height="26" viewBox="0 0 24 24" fill="none" stroke="currentColor" stroke-width="2" stroke-linecap="round"><rect x="3" y="3" width="18" height="18" rx="2" ry="2"></rect><circle cx="8.5" cy="8.5" r="1.5"></circle><polyline points="21 15 16 10 5 21"></polyline></svg>""");
            }
            builder.CloseElement();
            builder.OpenElement(786, "div");
            builder.AddAttribute(787, "style", "flex:1;min-width:0;display:flex;flex-direction:column;gap:6px;");
            builder.OpenElement(788, "div");
            builder.AddAttribute(789, "style", "display:flex;justify-content:space-between;align-items:center;gap:8px;");
            builder.OpenElement(790, "span");
            builder.AddAttribute(791, "style", "font-size:13px;font-weight:600;color:var(--neutral-800,#1f2937);");
            builder.AddContent(792, caption);
            builder.CloseElement();
            builder.OpenElement(794, "div");
            builder.AddAttribute(795, "style", "display:flex;gap:4px;");
            if (onMoveUp is not null)
            {
                builder.OpenElement(796, "button");
                builder.AddAttribute(797, "type", "button");
                builder.AddAttribute(798, "class", "edit-cover-change");
                builder.AddAttribute(799, "style", "padding:2px 8px;");
                builder.AddAttribute(800, "title", L10n.Text("MoveUp", "AiMotionVideo"));
                // The fully qualified name is the same EventCallback.Factory used elsewhere in the
                // file. The receiver this makes the component re-render after the move.
                builder.AddAttribute(801, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, onMoveUp));
                builder.AddEventStopPropagationAttribute(802, "onclick", true);
                builder.AddContent(803, "↑");
                builder.CloseElement();
            }
            if (onMoveDown is not null)
            {
                builder.OpenElement(804, "button");
                builder.AddAttribute(805, "type", "button");
                builder.AddAttribute(806, "class", "edit-cover-change");
                builder.AddAttribute(807, "style", "padding:2px 8px;");
                builder.AddAttribute(808, "title", L10n.Text("MoveDown", "AiMotionVideo"));
                builder.AddAttribute(809, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, onMoveDown));
                builder.AddEventStopPropagationAttribute(810, "onclick", true);
                builder.AddContent(811, "↓");
                builder.CloseElement();
            }
            builder.OpenElement(812, "button");
            builder.AddAttribute(813, "type", "button");
            builder.AddAttribute(814, "class", "edit-cover-change");
            builder.AddAttribute(815, "style", "padding:2px 8px;color:var(--error-500);");
            builder.AddAttribute(816, "title", L10n["Remove"]);
            builder.AddAttribute(817, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, onRemove));
            builder.AddEventStopPropagationAttribute(818, "onclick", true);
            builder.AddContent(819, "✕");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            // Source type: Image / Prompt / AiEffect, chosen per frame.
            builder.OpenElement(821, "select");
            builder.AddAttribute(822, "class", "form-input");
            builder.AddAttribute(823, "value", item.FrameSourceType);
            // No binder is used here. The option values are the enum names, so Enum.Parse receives
            // one of them, and a null value falls back to "Image". The selected attribute on each
            // option keeps the current source visible after a re-render.
            builder.AddAttribute(824, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, (e) => ViewModel.SetFrameSourceType(slot, index, Enum.Parse<AiMotionFrameSourceType>(e.Value?.ToString() ?? "Image"))));
            foreach (var st in ViewModel.AvailableFrameSourceTypes)
            {
                builder.OpenElement(825, "option");
                builder.AddAttribute(826, "value", st);
                builder.AddAttribute(827, "selected", st == item.FrameSourceType);
                builder.AddContent(828, FrameSourceLabel(st));
                builder.CloseElement();
            }
            builder.CloseElement();
            if (item.FrameSourceType == AiMotionFrameSourceType.Prompt)
            {
                builder.OpenElement(829, "textarea");
                builder.AddAttribute(830, "class", "form-input");
                builder.AddAttribute(831, "rows", "2");
                builder.AddAttribute(832, "placeholder", L10n["GenerativeImagePromptPlaceholder"]);
                builder.AddAttribute(833, "value", item.FramePrompt);
                // The frame prompt is committed on change, so SetFramePrompt runs when the
                // textarea loses focus, not on every keystroke.
                builder.AddAttribute(834, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, (e) => ViewModel.SetFramePrompt(slot, index, e.Value?.ToString() ?? string.Empty)));
                builder.CloseElement();
                builder.OpenElement(836, "div");
                builder.AddAttribute(837, "class", "form-hint");
                builder.AddContent(838, L10n.Text("MotionFramePromptDesc", "AiMotionVideo"));
                builder.CloseElement();
            }
            else if (item.FrameSourceType == AiMotionFrameSourceType.AiEffect)
            {
                // A frame counts as having an effect only when its cloud id is non-empty. Without
                // a stored name, the generic AI effect label is shown in its place.
                if (!string.IsNullOrEmpty(item.FrameAiEffectCloudId))
                {
                    builder.OpenElement(839, "div");
                    builder.AddAttribute(840, "style", "display:flex;align-items:center;gap:10px;padding:8px 10px;border:1px solid var(--neutral-200,#e6e7eb);border-radius:10px;cursor:pointer;");
                    builder.AddAttribute(841, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, (_) => OpenFrameAiEffectPicker(slot, index)));
                    builder.OpenElement(842, "div");
                    builder.AddAttribute(843, "style", "flex:1;min-width:0;font-weight:600;color:var(--neutral-800,#1f2937);white-space:nowrap;overflow:hidden;text-overflow:ellipsis;");
                    builder.AddContent(844, string.IsNullOrEmpty(item.FrameAiEffectName) ? L10n.Text("GenerativeSourceAiEffect", "AiMotionVideo") : item.FrameAiEffectName);
                    builder.CloseElement();
                    builder.OpenElement(846, "span");
                    builder.AddAttribute(847, "style", "font-size:13px;font-weight:600;color:#7c3aed;white-space:nowrap;");
                    builder.AddContent(848, L10n["Change"]);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(849, "button");
                    builder.AddAttribute(850, "type", "button");
                    builder.AddAttribute(851, "class", "form-input");
                    builder.AddAttribute(852, "style", "text-align:center;cursor:pointer;font-weight:600;color:#7c3aed;");
                    builder.AddAttribute(853, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, (_) => OpenFrameAiEffectPicker(slot, index)));
                    builder.AddContent(854, L10n["SelectAIEffect"]);
                    builder.CloseElement();
                }
                builder.OpenElement(855, "div");
                builder.AddAttribute(856, "class", "form-hint");
                builder.AddContent(857, L10n.Text("MotionFrameAiEffectDesc", "AiMotionVideo"));
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(858, "div");
                builder.OpenElement(859, "button");
                builder.AddAttribute(860, "type", "button");
                builder.AddAttribute(861, "class", "edit-cover-change");
                builder.AddAttribute(862, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, () => PickFrameImage(slot, index)));
                builder.AddEventStopPropagationAttribute(863, "onclick", true);
                builder.AddAttribute(864, "disabled", ViewModel.IsMotionInputImporting);
                // The button says "Change" when the frame already has a local or cloud image, and
                // shows the add wording otherwise.
                builder.AddContent(865, item.LocalId > 0 || !string.IsNullOrEmpty(item.CloudId) ? L10n["Change"] : L10n.Text("MotionAddImage", "AiMotionVideo"));
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        };
    }

    /// <summary>
    /// The number is substituted only when it is positive. For example, Number 2 with a "{0}"-style
    /// template yields that template with 2 filled in, while a zero number returns the template
    /// unchanged.
    /// </summary>
    private string TokenLabel(MotionPromptToken token)
    {
        var template = L10n.Text(token.LabelKey, "AiMotionVideo");
        return token.Number > 0 ? string.Format(template, token.Number) : template;
    }

    /// <summary>
    /// A shared "+ text" button for the motion section. It is disabled when its own condition fails
    /// or when any motion input import is running, so two imports cannot overlap.
    /// </summary>
    private RenderFragment AddButton(string text, Func<Task> onClick, bool enabled) => builder =>
    {
        builder.OpenElement(866, "div");
        builder.AddAttribute(867, "style", "margin-top:8px;");
        builder.OpenElement(868, "button");
        builder.AddAttribute(869, "type", "button");
        builder.AddAttribute(870, "class", "edit-cover-change");
        builder.AddAttribute(871, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, onClick));
        builder.AddEventStopPropagationAttribute(872, "onclick", true);
        builder.AddAttribute(873, "disabled", !enabled || ViewModel.IsMotionInputImporting);
        builder.AddAttribute(874, "style", !enabled || ViewModel.IsMotionInputImporting ? DisabledButtonStyle : "");
        builder.AddContent(875, "+ ");
        builder.AddContent(876, text);
        builder.CloseElement();
        builder.CloseElement();
    };

    /// <summary>
    /// Tile form of a motion input. It uses left and right arrows because tiles sit in a horizontal
    /// row. Both callers in this file pass null for the move actions, so only remove is shown.
    /// </summary>
    private RenderFragment MotionInputTile(MotionInputMediaItem item, string caption, Action onRemove, Action? onMoveUp, Action? onMoveDown)
    {
        var thumb = ViewModel.GetMotionInputThumbnailUrl(item);
        return builder =>
        {
            builder.OpenElement(877, "div");
            builder.AddAttribute(878, "style", "width:96px;flex-shrink:0;");
            builder.OpenElement(879, "div");
            builder.AddAttribute(880, "style", "width:96px;height:96px;border-radius:8px;overflow:hidden;border:1px solid var(--neutral-200,#e6e7eb);background:var(--neutral-50,#f9fafb);display:flex;align-items:center;justify-content:center;color:var(--neutral-400);");
            if (!string.IsNullOrEmpty(thumb))
            {
                builder.OpenElement(881, "img");
                builder.AddAttribute(882, "src", thumb);
                builder.AddAttribute(883, "alt", caption);
                builder.AddAttribute(884, "style", "width:100%;height:100%;object-fit:cover;pointer-events:none;");
                builder.CloseElement();
            }
            else if (item.IsVideo)
            {
                builder.AddMarkupContent(885, "<svg width=\"28\" height=\"28\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\"><polygon points=\"23 7 16 12 23 17 23 7\"></polygon><rect x=\"1\" y=\"5\" width=\"15\" height=\"14\" rx=\"2\"></rect></svg>");
            }
            else
            {
                builder.AddMarkupContent(886, """<svg width="28" height="28" viewBox="0 0 24 24" fill="none" stroke="currentColor" stroke-width="2" stroke-linecap="round"><rect x="3" y="3" width="18" height="18" rx="2" ry="2"></rect><circle cx="8.5" cy="8.5" r="1.5"></circle><polyline points="21 15 16 10 5 21"></polyline></svg>""");
            }
            builder.CloseElement();
            builder.OpenElement(888, "div");
            builder.AddAttribute(889, "style", "font-size:11px;line-height:1.3;margin-top:4px;color:var(--neutral-600);text-align:center;word-break:break-word;");
            builder.AddContent(890, caption);
            builder.CloseElement();
            builder.OpenElement(892, "div");
            builder.AddAttribute(893, "style", "display:flex;justify-content:center;gap:2px;margin-top:2px;");
            if (onMoveUp is not null)
            {
                builder.OpenElement(894, "button");
                builder.AddAttribute(895, "type", "button");
                builder.AddAttribute(896, "class", "edit-cover-change");
                builder.AddAttribute(897, "title", L10n.Text("MoveUp", "AiMotionVideo"));
                builder.AddAttribute(898, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, onMoveUp));
                builder.AddEventStopPropagationAttribute(899, "onclick", true);
                builder.AddContent(900, "←");
                builder.CloseElement();
            }
            if (onMoveDown is not null)
            {
                builder.OpenElement(901, "button");
                builder.AddAttribute(902, "type", "button");
                builder.AddAttribute(903, "class", "edit-cover-change");
                builder.AddAttribute(904, "title", L10n.Text("MoveDown", "AiMotionVideo"));
                builder.AddAttribute(905, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, onMoveDown));
                builder.AddEventStopPropagationAttribute(906, "onclick", true);
                builder.AddContent(907, "→");
                builder.CloseElement();
            }
            builder.OpenElement(908, "button");
            builder.AddAttribute(909, "type", "button");
            builder.AddAttribute(910, "class", "edit-cover-change");
            builder.AddAttribute(911, "style", "color:var(--error-500);");
            builder.AddAttribute(912, "title", L10n["Remove"]);
            builder.AddAttribute(913, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, onRemove));
            builder.AddEventStopPropagationAttribute(914, "onclick", true);
            builder.AddContent(915, "✕");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        };
    }

    /// <summary>
    /// Only the first file is used. Files with one of the six video extensions go to the video
    /// import, and every other file, including one with no extension, goes to the image import.
    /// </summary>
    private async Task PickCoverMedia()
    {
        // Single picker accepting images and videos.
        var filePickerResponse = await FilePicker.PickAsync(new List<FileType> { FileType.Image, FileType.Video });

        if (!filePickerResponse.Success || filePickerResponse.FileResults == null || filePickerResponse.FileResults.Count == 0)
        {
            return;
        }

        var filePath = filePickerResponse.FileResults[0].FullPath;
        var ext = Path.GetExtension(filePath)?.ToLowerInvariant();
        bool isVideo = ext == ".mp4" || ext == ".mov" || ext == ".webm" || ext == ".mkv" || ext == ".avi" || ext == ".m4v";

        if (isVideo)
            await ViewModel.ImportCoverVideoAsync(filePath);
        else
            await ViewModel.ImportCoverImageAsync(filePath);

        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Stops the current result video before a new run so the old clip does not keep playing while
    /// the new one generates. The stop is best-effort and errors are ignored.
    /// </summary>
    private async Task OnTestVideo()
    {
        try
        {
            await JS.InvokeVoidAsync("AiAssetsUtils.stopVideo", "#aiTestVideoResult");
        }
        catch { }
        await ViewModel.RunTestVideo();
    }

    /// <summary>
    /// SaveNewVideo reports failure by returning false. In that case the global scrollToError
    /// JavaScript function is called to bring the first error into view.
    /// </summary>
    private async Task OnSave()
    {
        var ok = await ViewModel.SaveNewVideo();
        if (!ok)
        {
            await JS.InvokeVoidAsync("scrollToError");
        }
    }

    private void OnUseTestResultAsCover()
    {
        ViewModel.UseTestResultAsCover();
    }

    /// <summary>
    /// The lightbox flag lives on the view model because BuildRenderTree reads it from there when
    /// it renders MediaLightbox.
    /// </summary>
    private void OpenResultPreview()
    {
        ViewModel.ShowResultLightbox = true;
    }

    private void CloseResultPreview()
    {
        ViewModel.ShowResultLightbox = false;
    }

    private async Task OnDownloadResult()
    {
        await ViewModel.DownloadTestResultAsync();
    }

    /// <summary>
    /// Works out the test-value needs of the text being typed, merged with the generative prompt's
    /// needs. The view model is updated early only when that set's signature differs from
    /// TestPromptNeeds, for example right after "{Name}" is completed. Ordinary typing waits for
    /// onchange. The textarea is grown after every keystroke.
    /// </summary>
    private async Task OnPromptInput(ChangeEventArgs e)
    {
        var value = e.Value?.ToString() ?? "";
        var derived = InteractivePromptTestValues.Merge(
            InteractivePromptNeeds.GetNeeds(value),
            ViewModel.GenerativeTestPromptNeeds);
        if (InteractivePromptTestValues.Signature(derived) != InteractivePromptTestValues.Signature(ViewModel.TestPromptNeeds))
            ViewModel.NewVideoPrompt = value;
        await JS.InvokeVoidAsync("AiAssetsUtils.autoGrow", "videoPromptInput");
    }

    /// <summary>
    /// JavaScript inserts the variable at the caret and returns the full new text, which replaces
    /// the bound property. A null return leaves the property unchanged.
    /// </summary>
    private async Task InsertVariableInto(string textareaId, string variable, Action<string> assign)
    {
        var newValue = await JS.InvokeAsync<string>("AiAssetsUtils.insertAtCursor", textareaId, variable);
        if (newValue is not null)
            assign(newValue);
    }
}

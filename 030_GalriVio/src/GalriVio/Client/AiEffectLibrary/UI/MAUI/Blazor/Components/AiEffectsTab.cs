/*
 * Draws the AI effects tab by building its Blazor render tree by hand, reading every value from
 * the injected AiEffectsViewModel and routing every click, input and drop back into it.
 * BuildRenderTree lays out the test queue list, the surprise toggle, the header with its count
 * badge and actions, one card per event effect, the library browser, the create/edit modal and the
 * tour overlay. Small helpers wrap each control in its own region so their inner sequence numbers
 * can restart at zero. File pickers hand the chosen path to the view model for import and only
 * store what it returns. OnInitialized subscribes to view model, collection, culture and test
 * queue events so outside changes trigger a re-render, and Dispose detaches each of them and tells
 * the view model the tab is closed.
 */
using System.Collections.Specialized;
using System.ComponentModel;
using GalriVio.Client.AiEffectLibrary.Models.ViewModels;
using GalriVio.Client.AiEffectLibrary.UI.MAUI.Blazor.Components.InteractivePrompt;
using GalriVio.Client.AiEffectLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.AuthLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.FileManagementLibrary.UI.MAUI.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.UserDataLibrary.Core.Enums;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace GalriVio.Client.AiEffectLibrary.UI.MAUI.Blazor.Components;

/// <summary>
/// The effects tab of the AI-assets page: the event's effects as cards, the library browser, the
/// create/edit form and its guided tour. All state lives in AiEffectsViewModel.
/// </summary>
public class AiEffectsTab : ComponentBase, IDisposable
{
    private bool _disposed;
    /// <summary>
    /// Drives the tour overlay's Active parameter: set by the Show Guide button and cleared again
    /// by the overlay's OnClosed callback.
    /// </summary>
    private bool _tourActive;
    // Index in ActiveEffects of the card being dragged, for the drop that reorders it.
    private int _dragIndex = -1;

    [Inject] private AiEffectsViewModel ViewModel { get; set; } = default!;
    [Inject] private AiAssetTestQueue TestQueue { get; set; } = default!;
    [Inject] private BlazorUserDialogService UserDialogs { get; set; } = default!;
    [Inject] private FilePickerService FilePicker { get; set; } = default!;
    [Inject] private SettingsL10n L10n { get; set; } = default!;
    [Inject] private BlazorMediaHelperService MediaHelper { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The same tab id is passed here and checked in OnTestJobCompleted, so this list and the
        // completion handler both deal only with jobs started from this tab.
        builder.OpenComponent<AiAssetTestQueueList>(0);
        builder.AddComponentParameter(1, "TabId", AiEffectsViewModel.AiAssetsTabId);
        // Handlers made with EventCallback.Factory.Create and this component as receiver re-render
        // the tab when they finish, which is why none of the click handlers here call
        // StateHasChanged themselves.
        builder.AddComponentParameter(2, "OnOpen", EventCallback.Factory.Create<AiAssetTestJob>(this, ViewModel.OpenTestJob));
        builder.CloseComponent();

        // ─── Surprise Effect ───
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "settings-section");
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "settings-label");
        Text(builder, 7, "div", "settings-label-title", L10n["SurpriseEffect"]);
        Text(builder, 8, "div", "settings-label-desc", L10n["SurpriseEffectDesc"]);
        builder.CloseElement();
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "settings-cards");
        // The label follows the current value, so when the toggle is switched on it reads On and
        // when switched off it reads Off.
        Toggle(builder, 11, ViewModel.SurpriseEffect, v => ViewModel.SurpriseEffect = v, ViewModel.SurpriseEffect ? L10n["On"] : L10n["Off"]);
        builder.CloseElement();
        builder.CloseElement();

        // ─── Effects of the event ───
        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "ai-section");
        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "ai-section-header");
        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "class", "ai-section-header-text");
        builder.OpenElement(26, "h2");
        builder.AddContent(27, L10n["AIEffects"]);
        // Keeps a space between the heading text and the count badge that follows it.
        builder.AddMarkupContent(28, " ");
        // While imports are pending the badge shows loaded over total, for example 3 active of 5
        // total with 2 pending gives "3/5" plus the Importing note; with none pending it shows
        // just the count, such as "3".
        Text(builder, 29, "span", "count-badge",
            ViewModel.PendingCount > 0 ? $"{ViewModel.ActiveEffects.Count}/{ViewModel.TotalCount}" : ViewModel.ActiveEffects.Count.ToString());
        if (ViewModel.PendingCount > 0)
            Text(builder, 30, "span", "pending-importing", L10n["Importing"]);
        builder.CloseElement();
        Text(builder, 31, "p", null, L10n["AiAssetsEffectsTabDesc"]);
        builder.CloseElement();
        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "class", "ai-section-header-actions");
        // Remove All appears only when there is at least one card, and it asks for confirmation
        // first through OnRemoveAllAsync.
        if (ViewModel.ActiveEffects.Count > 0)
            Button(builder, 34, "btn-outline", L10n["RemoveAll"], OnRemoveAllAsync);
        Button(builder, 35, "btn-outline", L10n["ShowGuide"], () => { _tourActive = true; return Task.CompletedTask; });
        Button(builder, 36, "btn-outline", L10n["BrowseLibrary"], () => { ViewModel.OpenBrowseModal(); return Task.CompletedTask; });
        builder.OpenElement(37, "button");
        builder.AddAttribute(38, "class", "btn-outline");
        builder.AddAttribute(39, "data-tour", "ae-create");
        builder.AddAttribute(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ViewModel.OpenCreateModal));
        builder.AddContent(41, L10n["CreateNew"]);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(42, "div");
        builder.AddAttribute(43, "class", "gallery-grid");
        // SetKey in RenderCard uses LocalId, and Blazor rejects duplicate keys among siblings, so
        // duplicates are dropped here; ToList takes a snapshot so a collection change during
        // rendering does not break the loop.
        foreach (var effect in ViewModel.ActiveEffects.DistinctBy(e => e.LocalId).ToList())
            RenderCard(builder, effect);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenComponent<AiEffectsBrowseModal>(44);
        builder.AddComponentParameter(45, "ViewModel", ViewModel);
        builder.CloseComponent();

        // The form exists in the tree only while the view model says the modal is open, so closing
        // it discards its elements and the next opening rebuilds them from the view model's
        // fields.
        if (ViewModel.ShowCreateModal) RenderCreateModal(builder);

        builder.OpenComponent<AiEffectTutorialOverlay>(46);
        builder.AddComponentParameter(47, "ViewModel", ViewModel);
        builder.AddComponentParameter(48, "Active", _tourActive);
        builder.AddComponentParameter(49, "OnClosed", EventCallback.Factory.Create(this, () => _tourActive = false));
        builder.CloseComponent();
    }

    private void RenderCard(RenderTreeBuilder builder, AiEffectCurrentEventViewModel effect)
    {
        builder.OpenElement(100, "div");
        builder.AddAttribute(101, "class", "gallery-card");
        // The key lets Blazor move an existing card element after a reorder instead of patching
        // every card's contents in place.
        builder.SetKey(effect.LocalId);
        // A card dragged onto another takes its place in the event's order.
        builder.AddAttribute(121, "draggable", "true");
        // The index is looked up when the drag starts, not captured at render time, so it stays
        // right even if the list changed since the last render.
        builder.AddAttribute(122, "ondragstart", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.DragEventArgs>(this,
            () => _dragIndex = ViewModel.ActiveEffects.IndexOf(effect)));
        // Browsers allow a drop only on an element whose dragover default is cancelled; without
        // this the ondrop handler below never runs.
        builder.AddEventPreventDefaultAttribute(123, "ondragover", true);
        builder.AddAttribute(124, "ondrop", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.DragEventArgs>(this,
            () => ViewModel.ReorderEffect(_dragIndex, ViewModel.ActiveEffects.IndexOf(effect))));
        builder.OpenElement(102, "div");
        builder.AddAttribute(103, "class", "gallery-card-image");
        // The action and favorite buttons are rendered inside this element, which is why
        // CardAction stops the click from bubbling up to this handler.
        builder.AddAttribute(104, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewModel.OpenCloneModal(effect)));
        // A MediaLocalId of zero or below means no cover, so the placeholder is drawn instead of
        // an image.
        if (effect.MediaLocalId > 0)
        {
            builder.OpenElement(105, "img");
            builder.AddAttribute(106, "src", MediaHelper.GetMediaSrc(effect.MediaLocalId, FileType.Image));
            builder.AddAttribute(107, "alt", effect.Title);
            builder.CloseElement();
        }
        else
        {
            // The placeholder the AI video tab draws for a card without a cover.
            builder.OpenElement(108, "div");
            builder.AddAttribute(125, "style", "width:100%;aspect-ratio:2/3;border-radius:var(--radius-md);background:var(--neutral-50);display:flex;flex-direction:column;align-items:center;justify-content:center;gap:8px;color:var(--neutral-400);");
            builder.AddMarkupContent(126, NoCoverIcon);
            builder.OpenElement(127, "span");
            builder.AddAttribute(128, "style", "font-size:12px;font-weight:500;");
            builder.AddContent(129, L10n["NoCoverSet"]);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.OpenElement(109, "div");
        builder.AddAttribute(110, "class", "gallery-card-actions");
        // Owned effects are edited in place; others open as a copy. The view model decides which.
        CardAction(builder, 111, effect.IsInPlaceEditable ? "gallery-action-btn edit" : "gallery-action-btn clone", "data-tooltip",
            L10n[effect.IsInPlaceEditable ? "Edit" : "Duplicate"], effect.IsInPlaceEditable ? EditIcon : DuplicateIcon,
            () => { ViewModel.OpenCloneModal(effect); return Task.CompletedTask; });
        // Removal goes through a confirmation dialog; RemoveEffect runs only if the user picks
        // Delete.
        CardAction(builder, 112, "gallery-action-btn remove", "data-tooltip", L10n["Remove"], RemoveIcon, () => OnRemoveAsync(effect));
        builder.CloseElement();
        // The active class is appended only for favorites; for others the class string just ends
        // with a trailing space.
        CardAction(builder, 113, "gallery-card-fav " + (effect.Favorite ? "active" : ""), "title", L10n["Favorite"], FavoriteIcon,
            () => { ViewModel.ToggleFavorite(effect); return Task.CompletedTask; });
        builder.CloseElement();
        builder.OpenElement(114, "div");
        builder.AddAttribute(115, "class", "gallery-card-input");
        builder.OpenElement(116, "input");
        builder.AddAttribute(117, "type", "text");
        // The input shows the effect's current title; an empty value lets the placeholder below
        // show through.
        builder.AddAttribute(118, "value", effect.Title);
        // Without a display name of its own for the event, the card shows the effect's name.
        builder.AddAttribute(119, "placeholder", string.IsNullOrEmpty(effect.AiEffect?.Name) ? L10n["EnterDisplayName"] : effect.AiEffect.Name);
        // onchange fires when the edit is committed, not on every keystroke, and a null value is
        // stored as an empty title.
        builder.AddAttribute(120, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => effect.Title = e.Value?.ToString() ?? string.Empty));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderCreateModal(RenderTreeBuilder builder)
    {
        builder.OpenElement(200, "div");
        builder.AddAttribute(201, "class", "modal-overlay open");
        builder.OpenElement(202, "div");
        builder.AddAttribute(203, "class", "modal ae-create-modal");
        builder.OpenElement(204, "div");
        builder.AddAttribute(205, "class", "modal-header");
        // Edit mode takes precedence over clone mode; with neither set the modal is titled as a
        // new effect.
        Text(builder, 206, "div", "modal-title", L10n[ViewModel.IsEditMode ? "Edit" : ViewModel.IsCloneMode ? "Duplicate" : "CreateNew"]);
        Button(builder, 207, "modal-close", "×", () => { ViewModel.CloseCreateModal(); return Task.CompletedTask; });
        builder.CloseElement();

        builder.OpenElement(210, "div");
        builder.AddAttribute(211, "class", "modal-body modal-form");

        // Group uses sequence numbers 212 to 215, so the Input after it starts at 217; each Group
        // leaves its div open until the matching CloseElement below.
        Group(builder, 212, "ae-name", L10n["EffectName"], ViewModel.NewEffectNameError);
        Input(builder, 217, "input", ViewModel.NewEffectName, v => ViewModel.NewEffectName = v, L10n["EffectNamePlaceholder"]);
        builder.CloseElement();

        Group(builder, 220, "ae-prompt", L10n["Prompt"], ViewModel.NewEffectPromptError);
        Input(builder, 225, "textarea", ViewModel.NewEffectPrompt, v => ViewModel.NewEffectPrompt = v, L10n["Prompt"]);
        builder.CloseElement();

        // The variables panel gets the prompt's needed variables and the current test values
        // straight from the view model.
        Group(builder, 230, "ae-vars", L10n["UsableVariables"], false);
        builder.OpenComponent<InteractivePromptTestValuesPanel>(235);
        builder.AddComponentParameter(236, "Needs", ViewModel.TestPromptNeeds);
        builder.AddComponentParameter(237, "Values", ViewModel.TestValues);
        builder.CloseComponent();
        builder.CloseElement();

        Group(builder, 240, "ae-options", L10n["AIModel"], false);
        // The hint under the provider select is looked up again for the selected provider on each
        // render, so it follows the selection.
        Select(builder, 245, ViewModel.AiProviders, ViewModel.NewEffectProvider, ViewModel.GetProviderDisplayName, v => ViewModel.NewEffectProvider = v);
        Text(builder, 238, "div", "form-hint", ViewModel.GetProviderDescription(ViewModel.NewEffectProvider));
        // Style, quality and face swap controls are shown only when the view model marks them
        // visible for the current settings; hidden ones are simply not in the tree.
        if (ViewModel.NewEffectStyleVisible)
            Select(builder, 239, ViewModel.StyleOptions, ViewModel.NewEffectStyle, ViewModel.GetStyleLabel, v => ViewModel.NewEffectStyle = v);
        if (ViewModel.NewEffectQualityVisible)
        {
            Text(builder, 246, "label", "form-label", L10n[ViewModel.QualitySectionLabelKey]);
            Select(builder, 247, ViewModel.QualityOptions, ViewModel.NewEffectQuality, ViewModel.GetQualityLabel, v => ViewModel.NewEffectQuality = v);
        }
        if (ViewModel.NewEffectFaceSwapVisible)
            Toggle(builder, 248, ViewModel.NewEffectFaceSwap, v => ViewModel.NewEffectFaceSwap = v, L10n["FaceSwap"]);
        Toggle(builder, 249, ViewModel.NewEffectIsPublic, v => ViewModel.NewEffectIsPublic = v, L10n["MakeItPublic"]);
        builder.CloseElement();

        if (ViewModel.NewEffectRefImagesVisible)
        {
            Group(builder, 250, "ae-refimages", L10n["ReferenceImage"], false);
            // A snapshot is iterated because clicking an image removes it from the view model's
            // list.
            foreach (var img in ViewModel.NewEffectRefImages.ToList())
            {
                builder.OpenElement(255, "img");
                builder.AddAttribute(256, "src", img.DataUrl);
                builder.AddAttribute(257, "style", "width:64px;height:64px;object-fit:cover;border-radius:8px;cursor:pointer;");
                builder.AddAttribute(258, "title", L10n["Remove"]);
                // Clicking a reference image removes it at once, with no confirmation; the title
                // attribute is its only hint.
                builder.AddAttribute(259, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewModel.RemoveNewEffectRefImage(img)));
                builder.CloseElement();
            }
            // The add button disappears once the view model reports that no more reference images
            // can be added.
            if (ViewModel.NewEffectCanAddRefImage)
                Button(builder, 254, "btn-outline", L10n["AddImage"], PickRefImageAsync);
            builder.CloseElement();
        }

        Group(builder, 300, "ae-background", L10n["Background"], false);
        Select(builder, 305, ViewModel.BackgroundTypeOptions, ViewModel.NewEffectBackgroundType, ViewModel.GetBackgroundTypeLabel, v => ViewModel.NewEffectBackgroundType = v);
        // The background type picks the extra control: WritePrompt shows a prompt box, UploadImage
        // shows the preview with remove and upload buttons, and any other type shows only the
        // select.
        if (ViewModel.NewEffectBackgroundType == GalriVio.AiEffectLibrary.Core.Models.Dto.CustomBackgroundType.WritePrompt)
            Input(builder, 306, "textarea", ViewModel.NewEffectBackgroundPrompt, v => ViewModel.NewEffectBackgroundPrompt = v, L10n["Prompt"]);
        else if (ViewModel.NewEffectBackgroundType == GalriVio.AiEffectLibrary.Core.Models.Dto.CustomBackgroundType.UploadImage)
        {
            if (!string.IsNullOrEmpty(ViewModel.NewEffectBackgroundImageUrl))
            {
                Image(builder, 307, ViewModel.NewEffectBackgroundImageUrl);
                Button(builder, 308, "btn-outline", L10n["Remove"], () => { ViewModel.RemoveBackgroundImage(); return Task.CompletedTask; });
            }
            Button(builder, 309, "btn-outline", L10n["UploadPhoto"], PickBackgroundImageAsync);
        }
        builder.CloseElement();

        Group(builder, 260, "ae-test", L10n["InputPhoto"], false);
        if (!string.IsNullOrEmpty(ViewModel.NewEffectInputPhotoUrl))
            Image(builder, 265, ViewModel.NewEffectInputPhotoUrl);
        Button(builder, 266, "btn-outline", L10n["UploadPhoto"], PickInputPhotoAsync);
        // The same button reads Testing while a test is generating; clicking it always calls
        // RunTestEffect, which decides what to do in that state.
        Button(builder, 267, "btn-outline", L10n[ViewModel.TestEffectState == "generating" ? "Testing" : "TestEffect"], ViewModel.RunTestEffect);
        builder.CloseElement();

        // The group gets the error styling only while the test state is "error".
        Group(builder, 270, "ae-result", L10n["LatestTestResult"], ViewModel.TestEffectState == "error");
        if (ViewModel.TestEffectState == "generating")
            Text(builder, 275, "span", "form-hint", $"{L10n["Testing"]} {ViewModel.TestEffectElapsedSeconds}s");
        else if (ViewModel.TestEffectState == "error")
            Text(builder, 276, "span", "form-error-msg",
                !string.IsNullOrEmpty(ViewModel.TestEffectErrorKey) ? L10n[ViewModel.TestEffectErrorKey]
                : !string.IsNullOrEmpty(ViewModel.TestEffectErrorMessage) ? ViewModel.TestEffectErrorMessage : L10n["AiErrorGeneric"]);
        if (!string.IsNullOrEmpty(ViewModel.TestEffectResultUrl))
            Image(builder, 277, ViewModel.TestEffectResultUrl);
        builder.CloseElement();

        Group(builder, 280, "ae-cover", L10n["Cover"], false);
        if (!string.IsNullOrEmpty(ViewModel.NewEffectCoverUrl))
            Image(builder, 285, ViewModel.NewEffectCoverUrl);
        // Offered only when the view model allows the latest test result to be reused as the
        // cover.
        if (ViewModel.CanUseTestResultAsCover)
            Button(builder, 286, "btn-outline", L10n["UseAsCover"], () => { ViewModel.UseTestResultAsCover(); return Task.CompletedTask; });
        Button(builder, 287, "btn-outline", L10n["PickCoverMedia"], PickCoverAsync);
        if (!string.IsNullOrEmpty(ViewModel.NewEffectCoverUrl))
            Button(builder, 288, "btn-outline", L10n["RemoveCover"], () => ViewModel.SetCustomCoverFromDataUrlAsync(""));
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(290, "div");
        builder.AddAttribute(291, "class", "modal-footer");
        Button(builder, 292, "btn-outline", L10n["Cancel"], () => { ViewModel.CloseCreateModal(); return Task.CompletedTask; });
        builder.OpenElement(293, "button");
        builder.AddAttribute(294, "class", "btn btn-purple btn-md");
        builder.AddAttribute(295, "data-tour", "ae-save");
        // The save button is disabled while a save is in progress, so a second click cannot start
        // another one.
        builder.AddAttribute(296, "disabled", ViewModel.IsSaveBusy);
        builder.AddAttribute(297, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewModel.SaveEffect()));
        builder.AddContent(298, L10n["SaveEffect"]);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    // ─── Small render helpers: each opens and closes its own elements within its sequence number. ───

    private static void Text(RenderTreeBuilder b, int seq, string tag, string? cls, string text)
    {
        // A region gives its content a fresh sequence-number space, so the numbers 0 to 2 inside
        // do not clash with the caller's numbers.
        b.OpenRegion(seq);
        b.OpenElement(0, tag);
        if (cls != null) b.AddAttribute(1, "class", cls);
        b.AddContent(2, text);
        b.CloseElement();
        b.CloseRegion();
    }

    private static void Image(RenderTreeBuilder b, int seq, string src)
    {
        b.OpenRegion(seq);
        b.OpenElement(0, "img");
        b.AddAttribute(1, "src", src);
        b.AddAttribute(2, "style", "max-width:100%;max-height:220px;border-radius:8px;display:block;margin-bottom:8px;");
        b.CloseElement();
        b.CloseRegion();
    }

    private void Button(RenderTreeBuilder b, int seq, string cls, string text, Func<Task> onClick)
    {
        b.OpenRegion(seq);
        b.OpenElement(0, "button");
        // type=button keeps the button from submitting any enclosing form.
        b.AddAttribute(1, "type", "button");
        b.AddAttribute(2, "class", cls);
        b.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        b.AddContent(4, text);
        b.CloseElement();
        b.CloseRegion();
    }

    // The card's icons, as the AI video tab draws them.
    private const string NoCoverIcon = "<svg width=\"36\" height=\"36\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><rect x=\"2\" y=\"2\" width=\"20\" height=\"20\" rx=\"2.18\" ry=\"2.18\"></rect><line x1=\"7\" y1=\"2\" x2=\"7\" y2=\"22\"></line><line x1=\"17\" y1=\"2\" x2=\"17\" y2=\"22\"></line><line x1=\"2\" y1=\"12\" x2=\"22\" y2=\"12\"></line><line x1=\"2\" y1=\"7\" x2=\"7\" y2=\"7\"></line><line x1=\"2\" y1=\"17\" x2=\"7\" y2=\"17\"></line><line x1=\"17\" y1=\"17\" x2=\"22\" y2=\"17\"></line><line x1=\"17\" y1=\"7\" x2=\"22\" y2=\"7\"></line></svg>";
    private const string EditIcon = "<svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\"><path d=\"M12 20h9\"></path><path d=\"M16.5 3.5a2.121 2.121 0 0 1 3 3L7 19l-4 1 1-4 12.5-12.5z\"></path></svg>";
    private const string DuplicateIcon = "<svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\"><rect x=\"9\" y=\"9\" width=\"13\" height=\"13\" rx=\"2\"></rect><path d=\"M5 15H4a2 2 0 01-2-2V4a2 2 0 012-2h9a2 2 0 012 2v1\"></path></svg>";
    private const string RemoveIcon = "<svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\"><line x1=\"18\" y1=\"6\" x2=\"6\" y2=\"18\"></line><line x1=\"6\" y1=\"6\" x2=\"18\" y2=\"18\"></line></svg>";
    private const string FavoriteIcon = "<svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><path d=\"M20.84 4.61a5.5 5.5 0 00-7.78 0L12 5.67l-1.06-1.06a5.5 5.5 0 00-7.78 7.78l1.06 1.06L12 21.23l7.78-7.78 1.06-1.06a5.5 5.5 0 000-7.78z\"></path></svg>";

    // Card buttons show an icon and name themselves in a tooltip (tooltipAttribute); they stop
    // the click so the card body's edit handler does not run as well.
    private void CardAction(RenderTreeBuilder b, int seq, string cls, string tooltipAttribute, string tooltip, string icon, Func<Task> onClick)
    {
        b.OpenRegion(seq);
        b.OpenElement(0, "button");
        b.AddAttribute(1, "class", cls);
        b.AddAttribute(2, tooltipAttribute, tooltip);
        // The attribute key 3 is skipped; sequence numbers only have to increase within the
        // region, so the gap is allowed.
        b.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        // Without this the click would also reach the card image's handler and open the clone
        // modal as well.
        b.AddEventStopPropagationAttribute(5, "onclick", true);
        b.AddMarkupContent(6, icon);
        b.CloseElement();
        b.CloseRegion();
    }

    private void Toggle(RenderTreeBuilder b, int seq, bool value, Action<bool> set, string text)
    {
        b.OpenRegion(seq);
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "toggle-row");
        b.OpenElement(2, "label");
        b.AddAttribute(3, "class", "toggle-switch");
        b.OpenElement(4, "input");
        b.AddAttribute(5, "type", "checkbox");
        b.AddAttribute(6, "checked", value);
        // Blazor reports a checkbox's change as a bool; the is true pattern turns a null or
        // non-bool value into false.
        b.AddAttribute(7, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => set(e.Value is true)));
        b.CloseElement();
        b.AddMarkupContent(8, "<span class=\"toggle-slider\"></span>");
        b.CloseElement();
        b.OpenElement(9, "span");
        b.AddAttribute(10, "class", "toggle-text");
        b.AddContent(11, text);
        b.CloseElement();
        b.CloseElement();
        b.CloseRegion();
    }

    // Opens a form group with its label and the tour anchor; the caller closes it.
    private static void Group(RenderTreeBuilder b, int seq, string tour, string label, bool error)
    {
        b.OpenElement(seq, "div");
        // Uses sequence numbers seq to seq+3, so the next call at the same level must use seq+4 or
        // higher.
        b.AddAttribute(seq + 1, "class", "form-group" + (error ? " input-error" : ""));
        b.AddAttribute(seq + 2, "data-tour", tour);
        Text(b, seq + 3, "label", "form-label", label);
    }

    private void Input(RenderTreeBuilder b, int seq, string tag, string value, Action<string> set, string placeholder)
    {
        b.OpenRegion(seq);
        b.OpenElement(0, tag);
        b.AddAttribute(1, "class", "form-input");
        b.AddAttribute(2, "value", value);
        b.AddAttribute(3, "placeholder", placeholder);
        // oninput updates the view model on every keystroke, unlike the card title input, which
        // waits for onchange.
        b.AddAttribute(4, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => set(e.Value?.ToString() ?? "")));
        b.CloseElement();
        b.CloseRegion();
    }

    /// <summary>
    /// The enum constraint lets option values be written as enum names and parsed back with
    /// Enum.TryParse.
    /// </summary>
    private void Select<T>(RenderTreeBuilder b, int seq, IEnumerable<T> options, T current, Func<T, string> label, Action<T> set) where T : struct, Enum
    {
        b.OpenRegion(seq);
        b.OpenElement(0, "select");
        b.AddAttribute(1, "class", "form-input");
        // The select's value and each option's value are the same enum name, so the current choice
        // is shown as selected.
        b.AddAttribute(2, "value", current.ToString());
        b.AddAttribute(3, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
            (ChangeEventArgs e) => { if (Enum.TryParse<T>(e.Value?.ToString(), out var v)) set(v); }));
        foreach (var option in options)
        {
            // Reusing sequence numbers 4 to 6 on each loop pass is allowed in Blazor for elements
            // built in a loop.
            b.OpenElement(4, "option");
            b.AddAttribute(5, "value", option.ToString());
            b.AddContent(6, label(option));
            b.CloseElement();
        }
        b.CloseElement();
        b.CloseRegion();
    }

    // ─── Actions ───

    private async Task PickInputPhotoAsync()
    {
        var picked = await FilePicker.PickAsync(FileType.Image);
        // Only a cancelled or empty pick of the input photo is reported to the view model; the
        // other pickers just return.
        if (!picked.Success || picked.FileResults == null || picked.FileResults.Count == 0)
        {
            ViewModel.LogTestInputPickerCancelled();
            return;
        }
        // Only the first picked file is used, and the photo URL is replaced only if the import
        // returns a non-empty URL.
        var url = await ViewModel.ImportTestInputImageAsync(picked.FileResults[0].FullPath);
        if (!string.IsNullOrEmpty(url)) ViewModel.NewEffectInputPhotoUrl = url;
    }

    private async Task PickRefImageAsync()
    {
        var picked = await FilePicker.PickAsync(FileType.Image);
        if (!picked.Success || picked.FileResults == null || picked.FileResults.Count == 0) return;
        var file = picked.FileResults[0];
        // A local id above zero marks a successful import; only then is the image added under its
        // file name together with its data URL.
        var (localId, dataUrl) = ViewModel.ImportRefImage(file.FullPath);
        if (localId > 0) ViewModel.AddNewEffectRefImage(Path.GetFileName(file.FullPath), dataUrl, localId);
    }

    private async Task PickBackgroundImageAsync()
    {
        var picked = await FilePicker.PickAsync(FileType.Image);
        if (!picked.Success || picked.FileResults == null || picked.FileResults.Count == 0) return;
        // The background preview is updated only when the import returns a non-empty URL.
        var url = ViewModel.ImportBackgroundImage(picked.FileResults[0].FullPath);
        if (!string.IsNullOrEmpty(url)) ViewModel.NewEffectBackgroundImageUrl = url;
    }

    /// <summary>A picked picture becomes the effect's own cover, shown as its data URL.</summary>
    private async Task PickCoverAsync()
    {
        var picked = await FilePicker.PickAsync(FileType.Image);
        if (!picked.Success || picked.FileResults == null || picked.FileResults.Count == 0) return;
        var path = picked.FileResults[0].FullPath;
        // The MIME type is taken from the lowercased extension, so "photo.PNG" gives image/png;
        // any extension not listed falls back to image/jpeg.
        var mime = Path.GetExtension(path).ToLowerInvariant() switch { ".png" => "image/png", ".webp" => "image/webp", ".gif" => "image/gif", _ => "image/jpeg" };
        // The whole file is read into memory and embedded as base64, so the data URL grows with
        // the picked file.
        var dataUrl = $"data:{mime};base64,{Convert.ToBase64String(await File.ReadAllBytesAsync(path))}";
        // The preview URL is set before the view model stores the custom cover.
        ViewModel.NewEffectCoverUrl = dataUrl;
        await ViewModel.SetCustomCoverFromDataUrlAsync(dataUrl);
    }

    /// <summary>
    /// RemoveEffect runs only from the dialog's Delete callback; choosing Cancel leaves the effect
    /// untouched.
    /// </summary>
    private Task OnRemoveAsync(AiEffectCurrentEventViewModel effect) =>
        UserDialogs.ShowDialogMessageAsync(
            UserDialogNotifierType.Warning,
            L10n["YouCanReadFromLibraryLater"],
            L10n.F("DeleteTemplateTitleFormat", effect.Title ?? string.Empty),
            L10n["Delete"],
            () => { ViewModel.RemoveEffect(effect); return Task.CompletedTask; },
            L10n["Cancel"]);

    /// <summary>
    /// Same confirmation pattern as OnRemoveAsync, but the Delete callback clears every effect of
    /// the event.
    /// </summary>
    private Task OnRemoveAllAsync() =>
        UserDialogs.ShowDialogMessageAsync(
            UserDialogNotifierType.Warning,
            L10n["RemoveAllEffectsMessage"],
            L10n["RemoveAllEffectsTitle"],
            L10n["Delete"],
            () => { ViewModel.RemoveAllEffects(); return Task.CompletedTask; },
            L10n["Cancel"]);

    // ─── Lifecycle ───

    protected override void OnInitialized()
    {
        // The view model gets the page's media helper before any rendering that may rely on it.
        ViewModel.MediaHelper = MediaHelper;
        // Every subscription made here has a matching unsubscribe in Dispose; a new one must be
        // added to both places.
        ViewModel.PropertyChanged += OnViewModelChanged;
        ViewModel.ActiveEffects.CollectionChanged += OnCollectionChanged;
        L10n.CultureChanged += OnCultureChanged;
        TestQueue.Completed += OnTestJobCompleted;
    }

    private void OnTestJobCompleted(AiAssetTestJob job)
    {
        // Results from other tabs, or arriving after disposal, are ignored so that only this tab's
        // view model handles them.
        if (_disposed || job.TabId != AiEffectsViewModel.AiAssetsTabId) return;
        ViewModel.OnTestJobCompleted(job);
    }

    /// <summary>
    /// Prevents any render queued before disposal from running once the component is torn down.
    /// </summary>
    protected override bool ShouldRender() => !_disposed;

    /// <summary>
    /// These events may come from other threads, so InvokeAsync moves StateHasChanged onto the
    /// renderer's context; the _disposed check skips work after teardown.
    /// </summary>
    private async void OnViewModelChanged(object? sender, PropertyChangedEventArgs e) { if (!_disposed) await InvokeAsync(StateHasChanged); }
    private async void OnCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e) { if (!_disposed) await InvokeAsync(StateHasChanged); }
    private async void OnCultureChanged() { if (!_disposed) await InvokeAsync(StateHasChanged); }

    public void Dispose()
    {
        // Set first so that any handler still running sees the tab as closed before the
        // subscriptions are removed.
        _disposed = true;
        ViewModel.PropertyChanged -= OnViewModelChanged;
        ViewModel.ActiveEffects.CollectionChanged -= OnCollectionChanged;
        L10n.CultureChanged -= OnCultureChanged;
        TestQueue.Completed -= OnTestJobCompleted;
        // Called last, once no handler of this tab can reach the view model any more.
        ViewModel.OnTabClosed();
    }
}

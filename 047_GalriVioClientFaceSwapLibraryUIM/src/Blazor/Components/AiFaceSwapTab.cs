/*
 * Renders the face-swap tab by hand with RenderTreeBuilder: a surprise-effect toggle, the event's
 * gallery grid, the cards of the selected gallery with any pending uploads, and the add-images,
 * new-gallery, edit and confirm dialogs. Every value shown and every action goes through the
 * injected AiFaceSwapViewModel. The component itself keeps only the two drag indexes and its
 * disposed flag. The small helpers each wrap their markup in a region so they can number their own
 * frames from zero. OnInitialized subscribes to view-model and culture changes and loads the
 * galleries, and each change re-renders through InvokeAsync until Dispose unsubscribes.
 */
using System.ComponentModel;
using GalriVio.Client.AuthLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.FaceSwapLibrary.Models.ViewModels;
using GalriVio.Client.FaceSwapLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.FileManagementLibrary.UI.MAUI.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.UserDataLibrary.Core.Enums;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace GalriVio.Client.FaceSwapLibrary.UI.MAUI.Blazor.Components;

/// <summary>
/// The face-swap tab of the AI-assets page: the event's galleries, the target images of the
/// selected gallery, and the new/edit gallery forms. All state lives in AiFaceSwapViewModel.
/// </summary>
public class AiFaceSwapTab : ComponentBase, IDisposable
{
    /// <summary>
    /// Set by Dispose; it stops both re-rendering and the change handlers once the component is
    /// gone.
    /// </summary>
    private bool _disposed;
    // Index of the gallery or card being dragged, for the drop that reorders it.
    private int _dragGalleryIndex = -1;
    private int _dragCardIndex = -1;

    /// <summary>
    /// The renderer fills these injected properties before OnInitialized runs, so they are never
    /// read while still default.
    /// </summary>
    [Inject] private AiFaceSwapViewModel ViewModel { get; set; } = default!;
    [Inject] private FilePickerService FilePicker { get; set; } = default!;
    [Inject] private SettingsL10n L10n { get; set; } = default!;
    [Inject] private BlazorMediaHelperService MediaHelper { get; set; } = default!;

    /// <summary>
    /// Sequence numbers are fixed per source position, not per item, so the diff can match frames
    /// between renders. Loops reuse one number and rely on SetKey to tell items apart.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // ─── Surprise Effect ───
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "settings-section");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "settings-label");
        Text(builder, 4, "div", "settings-label-title", L10n["SurpriseEffect"]);
        Text(builder, 5, "div", "settings-label-desc", L10n["SurpriseEffectDesc"]);
        builder.CloseElement();
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "settings-cards");
        builder.OpenElement(8, "label");
        builder.AddAttribute(9, "class", "toggle-switch");
        builder.OpenElement(10, "input");
        builder.AddAttribute(11, "type", "checkbox");
        builder.AddAttribute(12, "checked", ViewModel.SurpriseEffect);
        // For a checkbox the change event carries a boolean, so the pattern match turns anything
        // else, including null, into false.
        builder.AddAttribute(13, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => ViewModel.SurpriseEffect = e.Value is true));
        builder.CloseElement();
        builder.AddMarkupContent(14, "<span class=\"toggle-slider\"></span>");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // ─── Galleries of the event ───
        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "ai-section");
        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "ai-section-header");
        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "class", "ai-section-header-text");
        builder.OpenElement(26, "h2");
        builder.AddContent(27, L10n["AIFaceSwap"]);
        builder.AddMarkupContent(28, " ");
        // While galleries are still pending, the badge reads loaded out of total: 3 loaded of 5
        // gives "3/5". Otherwise it shows just the loaded count.
        Text(builder, 29, "span", "count-badge",
            ViewModel.PendingGalleryCount > 0 ? $"{ViewModel.Galleries.Count}/{ViewModel.TotalGalleryCount}" : ViewModel.Galleries.Count.ToString());
        builder.CloseElement();
        Text(builder, 30, "p", null, L10n["AiAssetsFaceSwapTabDesc"]);
        builder.CloseElement();
        builder.OpenElement(31, "div");
        builder.AddAttribute(32, "class", "ai-section-header-actions");
        Button(builder, 33, "btn-outline", L10n["CreateNewGallery"], () => { ViewModel.OpenNewGalleryModal(); return Task.CompletedTask; });
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(34, "div");
        builder.AddAttribute(35, "class", "gallery-grid");
        // A copy, so the loop works on a fixed list even if the view model's collection changes
        // during the render.
        var galleries = ViewModel.Galleries.ToList();
        for (var i = 0; i < galleries.Count; i++)
        {
            var gallery = galleries[i];
            // The lambdas below capture this copy; capturing the loop variable itself would give
            // every card the final value of i.
            var index = i;
            builder.OpenElement(36, "div");
            builder.AddAttribute(37, "class", "gallery-card" + (gallery == ViewModel.SelectedGallery ? " selected" : ""));
            // Keying by LocalId lets the diff keep each card's DOM element with its gallery when
            // the order changes, for example after a drag.
            builder.SetKey(gallery.LocalId);
            builder.AddAttribute(38, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewModel.SelectGallery(gallery)));
            // Uses sequence numbers 42 to 45. Dragstart stores this card's position in the field,
            // and a drop on another card passes both positions to the view model: dragging index 0
            // onto index 2 calls ReorderGalleryByIndex(0, 2).
            Draggable(builder, 42, () => _dragGalleryIndex = index, () => ViewModel.ReorderGalleryByIndex(_dragGalleryIndex, index));
            Cover(builder, 39, gallery.MediaLocalId, gallery.Title);
            Text(builder, 40, "div", "gallery-card-input", $"{gallery.Title} ({ViewModel.GetTargetCountByGallery(gallery.LocalId)})");
            builder.CloseElement();
        }
        if (ViewModel.IsGalleryLoading) Text(builder, 41, "span", "pending-importing", L10n["Loading"]);
        builder.CloseElement();
        builder.CloseElement();

        // ─── Images of the selected gallery ───
        if (ViewModel.HasSelectedGallery)
        {
            // The null-forgiving operator relies on the HasSelectedGallery check just above.
            var gallery = ViewModel.SelectedGallery!;
            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "class", "ai-section");
            builder.OpenElement(52, "div");
            builder.AddAttribute(53, "class", "ai-section-header");
            Text(builder, 54, "h2", null, ViewModel.SelectedGalleryName);
            builder.OpenElement(55, "div");
            builder.AddAttribute(56, "class", "ai-section-header-actions");
            Button(builder, 57, "btn-outline", L10n["AddImages"], () => { ViewModel.OpenAddImagesModal(); return Task.CompletedTask; });
            Button(builder, 58, "btn-outline", L10n["EditGallery"],
                () => { ViewModel.OpenEditGalleryModal(gallery.MediaLocalId > 0 ? MediaHelper.GetMediaSrc(gallery.MediaLocalId, FileType.Image) : ""); return Task.CompletedTask; });
            if (ViewModel.SelectedGalleryIsDefault)
                Button(builder, 59, "btn-outline", L10n["RestoreDefaultGallery"], () => { ViewModel.OpenRestoreConfirm(); return Task.CompletedTask; });
            Button(builder, 60, "btn-outline", L10n["DeleteGallery"], () => { ViewModel.OpenDeleteConfirmModal(); return Task.CompletedTask; });
            builder.CloseElement();
            builder.CloseElement();
            // Shown while a default gallery is being restored; the × only dismisses this overlay
            // through the view model.
            if (ViewModel.IsRestoringDefault)
            {
                builder.OpenElement(61, "div");
                builder.AddAttribute(65, "class", "pending-importing");
                builder.AddContent(66, $"{L10n["Loading"]} {ViewModel.RestoreProgressText} ");
                Button(builder, 67, "modal-close", "×", () => { ViewModel.DismissRestoreOverlay(); return Task.CompletedTask; });
                builder.CloseElement();
            }

            builder.OpenElement(62, "div");
            builder.AddAttribute(63, "class", "gallery-grid");
            // Cards are deduplicated by LocalId because RenderCard keys each card by it, and
            // Blazor rejects two siblings with the same key.
            var cards = ViewModel.Cards.DistinctBy(c => c.LocalId).ToList();
            for (var i = 0; i < cards.Count; i++)
                RenderCard(builder, cards[i], i);
            // Pending uploads render after the real cards as skeleton cards, without keys or drag
            // handlers.
            foreach (var pending in ViewModel.PendingUploads.ToList())
            {
                // The image shows as soon as its record is claimed; the face detection follows.
                builder.OpenElement(64, "div");
                builder.AddAttribute(68, "class", "gallery-card ai-motion-skel-card");
                Cover(builder, 69, pending.MediaLocalId, pending.FileName);
                builder.AddContent(70, pending.FileName);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        // This instance is always rendered with ForNewGallery left unset, and its uploads become
        // cards of the selected gallery.
        builder.OpenComponent<AiFaceSwapAddImagesModal>(70);
        builder.AddComponentParameter(71, "ViewModel", ViewModel);
        builder.AddComponentParameter(72, "OnUploadFiles", EventCallback.Factory.Create(this, () => UploadFilesAsync(false)));
        builder.CloseComponent();

        if (ViewModel.ShowNewGalleryModal) RenderNewGalleryModal(builder);
        if (ViewModel.ShowEditGalleryModal) RenderEditGalleryModal(builder);
        if (ViewModel.ShowDeleteConfirmModal)
            RenderConfirm(builder, 80, L10n["DeleteGallery"], L10n["DeleteGalleryConfirmation"], L10n["Cancel"], ViewModel.CloseDeleteConfirmModal,
                L10n["Delete"], ViewModel.DeleteSelectedGallery);
        if (ViewModel.ShowRestoreConfirm)
            RenderConfirm(builder, 81, L10n["RestoreDefaultGalleriesTitle"], L10n["RestoreDefaultGalleryConfirmation"], L10n["Back"], ViewModel.CloseRestoreConfirm,
                L10n["Restore"], () => { ViewModel.CloseRestoreConfirm(); return ViewModel.RestoreDefaultGalleryAsync(); });
        // Confirms deleting the library galleries ticked in the new-gallery form's existing list;
        // its button shows how many of them can be deleted.
        if (ViewModel.ShowExistingDeleteConfirm)
            RenderConfirm(builder, 82, L10n["DeleteGallery"], L10n["DeleteGalleryConfirmation"], L10n["Cancel"], ViewModel.CloseExistingDeleteConfirm,
                $"{L10n["Delete"]} ({ViewModel.SelectedDeletableExistingCount})", ViewModel.DeleteSelectedExistingGalleriesAsync);

        // The new-gallery instance renders on top of the new-gallery form.
        builder.OpenComponent<AiFaceSwapAddImagesModal>(73);
        builder.AddComponentParameter(74, "ViewModel", ViewModel);
        builder.AddComponentParameter(75, "ForNewGallery", true);
        // Its uploads call UploadFilesAsync(true), so picked files are staged for the new gallery
        // rather than turned into cards.
        builder.AddComponentParameter(76, "OnUploadFiles", EventCallback.Factory.Create(this, () => UploadFilesAsync(true)));
        builder.CloseComponent();
    }

    /// <summary>
    /// Renders one target card: its cover with face boxes, the face toggles, a remove button and an
    /// editable title. The card's position in the deduplicated list is what the drag handlers pass
    /// to ReorderCardByIndex.
    /// </summary>
    private void RenderCard(RenderTreeBuilder builder, FaceSwapTargetViewModel card, int index)
    {
        builder.OpenElement(100, "div");
        builder.AddAttribute(101, "class", "gallery-card");
        builder.SetKey(card.LocalId);
        // Sequence numbers 119 to 122 hold the drag attributes.
        Draggable(builder, 119, () => _dragCardIndex = index, () => ViewModel.ReorderCardByIndex(_dragCardIndex, index));
        builder.OpenElement(102, "div");
        builder.AddAttribute(103, "class", "gallery-card-image");
        builder.AddAttribute(104, "style", "position:relative;");
        Cover(builder, 105, card.MediaLocalId, card.Title);
        builder.OpenComponent<FaceSwapTargetFaceBoxes>(106);
        builder.AddComponentParameter(107, "Item", card);
        builder.CloseComponent();
        builder.OpenElement(108, "div");
        builder.AddAttribute(109, "class", "gallery-card-actions");
        // With several faces each one can be switched off; the view model keeps at least one on.
        var faces = card.FaceTargets;
        // Toggles appear only with two or more faces. Each button is labelled from 1, so face
        // index 0 shows as "1", and it carries "active" while that face is enabled.
        if (faces.Count > 1)
            foreach (var face in faces)
                Button(builder, 110, "gallery-action-btn" + (face.Disabled ? "" : " active"), (face.Index + 1).ToString(),
                    () => { ViewModel.ToggleFace(card, face.Index); return Task.CompletedTask; });
        Button(builder, 111, "gallery-action-btn remove", L10n["Remove"], () => { ViewModel.RemoveCard(card); return Task.CompletedTask; });
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(112, "div");
        builder.AddAttribute(113, "class", "gallery-card-input");
        builder.OpenElement(114, "input");
        builder.AddAttribute(115, "type", "text");
        builder.AddAttribute(116, "value", card.Title);
        builder.AddAttribute(117, "placeholder", L10n["EnterDisplayName"]);
        // The title is written straight onto the card model on change, when the field is
        // committed. It is not updated per keystroke and not through a view-model method.
        builder.AddAttribute(118, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => card.Title = e.Value?.ToString() ?? string.Empty));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// OpenModal leaves overlay, dialog and body open. Each branch closes the body itself, so the
    /// three closes at the end close the footer, the dialog and the overlay.
    /// </summary>
    private void RenderNewGalleryModal(RenderTreeBuilder builder)
    {
        OpenModal(builder, 200, L10n["CreateNewGallery"], ViewModel.CloseNewGalleryModal);
        // NewGalleryStep picks the view: "existing" lists library galleries to add, and any other
        // value shows the name-and-images form.
        if (ViewModel.NewGalleryStep == "existing")
        {
            // Galleries of the library that are not in the event yet can be added as they are.
            foreach (var g in ViewModel.AllGalleries.Where(g => g.NotAddedToCurrentEvent).ToList())
            {
                builder.OpenElement(210, "label");
                builder.AddAttribute(211, "class", "form-group");
                builder.SetKey(g.LocalId);
                builder.OpenElement(212, "input");
                builder.AddAttribute(213, "type", "checkbox");
                builder.AddAttribute(214, "checked", ViewModel.IsExistingSelected(g.LocalId));
                builder.AddAttribute(215, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs _) => ViewModel.ToggleExistingCollection(g)));
                builder.CloseElement();
                builder.AddContent(216, " " + g.Title);
                builder.CloseElement();
            }
            // Closes the modal body opened by OpenModal before the footer starts.
            builder.CloseElement();
            builder.OpenElement(217, "div");
            builder.AddAttribute(218, "class", "modal-footer");
            Button(builder, 219, "btn-outline", L10n["Back"], () => { ViewModel.ShowNgStep("choose"); return Task.CompletedTask; });
            // Delete appears only when some ticked galleries can be deleted; it opens the confirm
            // dialog rendered in BuildRenderTree.
            if (ViewModel.SelectedDeletableExistingCount > 0)
                Button(builder, 221, "btn-outline", L10n["Delete"], () => { ViewModel.OpenExistingDeleteConfirm(); return Task.CompletedTask; });
            Button(builder, 220, "btn-purple", $"{L10n["AddSelected"]} ({ViewModel.SelectedExistingCount})", ViewModel.AddExistingGalleries);
        }
        else
        {
            builder.OpenElement(230, "div");
            // The form group gets "input-error" whenever NewGalleryNameError is set.
            builder.AddAttribute(231, "class", "form-group" + (ViewModel.NewGalleryNameError ? " input-error" : ""));
            Text(builder, 232, "label", "form-label", L10n["NewGalleryName"]);
            Input(builder, 233, ViewModel.NewGalleryName, v => ViewModel.NewGalleryName = v, L10n["GalleryNamePlaceholder"]);
            builder.CloseElement();
            builder.OpenElement(234, "div");
            builder.AddAttribute(235, "class", "form-group");
            // The count adds the staged files and the library images: 2 staged and 3 from the
            // library give 5.
            Text(builder, 236, "div", "form-hint",
                $"{L10n["Images"]}: {ViewModel.NewGalleryPendingImages.Count + ViewModel.NewGalleryPendingTargets.Count}");
            // The staged images and library images, each with its remove button.
            foreach (var img in ViewModel.NewGalleryPendingImages.ToList())
                Button(builder, 243, "gallery-action-btn remove", $"{img.Name} ×", () => { ViewModel.RemoveNewGalleryPendingImage(img); return Task.CompletedTask; });
            foreach (var target in ViewModel.NewGalleryPendingTargets.ToList())
                Button(builder, 244, "gallery-action-btn remove", $"{target.Name} ×", () => { ViewModel.RemoveNewGalleryPendingTarget(target); return Task.CompletedTask; });
            Button(builder, 237, "btn-outline", L10n["AddImages"], () => { ViewModel.OpenAddImagesModalForNewGallery(); return Task.CompletedTask; });
            Button(builder, 238, "btn-outline", L10n["UseExisting"], () => { ViewModel.ShowNgStep("existing"); return Task.CompletedTask; });
            builder.CloseElement();
            // Closes the modal body before the footer.
            builder.CloseElement();
            builder.OpenElement(239, "div");
            builder.AddAttribute(240, "class", "modal-footer");
            Button(builder, 241, "btn-outline", L10n["Cancel"], () => { ViewModel.CloseNewGalleryModal(); return Task.CompletedTask; });
            Button(builder, 242, "btn-purple", L10n["CreateGallery"], ViewModel.SaveNewGallery);
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderEditGalleryModal(RenderTreeBuilder builder)
    {
        OpenModal(builder, 300, L10n["EditGallery"], ViewModel.CloseEditGalleryModal);
        builder.OpenElement(310, "div");
        builder.AddAttribute(311, "class", "form-group" + (ViewModel.EditGalleryNameError ? " input-error" : ""));
        Text(builder, 312, "label", "form-label", L10n["Name"]);
        Input(builder, 313, ViewModel.EditGalleryName, v => ViewModel.EditGalleryName = v, L10n["GalleryNamePlaceholder"]);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(314, "div");
        builder.AddAttribute(315, "class", "modal-footer");
        Button(builder, 316, "btn-outline", L10n["Cancel"], () => { ViewModel.CloseEditGalleryModal(); return Task.CompletedTask; });
        // The save button is hidden while EditSaving is true, so a save in progress cannot be
        // started a second time from here.
        if (!ViewModel.EditSaving)
            Button(builder, 317, "btn-purple", L10n["Save"], ViewModel.SaveEditGallery);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Wrapped in a region so its inner numbers start at 0 and can repeat across the three confirm
    /// dialogs. Both the header × and the cancel button call cancel.
    /// </summary>
    private void RenderConfirm(RenderTreeBuilder b, int seq, string title, string message, string cancelText, Action cancel, string confirmText, Func<Task> confirm)
    {
        b.OpenRegion(seq);
        OpenModal(b, 0, title, cancel);
        Text(b, 10, "p", null, message);
        // Closes the modal body so the footer sits beside it inside the dialog.
        b.CloseElement();
        b.OpenElement(11, "div");
        b.AddAttribute(12, "class", "modal-footer");
        Button(b, 13, "btn-outline", cancelText, () => { cancel(); return Task.CompletedTask; });
        Button(b, 14, "btn-purple", confirmText, confirm);
        b.CloseElement();
        b.CloseElement();
        b.CloseElement();
        b.CloseRegion();
    }

    // A card that is dragged onto another takes its place.
    private void Draggable(RenderTreeBuilder b, int seq, Action dragStart, Action drop)
    {
        // Uses seq through seq+3, so callers must leave those four numbers free.
        b.AddAttribute(seq, "draggable", "true");
        b.AddAttribute(seq + 1, "ondragstart", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.DragEventArgs>(this, dragStart));
        // Preventing the default on dragover is what lets the browser fire drop on this element at
        // all.
        b.AddEventPreventDefaultAttribute(seq + 2, "ondragover", true);
        b.AddAttribute(seq + 3, "ondrop", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.DragEventArgs>(this, drop));
    }

    // Opens overlay, dialog, header and body; the caller closes body (then its footer), dialog and overlay.
    private void OpenModal(RenderTreeBuilder b, int seq, string title, Action close)
    {
        // Uses seq through seq+9.
        b.OpenElement(seq, "div");
        b.AddAttribute(seq + 1, "class", "modal-overlay open");
        b.OpenElement(seq + 2, "div");
        b.AddAttribute(seq + 3, "class", "modal");
        b.OpenElement(seq + 4, "div");
        b.AddAttribute(seq + 5, "class", "modal-header");
        Text(b, seq + 6, "div", "modal-title", title);
        Button(b, seq + 7, "modal-close", "×", () => { close(); return Task.CompletedTask; });
        b.CloseElement();
        b.OpenElement(seq + 8, "div");
        b.AddAttribute(seq + 9, "class", "modal-body modal-form");
    }

    private static void Text(RenderTreeBuilder b, int seq, string tag, string? cls, string text)
    {
        b.OpenRegion(seq);
        b.OpenElement(0, tag);
        // A null class omits the attribute instead of writing an empty one.
        if (cls != null) b.AddAttribute(1, "class", cls);
        b.AddContent(2, text);
        b.CloseElement();
        b.CloseRegion();
    }

    private void Cover(RenderTreeBuilder b, int seq, int mediaLocalId, string? alt)
    {
        b.OpenRegion(seq);
        // A media id of 0 or less means no cover, and a localized placeholder is shown instead.
        if (mediaLocalId > 0)
        {
            b.OpenElement(0, "img");
            b.AddAttribute(1, "src", MediaHelper.GetMediaSrc(mediaLocalId, FileType.Image));
            b.AddAttribute(2, "alt", alt);
            b.CloseElement();
        }
        else
        {
            Text(b, 3, "span", "gallery-card-nocover", L10n["NoCoverSet"]);
        }
        b.CloseRegion();
    }

    // Buttons stop the click so a surrounding card's own handler does not run as well.
    private void Button(RenderTreeBuilder b, int seq, string cls, string text, Func<Task> onClick)
    {
        b.OpenRegion(seq);
        b.OpenElement(0, "button");
        // type="button" keeps the button from submitting any surrounding form.
        b.AddAttribute(1, "type", "button");
        b.AddAttribute(2, "class", cls);
        b.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        b.AddEventStopPropagationAttribute(4, "onclick", true);
        b.AddContent(5, text);
        b.CloseElement();
        b.CloseRegion();
    }

    private void Input(RenderTreeBuilder b, int seq, string value, Action<string> set, string placeholder)
    {
        b.OpenRegion(seq);
        b.OpenElement(0, "input");
        b.AddAttribute(1, "class", "form-input");
        b.AddAttribute(2, "value", value);
        b.AddAttribute(3, "placeholder", placeholder);
        // Unlike the card title, these inputs update the view model on every keystroke.
        b.AddAttribute(4, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => set(e.Value?.ToString() ?? "")));
        b.CloseElement();
        b.CloseRegion();
    }

    // ─── Actions ───

    /// <summary>
    /// "Upload files" of the add-images popup: for the new-gallery form the files are staged
    /// (their paths are imported on save); otherwise each file becomes a target of the selected gallery.
    /// </summary>
    private async Task UploadFilesAsync(bool forNewGallery)
    {
        // Nothing happens when the picker fails, is cancelled or returns no files, and the popup
        // stays open in that case.
        var picked = await FilePicker.PickAsync(FileType.Image, multipleAllowed: true);
        if (!picked.Success || picked.FileResults == null || picked.FileResults.Count == 0) return;
        // The popup closes before any import, so the grid can show the pending cards as they are
        // added.
        ViewModel.CloseAddImagesModal();
        // The gallery is read once, so every file goes to the gallery that was selected when the
        // upload began, even if the selection changes during the awaits. The value is -1 when no
        // gallery is selected.
        var galleryLocalId = ViewModel.SelectedGallery?.LocalId ?? -1;
        foreach (var file in picked.FileResults)
        {
            var name = Path.GetFileName(file.FullPath);
            if (forNewGallery)
                ViewModel.AddNewGalleryPendingImage(name, file.FullPath);
            else
            {
                // Files are handled one at a time. A pending entry is added first, then its media
                // is imported so the skeleton shows the image, and then card creation is awaited.
                var pending = ViewModel.AddPendingUpload(name);
                pending.MediaLocalId = ViewModel.ImportImageOnly(file.FullPath);
                await ViewModel.AddCardFromPath(file.FullPath, galleryLocalId, pending);
            }
        }
    }

    // ─── Lifecycle ───

    protected override void OnInitialized()
    {
        // Handlers are attached here and removed in Dispose; without the removal the view model
        // and L10n would keep calling a removed component.
        ViewModel.PropertyChanged += OnViewModelChanged;
        L10n.CultureChanged += OnCultureChanged;
        // The galleries are loaded and one is made sure to be selected before the first render.
        ViewModel.LoadGalleries();
        ViewModel.EnsureGallerySelected();
    }

    /// <summary>
    /// Once disposed, the component refuses further renders.
    /// </summary>
    protected override bool ShouldRender() => !_disposed;

    /// <summary>
    /// Change events may arrive off the renderer's thread, so InvokeAsync moves StateHasChanged
    /// onto the component's dispatcher.
    /// </summary>
    private async void OnViewModelChanged(object? sender, PropertyChangedEventArgs e) { if (!_disposed) await InvokeAsync(StateHasChanged); }
    private async void OnCultureChanged() { if (!_disposed) await InvokeAsync(StateHasChanged); }

    public void Dispose()
    {
        // The flag is set before unsubscribing, so a handler that is already running skips its
        // re-render.
        _disposed = true;
        ViewModel.PropertyChanged -= OnViewModelChanged;
        L10n.CultureChanged -= OnCultureChanged;
    }
}

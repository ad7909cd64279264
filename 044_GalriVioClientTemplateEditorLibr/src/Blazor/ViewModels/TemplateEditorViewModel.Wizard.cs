/*
 * Runs the template-creation wizard of the editor view model and turns its choices into a new
 * canvas. The load methods fill the layout, style-theme and capture-mode lists, and NextStep and
 * PreviousStep move CurrentStep between 1 and 5, gated by CanGoNext. CreateTemplateFromWizard
 * reads the chosen format, layout, theme and modes, places slots with CalculateSlotPositions, adds
 * theme decorations and the optional QR and logo layers, then resets the editor session and keeps
 * a signature of the choices for the first save. Another path copies an existing template into the
 * current event and opens the copy, or opens the source if the copy fails. Edits are saved by a
 * two-second debounced auto-save, and most actions log telemetry when a logger is present.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using GalriVio.Client.MediaTransformersBaseLibrary.Models.LayerEditor;
using GalriVio.Client.TemplateManagementLibrary.Models.Entities;
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.LocalDatabaseLibrary.Models;
using GalriVio.Client.TemplateManagementLibrary.Services;
using GalriVio.UserDataLibrary.Core.Models.SettingsEntry;
using GalriVio.TemplateManagementLibrary.Core.Enums;
using TemplateLayer = GalriVio.Client.TemplateManagementLibrary.UI.MAUI.Blazor.ViewModels.TemplateLayer;
using LayerTypes = GalriVio.Client.TemplateManagementLibrary.UI.MAUI.Blazor.ViewModels.LayerTypes;

namespace GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Blazor.ViewModels;

public partial class TemplateEditorViewModel : ObservableObject
{
    /// <summary>
    /// The list is the same for every format; the format only has to be set, and with no format the
    /// list is left empty.
    /// </summary>
    private void LoadLayoutsForFormat()
    {
        if (SelectedFormat == null) { LayoutOptions = new(); return; }

        // Every preview draws its slots with currentColor for fill and stroke, so the thumbnails
        // take the text color of the element around them.
        const string S = "<rect x='6' y='6' width='88' height='88' rx='3' fill='currentColor' opacity='0.12' stroke='currentColor' stroke-width='1.5'/>";

        // Each PhotoSlots value equals the number of positions CalculateSlotPositions returns for
        // the same id, for example 3 for "collage" and 8 for "grid8"; change both together.
        var layouts = new List<LayoutOption>
        {
            new LayoutOption { Id = "single", Name = "Single", NameKey = "LayoutSingle", PhotoSlots = 1,
                PreviewSvg = S },
            new LayoutOption { Id = "sidebyside", Name = "Side by Side", NameKey = "LayoutSideBySide", PhotoSlots = 2,
                PreviewSvg = "<rect x='4' y='6' width='43' height='88' rx='3' fill='currentColor' opacity='0.12' stroke='currentColor' stroke-width='1.5'/><rect x='53' y='6' width='43' height='88' rx='3' fill='currentColor' opacity='0.12' stroke='currentColor' stroke-width='1.5'/>" },
            new LayoutOption { Id = "stack", Name = "Top & Bottom", NameKey = "LayoutTopBottom", PhotoSlots = 2,
                PreviewSvg = "<rect x='6' y='4' width='88' height='43' rx='3' fill='currentColor' opacity='0.12' stroke='currentColor' stroke-width='1.5'/><rect x='6' y='53' width='88' height='43' rx='3' fill='currentColor' opacity='0.12' stroke='currentColor' stroke-width='1.5'/>" },
            new LayoutOption { Id = "biglittle", Name = "Big + Small", NameKey = "LayoutBigSmall", PhotoSlots = 2,
                PreviewSvg = "<rect x='4' y='4' width='60' height='92' rx='3' fill='currentColor' opacity='0.12' stroke='currentColor' stroke-width='1.5'/><rect x='70' y='50' width='26' height='46' rx='3' fill='currentColor' opacity='0.12' stroke='currentColor' stroke-width='1.5'/>" },
            new LayoutOption { Id = "triptych", Name = "Triptych", NameKey = "LayoutTriptych", PhotoSlots = 3,
                PreviewSvg = "<rect x='3' y='6' width='28' height='88' rx='2' fill='currentColor' opacity='0.12' stroke='currentColor' stroke-width='1.5'/><rect x='36' y='6' width='28' height='88' rx='2' fill='currentColor' opacity='0.12' stroke='currentColor' stroke-width='1.5'/><rect x='69' y='6' width='28' height='88' rx='2' fill='currentColor' opacity='0.12' stroke='currentColor' stroke-width='1.5'/>" },
            new LayoutOption { Id = "stack3", Name = "3 Row", NameKey = "LayoutThreeRow", PhotoSlots = 3,
                PreviewSvg = "<rect x='6' y='3' width='88' height='28' rx='2' fill='currentColor' opacity='0.12' stroke='currentColor' stroke-width='1.5'/><rect x='6' y='36' width='88' height='28' rx='2' fill='currentColor' opacity='0.12' stroke='currentColor' stroke-width='1.5'/><rect x='6' y='69' width='88' height='28' rx='2' fill='currentColor' opacity='0.12' stroke='currentColor' stroke-width='1.5'/>" },
            new LayoutOption { Id = "collage", Name = "Collage", NameKey = "LayoutCollage", PhotoSlots = 3,
                PreviewSvg = "<rect x='4' y='4' width='55' height='92' rx='3' fill='currentColor' opacity='0.12' stroke='currentColor' stroke-width='1.5'/><rect x='64' y='4' width='32' height='44' rx='2' fill='currentColor' opacity='0.12' stroke='currentColor' stroke-width='1.5'/><rect x='64' y='52' width='32' height='44' rx='2' fill='currentColor' opacity='0.12' stroke='currentColor' stroke-width='1.5'/>" },
            new LayoutOption { Id = "lshape", Name = "L-Shape", NameKey = "LayoutLShape", PhotoSlots = 3,
                PreviewSvg = "<rect x='4' y='4' width='60' height='43' rx='2' fill='currentColor' opacity='0.12' stroke='currentColor' stroke-width='1.5'/><rect x='4' y='53' width='28' height='43' rx='2' fill='currentColor' opacity='0.12' stroke='currentColor' stroke-width='1.5'/><rect x='38' y='53' width='58' height='43' rx='2' fill='currentColor' opacity='0.12' stroke='currentColor' stroke-width='1.5'/>" },
            new LayoutOption { Id = "grid4", Name = "Grid 2×2", NameKey = "LayoutGrid2x2", PhotoSlots = 4,
                PreviewSvg = "<rect x='4' y='4' width='43' height='43' rx='2' fill='currentColor' opacity='0.12' stroke='currentColor' stroke-width='1.5'/><rect x='53' y='4' width='43' height='43' rx='2' fill='currentColor' opacity='0.12' stroke='currentColor' stroke-width='1.5'/><rect x='4' y='53' width='43' height='43' rx='2' fill='currentColor' opacity='0.12' stroke='currentColor' stroke-width='1.5'/><rect x='53' y='53' width='43' height='43' rx='2' fill='currentColor' opacity='0.12' stroke='currentColor' stroke-width='1.5'/>" },
            new LayoutOption { Id = "stack4", Name = "4 Row", NameKey = "LayoutFourRow", PhotoSlots = 4,
                PreviewSvg = "<rect x='6' y='2' width='88' height='21' rx='2' fill='currentColor' opacity='0.12' stroke='currentColor' stroke-width='1.5'/><rect x='6' y='27' width='88' height='21' rx='2' fill='currentColor' opacity='0.12' stroke='currentColor' stroke-width='1.5'/><rect x='6' y='52' width='88' height='21' rx='2' fill='currentColor' opacity='0.12' stroke='currentColor' stroke-width='1.5'/><rect x='6' y='77' width='88' height='21' rx='2' fill='currentColor' opacity='0.12' stroke='currentColor' stroke-width='1.5'/>" },
            new LayoutOption { Id = "mosaic", Name = "Mosaic", NameKey = "LayoutMosaic", PhotoSlots = 4,
                PreviewSvg = "<rect x='4' y='4' width='60' height='58' rx='2' fill='currentColor' opacity='0.12' stroke='currentColor' stroke-width='1.5'/><rect x='70' y='4' width='26' height='27' rx='2' fill='currentColor' opacity='0.12' stroke='currentColor' stroke-width='1.5'/><rect x='70' y='35' width='26' height='27' rx='2' fill='currentColor' opacity='0.12' stroke='currentColor' stroke-width='1.5'/><rect x='4' y='68' width='92' height='28' rx='2' fill='currentColor' opacity='0.12' stroke='currentColor' stroke-width='1.5'/>" },
            new LayoutOption { Id = "grid6", Name = "Grid 2×3", NameKey = "LayoutGrid2x3", PhotoSlots = 6,
                PreviewSvg = "<rect x='4' y='3' width='43' height='28' rx='2' fill='currentColor' opacity='0.12' stroke='currentColor' stroke-width='1.5'/><rect x='53' y='3' width='43' height='28' rx='2' fill='currentColor' opacity='0.12' stroke='currentColor' stroke-width='1.5'/><rect x='4' y='36' width='43' height='28' rx='2' fill='currentColor' opacity='0.12' stroke='currentColor' stroke-width='1.5'/><rect x='53' y='36' width='43' height='28' rx='2' fill='currentColor' opacity='0.12' stroke='currentColor' stroke-width='1.5'/><rect x='4' y='69' width='43' height='28' rx='2' fill='currentColor' opacity='0.12' stroke='currentColor' stroke-width='1.5'/><rect x='53' y='69' width='43' height='28' rx='2' fill='currentColor' opacity='0.12' stroke='currentColor' stroke-width='1.5'/>" },
            new LayoutOption { Id = "grid8", Name = "Grid 2×4", NameKey = "LayoutGrid2x4", PhotoSlots = 8,
                PreviewSvg = "<rect x='4' y='2' width='43' height='20' rx='2' fill='currentColor' opacity='0.12' stroke='currentColor' stroke-width='1.5'/><rect x='53' y='2' width='43' height='20' rx='2' fill='currentColor' opacity='0.12' stroke='currentColor' stroke-width='1.5'/><rect x='4' y='27' width='43' height='20' rx='2' fill='currentColor' opacity='0.12' stroke='currentColor' stroke-width='1.5'/><rect x='53' y='27' width='43' height='20' rx='2' fill='currentColor' opacity='0.12' stroke='currentColor' stroke-width='1.5'/><rect x='4' y='52' width='43' height='20' rx='2' fill='currentColor' opacity='0.12' stroke='currentColor' stroke-width='1.5'/><rect x='53' y='52' width='43' height='20' rx='2' fill='currentColor' opacity='0.12' stroke='currentColor' stroke-width='1.5'/><rect x='4' y='77' width='43' height='20' rx='2' fill='currentColor' opacity='0.12' stroke='currentColor' stroke-width='1.5'/><rect x='53' y='77' width='43' height='20' rx='2' fill='currentColor' opacity='0.12' stroke='currentColor' stroke-width='1.5'/>" }
        };
        // "single" is chosen by default; if it were missing, the first layout would be chosen, or
        // an empty id when the list is empty, which keeps CanGoNext false on step 4.
        LayoutOptions = layouts;
        if (!layouts.Any(l => l.Id == "single")) SelectedLayoutId = layouts.FirstOrDefault()?.Id ?? "";
        else SelectedLayoutId = "single";
    }

    private void LoadStyleThemes()
    {
        // Every id except "none" has a matching case in AddThemeDecorations. "none" has an empty
        // border and accent, so it adds no decorations and no edge padding.
        StyleThemes = new List<StyleTheme>
        {
            new StyleTheme { Id = "none", Name = "None", PreviewGradient = "linear-gradient(135deg, #f8f9fa, #e9ecef)", BorderColor = "", BackgroundColor = "#FFFFFF", AccentColor = "", TextColor = "#000000" },
            new StyleTheme { Id = "fun", Name = "Fun", PreviewGradient = "linear-gradient(135deg, #FFD3A5, #FD6585)",
                BorderColor = "#FD6585", BackgroundColor = "#FFF5F6", AccentColor = "#FD6585", TextColor = "#9B1B30" },
            new StyleTheme { Id = "wedding", Name = "Wedding", PreviewGradient = "linear-gradient(135deg, #fdfcfb, #e2d1c3)",
                BorderColor = "#d4a574", BackgroundColor = "#fdfcfb", AccentColor = "#d4a574", TextColor = "#6B4226" },
            new StyleTheme { Id = "neon", Name = "Neon", PreviewGradient = "linear-gradient(135deg, #0f0c29, #302b63)",
                BorderColor = "#00f5d4", BackgroundColor = "#0f0c29", AccentColor = "#00f5d4", TextColor = "#ffffff" },
            new StyleTheme { Id = "pastel", Name = "Pastel", PreviewGradient = "linear-gradient(135deg, #fbc2eb, #a6c1ee)",
                BorderColor = "#c9a0dc", BackgroundColor = "#fef6ff", AccentColor = "#c9a0dc", TextColor = "#5b3a6b" },
            new StyleTheme { Id = "holiday", Name = "Holiday", PreviewGradient = "linear-gradient(135deg, #a8edea, #fed6e3)",
                BorderColor = "#56CCF2", BackgroundColor = "#F0FFFE", AccentColor = "#56CCF2", TextColor = "#1a6b7a" },
            new StyleTheme { Id = "corporate", Name = "Corporate", PreviewGradient = "linear-gradient(135deg, #2d3436, #636e72)",
                BorderColor = "#2d3436", BackgroundColor = "#F8F9FA", AccentColor = "#2d3436", TextColor = "#2d3436" },
            new StyleTheme { Id = "retro", Name = "Retro", PreviewGradient = "linear-gradient(135deg, #f5af19, #f12711)",
                BorderColor = "#f5af19", BackgroundColor = "#FFF8E1", AccentColor = "#f5af19", TextColor = "#8B4513" }
        };
    }

    private void LoadModeOptions()
    {
        // Uses the template type picked earlier in the wizard, so the mode list follows that type.
        LoadModeOptions(_creatingTemplateType);
    }

    private void LoadModeOptions(TemplateType type)
    {
        // Only catalog entries that capture, are offered as create modes and are not locked for
        // this user become options, and the first one starts selected; an empty result leaves
        // nothing selected, so slots fall back to "capture".
        ModeOptions = TemplateLayerCatalog.ForTemplateType(type)
            .Where(t => t.UsesCapture && t.OfferAsCreateMode && !IsLayerTypeLocked(t.Key))
            .Select((t, i) => new ModeOption {
                Id = t.EditorId,
                Name = t.DisplayName,
                Gradient = $"linear-gradient(135deg, {t.GradientStart}, {t.GradientEnd})",
                IsSelected = i == 0
            })
            .ToList();
    }

    /// <summary>
    /// Steps 2 and 5 never block. Steps 3 and 4 need a format and a layout id, and any step outside
    /// 1–5 cannot advance.
    /// </summary>
    public bool CanGoNext => CurrentStep switch
    {
        1 => IsTypeChosen,
        2 => true,
        3 => !string.IsNullOrEmpty(SelectedFormatId),
        4 => !string.IsNullOrEmpty(SelectedLayoutId),
        5 => true,
        _ => false
    };

    /// <summary>
    /// Advances at most to step 5. Going past the last step is the job of CreateTemplateFromWizard,
    /// not of this method.
    /// </summary>
    public void NextStep()
    {
        if (!CanGoNext || CurrentStep >= 5) return;
        CurrentStep++;
        // The event is logged after the increment, so current_step is the step just entered.
        _telemetry?.Log("template_wizard_step_advanced", new (string, object)[]
        {
            ("current_step", CurrentStep),
            ("template_type", _creatingTemplateType.ToString()),
            ("format_id", _selectedFormatId ?? ""),
            ("layout_id", _selectedLayoutId ?? "")
        });
    }

    /// <summary>
    /// The local id of an existing template picked in the wizard, or null when none is picked. The
    /// private setter keeps HasSelectedEditorTemplate in step with it.
    /// </summary>
    public int? SelectedEditorTemplateLocalId
    {
        get => _selectedEditorTemplateLocalId;
        private set
        {
            // The change for HasSelectedEditorTemplate is raised only when the id really changes,
            // because SetProperty returns false when the value is equal.
            if (SetProperty(ref _selectedEditorTemplateLocalId, value))
            {
                OnPropertyChanged(nameof(HasSelectedEditorTemplate));
            }
        }
    }
    public bool HasSelectedEditorTemplate => _selectedEditorTemplateLocalId.HasValue;

    /// <summary>
    /// Picking the same id again raises no property change, but the telemetry event is still
    /// logged.
    /// </summary>
    public void SelectEditorTemplate(int localId)
    {
        SelectedEditorTemplateLocalId = localId;
        _telemetry?.Log("template_wizard_editor_selected", new (string, object)[]
        {
            ("template_local_id", localId),
            ("template_type", _creatingTemplateType.ToString())
        });
    }

    public void ClearEditorTemplateSelection()
    {
        SelectedEditorTemplateLocalId = null;
    }

    /// <summary>
    /// Does nothing unless a template is picked. Otherwise it closes the wizard and opens either a
    /// copy in the current event or the source itself.
    /// </summary>
    public void CloneAndContinueFromEditorTemplate()
    {
        if (!_selectedEditorTemplateLocalId.HasValue) return;

        // The id is read before the selection is cleared, because clearing sets the backing field
        // to null.
        var sourceLocalId = _selectedEditorTemplateLocalId.Value;
        SelectedEditorTemplateLocalId = null;
        _telemetry?.Log("template_wizard_clone_and_continue", new (string, object)[]
        {
            ("template_local_id", sourceLocalId),
            ("template_type", _creatingTemplateType.ToString())
        });

        // The modal closes before the copy is attempted, so a failed copy still leaves the user in
        // the editor.
        ShowWizardModal = false;

        // Add to current event's local library first. If that fails, edit the source
        // template id directly so the user can keep working instead of looping back.
        var newLocalId = 0;
        try
        {
            // A missing service, a null response or a thrown exception all leave newLocalId at 0,
            // which selects the fallback below.
            var repoResponse = _templateService?.AddTemplateToCurrentEvent(sourceLocalId);
            newLocalId = repoResponse?.ResponseObject?.TemplateLocalId ?? 0;
        }
        catch (Exception)
        {
            // Silent fallback: edit the source immediately
        }

        // Only a positive id counts as a successful copy.
        if (newLocalId > 0)
        {
            LoadTemplateForEditing(newLocalId);
        }
        else
        {
            LoadTemplateForEditing(sourceLocalId);
        }
    }

    /// <summary>
    /// Never goes below step 1, and it needs no CanGoNext check.
    /// </summary>
    public void PreviousStep()
    {
        if (CurrentStep <= 1) return;
        CurrentStep--;
        _telemetry?.Log("template_wizard_step_back", new (string, object)[]
        {
            ("current_step", CurrentStep),
            ("template_type", _creatingTemplateType.ToString())
        });
    }

    public void ToggleMode(string modeId)
    {
        // Exactly one mode stays selected when modeId matches; an id that matches nothing clears
        // every selection.
        foreach (var mode in ModeOptions)
            mode.IsSelected = mode.Id == modeId;
        // The items are changed in place, so the list property is raised by hand for the view to
        // re-render.
        OnPropertyChanged(nameof(ModeOptions));
        _telemetry?.Log("template_wizard_mode_selected", new (string, object)[]
        {
            ("mode_id", modeId ?? ""),
            ("layout_id", _selectedLayoutId ?? ""),
            ("template_type", _creatingTemplateType.ToString())
        });
    }

    /// <summary>
    /// Set to true by CreateTemplateFromWizard. The setter is public so the view can reset it after
    /// navigating, and SetProperty raises a change only when the value differs.
    /// </summary>
    public bool ShouldNavigateToEditor
    {
        get => _shouldNavigateToEditor;
        set => SetProperty(ref _shouldNavigateToEditor, value);
    }

    /// <summary>
    /// Finishes the wizard: a new template of the chosen type on the chosen format, one slot per
    /// position of the chosen layout (the selected modes in turn), the style's background and
    /// decorations, and the QR and logo layers as chosen. The editor opens on it unsaved; its first
    /// save inserts it with the wizard's signature.
    /// </summary>
    public void CreateTemplateFromWizard()
    {
        // Nothing is built unless both a format and a selected layout exist.
        var format = SelectedFormat;
        var layout = LayoutOptions.FirstOrDefault(IsLayoutSelected);
        if (format == null || layout == null) return;
        // The theme is null when none is selected. ThemeEdgePadding, AddThemeDecorations, the
        // signature and the background all handle null.
        var theme = StyleThemes.FirstOrDefault(IsThemeSelected);
        var modes = ModeOptions.Where(m => m.IsSelected).ToList();
        // Only the "custom" format uses the user-entered size; every other format uses its fixed
        // width and height.
        var (cw, ch) = format.Id == "custom" ? (CustomWidth, CustomHeight) : (format.Width, format.Height);
        // 20 px on a 1200 px side, the gap the slot and decoration examples above use.
        var gap = Math.Min(cw, ch) / 60.0;

        var layers = new List<TemplateLayer>();
        // Slots are inset by the theme edge padding. With a 1200×1800 canvas and any theme other
        // than none, that is a 20 px inset and a 20 px gap.
        foreach (var (x, y, w, h) in CalculateSlotPositions(layout.Id, layout.PhotoSlots, cw, ch, gap, ThemeEdgePadding(theme!, gap)))
        {
            // Modes are handed out in turn, so modes A and B over four slots give A, B, A, B.
            // PoseIndex counts each type's slots before this one, giving A1, B1, A2, B2.
            var type = modes.Count > 0 ? modes[layers.Count % modes.Count].Id : "capture";
            // Each kind's slots count their own poses, as the designs' capture and effect slots do.
            layers.Add(new TemplateLayer { Name = LayerTypes.GetName(type), Type = type, X = x, Y = y, Width = w, Height = h,
                PoseIndex = layers.Count(l => l.Type == type) + 1, ObjectFit = "cover" });
        }
        // Decorations are added after the slots, so they come later in the layer list. The
        // returned value is not used.
        AddThemeDecorations(layers, theme, cw, ch, gap, layers.Count);
        // A 100×100 QR layer sits 30 px from the right and bottom edges; its corner at cw - 130
        // plus its width ends at cw - 30.
        if (EnableQr)
            layers.Add(new TemplateLayer { Name = "QR Code", Type = "qr", X = cw - 130, Y = ch - 130, Width = 100, Height = 100 });
        // A 150×50 logo layer sits 30 px from the left and bottom edges. ImageData stays null when
        // no wizard logo is set or the media helper is missing.
        if (EnableLogo)
            layers.Add(new TemplateLayer { Name = "Logo", Type = "logo", X = 30, Y = ch - 80, Width = 150, Height = 50, ObjectFit = "contain",
                ImageData = _wizardLogo != null ? _blazorMediaHelperService?.GetMediaSrcSmall(_wizardLogo.LocalId) : null });

        // A new editor session, as LoadTemplateForEditing starts one, on a template not yet stored.
        Interlocked.Increment(ref _editorSessionSeq);
        // Undo and redo history from any earlier template must not apply to the new one.
        _undoStack.Clear();
        _redoStack.Clear();
        _loadedStateSnapshot = null;
        _lastManualSaveSnapshot = null;
        _eagerReuseJunctionLocalId = 0;
        _eagerReuseTemplateLocalId = 0;
        // The print options go back to off, so the new template does not inherit them from the
        // last one edited.
        _use2InchCut = _combineTwoUpToFourBySix = _printTwoAtOnce = false;
        // A null id marks the template as not yet stored, so its first save inserts it.
        EditingTemplateId = null;
        // The signature and the wizard flag are held until the first save, which writes them with
        // the new template.
        _pendingWizardSignature = BuildTemplateWizardSignature(_creatingTemplateType, format, layout, modes, theme!,
            EnableQr, EnableLogo, cw, ch);
        _pendingIsWizardGenerated = true;
        // Canvas size and layers are set only after the session reset above, so no earlier
        // snapshot or history refers to them.
        CanvasWidth = cw;
        CanvasHeight = ch;
        BackgroundColor = MakeSolidBg(theme?.BackgroundColor ?? "#FFFFFF");
        Layers = layers;
        SelectedLayerId = null;
        ZoomPercent = 100;
        ComputeMissingFonts();
        // Closing the modal, entering editor mode and raising the navigation flag together move
        // the user into the editor.
        ShowWizardModal = false;
        IsEditorMode = true;
        ShouldNavigateToEditor = true;
        // The background set above queued an auto-save; the template is stored when it is saved or
        // the editor is left.
        CancelPendingAutoSave();
        // QueueAutoSave sets this flag to true, so it is cleared after the cancel; otherwise an
        // untouched template would count as edited.
        _userEditedSinceInit = false;
    }

    /// <summary>Stable fingerprint for duplicate detection.</summary>
    private static string BuildTemplateWizardSignature(
        TemplateType templateType,
        FormatOption format,
        LayoutOption layout,
        IEnumerable<ModeOption> modes,
        StyleTheme theme,
        bool enableQr,
        bool enableLogo,
        int customW,
        int customH)
    {
        // Mode ids are sorted ordinally, so picking the same modes in a different order gives the
        // same signature. For example, a Photo template with format "custom", layout grid4,
        // modes m2 and m1, theme fun, QR on, logo off and size 1200×1800 gives
        // "templateWizard:v3:custom:grid4:m1,m2:fun:qr=1:logo=0:1200x1800".
        var modesKey = string.Join(",", modes.Select(m => m.Id).OrderBy(x => x, StringComparer.Ordinal));
        // Photo templates have no type segment, and the size suffix appears only for the
        // "custom" format. Any change to this layout gives different strings for the same choices,
        // so signatures built before the change will no longer match.
        return
            $"templateWizard:v3:{(templateType == TemplateType.Photo ? "" : $"{templateType}:")}{format.Id}:{layout.Id}:{modesKey}:{theme?.Id ?? "none"}:qr={(enableQr ? 1 : 0)}:logo={(enableLogo ? 1 : 0)}{(format.Id == "custom" ? $":{customW}x{customH}" : "")}";
    }

    /// <summary>Theme edge inset; zero when no theme is selected.</summary>
    private static double ThemeEdgePadding(StyleTheme theme, double gap)
    {
        // Every theme other than "none" insets the slots by one gap, leaving room for its frame or
        // bar.
        if (theme == null || theme.Id == "none") return 0;
        return gap;
    }

    /// <summary>Adds decor strokes / bars for the selected theme.</summary>
    private static int AddThemeDecorations(
        List<TemplateLayer> layers, StyleTheme? theme, int cw, int ch, double gap, int zi)
    {
        // No theme, or "none", adds no layers, and zi comes back unchanged.
        if (theme == null || theme.Id == "none") return zi;

        // Each decoration is locked, so the user cannot move it by accident. A theme id without a
        // case adds nothing.
        switch (theme.Id)
        {
            // For a 20 px gap, the frame sits 30 px in from every edge and is cw - 60 by ch - 60.
            case "wedding":
                layers.Add(new TemplateLayer
                {
                    Name = "Inner Frame", Type = "shape", ShapeType = "rect",
                    X = gap * 1.5, Y = gap * 1.5, Width = cw - gap * 3, Height = ch - gap * 3,
                    Fill = null, BorderWidth = 1, BorderColor = theme.AccentColor,
                    BorderRadius = 0, Opacity = 0.4, IsLocked = true
                });
                break;

            // For a 20 px gap, the border sits 16 px in from every edge, and its shadow uses the
            // accent color.
            case "neon":
                layers.Add(new TemplateLayer
                {
                    Name = "Glow Border", Type = "shape", ShapeType = "rect",
                    X = gap * 0.8, Y = gap * 0.8, Width = cw - gap * 1.6, Height = ch - gap * 1.6,
                    Fill = null, BorderWidth = 3, BorderColor = theme.AccentColor,
                    BorderRadius = 8, ShadowBlur = 20, ShadowColor = theme.AccentColor, IsLocked = true
                });
                break;

            // A full-width bar along the top edge, 30 px tall for a 20 px gap.
            case "fun":
                layers.Add(new TemplateLayer
                {
                    Name = "Accent Bar", Type = "shape", ShapeType = "rect",
                    X = 0, Y = 0, Width = cw, Height = gap * 1.5,
                    Fill = MakeSolidBg(theme.AccentColor), Opacity = 0.8, IsLocked = true
                });
                break;

            // A full-width header bar, twice the gap tall, so 40 px for a 20 px gap.
            case "corporate":
                layers.Add(new TemplateLayer
                {
                    Name = "Header Bar", Type = "shape", ShapeType = "rect",
                    X = 0, Y = 0, Width = cw, Height = gap * 2,
                    Fill = MakeSolidBg(theme.AccentColor), Opacity = 0.9, IsLocked = true
                });
                break;

            // Two nested frames: the outer one sits half a gap in (10 px for a 20 px gap), the
            // inner one a gap and a half in (30 px).
            case "retro":
                layers.Add(new TemplateLayer
                {
                    Name = "Outer Frame", Type = "shape", ShapeType = "rect",
                    X = gap * 0.5, Y = gap * 0.5, Width = cw - gap, Height = ch - gap,
                    Fill = null, BorderWidth = 3, BorderColor = theme.AccentColor,
                    BorderRadius = 4, IsLocked = true
                });
                layers.Add(new TemplateLayer
                {
                    Name = "Inner Frame", Type = "shape", ShapeType = "rect",
                    X = gap * 1.5, Y = gap * 1.5, Width = cw - gap * 3, Height = ch - gap * 3,
                    Fill = null, BorderWidth = 1, BorderColor = theme.AccentColor,
                    BorderRadius = 2, Opacity = 0.5, IsLocked = true
                });
                break;

            case "pastel":
                // The circle diameter is 6% of the shorter side, so 72 px on a 1200-wide canvas.
                // Each circle is placed so that 30% of it, 21.6 px, runs past its corner of the
                // canvas.
                var d = Math.Min(cw, ch) * 0.06;
                layers.Add(new TemplateLayer
                {
                    Name = "Corner TL", Type = "shape", ShapeType = "circle",
                    X = -d * 0.3, Y = -d * 0.3, Width = d, Height = d,
                    Fill = MakeSolidBg(theme.AccentColor), Opacity = 0.3, IsLocked = true
                });
                layers.Add(new TemplateLayer
                {
                    Name = "Corner BR", Type = "shape", ShapeType = "circle",
                    X = cw - d * 0.7, Y = ch - d * 0.7, Width = d, Height = d,
                    Fill = MakeSolidBg(theme.AccentColor), Opacity = 0.3, IsLocked = true
                });
                break;

            // A rounded bar one gap in from the sides and two gaps up from the bottom, 1.2 gaps
            // tall.
            case "holiday":
                layers.Add(new TemplateLayer
                {
                    Name = "Accent Wave", Type = "shape", ShapeType = "rect",
                    X = gap, Y = ch - gap * 2, Width = cw - gap * 2, Height = gap * 1.2,
                    Fill = MakeSolidBg(theme.AccentColor), Opacity = 0.2, BorderRadius = gap, IsLocked = true
                });
                break;
        }

        // zi comes back unchanged on every path.
        return zi;
    }

    /// <summary>
    /// Returns one rectangle per slot for a known layout id. The count comes from the id, and
    /// slotCount is used only by the default case.
    /// </summary>
    private static List<(double X, double Y, double W, double H)> CalculateSlotPositions(
        string layoutId, int slotCount, int cw, int ch, double gap, double pad)
    {
        var positions = new List<(double X, double Y, double W, double H)>();
        // The usable frame is the canvas less the padding on each side. For 1200×1800 with a 20 px
        // pad, that is 1160×1760 starting at (20, 20).
        var fx = pad; var fy = pad;
        var fw = cw - pad * 2;
        var fh = ch - pad * 2;

        switch (layoutId)
        {
            case "single":
                positions.Add((fx, fy, fw, fh));
                break;
            case "sidebyside":
                // The frame width less one gap is halved. For a 1160 px frame: (1160 - 20) / 2 =
                // 570, and the second slot starts at 20 + 570 + 20 = 610.
                var sw = (fw - gap) / 2;
                var sh = fh;
                positions.Add((fx, fy, sw, sh));
                positions.Add((fx + sw + gap, fy, sw, sh));
                break;
            case "stack":
                var sw2 = fw;
                var sh2 = (fh - gap) / 2;
                positions.Add((fx, fy, sw2, sh2));
                positions.Add((fx, fy + sh2 + gap, sw2, sh2));
                break;
            case "biglittle":
                // The big slot takes 65% of the width after the gap. The small slot fills the rest
                // of the width but only the lower half of the height.
                var bw = (fw - gap) * 0.65;
                var bh = fh;
                var lw = fw - gap - bw;
                var lh = (fh - gap) / 2;
                positions.Add((fx, fy, bw, bh));
                // The small slot is pushed down by one half-height plus the gap, so the upper
                // right area stays empty.
                positions.Add((fx + bw + gap, fy + lh + gap, lw, lh));
                break;
            case "triptych":
                var tw = (fw - gap * 2) / 3;
                var th = fh;
                for (var i = 0; i < 3; i++)
                    positions.Add((fx + i * (tw + gap), fy, tw, th));
                break;
            case "grid4":
                var gw = (fw - gap) / 2;
                var gh = (fh - gap) / 2;
                positions.Add((fx, fy, gw, gh));
                positions.Add((fx + gw + gap, fy, gw, gh));
                positions.Add((fx, fy + gh + gap, gw, gh));
                positions.Add((fx + gw + gap, fy + gh + gap, gw, gh));
                break;
            case "grid6":
                var g6w = (fw - gap) / 2;
                var g6h = (fh - gap * 2) / 3;
                for (var r = 0; r < 3; r++)
                    for (var c = 0; c < 2; c++)
                        positions.Add((fx + c * (g6w + gap), fy + r * (g6h + gap), g6w, g6h));
                break;
            case "collage":
                // The main slot takes 60% of the width after the gap. The two slots on the right
                // split the full height around one gap.
                var cw2 = (fw - gap) * 0.6;
                var ch2 = fh;
                var cw3 = fw - gap - cw2;
                var ch3 = (fh - gap) / 2;
                positions.Add((fx, fy, cw2, ch2));
                positions.Add((fx + cw2 + gap, fy, cw3, ch3));
                positions.Add((fx + cw2 + gap, fy + ch3 + gap, cw3, ch3));
                break;
            case "lshape":
                // The top slot covers only 60% of the width after the gap, and nothing fills the
                // space to its right.
                var ltw = (fw - gap) * 0.6;
                var slh2 = (fh - gap) / 2;
                positions.Add((fx, fy, ltw, slh2));
                // The bottom row splits into 30% and the rest, so the two widths plus the gap fill
                // the frame.
                var lrw = (fw - gap) * 0.3;
                var llw = fw - gap - lrw;
                positions.Add((fx, fy + slh2 + gap, lrw, slh2));
                positions.Add((fx + lrw + gap, fy + slh2 + gap, llw, slh2));
                break;
            case "stack3":
                var s3w = fw;
                var s3h = (fh - gap * 2) / 3;
                for (var j = 0; j < 3; j++)
                    positions.Add((fx, fy + j * (s3h + gap), s3w, s3h));
                break;
            case "stack4":
                var s4w = fw;
                var s4h = (fh - gap * 3) / 4;
                for (var j = 0; j < 4; j++)
                    positions.Add((fx, fy + j * (s4h + gap), s4w, s4h));
                break;
            case "mosaic":
                // The big slot is 65% wide and 60% high after the gap, and the two right slots
                // split its height around one gap.
                var mlw = (fw - gap) * 0.65;
                var mlh = (fh - gap) * 0.6;
                positions.Add((fx, fy, mlw, mlh));
                var mrw = fw - gap - mlw;
                var mrh = (mlh - gap) / 2;
                positions.Add((fx + mlw + gap, fy, mrw, mrh));
                positions.Add((fx + mlw + gap, fy + mrh + gap, mrw, mrh));
                // The bottom slot spans the full frame width and takes the height left under the
                // big slot and the gap.
                var mbh = fh - gap - mlh;
                positions.Add((fx, fy + mlh + gap, fw, mbh));
                break;
            case "grid8":
                var g8w = (fw - gap) / 2;
                var g8h = (fh - gap * 3) / 4;
                for (var r = 0; r < 4; r++)
                    for (var c = 0; c < 2; c++)
                        positions.Add((fx + c * (g8w + gap), fy + r * (g8h + gap), g8w, g8h));
                break;
            default:
                var defw = fw;
                // Unknown ids stack slotCount rows of equal height. For 3 slots in a 1760 px frame
                // with 20 px gaps: (1760 - 40) / 3 ≈ 573.3 px each.
                var defh = (fh - gap * (slotCount - 1)) / slotCount;
                for (var j = 0; j < slotCount; j++)
                    positions.Add((fx, fy + j * (defh + gap), defw, defh));
                break;
        }

        return positions;
    }

    /// <summary>
    /// Only the mode flag changes, so the layers and canvas built so far stay in place.
    /// </summary>
    public void BackToWizard() => IsEditorMode = false;

    /// <summary>
    /// Null while the template has not been stored yet, as set by CreateTemplateFromWizard.
    /// </summary>
    public string? EditingTemplateId
    {
        get => _editingTemplateId;
        set => SetProperty(ref _editingTemplateId, value);
    }

    // ── Auto-save (debounced) ──

    public void QueueAutoSave()
    {
        // Any queued save marks the session as edited. CreateTemplateFromWizard clears this flag
        // again after its own setup.
        _userEditedSinceInit = true;
        // Each call cancels and disposes the previous timer, so a burst of edits gives one save.
        // Edits at 0 s and 1.5 s save once at about 3.5 s.
        _autoSaveCts?.Cancel();
        _autoSaveCts?.Dispose();
        _autoSaveCts = new CancellationTokenSource();
        var ct = _autoSaveCts.Token;
        // The delay and PerformAutoSave run on the thread pool; this call returns at once and the
        // task is not awaited.
        _ = Task.Run(async () =>
        {
            try
            {
                await Task.Delay(2000, ct);
                // The token is checked again after the delay, so a cancel that arrives just as the
                // delay ends still skips the save.
                if (!ct.IsCancellationRequested) PerformAutoSave();
            }
            catch (OperationCanceledException) { }
        });
    }

    private void CancelPendingAutoSave()
    {
        // The source is only cancelled here; the next QueueAutoSave call disposes it and replaces
        // it.
        _autoSaveCts?.Cancel();
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalriVio.Client.FileManagementLibrary.Helpers.Fonts;
using GalriVio.Client.ImageProcessorLibrary.Models;
using GalriVio.Client.ImageProcessorLibrary.Models.Entities;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.TemplateManagementLibrary.Models.Blazor;
using GalriVio.Client.TemplateManagementLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.TemplateManagementLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Maui.ApplicationModel;

namespace GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Blazor.ViewModels;

/// <summary>
/// ViewModel for the Template Editor page.
/// Manages navigation between the 3-step wizard and the full editor view.
/// </summary>
public partial class TemplateEditorViewModel : ObservableObject
{
    /// <summary>
    /// Number of distinct AI output slots this template will produce at
    /// generation time, computed by grouping ai-result layers via
    /// <see cref="TemplateLayerLinks.ResultOwners"/>.
    /// </summary>
    public int AiEffectSlotCount
    {
        get
        {
            // Only the fields listed here reach ResultOwners, so any new layer field that affects
            // slot grouping must also be copied. A null Layers counts as an empty list.
            var blazor = (Layers ?? new List<TemplateLayer>())
                .Select(l => new BlazorTemplateLayer
                {
                    Id = l.Id,
                    LayerType = ParseLayerType(l.Type),
                    PoseIndex = l.PoseIndex,
                    SelectedAiContentType = l.SelectedAiContentType,
                    ChromeKeyColor = l.ChromeKeyColor,
                    ChromeKeyThreshold = l.ChromeKeyThreshold,
                    SourceLayerId = l.SourceLayerId
                })
                .ToList();
            return TemplateLayerLinks.ResultOwners(blazor).Count;
        }
    }

    /// <summary>
    /// True when the (width, height) pair is strip/slice-style — i.e. one dimension
    /// is at least 2.5× the other.
    /// </summary>
    public static bool IsStripAspect(int widthPx, int heightPx)
    {
        var longer = Math.Max(widthPx, heightPx);
        var shorter = Math.Min(widthPx, heightPx);
        // Checking shorter > 0 avoids division by zero and rejects zero or negative sizes,
        // including the 0×0 custom format. For example, 600×1800 gives 3.0 and is a strip, while
        // 1200×1800 gives 1.5 and is not.
        return shorter > 0 && (double)longer / shorter >= 2.5;
    }

    public string? SelectedLayerId
    {
        get => _selectedLayerId;
        set
        {
            // SelectedLayer is re-raised only when the id actually changed.
            if (SetProperty(ref _selectedLayerId, value))
            {
                OnPropertyChanged(nameof(SelectedLayer));
            }
        }
    }
    public TemplateLayer? SelectedLayer => FindLayer(SelectedLayerId);

    // ── Multi-select ───────────────────────────────────────────────────
    public HashSet<string> SelectedIds
    {
        get => _selectedIds;
        set => SetProperty(ref _selectedIds, value);
    }
    public bool IsMultiSelected => _selectedIds.Count > 1;

    /// <summary>Live <c>Layer</c> view models for the current selection.</summary>
    public IReadOnlyList<TemplateLayer> SelectedLayers
    {
        get
        {
            // The list is built lazily in Layers order, not selection order. It stays stale until
            // InvalidateSelectedCache runs, so every path that changes _selectedIds or Layers must
            // end in NotifySelectionChanged.
            _cachedSelectedLayers ??= Layers.Where(l => _selectedIds.Contains(l.Id)).ToList();
            return _cachedSelectedLayers;
        }
    }

    private void InvalidateSelectedCache() => _cachedSelectedLayers = null;

    private void NotifySelectionChanged()
    {
        // The cache is cleared before the events are raised, so handlers that read SelectedLayers
        // get the new set.
        InvalidateSelectedCache();
        OnPropertyChanged(nameof(SelectedIds));
        OnPropertyChanged(nameof(IsMultiSelected));
        OnPropertyChanged(nameof(SelectedLayers));
    }

    public void SelectLayer(string id, bool addToSelection = false)
    {
        if (addToSelection)
        {
            if (_selectedIds.Contains(id)) _selectedIds.Remove(id);
            else _selectedIds.Add(id);
            // When the toggle removes the only selected id, the primary selection becomes null.
            SelectedLayerId = _selectedIds.Count > 0 ? _selectedIds.Last() : null;
        }
        else
        {
            _selectedIds.Clear();
            _selectedIds.Add(id);
            SelectedLayerId = id;
        }
        NotifySelectionChanged();
    }

    public void SelectAll()
    {
        _selectedIds.Clear();
        foreach (var l in Layers) _selectedIds.Add(l.Id);
        SelectedLayerId = _selectedIds.Count > 0 ? _selectedIds.Last() : null;
        NotifySelectionChanged();
    }

    public void DeselectAll()
    {
        _selectedIds.Clear();
        SelectedLayerId = null;
        NotifySelectionChanged();
    }

    public bool IsLayerSelected(string id) => _selectedIds.Contains(id);

    // ── Clipboard ──────────────────────────────────────────────────────────
    public bool HasClipboard => _clipboard != null && _clipboard.Count > 0;

    public void CopySelectedLayers()
    {
        var selected = SelectedLayers;
        if (selected.Count == 0) return;
        // Layers are cloned at copy time so later edits to the originals don't change what gets
        // pasted. Each paste clones again, so repeated pastes give independent layers.
        _clipboard = selected.Select(s => s.Clone()).ToList();
        OnPropertyChanged(nameof(HasClipboard));
    }

    public void PasteLayers()
    {
        if (_clipboard == null || _clipboard.Count == 0) return;
        // The snapshot must be taken before any mutation so that undo restores the pre-paste
        // layers. PushUndo also clears redo.
        PushUndo();
        _selectedIds.Clear();

        // Remap GroupIds so pasted copies are their own (new) group, while the
        // group structure stays consistent within the pasted set (layers that
        // were in the same group keep the same new GroupId).
        var groupIdMap = new Dictionary<string, string>(StringComparer.Ordinal);

        foreach (var src in _clipboard)
        {
            var copy = src.Clone();
            copy.Id = Guid.NewGuid().ToString("N");
            // The clipboard keeps the original X and Y, so every paste from the same copy lands at
            // the same 20-unit offset from the source.
            copy.X += 20;
            copy.Y += 20;
            // This keeps a re-pasted copy from being named "X Copy Copy".
            copy.Name = src.Name.EndsWith(" Copy") ? src.Name : src.Name + " Copy";
            // Pasted copies are not linked to a source layer.
            copy.SourceLayerId = null;

            if (!string.IsNullOrEmpty(src.GroupId))
            {
                // Each source group maps to exactly one new id for this paste. Two copied groups
                // stay separate, and members of one group stay together.
                if (!groupIdMap.TryGetValue(src.GroupId, out var newGroup))
                {
                    // Group ids are the first 8 hex characters of a GUID, shorter than the
                    // 32-character layer ids.
                    newGroup = Guid.NewGuid().ToString("N")[..8];
                    groupIdMap[src.GroupId] = newGroup;
                }
                copy.GroupId = newGroup;
            }
            else
            {
                copy.GroupId = null;
            }
            Layers.Add(copy);
            _selectedIds.Add(copy.Id);
        }

        SelectedLayerId = _selectedIds.Count > 0 ? _selectedIds.Last() : null;
        NotifyLayersChanged();
        NotifySelectionChanged();
    }

    // ── Layer grouping ──────────────────────────────────────────────────────

    /// <summary>
    /// Groups the currently selected (multi-select) layers under a shared
    /// <see cref="TemplateLayer.GroupId"/>. Requires at least two selected layers;
    /// single- or zero-selection calls are no-ops.
    /// </summary>
    public void GroupSelectedLayers()
    {
        var selected = SelectedLayers.ToList();
        // The method returns before PushUndo, so a no-op leaves no undo entry.
        if (selected.Count < 2) return;

        PushUndo();
        var groupId = Guid.NewGuid().ToString("N")[..8];
        // Reuse any name already set on the selection, preferring the first
        // non-empty one so a user-chosen name survives regrouping.
        var name = selected.Select(l => l.GroupName).FirstOrDefault(n => !string.IsNullOrWhiteSpace(n));
        foreach (var layer in selected)
        {
            layer.GroupId = groupId;
            layer.GroupName = name;
        }

        // Move the grouped layers to be contiguous at the lowest index they had,
        // keeping their relative order.
        var members = Layers.Where(l => l.GroupId == groupId).ToList();
        // members[0] holds the lowest index among the group, so removing the members never shifts
        // that slot. For example, with Layers [A,B,C,D] and B and D grouped, insertIdx is 1,
        // removal leaves [A,C], and reinsertion gives [A,B,D,C].
        var insertIdx = Layers.IndexOf(members[0]);
        foreach (var m in members) Layers.Remove(m);
        for (int i = 0; i < members.Count; i++) Layers.Insert(insertIdx + i, members[i]);

        NotifyLayersChanged();
    }

    /// <summary>
    /// Removes the <see cref="TemplateLayer.GroupId"/> from all layers that
    /// belong to any selected layer's group. Non-grouped layers are
    /// untouched.
    /// </summary>
    public void UngroupSelectedLayers()
    {
        var selected = SelectedLayers;
        if (selected.Count == 0) return;

        PushUndo();
        var groupIds = selected.Select(l => l.GroupId).Where(g => !string.IsNullOrEmpty(g)).Distinct().ToList();
        // Every member of an affected group is ungrouped, including members that are not selected.
        foreach (var layer in Layers.Where(l => groupIds.Contains(l.GroupId)))
        {
            layer.GroupId = null;
            layer.GroupName = null;
        }
        NotifyLayersChanged();
    }

    /// <summary>Renames the shared group display name (null/empty clears it).</summary>
    public void RenameGroup(string? groupId, string? newName)
    {
        if (string.IsNullOrEmpty(groupId)) return;
        var members = Layers.Where(l => l.GroupId == groupId).ToList();
        if (members.Count == 0) return;
        var normalized = string.IsNullOrWhiteSpace(newName) ? null : newName.Trim();
        // Only the first member is compared, which relies on all members sharing one name.
        if (members[0].GroupName == normalized) return; // unchanged — no-op
        PushUndo();
        foreach (var m in members) m.GroupName = normalized;
        NotifyLayersChanged();
    }

    /// <summary>Renames a single layer. Empty/whitespace name reverts to the default name for the layer type.</summary>
    public void RenameLayer(string layerId, string? newName)
    {
        var layer = FindLayer(layerId);
        if (layer == null) return;
        var normalized = string.IsNullOrWhiteSpace(newName) ? LayerTypes.GetName(layer.Type) : newName.Trim();
        if (layer.Name == normalized) return; // unchanged — no-op
        PushUndo();
        layer.Name = normalized;
        NotifyLayersChanged();
    }

    /// <summary>Returns the current group name (if any) for the given group id.</summary>
    public string? GetGroupName(string? groupId) =>
        Layers.FirstOrDefault(l => l.GroupId == groupId)?.GroupName;

    /// <summary>Adds all layers sharing the given layer's GroupId to the selection; no-op if the layer isn't grouped.</summary>
    public void SelectGroupMembers(string layerId)
    {
        var layer = FindLayer(layerId);
        // A missing layer and an ungrouped layer both end here.
        if (layer?.GroupId == null) return;
        foreach (var l in Layers.Where(l => l.GroupId == layer.GroupId))
            _selectedIds.Add(l.Id);
        // Group members are added to the existing selection, and SelectedLayerId is left
        // unchanged.
        NotifySelectionChanged();
    }

    public bool ShowGrid
    {
        get => _showGrid;
        set => SetProperty(ref _showGrid, value);
    }

    public bool ClipToCanvas
    {
        get => _clipToCanvas;
        set => SetProperty(ref _clipToCanvas, value);
    }

    public int ZoomPercent
    {
        get => _zoomPercent;
        // The value is clamped before SetProperty compares it. For example, 500 is stored as 400,
        // and no change is raised if the zoom is already 400.
        set => SetProperty(ref _zoomPercent, Math.Clamp(value, 25, 400));
    }

    public bool ShowLayersPanel
    {
        get => _showLayersPanel;
        set => SetProperty(ref _showLayersPanel, value);
    }

    public bool ShowPropertiesPanel
    {
        get => _showPropertiesPanel;
        set => SetProperty(ref _showPropertiesPanel, value);
    }

    public double PanX
    {
        get => _panX;
        set => SetProperty(ref _panX, value);
    }

    public double PanY
    {
        get => _panY;
        set => SetProperty(ref _panY, value);
    }

    public string? ActiveTool
    {
        get => _activeTool;
        set => SetProperty(ref _activeTool, value);
    }

    public bool LockAspectRatio
    {
        get => _lockAspectRatio;
        set => SetProperty(ref _lockAspectRatio, value);
    }

    /// <summary>
    /// Fonts bundled with the application. Listed first in
    /// <see cref="SupportedFonts"/>.
    /// </summary>
    public IReadOnlyList<string> EmbeddedFonts => EmbeddedFontRegistry.FamilyNames;

    /// <summary>
    /// Fonts available from the image service, minus any that overlap with
    /// the embedded set. Computed lazily and cached; empty when no image
    /// service is available.
    /// </summary>
    public List<string> SystemFonts =>
        _systemFonts ??= (_imageService?.GetSupportedFonts() ?? new List<string>())
            .Where(f => !EmbeddedFontRegistry.IsEmbedded(f))
            .ToList();

    /// <summary>
    /// Concatenation of every font the active editor backend can render, with
    /// embedded fonts first. Used by the editor's font picker dropdown.
    /// </summary>
    public List<string> SupportedFonts =>
        _supportedFonts ??= EmbeddedFonts.Concat(SystemFonts).Distinct(StringComparer.OrdinalIgnoreCase).ToList();

    /// <summary>
    /// True when the embedded font has a bold weight available. Always true
    /// for non-embedded fonts.
    /// </summary>
    public bool CanUseBold(string fontFamily) =>
        !EmbeddedFontRegistry.IsEmbedded(fontFamily) || EmbeddedFontRegistry.SupportsBold(fontFamily);

    public bool CanUseItalic(string fontFamily) =>
        !EmbeddedFontRegistry.IsEmbedded(fontFamily) || EmbeddedFontRegistry.SupportsItalic(fontFamily);

    /// <summary>
    /// Distinct font names referenced by text layers in the current editor
    /// session that aren't in <see cref="SupportedFonts"/>.
    /// </summary>
    public List<string> MissingFonts
    {
        get => _missingFonts;
        private set => SetProperty(ref _missingFonts, value);
    }

    public bool HasMissingFonts => _missingFonts.Count > 0;

    /// <summary>Comma-separated list of the missing fonts.</summary>
    public string MissingFontsCsv => string.Join(", ", _missingFonts!);

    // ── Undo / Redo ──────────────────────────────────────────────────────

    public bool CanUndo => _undoStack.Count > 0;
    public bool CanRedo => _redoStack.Count > 0;

    private static List<TemplateLayer> CloneLayers(List<TemplateLayer> layers)
        => layers.Select(l => l.Clone()).ToList();

    private void NotifyUndoRedoState()
    {
        OnPropertyChanged(nameof(CanUndo));
        OnPropertyChanged(nameof(CanRedo));
    }

    public void PushUndo()
    {
        _undoStack.Add(CloneLayers(Layers));
        // History holds at most 50 snapshots; the oldest is dropped first.
        if (_undoStack.Count > 50) _undoStack.RemoveAt(0);
        // Any new edit makes the redo history unreachable.
        _redoStack.Clear();
        NotifyUndoRedoState();
    }

    public void Undo()
    {
        if (_undoStack.Count == 0) return;
        // The current state is cloned, but the popped snapshot is used as Layers directly; it is
        // no longer referenced by either stack once it is removed.
        _redoStack.Add(CloneLayers(Layers));
        Layers = _undoStack[^1];
        _undoStack.RemoveAt(_undoStack.Count - 1);
        // The restored layers may not contain the selected ids. Deselecting also drops the cached
        // selection.
        DeselectAll();
        NotifyUndoRedoState();
    }

    public void Redo()
    {
        if (_redoStack.Count == 0) return;
        _undoStack.Add(CloneLayers(Layers));
        Layers = _redoStack[^1];
        _redoStack.RemoveAt(_redoStack.Count - 1);
        DeselectAll();
        NotifyUndoRedoState();
    }

    // ── Initialization ────────────────────────────────────────────────────

    public void Initialize()
    {
        // Format options load first so that the "4x6" default set below refers to an existing
        // entry.
        LoadFormatOptions();
        LoadStyleThemes();
        LoadModeOptions();

        CurrentStep = 1;
        IsEditorMode = false;
        SelectedEditorTemplateLocalId = null;
        _creatingTemplateType = TemplateType.Photo;

        IsTypeChosen = true;

        SelectedFormatId = "4x6";
        LoadLayoutsForFormat();
        SelectedStyleId = "none";
        TemplateName = "";
        CoverImageLocalId = -1;
        CoverMediaType = MediaType.Image;
        AdvancedSettingsExpanded = false;
        SeparateAiEffectPerLayer = false;
        OverrideSessionPriceActive = false;
        OverrideSessionPrice = "";
        OverridePrintPriceActive = false;
        OverridePrintPrice = "";
        EnableQr = false;
        EnableLogo = true;

        // Kick off preload of the wizard's preview logo so it's cached before
        // it is needed.
        BeginPreloadWizardLogo();
    }

    /// <summary>
    /// Ensures the wizard preview logo is cached locally. Safe to call multiple
    /// times — the first call starts the load; subsequent calls return the
    /// same Task.
    /// </summary>
    private Task EnsureWizardLogoAsync()
    {
        // Nothing is stored when there is no image service, so each later call checks again.
        if (_imageService == null) return Task.CompletedTask;
        // The lock ensures concurrent callers share one load. The task always completes without
        // faulting because LoadWizardLogoAsync catches everything, so a failed or unsuccessful
        // import stays cached and is never retried.
        lock (_wizardLogoLock)
        {
            if (_wizardLogoLoad == null)
            {
                _wizardLogoLoad = LoadWizardLogoAsync();
            }
            return _wizardLogoLoad;
        }
    }
    private async Task LoadWizardLogoAsync()
    {
        try
        {
            var importResult = await _imageService.ImportFromResources("defaultlogo.png");
            if (importResult.Success) _wizardLogo = importResult.Image;
        }
        catch (Exception) { /* leave null; wizard preview just skips the logo */ }
    }

    /// <summary>
    /// The task is discarded because LoadWizardLogoAsync catches its own exceptions.
    /// </summary>
    private void BeginPreloadWizardLogo() => _ = EnsureWizardLogoAsync();

    private void LoadFormatOptions()
    {
        // Width and Height are pixels even when Unit is "in". For example, 4×6 maps to 1200×1800,
        // which is 300 px per inch.
        FormatOptions = new List<FormatOption>
        {
            new() { Id = "2x6", Name = "2×6", Description = "600 × 1800", Category = "Print", Width = 600, Height = 1800, Unit = "in" },
            new() { Id = "6x2", Name = "6×2", Description = "1800 × 600", Category = "Print", Width = 1800, Height = 600, Unit = "in" },
            new() { Id = "4x6", Name = "4×6", Description = "1200 × 1800", Category = "Print", Width = 1200, Height = 1800, Unit = "in" },
            new() { Id = "6x4", Name = "6×4", Description = "1800 × 1200", Category = "Print", Width = 1800, Height = 1200, Unit = "in" },
            new() { Id = "6x8", Name = "6×8", Description = "1800 × 2400", Category = "Print", Width = 1800, Height = 2400, Unit = "in" },
            new() { Id = "8x6", Name = "8×6", Description = "2400 × 1800", Category = "Print", Width = 2400, Height = 1800, Unit = "in" },
            new() { Id = "5x7", Name = "5×7", Description = "1500 × 2100", Category = "Print", Width = 1500, Height = 2100, Unit = "in" },
            new() { Id = "7x5", Name = "7×5", Description = "2100 × 1500", Category = "Print", Width = 2100, Height = 1500, Unit = "in" },
            new() { Id = "4x7", Name = "4×7", Description = "1200 × 2100", Category = "Print", Width = 1200, Height = 2100, Unit = "in" },
            new() { Id = "a4", Name = "A4", Description = "2480 × 3508", Category = "Print", Width = 2480, Height = 3508, Unit = "in" },
            new() { Id = "a5", Name = "A5", OrientationKey = "Portrait", Description = "1748 × 2480", Category = "Print", Width = 1748, Height = 2480, Unit = "in" },
            new() { Id = "a5l", Name = "A5", OrientationKey = "Landscape", Description = "2480 × 1748", Category = "Print", Width = 2480, Height = 1748, Unit = "in" },
            new() { Id = "a6", Name = "A6", OrientationKey = "Portrait", Description = "1240 × 1748", Category = "Print", Width = 1240, Height = 1748, Unit = "in" },
            new() { Id = "a6l", Name = "A6", OrientationKey = "Landscape", Description = "1748 × 1240", Category = "Print", Width = 1748, Height = 1240, Unit = "in" },
            new() { Id = "square", Name = "Square", NameKey = "Square", Description = "1080 × 1080", Category = "Digital", Width = 1080, Height = 1080, Unit = "px" },
            new() { Id = "story", Name = "Story", NameKey = "Story", Description = "1080 × 1920", Category = "Digital", Width = 1080, Height = 1920, Unit = "px" },
            new() { Id = "landscape", Name = "Landscape", NameKey = "Landscape", Description = "1920 × 1080", Category = "Digital", Width = 1920, Height = 1080, Unit = "px" },
            new() { Id = "custom", Name = "Custom", NameKey = "Custom", Description = "Set your own", DescKey = "SetYourOwn", Category = "Custom", Width = 0, Height = 0, Unit = "px" },
        };
    }
}

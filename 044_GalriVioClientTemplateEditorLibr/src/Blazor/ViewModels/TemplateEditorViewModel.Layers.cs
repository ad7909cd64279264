using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using System.Text.Json;
using GalriVio.Client.TemplateManagementLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.TemplateManagementLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using CommunityToolkit.Mvvm.ComponentModel;

namespace GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Blazor.ViewModels;

public partial class TemplateEditorViewModel
{
    #region Layer Management (same as admin)

    public void AddLayer(string type, string? name = null)
    {
        var layerName = name ?? LayerTypes.GetName(type);
        var newLayer = new TemplateLayer
        {
            Name = layerName,
            Type = type,
            X = 50,
            Y = 50
        };

        // Capture-slot defaults: 3:2 aspect ratio, 300x200 size,
        // Pose1, and object-fit cover.
        if (LayerTypes.IsCaptureType(type))
        {
            newLayer.PoseIndex = 1;
            newLayer.AspectRatio = "3:2";
            newLayer.Width = 300;
            newLayer.Height = 200;
            newLayer.ObjectFit = "cover";
        }

        // Image/localmedia layers default to cover fit so they fill a portrait (or any) aspect
        // instead of being shrunken/banded by a "contain" fit.
        if (type == "image" || LayerTypes.IsSuppliedImage(type))
        {
            newLayer.ObjectFit = "cover";
        }

        if (type == "video")
        {
            newLayer.Width = 300;
            newLayer.Height = 200;
            newLayer.ObjectFit = "cover";
        }

        if (type == "color")
        {
            newLayer.Width = 200;
            newLayer.Height = 200;
            newLayer.Fill = MakeSolidBg("#CCCCCC");
        }

        if (type == "shape")
        {
            newLayer.Width = 200;
            newLayer.Height = 200;
            newLayer.Fill = MakeSolidBg("#6B5CE7");
        }

        if (type == "leadanswer")
        {
            // Each new lead answer stacks 70 px below the previous ones. With two existing, the
            // new one gets Y = 170 and "Answer3". The number comes from the count, not from the
            // highest existing answer.
            var existingLeads = Layers.Count(l => l.Type == "leadanswer");
            newLayer.X = 50;
            newLayer.Y = 50 + (existingLeads * 70);
            newLayer.Width = 400;
            newLayer.Height = 60;
            newLayer.SelectedLeadAnswerNumber = $"Answer{existingLeads + 1}";
            newLayer.TextColor = "#000000";
            newLayer.FontSize = 32;
            newLayer.TextAlign = "left";
        }

        if (type == "text")
        {
            newLayer.TextContent = layerName;
        }

        // Plugin hook: if a registered ILayerPreviewProvider declares this layer type,
        // let it serialise its default settings into LayerSettingsJsonRaw.
        foreach (var provider in _previewProviders)
        {
            // Matching is case-insensitive. The first provider that returns non-null defaults
            // wins, and a null result lets later providers try.
            if (provider.LayerTypes.Any(t => string.Equals(t, type, StringComparison.OrdinalIgnoreCase)))
            {
                var defaults = provider.CreateDefaultSettingsJson(type);
                if (defaults != null)
                {
                    newLayer.LayerSettingsJsonRaw = defaults;
                    break;
                }
            }
        }

        // Appended at the end, so a new layer starts topmost.
        Layers.Add(newLayer);
        SelectLayer(newLayer.Id);
        NotifyLayersChanged();
        _telemetry?.Log("template_layer_added", ("layer_type", (object)type), ("layer_count", (object)Layers.Count), ("template_type", (object)_creatingTemplateType.ToString()));
    }

    public void RemoveLayer(string layerId)
    {
        var layer = FindLayer(layerId);
        if (layer != null)
        {
            Layers.Remove(layer);
            _selectedIds.Remove(layerId);
            if (SelectedLayerId == layerId)
            {
                // If the removed layer was the primary selection, another still-selected layer
                // takes its place, or none.
                SelectedLayerId = _selectedIds.Count > 0 ? _selectedIds.First() : null;
            }
            InvalidateSelectedCache();
            NotifyLayersChanged();
        }
    }

    public void DuplicateLayer(string layerId)
    {
        var original = FindLayer(layerId);
        if (original == null) return;

        var clone = original.Clone();
        clone.Id = Guid.NewGuid().ToString("N");
        // The suffix is added once. Duplicating "Photo Copy" gives "Photo Copy" again, not "Photo
        // Copy Copy".
        clone.Name = original.Name.EndsWith(" Copy") ? original.Name : original.Name + " Copy";
        clone.X += 20;
        clone.Y += 20;
        // A single duplicate always leaves its group, unlike the multi-select path, which regroups
        // clones.
        clone.GroupId = null;
        clone.SourceLayerId = null;

        Layers.Add(clone);
        _selectedIds.Clear();
        _selectedIds.Add(clone.Id);
        SelectedLayerId = clone.Id;
        NotifyLayersChanged();
        NotifySelectionChanged();
    }

    public void DuplicateSelectedLayers()
    {
        // The selection is fixed before any clones are added to Layers.
        var selected = SelectedLayers.ToList();
        if (selected.Count == 0) return;
        // One layer goes through DuplicateLayer, so it is ungrouped rather than given a fresh
        // one-member group.
        if (selected.Count == 1)
        {
            DuplicateLayer(selected[0].Id);
            return;
        }

        // Each unique source GroupId gets exactly one new GroupId across all
        // clones, so the copies stay tied together as a group.
        var groupIdMap = new Dictionary<string, string>();
        var newIds = new List<string>();
        foreach (var original in selected)
        {
            var clone = original.Clone();
            clone.Id = Guid.NewGuid().ToString("N");
            clone.Name = original.Name.EndsWith(" Copy") ? original.Name : original.Name + " Copy";
            clone.X += 20;
            clone.Y += 20;
            clone.SourceLayerId = null;
            if (!string.IsNullOrEmpty(original.GroupId))
            {
                if (!groupIdMap.TryGetValue(original.GroupId!, out var newGroup))
                {
                    // A new group id is the first 8 of the 32 hex digits in the "N" format.
                    newGroup = Guid.NewGuid().ToString("N")[..8];
                    groupIdMap[original.GroupId!] = newGroup;
                }
                clone.GroupId = newGroup;
            }
            else
            {
                clone.GroupId = null;
            }

            Layers.Add(clone);
            newIds.Add(clone.Id);
        }

        _selectedIds.Clear();
        foreach (var id in newIds) _selectedIds.Add(id);
        SelectedLayerId = newIds.Count > 0 ? newIds[newIds.Count - 1] : null;
        NotifyLayersChanged();
        NotifySelectionChanged();
    }

    #region Copy Layers Modal

    public bool ShowCopyLayerModal
    {
        get => _showCopyLayerModal;
        set => SetProperty(ref _showCopyLayerModal, value);
    }

    public void OpenCopyLayerModal()
    {
        ShowCopyLayerModal = true;
        _telemetry?.Log("template_copy_layer_opened", ("layer_count", (object)Layers.Count), ("template_type", (object)_creatingTemplateType.ToString()));
    }

    public void CloseCopyLayerModal() => ShowCopyLayerModal = false;

    /// <summary>
    /// Clones the given layers with fresh ids and offsets them (+20,+20, same as the single-layer
    /// duplicate). Members of a group keep their grouping — one new GroupId per original group,
    /// shared by that group's clones — but only when at least two members of that group are
    /// copied; a lone group member is copied standalone. Capture-slot layers other than the base
    /// capture point back at the layer they were copied from via <see cref="TemplateLayer.SourceLayerId"/>.
    /// </summary>
    public int CopyLayers(IReadOnlyCollection<string> layerIds)
    {
        if (layerIds is null || layerIds.Count == 0) return 0;

        // Copies follow z-order, not the order of layerIds. Unknown ids are ignored, and a
        // repeated id still copies the layer once.
        var selected = Layers.Where(l => layerIds.Contains(l.Id)).ToList();
        if (selected.Count == 0) return 0;

        // Undo is pushed only after confirming there is something to copy, so a no-op call leaves
        // the undo stack alone.
        PushUndo();

        // Counts only the members of each group that are among the copied layers. This decides
        // whether their clones stay grouped.
        var totalPerGroup = selected
            .Where(l => !string.IsNullOrEmpty(l.GroupId))
            .GroupBy(l => l.GroupId!)
            .ToDictionary(g => g.Key, g => g.Count());

        var groupIdMap = new Dictionary<string, string>();
        var newIds = new List<string>(selected.Count);

        foreach (var original in selected)
        {
            var clone = original.Clone();
            clone.Id = Guid.NewGuid().ToString("N");
            clone.Name = original.Name.EndsWith(" Copy") ? original.Name : original.Name + " Copy";
            clone.X += 20;
            clone.Y += 20;
            // The base "capture" type and all non-capture layers get no source link.
            clone.SourceLayerId = LayerTypes.IsCaptureType(original.Type) && original.Type != "capture"
                ? original.Id
                : null;

            if (!string.IsNullOrEmpty(original.GroupId) &&
                totalPerGroup.TryGetValue(original.GroupId!, out var groupCount) && groupCount >= 2)
            {
                if (!groupIdMap.TryGetValue(original.GroupId!, out var newGroup))
                {
                    newGroup = Guid.NewGuid().ToString("N")[..8];
                    groupIdMap[original.GroupId!] = newGroup;
                }
                clone.GroupId = newGroup;
            }
            else
            {
                clone.GroupId = null;
                clone.GroupName = null;
            }

            Layers.Add(clone);
            newIds.Add(clone.Id);
        }

        _selectedIds.Clear();
        foreach (var id in newIds) _selectedIds.Add(id);
        // selected is non-empty here, so newIds has at least one entry.
        SelectedLayerId = newIds[newIds.Count - 1];
        NotifyLayersChanged();
        NotifySelectionChanged();
        _telemetry?.Log("template_layers_copied",
            ("count", (object)selected.Count),
            ("layer_count", (object)Layers.Count),
            ("template_type", (object)_creatingTemplateType.ToString()));
        // Returns the number of layers actually copied, which can be fewer than layerIds.Count.
        return selected.Count;
    }

    #endregion

    public void ToggleLayerVisibility(string layerId)
    {
        var layer = FindLayer(layerId);
        if (layer != null)
        {
            layer.IsVisible = !layer.IsVisible;
            NotifyLayersChanged();
        }
    }

    public void ToggleLayerLock(string layerId)
    {
        var layer = FindLayer(layerId);
        if (layer != null)
        {
            layer.IsLocked = !layer.IsLocked;
            NotifyLayersChanged();
        }
    }

    public void MoveLayerForward(string layerId)
    {
        var idx = Layers.FindIndex(l => l.Id == layerId);
        // Index 0 is the bottom, so forward means a higher index. -1 (not found) and the last
        // index both stop here.
        if (idx < 0 || idx >= Layers.Count - 1) return; // Already at top or not found

        var layer = Layers[idx];

        // If part of a group, move the whole group as a block
        if (layer.GroupId != null)
        {
            // Group members are found only as a contiguous run of equal GroupId around idx.
            // Members elsewhere in the list are not moved with the block.
            int groupStart = idx, groupEnd = idx;
            while (groupStart > 0 && Layers[groupStart - 1].GroupId == layer.GroupId) groupStart--;
            while (groupEnd < Layers.Count - 1 && Layers[groupEnd + 1].GroupId == layer.GroupId) groupEnd++;

            if (idx < groupEnd)
            {
                // Move forward by swapping with the next layer (block swap)
                Layers.RemoveAt(idx);
                Layers.Insert(idx + 1, layer);
            }
            else
            {
                // At end of group — move entire group forward past the next block
                if (groupEnd >= Layers.Count - 1) return;
                var nextLayer = Layers[groupEnd + 1];

                // Find the next layer's block extent
                int nextEnd = groupEnd + 1;
                if (nextLayer.GroupId != null)
                {
                    while (nextEnd < Layers.Count - 1 && Layers[nextEnd + 1].GroupId == nextLayer.GroupId) nextEnd++;
                }

                // Remove both blocks, reinsert: next block first, then current group
                var groupLayers = Layers.GetRange(groupStart, groupEnd - groupStart + 1);
                Layers.RemoveRange(groupStart, groupEnd - groupStart + 1);
                // After the group is removed, the next block's end shifts down by the group's
                // length, so the group goes in just after it. For example, with the group at 2..3
                // and the next block ending at 5, the next block now ends at 3 and the group is
                // inserted at 4 (5 - 2 + 1).
                var newIdx = nextEnd - (groupEnd - groupStart + 1) + 1; // Adjust for removals
                Layers.InsertRange(newIdx, groupLayers);
            }
        }
        else
        {
            // Single layer move — but check if target is in a group
            var targetLayer = Layers[idx + 1];
            if (targetLayer.GroupId != null)
            {
                // Jump over the entire target group
                int targetEnd = idx + 1;
                while (targetEnd < Layers.Count - 1 && Layers[targetEnd + 1].GroupId == targetLayer.GroupId) targetEnd++;
                Layers.RemoveAt(idx);
                // Removing the layer shifts the target group down by one, so targetEnd now points
                // just past its last member. For example, with the layer at 1 and the group at
                // 2..4, the group becomes 1..3 and the layer lands at 4, above it.
                Layers.Insert(targetEnd, layer);
            }
            else
            {
                Layers.RemoveAt(idx);
                Layers.Insert(idx + 1, layer);
            }
        }
        NotifyLayersChanged();
    }

    public void MoveLayerBackward(string layerId)
    {
        var idx = Layers.FindIndex(l => l.Id == layerId);
        // Covers both not found (-1) and the bottom layer.
        if (idx <= 0) return; // Already at bottom or not found

        var layer = Layers[idx];

        // If part of a group, move the whole group as a block
        if (layer.GroupId != null)
        {
            int groupStart = idx, groupEnd = idx;
            while (groupStart > 0 && Layers[groupStart - 1].GroupId == layer.GroupId) groupStart--;
            while (groupEnd < Layers.Count - 1 && Layers[groupEnd + 1].GroupId == layer.GroupId) groupEnd++;

            if (idx > groupStart)
            {
                // Move backward by swapping with previous layer (block swap)
                Layers.RemoveAt(idx);
                Layers.Insert(idx - 1, layer);
            }
            else
            {
                // At start of group — move entire group backward past previous block
                if (groupStart == 0) return;
                var prevLayer = Layers[groupStart - 1];

                // Find the previous layer's block extent
                int prevStart = groupStart - 1;
                if (prevLayer.GroupId != null)
                {
                    while (prevStart > 0 && Layers[prevStart - 1].GroupId == prevLayer.GroupId) prevStart--;
                }

                var groupLayers = Layers.GetRange(groupStart, groupEnd - groupStart + 1);
                Layers.RemoveRange(groupStart, groupEnd - groupStart + 1);
                // The removed group sits above prevStart, so removing it doesn't shift prevStart
                // and no adjustment is needed.
                Layers.InsertRange(prevStart, groupLayers);
            }
        }
        else
        {
            // Single layer move — but check if target is in a group
            var targetLayer = Layers[idx - 1];
            if (targetLayer.GroupId != null)
            {
                // Jump over the entire target group
                int targetStart = idx - 1;
                while (targetStart > 0 && Layers[targetStart - 1].GroupId == targetLayer.GroupId) targetStart--;
                Layers.RemoveAt(idx);
                // The removal happens above targetStart, so that index is unchanged and the layer
                // lands just below the target group.
                Layers.Insert(targetStart, layer);
            }
            else
            {
                Layers.RemoveAt(idx);
                Layers.Insert(idx - 1, layer);
            }
        }
        NotifyLayersChanged();
    }

    public void DeleteSelectedLayers()
    {
        var toDelete = Layers.Where(l => _selectedIds.Contains(l.Id)).ToList();
        if (toDelete.Count == 0) return;
        // Undo is recorded only when something will actually be deleted.
        PushUndo();
        foreach (var layer in toDelete) Layers.Remove(layer);
        DeselectAll();
        NotifyLayersChanged();
    }

    #endregion

    /// <summary>
    /// Drag-to-reorder helper for the layer tree: moves <paramref name="layerId"/> so it sits
    /// immediately above (<paramref name="placeAbove"/> = true) or below (false) the target
    /// layer. Passing an empty <paramref name="targetLayerId"/> with a <paramref name="targetGroupId"/>
    /// moves the row INTO the group at the end of its members (used for drops on a group row).
    /// </summary>
    public void MoveLayerRelativeTo(string layerId, string targetLayerId, bool placeAbove, string? targetGroupId)
    {
        if (string.IsNullOrEmpty(layerId) || layerId == targetLayerId) return;

        var sourceIdx = Layers.FindIndex(l => l.Id == layerId);
        if (sourceIdx < 0) return;

        var layer = Layers[sourceIdx];
        // The source is removed first, so targetIdx and lastMember below are positions in the
        // shortened list.
        Layers.RemoveAt(sourceIdx);

        int insertIdx;
        if (!string.IsNullOrEmpty(targetLayerId))
        {
            var targetIdx = Layers.FindIndex(l => l.Id == targetLayerId);
            if (targetIdx < 0)
            {
                Layers.Insert(sourceIdx, layer); // safety net: target disappeared, restore in place
                return;
            }
            // A higher index draws on top, so "above" means inserting after the target.
            insertIdx = placeAbove ? targetIdx + 1 : targetIdx;
        }
        else if (!string.IsNullOrEmpty(targetGroupId))
        {
            // Dropped on a group header — land at the end of that group's members so the row
            // becomes a member of the group.
            var lastMember = Layers.FindLastIndex(l => l.GroupId == targetGroupId);
            if (lastMember < 0)
            {
                Layers.Insert(sourceIdx, layer);
                return;
            }
            insertIdx = lastMember + 1;
        }
        else
        {
            Layers.Insert(sourceIdx, layer);
            return;
        }

        // Adopt the target group (or clear GroupId when no group is given).
        if (!string.IsNullOrEmpty(targetGroupId))
        {
            layer.GroupId = targetGroupId;
            // The moved layer is not in the list at this point, so the name comes from an existing
            // member. It stays null if no member has the group.
            layer.GroupName = Layers.FirstOrDefault(l => l.GroupId == targetGroupId)?.GroupName;
        }
        else
        {
            layer.GroupId = null;
            layer.GroupName = null;
        }

        // The clamp keeps the index within 0..Count of the shortened list.
        Layers.Insert(Math.Clamp(insertIdx, 0, Layers.Count), layer);
        NotifyLayersChanged();
    }

    /// <summary>Move a layer to a specific zIndex (0 = bottom).</summary>
    public void MoveLayerToZIndex(string layerId, int targetIndex)
    {
        var currentIndex = Layers.FindIndex(l => l.Id == layerId);
        if (currentIndex < 0) return;

        var layer = Layers[currentIndex];

        Layers.RemoveAt(currentIndex);
        // The clamp uses the count after removal, so any value above the top places the layer last
        // (topmost) and negative values place it first.
        targetIndex = Math.Clamp(targetIndex, 0, Layers.Count);
        Layers.Insert(targetIndex, layer);
        NotifyLayersChanged();
    }

    /// <summary>
    /// The zoom stays within 25..400 in steps of 25.
    /// </summary>
    public void ZoomIn() => ZoomPercent = Math.Min(400, ZoomPercent + 25);
    public void ZoomOut() => ZoomPercent = Math.Max(25, ZoomPercent - 25);
    public void ZoomReset() => ZoomPercent = 100;

    private bool IsStateSavedByLastManualSave()
    {
        var saved = _lastManualSaveSnapshot;
        // With no manual-save snapshot yet, the state always counts as unsaved.
        if (string.IsNullOrEmpty(saved)) return false;
        try
        {
            var current = ComputeStateSnapshot();
            // An empty snapshot means serialization failed, which is treated as changed, never as
            // saved.
            return !string.IsNullOrEmpty(current) && current == saved;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>Serialized editor state, compared against the snapshot taken at the last manual save.</summary>
    private string ComputeStateSnapshot()
    {
        // The property order of the anonymous type is fixed, so equal state always serializes to
        // the same string. Only the listed fields count as a change.
        var view = new
        {
            name = TemplateName ?? "",
            canvasWidth = CanvasWidth,
            canvasHeight = CanvasHeight,
            background = BackgroundColor.Fingerprint(),
            coverImage = CoverImageLocalId,
            coverMediaType = (int)CoverMediaType,
            use2InchCut = Use2InchCut,
            combineTwoUpToFourBySix = CombineTwoUpToFourBySix,
            printTwoAtOnce = PrintTwoAtOnce,
            separateAiEffectPerLayer = SeparateAiEffectPerLayer,
            overrideSessionPriceActive = OverrideSessionPriceActive,
            overrideSessionPrice = OverrideSessionPrice ?? "",
            overridePrintPriceActive = OverridePrintPriceActive,
            overridePrintPrice = OverridePrintPrice ?? "",
            layers = (Layers ?? Enumerable.Empty<TemplateLayer>()).Select(l => new
            {
                l.Id, l.Name, l.Type,
                l.X, l.Y, l.Width, l.Height, l.Rotation,
                l.IsVisible, l.IsLocked, l.Opacity,
                l.Fill, l.BorderRadius,
                l.TextContent, l.FontSize, l.FontFamily, l.FontStyle, l.TextColor, l.TextAlign, l.LineHeight,
                l.ImageData, l.VideoLocalId, l.ObjectFit,
                l.BorderWidth, l.BorderColor,
                l.ShadowX, l.ShadowY, l.ShadowBlur, l.ShadowColor,
                l.Filter,
                l.GroupId, l.GroupName,
                l.PoseIndex, l.AspectRatio, l.ShapeType, l.SelectedAiContentType,
                l.ChromeKeyColor, l.ChromeKeyThreshold, l.ClearBackground,
                l.ImageAlignment,
                l.LayerSettingsJsonRaw, l.SourceLayerId, l.SelectedLeadAnswerNumber
            }).ToList()
        };

        try
        {
            return JsonSerializer.Serialize(view);
        }
        catch
        {
            // The caller reads an empty string as "not saved".
            return string.Empty;
        }
    }

}

using GalriVio.Client.AuthLibrary.UI.MAUI.Interfaces;
using GalriVio.Client.PrintLibrary.Models;
using GalriVio.Client.PrintLibrary.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.TemplateManagementLibrary.Services;
using GalriVio.Client.TemplateManagementLibrary.UI.MAUI.Blazor.ViewModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;

namespace GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Blazor.Components;

public partial class TemplateEditorCanvas
{
  private void AlignLayer(TemplateLayer l, string a)
  {
    switch (a)
    {
      case "left": l.X = 0; break;
      case "hc": l.X = (ViewModel.CanvasWidth - l.Width) / 2; break;
      case "right": l.X = ViewModel.CanvasWidth - l.Width; break;
      case "top": l.Y = 0; break;
      case "vc": l.Y = (ViewModel.CanvasHeight - l.Height) / 2; break;
      case "bot": l.Y = ViewModel.CanvasHeight - l.Height; break;
    }
    Notify();
  }

  // Align the whole multi-selection. A selection of one whole group aligns using
  // the group's overall bounding box (the group moves together); anything else
  // aligns each chosen layer to the selection's shared edge or average centre.
  private void AlignMulti(string a)
  {
    var sel = ViewModel.SelectedLayers.ToList();
    // With fewer than two layers nothing moves and no undo entry is recorded.
    if (sel.Count < 2) return;
    // Undo is recorded before any position changes so one step restores the whole alignment.
    ViewModel.PushUndo();

    var gid = sel[0].GroupId;
    // Only a selection of every layer in one group counts. A partial group falls through to
    // per-layer alignment.
    bool wholeGroup = !string.IsNullOrEmpty(gid) && sel.All(l => l.GroupId == gid)
        && ViewModel.Layers.Count(l => l.GroupId == gid) == sel.Count;

    double left, top, bw, bh;
    if (wholeGroup)
    {
      left = sel.Min(l => l.X); top = sel.Min(l => l.Y);
      bw = sel.Max(l => l.X + l.Width) - left;
      bh = sel.Max(l => l.Y + l.Height) - top;
      double dx = 0, dy = 0;
      switch (a)
      {
        case "left": dx = -left; break;
        // The whole box moves by one offset. A group at left 50 and width 200 on an 800-wide
        // canvas gets dx = (800-200)/2 - 50 = 250.
        case "hc": dx = (ViewModel.CanvasWidth - bw) / 2 - left; break;
        case "right": dx = ViewModel.CanvasWidth - bw - left; break;
        case "top": dy = -top; break;
        case "vc": dy = (ViewModel.CanvasHeight - bh) / 2 - top; break;
        case "bot": dy = ViewModel.CanvasHeight - bh - top; break;
      }
      // Applying the same dx and dy to every member keeps their positions relative to each other.
      foreach (var l in sel) { l.X += dx; l.Y += dy; }
      Notify();
      return;
    }

    switch (a)
    {
      case "left":   // line all up at the left edge
      {
        double minX = sel.Min(l => l.X);
        foreach (var l in sel) l.X = minX; break;
      }
      case "right":  // line all up at the right edge
      {
        double maxR = sel.Max(l => l.X + l.Width);
        foreach (var l in sel) l.X = maxR - l.Width; break;
      }
      case "hc":     // centre all on the average horizontal centre
      {
        // This is the mean of the layer centres, not the centre of the combined box. Centres at
        // 100, 100 and 400 give 200, not 250.
        double center = sel.Average(l => l.X + l.Width / 2);
        foreach (var l in sel) l.X = center - l.Width / 2; break;
      }
      case "top":    // line all up at the top edge
      {
        double minY = sel.Min(l => l.Y);
        foreach (var l in sel) l.Y = minY; break;
      }
      case "bot":    // line all up at the bottom edge
      {
        double maxB = sel.Max(l => l.Y + l.Height);
        foreach (var l in sel) l.Y = maxB - l.Height; break;
      }
      case "vc":     // centre all on the average vertical centre
      {
        double center = sel.Average(l => l.Y + l.Height / 2);
        foreach (var l in sel) l.Y = center - l.Height / 2; break;
      }
    }
    Notify();
  }

  // Toggle a style token (e.g. "bold", "italic") in the layer's FontStyle string.
  private void ToggleFontStyle(TemplateLayer l, string style)
  {
    // Contains and Replace match substrings, so every occurrence of the token is removed.
    l.FontStyle = l.FontStyle.Contains(style)
      ? l.FontStyle.Replace(style, "").Trim()
      : (l.FontStyle + " " + style).Trim();
    Notify();
  }

  /// <summary>
  /// Called when the font family select changes. Clears Bold/Italic if the newly
  /// chosen face doesn't have them; keeps other tokens (underline, strike).
  /// </summary>
  private void OnFontFamilyChanged(TemplateLayer l)
  {
    if (!ViewModel.CanUseBold(l.FontFamily))
      l.FontStyle = l.FontStyle.Replace("bold", "").Trim();
    if (!ViewModel.CanUseItalic(l.FontFamily))
      l.FontStyle = l.FontStyle.Replace("italic", "").Trim();
    Notify();
  }

  private void SetTextAlign(TemplateLayer l, string align) { l.TextAlign = align; Notify(); }

  private void OnXChanged(TemplateLayer l, ChangeEventArgs e)
  {
    if (double.TryParse(e.Value?.ToString(), out var v)) { l.X = v; MarkDirty(); Notify(); }
  }
  private void OnYChanged(TemplateLayer l, ChangeEventArgs e)
  {
    if (double.TryParse(e.Value?.ToString(), out var v)) { l.Y = v; MarkDirty(); Notify(); }
  }
  private void OnWidthChanged(TemplateLayer l, ChangeEventArgs e)
  {
    // Text that is not a number, and zero or negative widths, leave the layer unchanged.
    if (!double.TryParse(e.Value?.ToString(), out var w) || w <= 0) return;
    // When the lock-proportion toggle is on, scale height to preserve the current aspect ratio.
    if (ViewModel.LockAspectRatio && l.Width > 0)
    {
      var ratio = l.Height / l.Width;
      l.Width = w;
      // A 200x100 layer set to width 300 keeps ratio 0.5 and becomes 300x150, rounded to one
      // decimal.
      l.Height = Math.Round(w * ratio, 1);
    }
    else
    {
      l.Width = w;
      // A free width change drops the stored AspectRatio value.
      l.AspectRatio = "";
    }
    MarkDirty(); Notify();
  }
  private void OnHeightChanged(TemplateLayer l, ChangeEventArgs e)
  {
    if (!double.TryParse(e.Value?.ToString(), out var h) || h <= 0) return;
    if (ViewModel.LockAspectRatio && l.Height > 0)
    {
      var ratio = l.Width / l.Height;
      l.Height = h;
      l.Width = Math.Round(h * ratio, 1);
    }
    else
    {
      l.Height = h;
    }
    MarkDirty(); Notify();
  }

  private void AddLayerFromMenu(string type)
  {
    ViewModel.PushUndo();
    ViewModel.AddLayer(type);
    _showAddMenu = false;
    // Open the inspector on phones so the freshly added layer's properties are
    // immediately editable (and isn't left trapped behind the Layers panel).
    ViewModel.ShowPropertiesPanel = true;
    if (_isSmallScreen) ViewModel.ShowLayersPanel = false;
    MarkDirty();
  }

  private void ToggleAddMenu()
  {
    _showAddMenu = !_showAddMenu;
  }

  private void OpenPlanPaywallFromMenu()
  {
    _showAddMenu = false;
    // When no paywall service is registered, the menu just closes. The paywall task is not
    // awaited.
    if (Services.GetService(typeof(IPaywallService)) is IPaywallService p)
      _ = p.ShowSubscriptionPaywallAsync();
  }

  private void OpenCopyLayerModal()
  {
    _showAddMenu = false;
    ViewModel.OpenCopyLayerModal();
  }

  private void OnLayersCopied()
  {
    ViewModel.ShowPropertiesPanel = true;
    if (_isSmallScreen) ViewModel.ShowLayersPanel = false;
    MarkDirty();
  }

  private void OnAddLayerPointerEnter(PointerEventArgs e)
  {
    // Mouse only — a finger "hover" is unreliable, so on touch
    // the menu opens on the button's click instead.
    if (e.PointerType == "mouse")
      _showAddMenu = true;
  }

  private void OnAddLayerPointerLeave(PointerEventArgs e)
  {
    if (e.PointerType == "mouse")
      _showAddMenu = false;
  }

  private void OnFramePresetChanged(ChangeEventArgs e)
  {
    var val = e.Value?.ToString();
    // An empty value is the Custom entry.
    if (string.IsNullOrEmpty(val))
    {
      // "Custom" selected — force the width/height controls visible
      _forceCustomSize = true;
      StateHasChanged();
      return;
    }
    // Preset values have the form "WxH", for example "1200x1800". Anything else is ignored.
    var parts = val.Split('x');
    if (parts.Length == 2 && int.TryParse(parts[0], out var w) && int.TryParse(parts[1], out var h))
      ApplyFramePreset(w, h);
  }

  private void OnTwoInchCutChanged(ChangeEventArgs e)
  {
    // A null value counts as unchecked.
    var val = (bool)(e.Value ?? false);
    ViewModel.Use2InchCut = val;
    StateHasChanged();
    // The printer toast appears only when the option is turned on.
    if (val)
      NotifyCutStatus();
  }

  private void OnCombineTwoUpChanged(ChangeEventArgs e)
  {
    var val = (bool)(e.Value ?? false);
    ViewModel.CombineTwoUpToFourBySix = val;
    StateHasChanged();
    if (val)
      NotifyCutStatus();
  }

  private void OnPrintTwoAtOnceChanged(ChangeEventArgs e)
  {
    var val = (bool)(e.Value ?? false);
    ViewModel.PrintTwoAtOnce = val;
    StateHasChanged();
  }

  private void ShowPrintSettingsInfo()
  {
    _showPrintInfo = true;
    StateHasChanged();
  }

  // Shows a toast telling whether a selected printer can do the 2″ cut for this canvas.
  private void NotifyCutStatus()
  {
    try
    {
      var printers = PrinterService?.SelectedPrinters;
      if (printers == null || printers.Count == 0)
      {
        Toast.Show(L10n["TwoInchCutNoPrinter"], null, ToastType.Warning);
        return;
      }
      // Driver-capable and a 4x6 (or combined two-up strip) canvas — cut-ready.
      if (printers.Any(p =>
            PrinterService.GetTwoInchCutSupport(p) == PrinterServiceBase.TwoInchCutSupport.Yes
            && (!PrinterService.TwoInchCutRequiresFourBySix(p.Id)
                || IsFourBySixCanvas()
                || (ViewModel.CombineTwoUpToFourBySix
                    && TemplateEditorViewModel.IsStripAspect(ViewModel.CanvasWidth, ViewModel.CanvasHeight)))))
      {
        Toast.Show(L10n["TwoInchCutReady"], null, ToastType.Success);
        return;
      }
      // Driver-capable but the canvas isn't 4x6.
      if (printers.Any(p => PrinterService.GetTwoInchCutSupport(p) == PrinterServiceBase.TwoInchCutSupport.Yes))
      {
        Toast.Show(L10n["TwoInchCutOnlyFourBySix"], null, ToastType.Warning);
        return;
      }
      // A printer that can still be calibrated for the cut.
      if (printers.Any(p => !string.IsNullOrWhiteSpace(p.Id) && PrinterService.CanCalibrateTwoInchCut(p.Id)))
      {
        Toast.Show(L10n["TwoInchCutNeedsCalibration"], null, ToastType.Warning);
        return;
      }
      // A printer whose cut support couldn't be determined.
      if (printers.Any(p => PrinterService.GetTwoInchCutSupport(p) == PrinterServiceBase.TwoInchCutSupport.Unknown))
      {
        Toast.Show(L10n["TwoInchCutCannotCheck"], null, ToastType.Warning);
        return;
      }
      Toast.Show(L10n["TwoInchCutNotSupported"], null, ToastType.Warning);
    }
    catch { }
  }

  /// <summary>True when the canvas has a 4×6 aspect ratio in either orientation.</summary>
  private bool IsFourBySixCanvas()
  {
    var w = ViewModel.CanvasWidth;
    var h = ViewModel.CanvasHeight;
    if (w <= 0 || h <= 0) return false;
    // Short side over long side, so either orientation gives the same ratio. 1200x1800 gives 0.667
    // and passes. 1200x1600 gives 0.75 and fails.
    var ar = Math.Min(w, h) / Math.Max(w, h);
    // Accepts ratios within 0.04 of 2/3, roughly 0.627 to 0.707.
    return Math.Abs(ar - 2.0 / 3.0) < 0.04;
  }

  /// <summary>
  /// Computes the cut lines for the strip preview: whether the cut runs perpendicular,
  /// and each line's position as a percentage of the canvas.
  /// </summary>
  private static (bool VerticalCut, List<string> Lines) ComputeCutLines(int w, int h)
  {
    // Non-positive sizes give no cut lines, which also keeps the divisions below away from zero.
    if (w <= 0 || h <= 0) return (false, new List<string>());
    // Take the orientation whose strip count lands closer to a whole number;
    // on a tie, the one with fewer strips.
    var atWide = 3.0 * h / w;
    var atShort = 3.0 * w / h;
    var dWide = Math.Abs(atWide - Math.Round(atWide));
    var dShort = Math.Abs(atShort - Math.Round(atShort));
    // Picks the orientation whose strip count is closer to whole, and on a tie the smaller count.
    // For a 1800x1200 canvas, atWide is 3*1200/1800 = 2 and atShort is 3*1800/1200 = 4.5. dWide 0
    // beats dShort 0.5, so the cut runs perpendicular with 2 strips.
    bool cutPerpendicular = Math.Abs(dWide - dShort) < 1e-6 ? atWide <= atShort : dWide < dShort;
    var len = cutPerpendicular ? atWide : atShort;
    // At least one strip, so a canvas too small to round to a strip gives an empty line list
    // rather than a negative count.
    int strips = Math.Max(1, (int)Math.Round(len));
    var lines = new List<string>();
    for (int k = 1; k < strips; k++)
      lines.Add(((100.0 * k) / strips).ToString("F4", System.Globalization.CultureInfo.InvariantCulture));
    return (cutPerpendicular, lines);
  }

  // ── Layers panel ──────────────────────────────────────────────────────
  private void OnNameKey(KeyboardEventArgs e)
  {
    if (e.Key == "Enter") _editingName = false;
  }

  private void OnLayerItemClick(string id, MouseEventArgs e)
  {
    // Shift or Meta adds to the current selection instead of replacing it.
    ViewModel.SelectLayer(id, e.ShiftKey || e.MetaKey);
  }

  // ── Interop ──────────────────────────────────────────────
  private async Task SetTool(string tool)
  {
    ViewModel.ActiveTool = tool;
    await JS.InvokeVoidAsync("TemplateEditor.setTool", tool);
  }

  // ── Color picker helpers ────────────────────────────────
  private void ToggleBgPicker() { _bgPickerOpen = !_bgPickerOpen; }

  private void OnBackgroundChanged()
  {
    // Background may have been reloaded (different filename) or reset — force full refresh
    ViewModel.NotifyBackgroundColorChanged();
    // InvokeAsync queues the re-render on the renderer's context.
    InvokeAsync(StateHasChanged);
  }

  /// <summary>Closes every open style colour popover.</summary>
  private void CloseAllColorPickers()
  {
    _bgPickerOpen = false;
    _colorFillPickerOpen = false;
    _shapeFillPickerOpen = false;
    _textBgPickerOpen = false;
    _multiFillPickerOpen = false;
    InvokeAsync(StateHasChanged);
  }

  /// <summary>
  /// Opens the Fill popover for the current multiselection, anchored at the click position.
  /// Seeds a colour from the first shape/colour layer.
  /// </summary>
  private void ToggleMultiFillPicker(MouseEventArgs e)
  {
    _multiFillPickerOpen = !_multiFillPickerOpen;
    if (_multiFillPickerOpen)
    {
      var src = ViewModel.SelectedLayers.FirstOrDefault(l => l.Type == "shape" || l.Type == "color");
      if (src != null)
      {
        EnsureLayerFill(src);
        // Edits go to a clone, so the source layer's fill stays unchanged while the picker is
        // open.
        _multiFill = src.Fill.Clone();   // edit a copy, not the layer's own fill
      }
      // The popover is placed at the click's viewport coordinates.
      _multiFillPickerTop = e.ClientY;
      _multiFillPickerLeft = e.ClientX;
      _multiFillUndoPushed = false;
    }
    InvokeAsync(StateHasChanged);
  }

  private List<TemplateLayer> MultiFillTargets() =>
    ViewModel.SelectedLayers.Where(l => l.Type == "shape" || l.Type == "color").ToList();

  /// <summary>Applies a whole-percent opacity to every selected layer (0–100).</summary>
  private void ApplyMultiOpacity(string raw)
  {
    if (!int.TryParse(raw, out var pct)) return;
    // Out-of-range values are clamped, so 150 becomes 1.0 opacity and -5 becomes 0.
    pct = Math.Clamp(pct, 0, 100);
    var targets = ViewModel.SelectedLayers;
    if (targets.Count == 0) return;
    foreach (var l in targets)
      l.Opacity = pct / 100.0;
    Notify();
  }

  // Image and still-capture layer types, which take a border like shapes do.
  private static bool IsOutwardStrokeType(string type) =>
    type == "image" || LayerTypes.IsSuppliedImage(type)
    || (LayerTypes.IsCaptureType(type) && !TemplateLayerCatalog.ProducesVideo(type));

  private List<TemplateLayer> MultiStrokeTargets() =>
    ViewModel.SelectedLayers.Where(l => l.Type == "shape" || IsOutwardStrokeType(l.Type)).ToList();

  private void ApplyMultiStroke(string raw)
  {
    // Invariant culture means "1.5" parses the same in every locale.
    if (!double.TryParse(raw, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var w))
      return;
    // Negative widths become 0.
    if (w < 0) w = 0;
    var targets = MultiStrokeTargets();
    if (targets.Count == 0) return;
    // Undo is recorded only when at least one layer will change.
    ViewModel.PushUndo();
    foreach (var l in targets)
    {
      l.BorderWidth = w;
    }
    Notify();
  }
}

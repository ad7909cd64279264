/*
 * Holds the editor's auto-save step, thumbnail generation, canvas format naming, template loading
 * and the preset layout builder. PerformAutoSave saves through SaveToService, notifies AutoSaved
 * listeners, and then asks the template service to prewarm cover placeholders.
 * GenerateSvgThumbnail turns the current Layers into an SVG data URI, coloured by
 * TemplateLayerCatalog. LoadTemplateForEditing clears undo, redo, wizard and pending auto-save
 * state before it sets EditingTemplateId and calls LoadFromEntity. BuildLayersForDesign places
 * layers for a design id as fractions of the canvas size, adds optional QR and logo layers, and
 * finally swaps any unknown or locked layer type for "capture".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GalriVio.UserDataLibrary.Core.Models.SettingsEntry;
using GalriVio.TemplateManagementLibrary.Core.Models;
using GalriVio.Client.TemplateManagementLibrary.Services;
using GalriVio.Client.TemplateManagementLibrary.UI.MAUI.Blazor.ViewModels;
using SkiaSharp;

namespace GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Blazor.ViewModels;

public partial class TemplateEditorViewModel : ObservableObject
{
    /// <summary>Fires after each auto-save.</summary>
    public event Action? AutoSaved;

    /// <summary>
    /// Persists the current canvas state to the template service, then fires <see cref="AutoSaved"/>.
    /// </summary>
    private void PerformAutoSave()
    {
        // Any exception from saving, from a listener or from prewarming is caught here and goes no
        // further than this method.
        try
        {
            SaveToService(isAutoSave: true, caller: "PerformAutoSave");
            // Listeners are raised only after SaveToService returns normally, because a throw
            // jumps straight to the catch and skips both the event and the prewarm.
            AutoSaved?.Invoke();
            // Prewarming needs a numeric id above zero. An empty, non-numeric, zero or negative
            // EditingTemplateId skips it, and so does a null _templateService.
            if (int.TryParse(EditingTemplateId, out var tid) && tid > 0)
                _templateService?.PrewarmCoverPlaceholders(tid);
        }
        catch (Exception) { }
    }

    /// <summary>
    /// Overwrites any earlier pending value, so only the last call made before a save counts.
    /// </summary>
    public void SetThumbnail(string? dataUri)
    {
        // Stash; the next Save will pick it up and persist it on the ProjectThumbnail field.
        _pendingThumbnail = dataUri;
    }

    /// <summary>
    /// Generates a simple SVG thumbnail from the current layers.
    /// Produces a layout mockup with colored rectangles representing each layer.
    /// </summary>
    public string GenerateSvgThumbnail()
    {
        // Canvas size becomes the viewBox, so layer coordinates can be written as they are, in
        // canvas pixels.
        var width = CanvasWidth;
        var height = CanvasHeight;

        var svg = new System.Text.StringBuilder();
        svg.Append($"<svg xmlns='http://www.w3.org/2000/svg' viewBox='0 0 {width} {height}'>");
        // Background
        var bg = BackgroundColor?.Color1 ?? "#ffffff";
        svg.Append($"<rect x='0' y='0' width='{width}' height='{height}' fill='{bg}'/>");

        // Layers are appended in list order, so later layers are painted over earlier ones. Hidden
        // layers add neither a rectangle nor a label.
        foreach (var layer in Layers)
        {
            if (!layer.IsVisible) continue;

            var color = GetLayerColor(layer.Type);
            // The rx attribute is written only for a positive radius, so square layers keep plain
            // rectangles.
            var rx = layer.BorderRadius > 0 ? $" rx='{layer.BorderRadius}'" : "";

            // Layer rectangle
            svg.Append($"<rect x='{layer.X:F0}' y='{layer.Y:F0}' width='{layer.Width:F0}' height='{layer.Height:F0}' fill='{color}'{rx}/>");

            // Label
            var label = LayerTypes.GetName(layer.Type);
            // Pose numbers appear only when above zero. For example, a capture layer with
            // PoseIndex 2 is labelled with its type name followed by " P2".
            if (layer.PoseIndex > 0) label += $" P{layer.PoseIndex}";
            var cx = layer.X + layer.Width / 2;
            var cy = layer.Y + layer.Height / 2;
            // Font size is a tenth of the layer width, clamped to 12 through 24. A 300-wide layer
            // gives 30, which is capped at 24. An 80-wide layer gives 8, which is raised to 12.
            var fontSize = Math.Max(12, Math.Min(24, layer.Width / 10));
            svg.Append($"<text x='{cx:F0}' y='{cy:F0}' text-anchor='middle' dominant-baseline='middle' fill='rgba(255,255,255,0.8)' font-size='{fontSize:F0}' font-family='sans-serif'>{label}</text>");
        }

        svg.Append("</svg>");
        var svgStr = svg.ToString();
        // The markup is UTF-8 encoded and then base64 encoded, so it can serve as an image source
        // without further escaping.
        var base64 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(svgStr));
        return "data:image/svg+xml;base64," + base64;
    }

    /// <summary>
    /// Prefers the catalog's thumbnail-specific gradient ends and falls back to the general
    /// gradient for each end separately. A type missing from the catalog gets a fixed light-grey
    /// pair.
    /// </summary>
    private static (SKColor start, SKColor end) GetLayerGradientColors(string type)
    {
        var info = TemplateLayerCatalog.Get(type);
        if (info == null)
            return (SKColor.Parse("#D0D0D0"), SKColor.Parse("#E8E8E8"));

        return (
            SKColor.Parse(info.ThumbnailGradientStart ?? info.GradientStart),
            SKColor.Parse(info.ThumbnailGradientEnd ?? info.GradientEnd));
    }

    /// <summary>
    /// Uses the same grey as the gradient fallback when the type has no catalog entry or no outline
    /// colour.
    /// </summary>
    private static string GetLayerColor(string type)
    {
        var info = TemplateLayerCatalog.Get(type);
        return info?.OutlineColor ?? "#D0D0D0";
    }

    /// <summary>
    /// Only exact pixel pairs get a named format. Any other size is "Landscape" when wider than
    /// tall, and "4×6" otherwise. That includes portraits and unlisted squares: 1000×1000 gives
    /// "4×6".
    /// </summary>
    private string DetectFormat()
    {
        return (CanvasWidth, CanvasHeight) switch
        {
            (1200, 1800) => "4×6",
            (1800, 1200) => "6×4",
            (1080, 1080) => "Square",
            (1080, 1920) => "Story",
            (1920, 1080) => "Landscape",
            (600, 1800) => "2×6 Strip",
            (1500, 2100) => "5×7",
            (2100, 1500) => "7×5",
            _ => CanvasWidth > CanvasHeight ? "Landscape" : "4×6",
        };
    }

    /// <summary>
    /// Loads the given template into the editor, starting a new editor session and resetting pending state.
    /// </summary>
    public void LoadTemplateForEditing(int templateLocalId)
    {
        // Increments the session counter atomically, so every load starts a new editor session
        // number even when calls overlap.
        Interlocked.Increment(ref _editorSessionSeq);
        _lastManualSaveSnapshot = null;
        // One editor instance serves every template: the undo history belongs to the one left.
        _undoStack.Clear();
        _redoStack.Clear();
        // Cancelled before EditingTemplateId changes, because PerformAutoSave reads
        // EditingTemplateId to choose what to prewarm.
        CancelPendingAutoSave();
        _pendingWizardSignature = null;
        _pendingIsWizardGenerated = false;
        // Both eager-reuse ids go back to zero along with the wizard state, so nothing pending
        // from the previous template carries into LoadFromEntity.
        _eagerReuseJunctionLocalId = 0;
        _eagerReuseTemplateLocalId = 0;
        EditingTemplateId = templateLocalId.ToString();
        LoadFromEntity(templateLocalId);
    }

    /// <summary>
    /// An empty or null hex gives white for both stops. The same colour goes into both stops with a
    /// solid fill, so the linear gradient type has no visible effect.
    /// </summary>
    private static ColorSettingEntry MakeSolidBg(string hex) => new()
    {
        Color1 = string.IsNullOrEmpty(hex) ? "#FFFFFF" : hex,
        Color2 = string.IsNullOrEmpty(hex) ? "#FFFFFF" : hex,
        FillType = ColorFillType.Solid,
        GradientType = ColorGradientType.Linear
    };

    /// <summary>
    /// Only six design ids have their own background. Every other id, including ones
    /// BuildLayersForDesign lays out such as "full-bleed", falls through to white.
    /// </summary>
    private static string GetDesignBackgroundColor(string designId) => designId switch
    {
        // ── Classic ─────────────────────────────────────────────
        "classic-single"     => "#f5f0eb",   // warm cream paper
        "wedding-landscape"  => "#faf6f1",   // elegant warm white

        // ── Multi-Photo ─────────────────────────────────────────
        "party-strip"        => "#ffffff",   // clean white strip

        // ── AI & Effects ────────────────────────────────────────
        "faceswap-neon"      => "#1a0a2e",   // deep violet neon
        "effect-gradient"    => "#66A6FF",   // dark sky blue gradient

        // ── Enterprise ──────────────────────────────────────────
        "corporate-grid"     => "#f8f9fa",   // clean corporate gray

        _                    => "#ffffff"
    };

    /// <summary>
    /// Sizes are fractions of cw and ch, so one design scales to any canvas. Where the design uses
    /// the modes list, its entries become layer types, falling back to a per-design default when it
    /// is empty. QR and logo layers come after the design's own layers, and the closing loop checks
    /// every layer, including those two.
    /// </summary>
    private List<TemplateLayer> BuildLayersForDesign(string designId, int cw, int ch,
        List<string> modes, bool hasQr, bool hasLogo)
    {
        var layers = new List<TemplateLayer>();

        switch (designId)
        {
            case "classic-single":
            case "single-portrait":
            {
                // Only the first mode is used. For 1200×1800: margin is 96, photo 1008×1296, title
                // at X 500 and Y 1296+96+72 = 1464.
                var mode = modes.Count > 0 ? modes[0] : "capture";
                var margin = cw * 0.08;
                var w = cw - margin * 2;
                var h = ch * 0.72;
                layers.Add(new TemplateLayer { Name = "Capture", Type = mode, X = margin, Y = margin, Width = w, Height = h, PoseIndex = 1, AspectRatio = "2:3" });
                // cw / 2 is integer division, so an odd width loses half a pixel when the text is
                // centred.
                layers.Add(new TemplateLayer { Name = "Title", Type = "text", X = cw / 2 - 100, Y = h + margin + ch * 0.04, Width = 200, Height = 40, TextContent = "PHOTO BOOTH", FontSize = 36, TextColor = "#2d3436", TextAlign = "center" });
                layers.Add(new TemplateLayer { Name = "Date", Type = "text", X = cw / 2 - 80, Y = h + margin + ch * 0.10, Width = 160, Height = 24, TextContent = "December 18, 2024", FontSize = 18, TextColor = "#999999", TextAlign = "center" });
                break;
            }

            case "single-landscape":
            {
                var mode = modes.Count > 0 ? modes[0] : "capture";
                // For 1800×1200: margin is 108 and photoW is 1170, so the capture is 1062×984. The
                // text column starts at rightX 1278 and is 1800−1278−108 = 414 wide.
                var margin = cw * 0.06;
                var photoW = cw * 0.65;
                layers.Add(new TemplateLayer { Name = "Capture", Type = mode, X = margin, Y = margin, Width = photoW - margin, Height = ch - margin * 2, PoseIndex = 1, AspectRatio = "3:2" });
                var rightX = photoW + margin;
                layers.Add(new TemplateLayer { Name = "Event Name", Type = "text", X = rightX, Y = ch * 0.65, Width = cw - rightX - margin, Height = 40, TextContent = "Your Event", FontSize = 28, FontStyle = "italic", TextColor = "#2d3436" });
                layers.Add(new TemplateLayer { Name = "Date", Type = "text", X = rightX, Y = ch * 0.75, Width = cw - rightX - margin, Height = 20, TextContent = "December 2024", FontSize = 14, TextColor = "#999999" });
                break;
            }

            case "full-bleed":
            {
                var mode = modes.Count > 0 ? modes[0] : "capture";
                // The capture covers the whole canvas, and the text is added after it so it is
                // drawn on top.
                layers.Add(new TemplateLayer { Name = "Capture", Type = mode, X = 0, Y = 0, Width = cw, Height = ch, PoseIndex = 1, AspectRatio = "3:2" });
                layers.Add(new TemplateLayer { Name = "Overlay Text", Type = "text", X = cw * 0.1, Y = ch * 0.88, Width = cw * 0.8, Height = 30, TextContent = "FULL BLEED", FontSize = 24, TextColor = "#ffffff", TextAlign = "center" });
                break;
            }

            case "two-sidebyside":
            {
                var mode = modes.Count > 0 ? modes[0] : "capture";
                var margin = cw * 0.05;
                var gap = cw * 0.03;
                // Two equal columns share the width left after both margins and one gap. For cw
                // 1800: margin 90, gap 54, so each column is (1800−180−54)/2 = 783.
                var w = (cw - margin * 2 - gap) / 2;
                layers.Add(new TemplateLayer { Name = "Capture", Type = mode, X = margin, Y = margin, Width = w, Height = ch - margin * 2, PoseIndex = 1, AspectRatio = "3:4" });
                layers.Add(new TemplateLayer { Name = "Capture", Type = mode, X = margin + w + gap, Y = margin, Width = w, Height = ch - margin * 2, PoseIndex = 2, AspectRatio = "3:4" });
                break;
            }

            case "two-stacked":
            {
                var mode = modes.Count > 0 ? modes[0] : "capture";
                var margin = cw * 0.06;
                // For 1200×1800: margin 72 (from the width), gap 54, so each photo is (1476−54)/2
                // = 711 tall. The photos end near 82% of the height, which leaves room for the
                // footer at 92%.
                var gap = ch * 0.03;
                var h = (ch * 0.82 - gap) / 2;
                layers.Add(new TemplateLayer { Name = "Capture", Type = mode, X = margin, Y = margin, Width = cw - margin * 2, Height = h, PoseIndex = 1, AspectRatio = "3:2" });
                layers.Add(new TemplateLayer { Name = "Capture", Type = mode, X = margin, Y = margin + h + gap, Width = cw - margin * 2, Height = h, PoseIndex = 2, AspectRatio = "3:2" });
                layers.Add(new TemplateLayer { Name = "Footer", Type = "text", X = cw / 2 - 80, Y = ch * 0.92, Width = 160, Height = 18, TextContent = "Photo Booth · 2024", FontSize = 12, TextColor = "#999999", TextAlign = "center" });
                break;
            }

            case "two-biglittle":
            {
                var mode = modes.Count > 0 ? modes[0] : "capture";
                var margin = cw * 0.05;
                var gap = cw * 0.03;
                // The big photo takes 65% of the space left after margins and gap, and the small
                // one takes the rest. For cw 1800: usable 1566, so bigW is 1017.9 and smallW is
                // 548.1.
                var bigW = (cw - margin * 2 - gap) * 0.65;
                var smallW = cw - margin * 2 - gap - bigW;
                layers.Add(new TemplateLayer { Name = "Capture", Type = mode, X = margin, Y = margin, Width = bigW, Height = ch - margin * 2, PoseIndex = 1, AspectRatio = "3:4" });
                layers.Add(new TemplateLayer { Name = "Capture", Type = mode, X = margin + bigW + gap, Y = margin, Width = smallW, Height = ch * 0.6, PoseIndex = 2, AspectRatio = "3:4" });
                layers.Add(new TemplateLayer { Name = "Text", Type = "text", X = margin + bigW + gap, Y = ch * 0.75, Width = smallW, Height = 20, TextContent = "your event", FontSize = 14, FontStyle = "italic", TextColor = "#999999", TextAlign = "center" });
                break;
            }

            case "three-triptych":
            {
                var mode = modes.Count > 0 ? modes[0] : "capture";
                var margin = cw * 0.04;
                var gap = cw * 0.02;
                // For cw 1800: margin 72, gap 36, so each of the three columns is (1800−144−72)/3
                // = 528 wide. Pose indexes run 1 to 3 from left to right.
                var w = (cw - margin * 2 - gap * 2) / 3;
                for (int i = 0; i < 3; i++)
                    layers.Add(new TemplateLayer { Name = "Capture", Type = mode, X = margin + i * (w + gap), Y = margin, Width = w, Height = ch - margin * 2, PoseIndex = i + 1, AspectRatio = "3:4" });
                break;
            }

            case "four-mosaic":
            {
                var mode = modes.Count > 0 ? modes[0] : "capture";
                var margin = cw * 0.04;
                var gap = cw * 0.02;
                // For 1800×1200: margin 72, gap 36. tallW is 1620×0.6 = 972 and rightW is 648.
                // halfH is (1200−144−36)/2 = 510. Each bottom-right square is (648−36)/2 = 306
                // wide.
                var tallW = (cw - margin * 2 - gap) * 0.6;
                var rightW = cw - margin * 2 - gap - tallW;
                var halfH = (ch - margin * 2 - gap) / 2;
                var smallW = (rightW - gap) / 2;

                layers.Add(new TemplateLayer { Name = "Capture", Type = mode, X = margin, Y = margin, Width = tallW, Height = ch - margin * 2, PoseIndex = 1, AspectRatio = "3:4" });
                layers.Add(new TemplateLayer { Name = "Capture", Type = mode, X = margin + tallW + gap, Y = margin, Width = rightW, Height = halfH, PoseIndex = 2, AspectRatio = "3:2" });
                layers.Add(new TemplateLayer { Name = "Capture", Type = mode, X = margin + tallW + gap, Y = margin + halfH + gap, Width = smallW, Height = halfH, PoseIndex = 3, AspectRatio = "1:1" });
                layers.Add(new TemplateLayer { Name = "Capture", Type = mode, X = margin + tallW + gap + smallW + gap, Y = margin + halfH + gap, Width = smallW, Height = halfH, PoseIndex = 4, AspectRatio = "1:1" });
                break;
            }

            // This case ignores modes: all three photos are fixed to "capture", although the
            // closing loop can still replace a type.
            case "wedding-elegant":
            case "wedding-landscape":
            {
                // Landscape photo above, two smaller photos side-by-side below.
                var margin = cw * 0.05;
                var bigW = cw * 0.6;
                var gap = cw * 0.03;
                var topW = bigW - gap;
                // Heights come from widths to keep the ratios. For cw 1800: topW 1026 gives topH
                // 684. sideW (1080−108)/2 = 486 gives sideH 364.5. bottomY is 684+90+54 = 828.
                var topH = topW * 2 / 3;      // 3:2 landscape (above)
                var sideW = (bigW - gap * 2) / 2;
                var sideH = sideW * 3 / 4;    // 4:3 (below)
                var bottomY = topH + margin + gap;

                layers.Add(new TemplateLayer { Name = "Capture", Type = "capture", X = margin, Y = margin, Width = topW, Height = topH, PoseIndex = 1, AspectRatio = "3:2" });
                layers.Add(new TemplateLayer { Name = "Capture", Type = "capture", X = margin, Y = bottomY, Width = sideW, Height = sideH, PoseIndex = 2, AspectRatio = "4:3" });
                layers.Add(new TemplateLayer { Name = "Capture", Type = "capture", X = margin + sideW + gap, Y = bottomY, Width = sideW, Height = sideH, PoseIndex = 3, AspectRatio = "4:3" });
                // The text column starts after the photo block. With cw 1800 it starts at 1170 and
                // is 540 wide, ending at 1710.
                var rightX = bigW + margin;
                layers.Add(new TemplateLayer { Name = "Names", Type = "text", X = rightX, Y = ch * 0.3, Width = cw * 0.3, Height = 50, TextContent = "Laura & Charles", FontSize = 28, FontStyle = "italic", TextColor = "#2d3436" });
                layers.Add(new TemplateLayer { Name = "Message", Type = "text", X = rightX, Y = ch * 0.45, Width = cw * 0.3, Height = 60, TextContent = "Your presence meant the world to us", FontSize = 14, TextColor = "#999999" });
                layers.Add(new TemplateLayer { Name = "Date", Type = "text", X = rightX, Y = ch * 0.6, Width = cw * 0.3, Height = 24, TextContent = "DECEMBER 18, 2024", FontSize = 16, TextColor = "#666666" });
                break;
            }

            case "party-strip":
            {
                // The vertical margin comes from the height and the side margin from the width.
                // For 600×1800: margin 54, sideMargin 60, gap 36, photoH (1350−72)/3 = 426, photoW
                // 480.
                var margin = ch * 0.03;
                var sideMargin = cw * 0.1;
                var gap = ch * 0.02;
                var photoH = (ch * 0.75 - gap * 2) / 3;
                var photoW = cw - sideMargin * 2;

                // Types cycle through modes with i % modes.Count. With two modes, the photos get
                // modes 0, 1, 0. No PoseIndex is set on these layers.
                for (int i = 0; i < 3; i++)
                    layers.Add(new TemplateLayer { Name = "Photo " + (i + 1), Type = modes.Count > 0 ? modes[i % modes.Count] : "capture", X = sideMargin, Y = margin + i * (photoH + gap), Width = photoW, Height = photoH });
                layers.Add(new TemplateLayer { Name = "Title", Type = "text", X = cw / 2 - 60, Y = ch * 0.82, Width = 120, Height = 30, TextContent = "Party Time!", FontSize = 22, FontStyle = "italic", TextColor = "#2d3436" });
                layers.Add(new TemplateLayer { Name = "Year", Type = "text", X = cw / 2 - 30, Y = ch * 0.90, Width = 60, Height = 20, TextContent = "2024", FontSize = 14, TextColor = "#999999" });
                break;
            }

            case "faceswap-neon":
            {
                var margin = cw * 0.06;
                var photoH = ch * 0.78;
                // When modes is empty, the photo defaults to "faceswap" instead of "capture".
                layers.Add(new TemplateLayer { Name = "Photo 1", Type = modes.Count > 0 ? modes[0] : "faceswap", X = margin, Y = margin, Width = cw - margin * 2, Height = photoH });
                layers.Add(new TemplateLayer { Name = "Title", Type = "text", X = cw / 2 - 120, Y = photoH + margin + ch * 0.02, Width = 240, Height = 36, TextContent = "AI FACE SWAP", FontSize = 32, TextColor = "#ce9ffc" });
                layers.Add(new TemplateLayer { Name = "Subtitle", Type = "text", X = cw / 2 - 80, Y = photoH + margin + ch * 0.07, Width = 160, Height = 20, TextContent = "Transform your look", FontSize = 14, TextColor = "#666680" });
                break;
            }

            case "effect-gradient":
            {
                var margin = cw * 0.08;
                var innerMargin = cw * 0.06;
                // The white frame is added before the photo so the photo is drawn on top of it.
                // For cw 1080: margin 86.4.
                layers.Add(new TemplateLayer { Name = "Inner Frame", Type = "shape", X = margin, Y = margin, Width = cw - margin * 2, Height = ch - margin * 2, Fill = MakeSolidBg("#ffffff") });
                var x = margin + innerMargin;
                var y = margin + innerMargin;
                // The photo is inset by both margins on each side. For cw 1080: x = 151.2 and w =
                // 1080 − 302.4 = 777.6.
                var w = cw - (margin + innerMargin) * 2;
                var h = ch * 0.72;
                layers.Add(new TemplateLayer { Name = "Photo 1", Type = modes.Count > 0 ? modes[0] : "effect", X = x, Y = y, Width = w, Height = h });
                layers.Add(new TemplateLayer { Name = "Title", Type = "text", X = cw / 2 - 60, Y = y + h + ch * 0.03, Width = 120, Height = 24, TextContent = "AI EFFECT", FontSize = 20, TextColor = "#666666" });
                break;
            }

            case "corporate-grid":
            {
                var margin = cw * 0.05;
                var headerH = ch * 0.1;
                var footerH = ch * 0.06;
                var gap = cw * 0.03;
                var gridY = headerH + margin;
                // For 1920×1080: margin 96, headerH 108, footerH 64.8, so gridY is 204 and gridH
                // is 715.2. With gap 57.6, each cell is 835.2×328.8.
                var gridH = ch - headerH - footerH - margin * 2;
                var photoW = (cw - margin * 2 - gap) / 2;
                var photoH = (gridH - gap) / 2;

                layers.Add(new TemplateLayer { Name = "Event Title", Type = "text", X = margin, Y = margin, Width = 200, Height = 30, TextContent = "COMPANY EVENT", FontSize = 22, TextColor = "#2d3436" });
                layers.Add(new TemplateLayer { Name = "Logo", Type = "logo", X = cw - margin - 80, Y = margin, Width = 80, Height = 30 });
                // The grid fills row by row, so Photo 1–2 form the top row and Photo 3–4 the
                // bottom row. Types cycle through modes by cell index. When hasLogo is true, a
                // second logo layer is appended after this one.
                for (int row = 0; row < 2; row++)
                    for (int col = 0; col < 2; col++)
                        layers.Add(new TemplateLayer { Name = "Photo " + (row * 2 + col + 1), Type = modes.Count > 0 ? modes[(row * 2 + col) % modes.Count] : "capture", X = margin + col * (photoW + gap), Y = gridY + row * (photoH + gap), Width = photoW, Height = photoH });
                layers.Add(new TemplateLayer { Name = "URL", Type = "text", X = cw / 2 - 60, Y = ch - footerH, Width = 120, Height = 18, TextContent = "www.company.com", FontSize = 12, TextColor = "#999999" });
                break;
            }

            case "aivideo-story":
            {
                var margin = cw * 0.06;
                var videoH = ch * 0.78;
                // The video layer type is fixed and modes are ignored. The closing loop turns it
                // into "capture" if the catalog lacks it or it is locked.
                layers.Add(new TemplateLayer { Name = "AI Video", Type = "aivideo", X = margin, Y = margin, Width = cw - margin * 2, Height = videoH, PoseIndex = 1, AspectRatio = "9:16" });
                layers.Add(new TemplateLayer { Name = "Title", Type = "text", X = cw / 2 - 80, Y = videoH + margin + ch * 0.03, Width = 160, Height = 30, TextContent = "AI VIDEO BOOTH", FontSize = 24, TextColor = "#ffffff" });
                break;
            }

            case "greenscreen-clean":
            {
                var margin = cw * 0.06;
                var videoH = ch * 0.78;
                // The same layout as the AI video case, with a fixed "greenscreen" type.
                layers.Add(new TemplateLayer { Name = "Green Screen", Type = "greenscreen", X = margin, Y = margin, Width = cw - margin * 2, Height = videoH, PoseIndex = 1, AspectRatio = "3:2" });
                layers.Add(new TemplateLayer { Name = "Title", Type = "text", X = cw / 2 - 80, Y = videoH + margin + ch * 0.03, Width = 160, Height = 24, TextContent = "GREEN SCREEN", FontSize = 20, TextColor = "#56ab2f" });
                break;
            }

            case "social-square":
            {
                var margin = cw * 0.05;
                var gap = cw * 0.03;
                // For 1080×1080: margin 54, gap 32.4, photoH 648, halfW 469.8, bottomY 734.4, and
                // the bottom row is 1080−734.4−54 = 291.6 tall.
                var photoH = ch * 0.6;
                layers.Add(new TemplateLayer { Name = "Capture", Type = "capture", X = margin, Y = margin, Width = cw - margin * 2, Height = photoH, PoseIndex = 1, AspectRatio = "1:1" });
                var halfW = (cw - margin * 2 - gap) / 2;
                var bottomY = margin + photoH + gap;
                var bottomH = ch - bottomY - margin;
                layers.Add(new TemplateLayer { Name = "Capture", Type = "capture", X = margin, Y = bottomY, Width = halfW, Height = bottomH, PoseIndex = 2, AspectRatio = "1:1" });
                // The effect layer shares PoseIndex 1 with the top capture.
                layers.Add(new TemplateLayer { Name = "AI Effect", Type = "effect", X = margin + halfW + gap, Y = bottomY, Width = halfW, Height = bottomH, PoseIndex = 1, AspectRatio = "1:1" });
                break;
            }

            case "insta-story":
            {
                var margin = cw * 0.06;
                var photoH = ch * 0.72;
                layers.Add(new TemplateLayer { Name = "Capture", Type = "capture", X = margin, Y = margin, Width = cw - margin * 2, Height = photoH, PoseIndex = 1, AspectRatio = "9:16" });
                layers.Add(new TemplateLayer { Name = "Handle", Type = "text", X = cw / 2 - 60, Y = photoH + margin + ch * 0.04, Width = 120, Height = 24, TextContent = "@@photobooth", FontSize = 18, FontStyle = "bold", TextColor = "#ffffff" });
                layers.Add(new TemplateLayer { Name = "Tagline", Type = "text", X = cw / 2 - 70, Y = photoH + margin + ch * 0.08, Width = 140, Height = 18, TextContent = "Share your moment", FontSize = 12, TextColor = "rgba(255,255,255,0.6)" });
                break;
            }

            default:
            {
                // An unrecognised design id gets a single layer of the first mode, named after
                // that type and filling 80% of the height.
                var mode = modes.Count > 0 ? modes[0] : "capture";
                var margin = cw * 0.08;
                layers.Add(new TemplateLayer { Name = LayerTypes.GetName(mode), Type = mode, X = margin, Y = margin, Width = cw - margin * 2, Height = ch * 0.8, PoseIndex = 1, AspectRatio = "3:2" });
                break;
            }
        }

        if (hasQr)
        {
            // The 100×100 code sits 30 pixels from the right and bottom edges, since cw − 130 +
            // 100 = cw − 30.
            layers.Add(new TemplateLayer { Name = "QR Code", Type = "qr", X = cw - 130, Y = ch - 130, Width = 100, Height = 100 });
        }

        if (hasLogo)
        {
            // The 150×50 logo is 30 pixels from the left edge, and its bottom edge is at ch − 30.
            layers.Add(new TemplateLayer { Name = "Logo", Type = "logo", X = 30, Y = ch - 80, Width = 150, Height = 50 });
        }

        foreach (var layer in layers)
        {
            // A layer whose type is missing from TemplateLayerCatalog, or for which
            // IsLayerTypeLocked returns true, is renamed and retyped as a capture layer. Position,
            // size, pose and text settings stay as they were.
            var layerInfo = TemplateLayerCatalog.Get(layer.Type);
            if (layerInfo == null || IsLayerTypeLocked(layer.Type))
            {
                layer.Type = "capture";
                layer.Name = LayerTypes.GetName("capture");
            }
        }

        return layers;
    }

}

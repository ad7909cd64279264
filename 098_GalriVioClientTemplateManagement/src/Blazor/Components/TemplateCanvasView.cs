/*
 * Draws a template canvas as one wrapper div per visible layer, in list order. Each div is placed
 * with left, top, width and height given as percentages of CanvasWidth and CanvasHeight. A chain
 * of checks picks what goes inside each div: a caller-supplied slot override, then shape, text,
 * video, image or logo, QR code, capture slot, color, lead answer, and a grey block for anything
 * else. Static helpers build the CSS strings and the SVG chroma-key filter. Chroma-keyed media
 * refer to that filter by the id ck-{layer id}, which is emitted right next to them. Lead answer
 * text comes from an optional service, which is looked up once per component instance and then
 * reused.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.TemplateManagementLibrary.Services;
using GalriVio.Client.TemplateManagementLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.TemplateManagementLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.TemplateManagementLibrary.UI.MAUI.Helpers;
using GalriVio.TemplateManagementLibrary.Core.Enums;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Maui.Devices;

namespace GalriVio.Client.TemplateManagementLibrary.UI.MAUI.Blazor.Components
{
    /// <summary>
    /// The render tree is written by hand, so every sequence number passed to the builder belongs
    /// to one fixed call site. Blazor's diffing matches elements by these numbers, so new branches
    /// need their own unique, unchanging numbers rather than reused or computed ones.
    /// </summary>
    public class TemplateCanvasView : ComponentBase
    {
        /// <summary>
        /// These are the first three rows of the 4x5 feColorMatrix, an identity for red, green and
        /// blue. The alpha row is appended after them from the ParseChromaKey coefficients. The
        /// line breaks and spaces only act as separators in the SVG values list.
        /// </summary>
        private const string MatrixRows =
            "\r\n                            1 0 0 0 0\r\n                            0 1 0 0 0\r\n                            0 0 1 0 0\r\n                            ";

        /// <summary>
        /// The platform is read once, when the type is first used. On these platforms,
        /// clear-background videos are drawn into a canvas element instead of a video element.
        /// </summary>
        private static readonly bool IsAppleWebView =
            DeviceInfo.Current.Platform == DevicePlatform.MacCatalyst
            || DeviceInfo.Current.Platform == DevicePlatform.iOS;

        /// <summary>
        /// On Android, videos get no SVG chroma filter at all. Images still get the filter there.
        /// </summary>
        private static readonly bool IsAndroid = DeviceInfo.Current.Platform == DevicePlatform.Android;

        /// <summary>
        /// Used only to look up an optional ILeadAnswerLabelProvider. GetService returns null when
        /// none is registered, and the lead answer text then falls back to "Answer N".
        /// </summary>
        [Inject] private IServiceProvider ServiceProvider { get; set; } = default!;
        /// <summary>
        /// Supplies the localized "Frame", "Pose" and "Text" strings used below.
        /// </summary>
        [Inject] private SettingsL10n L10n { get; set; } = default!;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Font faces are emitted once, ahead of every layer, with the first sequence number.
            builder.OpenComponent<TemplateFontFaces>(0);
            builder.CloseComponent();

            // The index counts hidden layers too, so z-index follows the position in Layers. For
            // example, if only layers 0 and 2 are visible, they get z-index 1 and 3, and later
            // layers stack above earlier ones.
            for (var i = 0; i < Layers.Count; i++)
            {
                var lyr = Layers[i];
                if (!lyr.IsVisible) continue;

                // A missing LayerCssClass callback or a null result gives an empty extra class.
                var extraClass = LayerCssClass?.Invoke(lyr) ?? "";
                var zIndexCss = AssignLayerZIndex ? $"z-index:{i + 1}; " : "";
                // Template-pixel values become canvas percentages. For example, X = 270 on
                // CanvasWidth 1080 gives "left:25.0000%". LayerStyle output is appended last,
                // after the optional z-index.
                var style = $"left:{Pct(lyr.X, CanvasWidth)}; top:{Pct(lyr.Y, CanvasHeight)}; width:{Pct(lyr.Width, CanvasWidth)}; height:{Pct(lyr.Height, CanvasHeight)}; " + zIndexCss + LayerStyle(lyr);
                // This is the placeholder background for empty capture, photo and video slots. A
                // layer-type specific capture background is tried first, and the generic gradient
                // for the type is used when that is empty.
                var camGradient = LayerCaptureBackgrounds.Css(lyr.Type);
                if (camGradient.Length == 0) camGradient = LayerTypes.GetGradient(lyr.Type);

                // The label appears only for PoseIndex above 0. It reads "Frame" for GifVideo
                // templates and "Pose" otherwise.
                var poseLabel = lyr.PoseIndex > 0 ? $"{L10n[CreatingTemplateType == TemplateType.GifVideo ? "Frame" : "Pose"]} {lyr.PoseIndex}" : "";

                // The wrapper opened here is closed at the end of the loop body. Every branch
                // below writes only the inner content.
                builder.OpenElement(1, "div");
                builder.AddAttribute(2, "class", "te-layer-obj " + extraClass);
                builder.AddAttribute(3, "data-layer-id", lyr.Id);
                builder.AddAttribute(4, "style", style);

                // Custom content replaces the body only when SlotOverride returns true and
                // SlotContent is set. If the override says true but SlotContent is null, rendering
                // falls through to the type branches.
                var slotContent = SlotOverride?.Invoke(lyr) == true ? SlotContent : null;
                if (slotContent is not null)
                {
                    builder.AddContent(5, slotContent(lyr));
                }
                else if (lyr.Type == "shape")
                {
                    // A shape with no Fill is drawn light grey.
                    var bgColor = lyr.Fill != null
                        ? lyr.Fill.ToCssBackground()
                        : "#e5e5e5";
                    var hasBorder = lyr.BorderWidth > 0;
                    // The stroke is doubled because the clip path cuts away its outer half. For
                    // example, BorderWidth 3 becomes stroke-width 6, of which 3 remain visible
                    // inside the polygon.
                    var borderW = (lyr.BorderWidth * 2.0).ToString(CultureInfo.InvariantCulture);
                    var borderC = string.IsNullOrEmpty(lyr.BorderColor) ? "#000" : lyr.BorderColor;
                    // SVG ids are shared across the whole page, so the clip id includes the layer
                    // id to keep one shape's clip from applying to another shape.
                    var clipId  = $"shpclip-{lyr.Id}";

                    // Points are in the 0 to 100 units of the viewBox below. Rect, circle and any
                    // unknown ShapeType give null and are drawn as a div further down.
                    var shapePoints = lyr.ShapeType switch
                    {
                        "triangle" => "50,0 100,100 0,100",
                        "star"     => "50,0 62.36,37.39 100,38.2 70,62.11 80.9,100 50,77.39 19.1,100 30,62.11 0,38.2 37.64,37.39",
                        "diamond"  => "50,0 100,50 50,100 0,50",
                        "hexagon"  => "50,0 100,25 100,75 50,100 0,75 0,25",
                        "arrow"    => "50,0 100,50 68.75,50 68.75,100 31.25,100 31.25,50 0,50",
                        _          => null
                    };
                    if (shapePoints is not null)
                    {
                        builder.OpenElement(6, "svg");
                        builder.AddAttribute(7, "class", "te-obj-svg");
                        builder.AddAttribute(8, "viewBox", "0 0 100 100");
                        // With "none", the polygon is stretched to fill the layer box, even when
                        // that box is not square.
                        builder.AddAttribute(9, "preserveAspectRatio", "none");
                        // The clip path is defined only when a border will be drawn with it.
                        if (hasBorder)
                        {
                            builder.OpenElement(10, "defs");
                            builder.OpenElement(11, "clipPath");
                            builder.AddAttribute(12, "id", clipId);
                            builder.OpenElement(13, "polygon");
                            builder.AddAttribute(14, "points", shapePoints);
                            builder.CloseElement();
                            builder.CloseElement();
                            builder.CloseElement();
                        }
                        // The fill polygon comes before the stroke polygon, so the border is
                        // painted on top of the fill.
                        builder.OpenElement(15, "polygon");
                        builder.AddAttribute(16, "points", shapePoints);
                        builder.AddAttribute(17, "fill", bgColor);
                        builder.CloseElement();
                        if (hasBorder)
                        {
                            // The clip keeps only the inside half of the stroke, giving an inward border
                            builder.OpenElement(18, "polygon");
                            builder.AddAttribute(19, "points", shapePoints);
                            builder.AddAttribute(20, "fill", "none");
                            builder.AddAttribute(21, "stroke", borderC);
                            builder.AddAttribute(22, "stroke-width", borderW);
                            builder.AddAttribute(23, "clip-path", $"url(#{clipId})");
                            // Keeps the stroke width in screen units, so stretching the viewBox
                            // does not thin or thicken the border unevenly.
                            builder.AddAttribute(24, "vector-effect", "non-scaling-stroke");
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                    }
                    else if (lyr.ShapeType == "circle")
                    {
                        builder.OpenElement(25, "div");
                        builder.AddAttribute(26, "class", "te-obj-shape");
                        builder.AddAttribute(27, "style", $"background:{bgColor}; border-radius:50%; {ShapeStyle(lyr)}");
                        builder.CloseElement();
                    }
                    else
                    {
                        // Covers "rect" and any ShapeType not matched above.
                        builder.OpenElement(28, "div");
                        builder.AddAttribute(29, "class", "te-obj-shape");
                        builder.AddAttribute(30, "style", $"background:{bgColor}; {ShapeStyle(lyr)}");
                        builder.CloseElement();
                    }
                }
                else if (lyr.Type == "text")
                {
                    builder.OpenElement(31, "div");
                    builder.AddAttribute(32, "class", "te-obj-text");
                    builder.AddAttribute(33, "style", TextStyle(lyr));
                    // The shown text is TextContent, then the layer Name, then the localized
                    // "Text" label, taking the first that is not empty.
                    builder.AddContent(34, string.IsNullOrEmpty(lyr.TextContent) ? (string.IsNullOrEmpty(lyr.Name) ? L10n["Text"] : lyr.Name) : lyr.TextContent);
                    builder.CloseElement();
                }
                else if (lyr.Type == "video")
                {
                    // A video layer with no data shows a placeholder slot instead of a player.
                    if (!string.IsNullOrEmpty(lyr.VideoData))
                    {
                        // Apple web views play chroma-keyed videos through a canvas player;
                        // elsewhere a plain <video> carries the SVG filter (none on Android).
                        if (lyr.ClearBackground && !IsAndroid)
                        {
                            // These are the alpha-row coefficients for the chosen key color. See
                            // ParseChromaKey.
                            var (cm11, cm12, cm13, cm14) = ParseChromaKey(lyr.ChromeKeyColor);
                            builder.OpenElement(35, "svg");
                            // A zero-sized, absolutely positioned svg only holds the filter
                            // definition and takes no layout space.
                            builder.AddAttribute(36, "width", "0");
                            builder.AddAttribute(37, "height", "0");
                            builder.AddAttribute(38, "style", "position:absolute;");
                            builder.OpenElement(39, "filter");
                            builder.AddAttribute(40, "id", $"ck-{lyr.Id}");
                            // Makes the matrix work on sRGB values, which match the hex key color,
                            // instead of SVG's default linearRGB.
                            builder.AddAttribute(41, "color-interpolation-filters", "sRGB");
                            // Inputs are premultiplied RGBA. Pixels with a=0 stay (0,0,0,0).
                            builder.OpenElement(42, "feColorMatrix");
                            builder.AddAttribute(43, "type", "matrix");
                            // The result is 20 numbers: three identity rows, then the alpha row
                            // "cR cG cB 0 d". Output alpha = cR·R + cG·G + cB·B + d, and input
                            // alpha plays no part in it.
                            builder.AddAttribute(44, "values", MatrixRows
                                + cm11.ToString("F2", CultureInfo.InvariantCulture) + " "
                                + cm12.ToString("F2", CultureInfo.InvariantCulture) + " "
                                + cm13.ToString("F2", CultureInfo.InvariantCulture) + " 0 "
                                + cm14.ToString("F2", CultureInfo.InvariantCulture));
                            builder.CloseElement();
                            builder.CloseElement();
                            builder.CloseElement();
                        }
                        // The canvas carries the video URL in data-src, not src, and uses the same
                        // ck filter as the video element would.
                        if (lyr.ClearBackground && IsAppleWebView)
                        {
                            builder.OpenElement(45, "canvas");
                            builder.AddAttribute(46, "class", "te-chroma-video");
                            builder.AddAttribute(47, "data-src", lyr.VideoData);
                            // Videos default to object-fit fill. Images below default to contain.
                            builder.AddAttribute(48, "style", $"width:100%;height:100%;object-fit:{(string.IsNullOrEmpty(lyr.ObjectFit) ? "fill" : lyr.ObjectFit)};pointer-events:none;filter:url(#ck-{lyr.Id});");
                            builder.CloseElement();
                        }
                        else
                        {
                            // The video starts playing on its own, repeats, has no sound and plays
                            // inline. Browsers commonly allow autoplay only for muted media.
                            builder.OpenElement(49, "video");
                            builder.AddAttribute(50, "src", lyr.VideoData);
                            builder.AddAttribute(51, "autoplay");
                            builder.AddAttribute(52, "loop");
                            builder.AddAttribute(53, "muted");
                            builder.AddAttribute(54, "playsinline");
                            // The filter url is added only in the same case where the filter svg
                            // was emitted above.
                            builder.AddAttribute(55, "style", $"width:100%;height:100%;background-color:transparent;object-fit:{(string.IsNullOrEmpty(lyr.ObjectFit) ? "fill" : lyr.ObjectFit)};pointer-events:none;{(lyr.ClearBackground && !IsAndroid ? $"filter:url(#ck-{lyr.Id});" : "")}");
                            builder.CloseElement();
                        }
                    }
                    else
                    {
                        // An empty icon string means no icon is shown. Unlike the image and
                        // capture placeholders, this one never shows a pose label.
                        var videoIcon = LayerCaptureIcons.Svg(lyr.Type, CreatingTemplateType);
                        builder.OpenElement(56, "div");
                        builder.AddAttribute(57, "class", "te-obj-photo-slot");
                        builder.AddAttribute(58, "style", $"background:{camGradient};");
                        if (videoIcon.Length > 0)
                        {
                            // The icon is inserted as raw SVG markup, not as escaped text.
                            builder.AddContent(59, (MarkupString)videoIcon);
                        }
                        if (ShowSlotLabels)
                        {
                            builder.OpenElement(60, "span");
                            builder.AddAttribute(61, "class", "te-obj-photo-label");
                            builder.AddContent(62, lyr.Name);
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                    }
                }
                else if (lyr.Type == "image" || lyr.Type == "logo" || !string.IsNullOrEmpty(lyr.ImageData))
                {
                    if (!string.IsNullOrEmpty(lyr.ImageData))
                    {
                        // Images get the chroma filter on every platform, including Android,
                        // unlike videos.
                        if (lyr.ClearBackground)
                        {
                            var (cm21, cm22, cm23, cm24) = ParseChromaKey(lyr.ChromeKeyColor);
                            builder.OpenElement(63, "svg");
                            builder.AddAttribute(64, "width", "0");
                            builder.AddAttribute(65, "height", "0");
                            builder.AddAttribute(66, "style", "position:absolute;");
                            builder.OpenElement(67, "filter");
                            builder.AddAttribute(68, "id", $"ck-{lyr.Id}");
                            builder.AddAttribute(69, "color-interpolation-filters", "sRGB");
                            // Inputs are premultiplied RGBA. Pixels with a=0 stay (0,0,0,0).
                            builder.OpenElement(70, "feColorMatrix");
                            builder.AddAttribute(71, "type", "matrix");
                            builder.AddAttribute(72, "values", MatrixRows
                                + cm21.ToString("F2", CultureInfo.InvariantCulture) + " "
                                + cm22.ToString("F2", CultureInfo.InvariantCulture) + " "
                                + cm23.ToString("F2", CultureInfo.InvariantCulture) + " 0 "
                                + cm24.ToString("F2", CultureInfo.InvariantCulture));
                            builder.CloseElement();
                            builder.CloseElement();
                            builder.CloseElement();
                        }
                        builder.OpenElement(73, "img");
                        builder.AddAttribute(74, "src", lyr.ImageData);
                        // Images default to contain, and ImageAlignment picks the anchor point.
                        // The filter url is added only when the filter svg above was emitted.
                        builder.AddAttribute(75, "style", $"width:100%;height:100%;object-fit:{(string.IsNullOrEmpty(lyr.ObjectFit) ? "contain" : lyr.ObjectFit)};object-position:{GetObjectPosition(lyr.ImageAlignment)};{(lyr.ClearBackground ? $"filter:url(#ck-{lyr.Id});" : "")}");
                        builder.CloseElement();
                    }
                    else
                    {
                        var photoIcon = LayerCaptureIcons.Svg(lyr.Type, CreatingTemplateType);
                        // Logo placeholders use a fixed grey gradient. Other image slots use the
                        // capture background found above.
                        var placeholderBg = lyr.Type == "logo" ? "linear-gradient(135deg,#e8e8e8,#d0d0d0)" : camGradient;
                        builder.OpenElement(76, "div");
                        builder.AddAttribute(77, "class", "te-obj-photo-slot");
                        builder.AddAttribute(78, "style", $"background:{placeholderBg};");
                        if (photoIcon.Length > 0)
                        {
                            builder.AddContent(79, (MarkupString)photoIcon);
                        }
                        if (ShowSlotLabels)
                        {
                            builder.OpenElement(80, "span");
                            builder.AddAttribute(81, "class", "te-obj-photo-label");
                            builder.AddContent(82, lyr.Name);
                            builder.CloseElement();
                        }
                        // The pose label needs both ShowSlotLabels and a PoseIndex above 0,
                        // because poseLabel is empty otherwise.
                        if (ShowSlotLabels && !string.IsNullOrEmpty(poseLabel))
                        {
                            builder.OpenElement(83, "span");
                            builder.AddAttribute(84, "class", "te-obj-pose-label");
                            builder.AddContent(85, poseLabel);
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                    }
                }
                else if (LayerTypes.IsQrCode(lyr.Type))
                {
                    // The provider receives the layer's TextColor and BorderColor, in that order,
                    // and returns an image source. A missing provider, or a null or empty result,
                    // falls back to the static icon.
                    var qrSrc = QrPreviewProvider?.Invoke(lyr.TextColor, lyr.BorderColor);
                    if (!string.IsNullOrEmpty(qrSrc))
                    {
                        builder.OpenElement(86, "img");
                        builder.AddAttribute(87, "src", qrSrc);
                        builder.AddAttribute(88, "style", "width:100%;height:100%;object-fit:contain;border-radius:inherit;");
                        builder.CloseElement();
                    }
                    else
                    {
                        // This is a fixed outline icon drawn as three squares.
                        builder.AddMarkupContent(89,
                            "<div class=\"te-obj-qr\">"
                            + "<svg width=\"24\" height=\"24\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.5\">"
                            + "<rect x=\"3\" y=\"3\" width=\"7\" height=\"7\"></rect><rect x=\"14\" y=\"3\" width=\"7\" height=\"7\"></rect><rect x=\"3\" y=\"14\" width=\"7\" height=\"7\"></rect>"
                            + "</svg></div>");
                    }
                }
                else if (LayerTypes.IsCaptureType(lyr.Type))
                {
                    // Of the slot placeholders, only this one takes the layer's border radius.
                    var bgDefault = $"background:{camGradient}; ";
                    if (lyr.BorderRadius > 0) bgDefault += $"border-radius:{lyr.BorderRadius}px;";
                    var defaultIcon = LayerCaptureIcons.Svg(lyr.Type, CreatingTemplateType);
                    builder.OpenElement(90, "div");
                    builder.AddAttribute(91, "class", "te-obj-photo-slot");
                    builder.AddAttribute(92, "style", bgDefault);
                    if (defaultIcon.Length > 0)
                    {
                        builder.AddContent(93, (MarkupString)defaultIcon);
                    }
                    if (ShowSlotLabels)
                    {
                        builder.OpenElement(94, "span");
                        builder.AddAttribute(95, "class", "te-obj-photo-label");
                        builder.AddContent(96, lyr.Name);
                        builder.CloseElement();
                    }
                    if (ShowSlotLabels && !string.IsNullOrEmpty(poseLabel))
                    {
                        builder.OpenElement(97, "span");
                        builder.AddAttribute(98, "class", "te-obj-pose-label");
                        builder.AddContent(99, poseLabel);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                else if (lyr.Type == "color")
                {
                    builder.OpenElement(100, "div");
                    builder.AddAttribute(101, "class", "te-obj-shape");
                    // A color layer fills its whole box with the Fill background, or with light
                    // grey when there is none.
                    builder.AddAttribute(102, "style", $"background:{(lyr.Fill != null ? lyr.Fill.ToCssBackground() : "#e5e5e5")}; width:100%; height:100%;");
                    builder.CloseElement();
                }
                else if (lyr.Type == "leadanswer")
                {
                    // A value like "Answer3" becomes "3". When no answer is selected, "1" is used.
                    var ansNum = string.IsNullOrEmpty(lyr.SelectedLeadAnswerNumber) ? "1" : lyr.SelectedLeadAnswerNumber.Replace("Answer", "");
                    builder.OpenElement(103, "div");
                    builder.AddAttribute(104, "class", "te-obj-text");
                    builder.AddAttribute(105, "style", TextStyle(lyr));
                    builder.AddContent(106, LeadAnswerPlaceholder(ansNum));
                    builder.CloseElement();
                }
                else
                {
                    // Any type not handled above is drawn as a plain grey block.
                    builder.AddMarkupContent(107, "<div class=\"te-obj-shape\" style=\"background:#e5e5e5;\"></div>");
                }

                // Closes the wrapper div opened at the start of this layer.
                builder.CloseElement();
            }
        }

        /// <summary>
        /// The cached provider has its own "resolved" flag, so a lookup that finds nothing is not
        /// repeated on every render.
        /// </summary>
        private ILeadAnswerLabelProvider? _leadAnswerLabels;
        private bool _leadAnswerLabelsResolved;
        /// <summary>
        /// Returns the label for a 1-based answer number. For example, with labels ["Yes","No"],
        /// "2" gives "No". "3", "x", or a blank label all give "Answer N" instead.
        /// </summary>
        private string LeadAnswerPlaceholder(string answerNum)
        {
            if (!_leadAnswerLabelsResolved)
            {
                _leadAnswerLabels = ServiceProvider.GetService(typeof(ILeadAnswerLabelProvider)) as ILeadAnswerLabelProvider;
                _leadAnswerLabelsResolved = true;
            }
            // Labels are fetched again on every call; only the provider itself is cached.
            var map = _leadAnswerLabels?.GetLabels();
            if (map != null
                && map.Count > 0
                && int.TryParse(answerNum, out var n)
                && n >= 1
                && n <= map.Count)
            {
                // Converts the 1-based answer number to a 0-based list index.
                var answerValue = map[n - 1];
                if (!string.IsNullOrWhiteSpace(answerValue))
                    return answerValue;
            }

            return $"Answer {answerNum}";
        }

        /// <summary>
        /// The template size in pixels. It is the denominator for every percentage and for the text
        /// size.
        /// </summary>
        [Parameter] public int CanvasWidth { get; set; }
        [Parameter] public int CanvasHeight { get; set; }
        /// <summary>
        /// List order is drawing order, and with AssignLayerZIndex it also sets stacking order. The
        /// default is an empty list, so nothing but the font faces is rendered.
        /// </summary>
        [Parameter] public IReadOnlyList<TemplateLayer> Layers { get; set; } = Array.Empty<TemplateLayer>();
        /// <summary>
        /// Controls the name and pose labels on placeholder slots. It is on by default.
        /// </summary>
        [Parameter] public bool ShowSlotLabels { get; set; } = true;
        /// <summary>
        /// Chooses between the "Frame" and "Pose" wording and is passed on to the placeholder icon
        /// lookup.
        /// </summary>
        [Parameter] public TemplateType CreatingTemplateType { get; set; }
        [Parameter] public Func<string, string, string?>? QrPreviewProvider { get; set; }

        /// <summary>Emit <c>z-index:N</c> from layer order (1-based). Off by default.</summary>
        [Parameter] public bool AssignLayerZIndex { get; set; }

        /// <summary>Extra CSS class appended to each <c>.te-layer-obj</c> element.</summary>
        [Parameter] public Func<TemplateLayer, string>? LayerCssClass { get; set; }

        /// <summary>When the provider returns <c>true</c>, the layer's body is rendered from <see cref="SlotContent"/> instead.</summary>
        [Parameter] public Func<TemplateLayer, bool>? SlotOverride { get; set; }

        /// <summary>
        /// Receives the layer being drawn. It is used only when SlotOverride returns true for that
        /// layer.
        /// </summary>
        [Parameter] public RenderFragment<TemplateLayer>? SlotContent { get; set; }

        // Percent helpers for the %-based canvas layout. Positions and sizes stay in
        // template-pixel space on the model; these convert them to CSS percentages of the canvas.
        private static string Pct(double px, int sz) => (px / sz * 100d).ToString("F4", CultureInfo.InvariantCulture) + "%";
        /// <summary>
        /// Invariant culture keeps a decimal point in CSS values on every locale, for example "1.5"
        /// rather than "1,5".
        /// </summary>
        private static string Inv(double v) => v.ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// Builds the extra CSS for the wrapper div: rotation, opacity, a combined filter, and an
        /// outward border ring. Parts that are unset add nothing, so a plain layer returns an empty
        /// string.
        /// </summary>
        private static string LayerStyle(TemplateLayer lyr)
        {
            var s = "";
            if (lyr.Rotation != 0) s += $"transform:rotate({Inv(lyr.Rotation)}deg); ";
            // Opacity of 1 or more is left out. Lower values are rounded to two places, so 0.456
            // becomes "0.46".
            if (lyr.Opacity < 1) s += $"opacity:{lyr.Opacity.ToString("F2", CultureInfo.InvariantCulture)}; ";

            // Drop shadow as a filter on the slot. Text / leadanswer layers get a text-shadow
            // instead (see TextStyle), since a filter would shadow the whole block.
            var hasShadow = lyr.ShadowBlur > 0 || lyr.ShadowX != 0 || lyr.ShadowY != 0;
            // Text-style layers get their shadow from TextStyle instead of from here.
            var isTextLayer = lyr.Type is "text" or "leadanswer";
            var slotShadow = hasShadow && !isTextLayer;

            // A list, not a concatenation: successive `filter:` declarations replace each other
            // instead of merging, so shadow and filter controls would silently cancel.
            var filters = new List<string>();
            if (slotShadow)
            {
                // With no ShadowColor set, the shadow is a translucent black.
                var sc = string.IsNullOrEmpty(lyr.ShadowColor) ? "rgba(0,0,0,0.25)" : lyr.ShadowColor;
                filters.Add($"drop-shadow({Inv(lyr.ShadowX)}px {Inv(lyr.ShadowY)}px {Inv(lyr.ShadowBlur)}px {sc})");
            }
            // Unknown or empty filter names add nothing to the list.
            var cssFilter = GetCssFilter(lyr.Filter);
            if (!string.IsNullOrEmpty(cssFilter)) filters.Add(cssFilter);
            // For example, a 2/2/4 shadow with the "sepia" filter gives "filter:drop-shadow(2px
            // 2px 4px rgba(0,0,0,0.25)) sepia(100%); ".
            if (filters.Count > 0) s += "filter:" + string.Join(" ", filters) + "; ";

            // Border stroke drawn outward as a box-shadow ring.
            if (IsOutwardStrokeType(lyr.Type) && lyr.BorderWidth > 0)
            {
                // For example, BorderWidth 16 on a 200×10 layer gives a spread of min(16, 5) = 5.
                var bc = string.IsNullOrEmpty(lyr.BorderColor) ? "#000" : lyr.BorderColor;
                // Cap spread at half the smallest layer dimension so a 16px border on a skinny line
                // doesn't bleed into a screen-filling halo.
                var bw = Math.Min(lyr.BorderWidth, Math.Min(lyr.Width, lyr.Height) / 2.0);
                // The radius is written here only when a ring is drawn, so the ring follows
                // rounded corners.
                if (lyr.BorderRadius > 0)
                    s += $"border-radius:{Inv(lyr.BorderRadius)}px; ";
                // Using only the spread value draws a solid ring outside the box without changing
                // its size.
                s += $"box-shadow:0 0 0 {Inv(bw)}px {bc}; ";
            }

            return s;
        }

        /// <summary>Layer types whose border is drawn as an outward <c>box-shadow</c> ring.</summary>
        private static bool IsOutwardStrokeType(string type)
            => type == "image"
               || (LayerTypes.IsCaptureType(type) && !TemplateLayerCatalog.ProducesVideo(type));

        /// <summary>
        /// Maps the nine alignments to object-position percentages. Any other value centers the
        /// image.
        /// </summary>
        private static string GetObjectPosition(AlignmentType a) => a switch
        {
            AlignmentType.TopLeft => "0% 0%",
            AlignmentType.TopCenter => "50% 0%",
            AlignmentType.TopRight => "100% 0%",
            AlignmentType.CenterLeft => "0% 50%",
            AlignmentType.Center => "50% 50%",
            AlignmentType.CenterRight => "100% 50%",
            AlignmentType.BottomLeft => "0% 100%",
            AlignmentType.BottomCenter => "50% 100%",
            AlignmentType.BottomRight => "100% 100%",
            _ => "50% 50%"
        };

        /// <summary>
        /// Maps named photo filters to CSS filter functions. A null or unknown name gives an empty
        /// string.
        /// </summary>
        private static string GetCssFilter(string? filter)
        {
            return filter switch
            {
                "grayscale" => "grayscale(100%)",
                "sepia" => "sepia(100%)",
                "vintage" => "sepia(40%) contrast(90%) brightness(95%)",
                "warm" => "sepia(20%) saturate(140%) brightness(105%)",
                "cool" => "saturate(80%) brightness(105%) hue-rotate(15deg)",
                "highcontrast" => "contrast(150%) saturate(120%)",
                "fade" => "brightness(110%) saturate(60%) contrast(85%)",
                "invert" => "invert(100%)",
                _ => ""
            };
        }

        /// <summary>
        /// Used for circle, rect and other div-drawn shapes. Border-box keeps the border inside the
        /// layer size, and the radius applies only to "rect".
        /// </summary>
        private static string ShapeStyle(TemplateLayer lyr)
        {
            var s = "";
            if (lyr.BorderRadius > 0 && lyr.ShapeType == "rect") s += $"border-radius:{lyr.BorderRadius}px; ";
            if (lyr.BorderWidth > 0)
            {
                var bc = string.IsNullOrEmpty(lyr.BorderColor) ? "#000" : lyr.BorderColor;
                s += $"border:{lyr.BorderWidth}px solid {bc}; box-sizing:border-box; ";
            }
            return s;
        }

        /// <summary>
        /// Shared by text and lead answer layers, which also take their shadow from here as a
        /// text-shadow.
        /// </summary>
        private string TextStyle(TemplateLayer lyr)
        {
            // Font size as a share of the canvas width, so text scales with the canvas.
            const string W = "cqw";
            // cqw is a container query unit, where 1cqw is 1% of the container's width. For
            // example, FontSize 54 on CanvasWidth 1080 gives "5.0000cqw". A width of 0 or less is
            // treated as 1.
            var s = $"color:{lyr.TextColor}; font-size:{(lyr.FontSize / (CanvasWidth <= 0 ? 1 : CanvasWidth) * 100).ToString("F4", CultureInfo.InvariantCulture)}{W}; text-align:{lyr.TextAlign};";
            // Substring match, not equality: combined styles like "bold-italic" apply both.
            if (lyr.FontStyle.Contains("italic")) s += " font-style:italic;";
            if (lyr.FontStyle.Contains("bold")) s += " font-weight:700;";
            // Quote characters are removed so the family name cannot break out of its quoted CSS
            // string. sans-serif is the fallback font.
            if (!string.IsNullOrEmpty(lyr.FontFamily))
                s += $" font-family:'{lyr.FontFamily.Replace("'", "").Replace("\"", "")}', sans-serif;";
            // justify-content is set to match text-align for center and right. Left alignment adds
            // nothing.
            if (lyr.TextAlign == "center") s += " justify-content:center;";
            else if (lyr.TextAlign == "right") s += " justify-content:flex-end;";
            // Line height is unitless and rounded to one decimal. A value of 0 or less is left
            // out.
            if (lyr.LineHeight > 0) s += $" line-height:{lyr.LineHeight.ToString("F1", CultureInfo.InvariantCulture)};";
            if (lyr.ShadowBlur > 0 || lyr.ShadowX != 0 || lyr.ShadowY != 0)
            {
                var sc = string.IsNullOrEmpty(lyr.ShadowColor) ? "rgba(0,0,0,0.25)" : lyr.ShadowColor;
                s += $" text-shadow:{Inv(lyr.ShadowX)}px {Inv(lyr.ShadowY)}px {Inv(lyr.ShadowBlur)}px {sc};";
            }
            return s;
        }

        /// <summary>
        /// Builds the alpha row of the SVG colorMatrix that keys out the user-picked color.
        /// Returns the red, green and blue coefficients and the constant offset; a missing or
        /// short value falls back to pure green.
        /// </summary>
        private static (double, double, double, double) ParseChromaKey(string? hex)
        {
            // Only the first six hex digits are read, so an eight-digit color ignores its alpha.
            // Characters that are not hex digits make Convert.ToInt32 throw.
            hex = (hex ?? "#00FF00").TrimStart('#');
            if (hex.Length < 6) hex = "00FF00";
            // Each two-digit pair is scaled to 0..1, so "FF" gives 1.0.
            var r = Convert.ToInt32(hex.Substring(0, 2), 16) / 255.0;
            var g = Convert.ToInt32(hex.Substring(2, 2), 16) / 255.0;
            var b = Convert.ToInt32(hex.Substring(4, 2), 16) / 255.0;

            // Each term cᵢ·xᵢ plus the offset equals Σ 2(1−2kᵢ)(xᵢ−kᵢ), which is zero at the key
            // color and not negative for key channels of 0 or 1. For a pure green key: cR=2,
            // cG=−2, cB=2, d=2. A green pixel then gets alpha 0, while red gets 4 and is clamped
            // to 1. A key channel of 0.5 gives a coefficient of 0.
            var cR = 2 * (1 - 2 * r);
            var cG = 2 * (1 - 2 * g);
            var cB = 2 * (1 - 2 * b);
            var dChrome = -(cR*r + cG*g + cB*b);
            return (cR, cG, cB, dChrome);
        }
    }
}

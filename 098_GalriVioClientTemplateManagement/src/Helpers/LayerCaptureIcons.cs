using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using GalriVio.Client.TemplateManagementLibrary.Services;
using GalriVio.TemplateManagementLibrary.Core.Enums;

namespace GalriVio.Client.TemplateManagementLibrary.UI.MAUI.Helpers;

/// <summary>
/// Yakalama katmanı <c>Type</c> → inline SVG ikon. Slot ikonu path verisinden üretilir;
/// açılır menü ikonu asset SVG metninden, <c>id</c> ve <c>url(#...)</c> atıfları
/// type'a özel ön-ek ile ayrıştırılarak üretilir. Sonuçlar önbelleğe alınır.
/// </summary>
public static class LayerCaptureIcons
{
    // Slot ikonu öznitelikleri: genişlik yüzde (en çok 72px), yükseklik orana göre.
    private const string SlotAttrs = "class='te-slot-icon' fill='#fff' style='width:30%;max-width:72px;height:auto;opacity:.9;flex:0 0 auto'";

    // (Type, video) → slot SVG; (Type, video, boyut) → menü SVG.
    private static readonly ConcurrentDictionary<(string Type, bool Video), string> _slotCache = new();
    /// <summary>
    /// Size is part of the key because the size is written into the cached markup; 22 and 32 px are
    /// stored separately.
    /// </summary>
    private static readonly ConcurrentDictionary<(string Type, bool Video, int SizePx), string> _menuCache = new();

    /// <summary>Slot ikonu: path verisinden kurulan inline SVG (video şablonlarında video varyantı). Asset yoksa boş.</summary>
    public static string Svg(string type, TemplateType templateType = TemplateType.Photo)
    {
        if (string.IsNullOrEmpty(type)) return string.Empty;
        bool video = CaptureIconAssets.IsVideoTemplate(templateType);
        // The key holds the video flag, not the template type, so template types that map to the
        // same flag share one entry.
        return _slotCache.GetOrAdd((type, video), static k => BuildSlot(k.Type, k.Video));
    }

    private static string BuildSlot(string type, bool video)
    {
        var d = CaptureIconAssets.Get(type, video);
        if (d is null) return string.Empty;
        // Invariant culture keeps decimals as 0.5, never 0,5, which a viewBox would misread under
        // a comma locale.
        var ci = CultureInfo.InvariantCulture;
        var sb = new StringBuilder(256);
        sb.Append("<svg xmlns='http://www.w3.org/2000/svg' viewBox='")
          .Append(d.ViewBoxMinX.ToString(ci)).Append(' ')
          .Append(d.ViewBoxMinY.ToString(ci)).Append(' ')
          .Append(d.ViewBoxWidth.ToString(ci)).Append(' ')
          .Append(d.ViewBoxHeight.ToString(ci))
          .Append("' ").Append(SlotAttrs).Append('>');
        foreach (var path in d.PathData)
            sb.Append("<path d='").Append(path).Append("'/>");
        return sb.Append("</svg>").ToString();
    }

    /// <summary>Açılır menü ikonu: asset SVG metni, <c>id</c>'leri type'a özel ön-ekli,
    /// viewBox'ı pay eklenmiş ve <paramref name="sizePx"/> kare boyutlu. Asset yoksa veya okunamazsa boş.</summary>
    public static string MenuSvg(string type, TemplateType templateType, int sizePx = 22)
    {
        if (string.IsNullOrEmpty(type)) return string.Empty;
        bool video = CaptureIconAssets.IsVideoTemplate(templateType);
        return _menuCache.GetOrAdd((type, video, sizePx), static key => BuildMenu(key.Type, key.Video, key.SizePx));
    }

    /// <summary>
    /// Every failure path returns an empty string, and that string is cached too, so a broken asset
    /// is not read again for the same key.
    /// </summary>
    private static string BuildMenu(string type, bool video, int sizePx)
    {
        var raw = CaptureIconAssets.GetRawSvgText(type, video);
        if (string.IsNullOrEmpty(raw)) return string.Empty;
        try
        {
            var doc = XDocument.Parse(raw);
            var root = doc.Root;
            if (root is null) return string.Empty;
            // A prefix per type and video keeps ids unique when several icons are inlined in one
            // page. For example, type Photo with video gives licon-photo-v-.
            string pfx = "licon-" + type.ToLowerInvariant() + (video ? "-v-" : "-");
            // Önce tüm @id değerleri toplanır, sonra ön-ek uygulanır.
            var ids = root.DescendantsAndSelf()
                .Select(e => e.Attribute("id")?.Value)
                .Where(v => !string.IsNullOrEmpty(v))
                .Distinct()
                .ToList();
            // Her öğede: @id ön-eklenir; 'url(#id)' atıfları ön-ekli id'ye çevrilir.
            foreach (var el in root.DescendantsAndSelf())
            {
                // The ids list is built before this loop renames them, so the lookups below still
                // see the original names.
                foreach (var attr in el.Attributes())
                {
                    if (attr.Name.LocalName == "id")
                    {
                        attr.Value = pfx + attr.Value;
                    }
                    else if (attr.Value.IndexOf("url(#", StringComparison.Ordinal) >= 0)
                    {
                        // Matching the closing parenthesis stops id a from rewriting url(#ab).
                        foreach (var id in ids) attr.Value = attr.Value.Replace("url(#" + id + ")", "url(#" + pfx + id + ")");
                    }
                }
            }
            var ci = CultureInfo.InvariantCulture;
            // Geçerli viewBox varsa kenar payı eklenir.
            var (vbx, vby, vbw, vbh) = CaptureIconAssets.ParseViewBox(root.Attribute("viewBox")?.Value);
            // The viewBox is padded only when its width and height are positive; otherwise the
            // original attribute stays.
            if (vbw > 0 && vbh > 0)
            {
                var (px, py, pw, ph) = CaptureIconAssets.PadViewBox(vbx, vby, vbw, vbh);
                root.SetAttributeValue("viewBox", $"{px.ToString(ci)} {py.ToString(ci)} {pw.ToString(ci)} {ph.ToString(ci)}");
            }
            // Sabit width/height kaldırılır; boyut kare piksel stil ile verilir.
            root.SetAttributeValue("width", null);
            root.SetAttributeValue("height", null);
            root.SetAttributeValue("style", $"width:{sizePx}px;height:{sizePx}px;flex:0 0 auto;");
            // Output is written without added whitespace or indentation, ready for inline use.
            return doc.ToString(SaveOptions.DisableFormatting);
        }
        catch { return string.Empty; }
    }
}

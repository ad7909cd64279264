/*
 * Turns icon keys into SVG markup for the movement buttons. The static Icons table holds each
 * icon's inner shapes, and Legacy maps three older key names onto current ones. Svg runs a key
 * through Normalize, looks up the body in Icons, falls back to the "push-in" body for any key not
 * found, and wraps the result in an svg root. IsLibraryKey runs the same normalization but reports
 * whether the key resolves to a real entry rather than falling back. DefaultFor is separate: it
 * maps a movement button id to its factory icon key, or to null.
 */
using System.Collections.Generic;

namespace GalriVio.Client.RoboticsLibrary.Models;

/// <summary>
/// The movement buttons (and their custom replacements) share the same icon
/// vocabulary. Icons are plain SVG markup in a 64x64 viewBox rendered in white.
/// </summary>
public static class GlambotIconLibrary
{
    /// <summary>
    /// Renames are applied once and not chained, so every target here must be an Icons key itself;
    /// "arc", "arc-reverse" and "push-in" all are. Lookups use the default string comparer, which
    /// is case-sensitive, so "Circle" is not renamed.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> Legacy =
        new Dictionary<string, string> { ["half-circle"] = "arc", ["circle"] = "arc-reverse", ["zoom-in"] = "push-in" };

    /// <summary>
    /// Each value is only the inner shapes of an icon with no svg root element, so it has to go
    /// through Svg before it can be rendered on its own. The interpolated strings have no
    /// placeholders, so every body is constant text. Shapes are drawn for a 64 by 64 coordinate
    /// space and filled or stroked in white. Keys are case-sensitive. The "push-in" entry doubles
    /// as the fallback body in Svg, so removing or renaming it makes that fallback throw
    /// KeyNotFoundException.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, string> Icons =
        new Dictionary<string, string>
        {
            // Arc — camera sweeping up over the subject.
            ["arc"] =
                $"<circle cx=\"32\" cy=\"37.2\" r=\"4.0\" fill=\"#FFFFFF\"/>"
                + $"<path d=\"M26.4 58.0 V48.4 a5.6 5.6 0 0 1 11.2 0 V58.0 Z\" fill=\"#FFFFFF\"/>"
                + $"<path d=\"M8 46 A24 24 0 0 1 56 46\" stroke=\"#FFFFFF\" stroke-width=\"4\" stroke-linecap=\"round\" stroke-linejoin=\"round\" fill=\"none\"/>"
                + $"<path d=\"M59.3 41.0 L56.0 46.0 L50.3 44.1\" stroke=\"#FFFFFF\" stroke-width=\"4\" stroke-linecap=\"round\" stroke-linejoin=\"round\" fill=\"none\"/>"
                + $"<rect x=\"4.8\" y=\"46.9\" width=\"8.4\" height=\"6.3\" rx=\"1.4\" fill=\"#FFFFFF\"/>"
                + $"<path d=\"M13.2 48.2 L16.7 46.5 V53.5 L13.2 51.8 Z\" fill=\"#FFFFFF\"/>",

            // Arc reverse — the same arc sweeping the other way (matches GlambotDefaultSequences.HalfCircleReverseDefaults).
            ["arc-reverse"] =
                $"<circle cx=\"32\" cy=\"37.2\" r=\"4.0\" fill=\"#FFFFFF\"/>"
                + $"<path d=\"M26.4 58.0 V48.4 a5.6 5.6 0 0 1 11.2 0 V58.0 Z\" fill=\"#FFFFFF\"/>"
                + $"<path d=\"M56 46 A24 24 0 0 0 8 46\" stroke=\"#FFFFFF\" stroke-width=\"4\" stroke-linecap=\"round\" stroke-linejoin=\"round\" fill=\"none\"/>"
                + $"<path d=\"M13.7 44.1 L8.0 46.0 L4.7 41.0\" stroke=\"#FFFFFF\" stroke-width=\"4\" stroke-linecap=\"round\" stroke-linejoin=\"round\" fill=\"none\"/>"
                + $"<rect x=\"50.8\" y=\"46.9\" width=\"8.4\" height=\"6.3\" rx=\"1.4\" fill=\"#FFFFFF\"/>"
                + $"<path d=\"M50.8 48.2 L47.3 46.5 V53.5 L50.8 51.8 Z\" fill=\"#FFFFFF\"/>",

            // Push In — camera moving forward toward the subject (matches GlambotDefaultSequences.ZoomInDefaults).
            ["push-in"] =
                $"<circle cx=\"50\" cy=\"26.0\" r=\"5.0\" fill=\"#FFFFFF\"/>"
                + $"<path d=\"M43.0 52.0 V40.0 a7.0 7.0 0 0 1 14.0 0 V52.0 Z\" fill=\"#FFFFFF\"/>"
                + $"<rect x=\"6.0\" y=\"29.5\" width=\"12.0\" height=\"9.0\" rx=\"2.0\" fill=\"#FFFFFF\"/>"
                + $"<path d=\"M18.0 31.5 L23.0 29.0 V39.0 L18.0 36.5 Z\" fill=\"#FFFFFF\"/>"
                + $"<path d=\"M26 34 H36\" stroke=\"#FFFFFF\" stroke-width=\"4\" stroke-linecap=\"round\" stroke-linejoin=\"round\" fill=\"none\"/>"
                + $"<path d=\"M34.3 29.3 L38.0 34.0 L34.3 38.7\" stroke=\"#FFFFFF\" stroke-width=\"4\" stroke-linecap=\"round\" stroke-linejoin=\"round\" fill=\"none\"/>",

            // Pull Out — camera moving away from the subject, mirror of Push In.
            ["pull-out"] =
                $"<circle cx=\"14\" cy=\"26.0\" r=\"5.0\" fill=\"#FFFFFF\"/>"
                + $"<path d=\"M7.0 52.0 V40.0 a7.0 7.0 0 0 1 14.0 0 V52.0 Z\" fill=\"#FFFFFF\"/>"
                + $"<rect x=\"28.0\" y=\"29.5\" width=\"12.0\" height=\"9.0\" rx=\"2.0\" fill=\"#FFFFFF\"/>"
                + $"<path d=\"M28.0 31.5 L23.0 29.0 V39.0 L28.0 36.5 Z\" fill=\"#FFFFFF\"/>"
                + $"<path d=\"M44 34 H54\" stroke=\"#FFFFFF\" stroke-width=\"4\" stroke-linecap=\"round\" stroke-linejoin=\"round\" fill=\"none\"/>"
                + $"<path d=\"M52.3 29.3 L56.0 34.0 L52.3 38.7\" stroke=\"#FFFFFF\" stroke-width=\"4\" stroke-linecap=\"round\" stroke-linejoin=\"round\" fill=\"none\"/>",

            // Crane Up — camera rising beside the subject.
            ["crane-up"] =
                $"<circle cx=\"46\" cy=\"28.0\" r=\"5.0\" fill=\"#FFFFFF\"/>"
                + $"<path d=\"M39.0 54.0 V42.0 a7.0 7.0 0 0 1 14.0 0 V54.0 Z\" fill=\"#FFFFFF\"/>"
                + $"<rect x=\"12.0\" y=\"13.5\" width=\"12.0\" height=\"9.0\" rx=\"2.0\" fill=\"#FFFFFF\"/>"
                + $"<path d=\"M24.0 15.5 L29.0 13.0 V23.0 L24.0 20.5 Z\" fill=\"#FFFFFF\"/>"
                + $"<path d=\"M18 56 V30\" stroke=\"#FFFFFF\" stroke-width=\"4\" stroke-linecap=\"round\" stroke-linejoin=\"round\" fill=\"none\"/>"
                + $"<path d=\"M13.3 32.7 L18.0 29.0 L22.7 32.7\" stroke=\"#FFFFFF\" stroke-width=\"4\" stroke-linecap=\"round\" stroke-linejoin=\"round\" fill=\"none\"/>",

            // Crane Down — mirror of Crane Up: camera lowering beside the subject.
            ["crane-down"] =
                $"<circle cx=\"46\" cy=\"28.0\" r=\"5.0\" fill=\"#FFFFFF\"/>"
                + $"<path d=\"M39.0 54.0 V42.0 a7.0 7.0 0 0 1 14.0 0 V54.0 Z\" fill=\"#FFFFFF\"/>"
                + $"<rect x=\"12.0\" y=\"45.5\" width=\"12.0\" height=\"9.0\" rx=\"2.0\" fill=\"#FFFFFF\"/>"
                + $"<path d=\"M24.0 47.5 L29.0 45.0 V55.0 L24.0 52.5 Z\" fill=\"#FFFFFF\"/>"
                + $"<path d=\"M18 8 V38\" stroke=\"#FFFFFF\" stroke-width=\"4\" stroke-linecap=\"round\" stroke-linejoin=\"round\" fill=\"none\"/>"
                + $"<path d=\"M22.7 35.3 L18.0 39.0 L13.3 35.3\" stroke=\"#FFFFFF\" stroke-width=\"4\" stroke-linecap=\"round\" stroke-linejoin=\"round\" fill=\"none\"/>",

            // Orbit — camera circling the subject on an elliptical path.
            ["orbit"] =
                $"<circle cx=\"32\" cy=\"24.5\" r=\"3.8\" fill=\"#FFFFFF\"/>"
                + $"<path d=\"M26.8 44.0 V35.0 a5.2 5.2 0 0 1 10.5 0 V44.0 Z\" fill=\"#FFFFFF\"/>"
                + $"<ellipse cx=\"32\" cy=\"46\" rx=\"26\" ry=\"9\" stroke=\"#FFFFFF\" stroke-width=\"4\" stroke-linecap=\"round\" stroke-linejoin=\"round\" fill=\"none\"/>"
                + $"<rect x=\"27.8\" y=\"53.9\" width=\"8.4\" height=\"6.3\" rx=\"1.4\" fill=\"#FFFFFF\"/>"
                + $"<path d=\"M36.2 55.2 L39.7 53.5 V60.5 L36.2 58.8 Z\" fill=\"#FFFFFF\"/>"
                + $"<path d=\"M3.1 51.5 L7.0 47.0 L12.4 49.7\" stroke=\"#FFFFFF\" stroke-width=\"4\" stroke-linecap=\"round\" stroke-linejoin=\"round\" fill=\"none\"/>",

            // Slide — camera glides along a horizontal rail rather than an arc.
            ["slide"] =
                $"<circle cx=\"32\" cy=\"19.2\" r=\"4.0\" fill=\"#FFFFFF\"/>"
                + $"<path d=\"M26.4 40.0 V30.4 a5.6 5.6 0 0 1 11.2 0 V40.0 Z\" fill=\"#FFFFFF\"/>"
                + $"<rect x=\"27.8\" y=\"46.9\" width=\"8.4\" height=\"6.3\" rx=\"1.4\" fill=\"#FFFFFF\"/>"
                + $"<path d=\"M36.2 48.2 L39.7 46.5 V53.5 L36.2 51.8 Z\" fill=\"#FFFFFF\"/>"
                + $"<path d=\"M8 58 H56\" stroke=\"#FFFFFF\" stroke-width=\"4\" stroke-linecap=\"round\" stroke-linejoin=\"round\" fill=\"none\"/>"
                + $"<path d=\"M12 50 H22 M42 50 H52\" stroke=\"#FFFFFF\" stroke-width=\"4\" stroke-linecap=\"round\" stroke-linejoin=\"round\" fill=\"none\"/>"
                + $"<path d=\"M13.7 54.7 L10.0 50.0 L13.7 45.3\" stroke=\"#FFFFFF\" stroke-width=\"4\" stroke-linecap=\"round\" stroke-linejoin=\"round\" fill=\"none\"/>"
                + $"<path d=\"M50.3 45.3 L54.0 50.0 L50.3 54.7\" stroke=\"#FFFFFF\" stroke-width=\"4\" stroke-linecap=\"round\" stroke-linejoin=\"round\" fill=\"none\"/>",

            // Spiral — camera path winding around the subject.
            ["spiral"] =
                $"<circle cx=\"32\" cy=\"27.7\" r=\"2.8\" fill=\"#FFFFFF\"/>"
                + $"<path d=\"M28.1 42.0 V35.4 a3.9 3.9 0 0 1 7.7 0 V42.0 Z\" fill=\"#FFFFFF\"/>"
                + $"<path d=\"M54 32 A22 22 0 1 1 32 10 A17 17 0 0 1 49 27 A12 12 0 0 1 37 39\" stroke=\"#FFFFFF\" stroke-width=\"4\" stroke-linecap=\"round\" stroke-linejoin=\"round\" fill=\"none\"/>"
                + $"<path d=\"M58.7 29.3 L54.0 33.0 L49.3 29.3\" stroke=\"#FFFFFF\" stroke-width=\"4\" stroke-linecap=\"round\" stroke-linejoin=\"round\" fill=\"none\"/>",

            // Zigzag — camera path cutting back and forth (matches GlambotDefaultSequences.ZigZagDefaults).
            ["zigzag"] =
                $"<circle cx=\"50\" cy=\"35.2\" r=\"4.0\" fill=\"#FFFFFF\"/>"
                + $"<path d=\"M44.4 56.0 V46.4 a5.6 5.6 0 0 1 11.2 0 V56.0 Z\" fill=\"#FFFFFF\"/>"
                + $"<path d=\"M8 52 L18 32 L26 46 L36 24\" stroke=\"#FFFFFF\" stroke-width=\"4\" stroke-linecap=\"round\" stroke-linejoin=\"round\" fill=\"none\"/>"
                + $"<path d=\"M31.2 23.7 L37.0 22.0 L40.0 27.2\" stroke=\"#FFFFFF\" stroke-width=\"4\" stroke-linecap=\"round\" stroke-linejoin=\"round\" fill=\"none\"/>"
                + $"<rect x=\"41.8\" y=\"10.8\" width=\"8.4\" height=\"6.3\" rx=\"1.4\" fill=\"#FFFFFF\"/>"
                + $"<path d=\"M50.2 12.2 L53.7 10.5 V17.5 L50.2 15.8 Z\" fill=\"#FFFFFF\"/>",

            // Whip In — high camera darting down toward the subject with speed lines.
            ["whip"] =
                $"<circle cx=\"50\" cy=\"30.0\" r=\"5.0\" fill=\"#FFFFFF\"/>"
                + $"<path d=\"M43.0 56.0 V44.0 a7.0 7.0 0 0 1 14.0 0 V56.0 Z\" fill=\"#FFFFFF\"/>"
                + $"<rect x=\"16.0\" y=\"17.5\" width=\"12.0\" height=\"9.0\" rx=\"2.0\" fill=\"#FFFFFF\"/>"
                + $"<path d=\"M28.0 19.5 L33.0 17.0 V27.0 L28.0 24.5 Z\" fill=\"#FFFFFF\"/>"
                + $"<path d=\"M6 16 H12 M4 22 H11 M6 28 H12\" stroke=\"#FFFFFF\" stroke-width=\"4\" stroke-linecap=\"round\" stroke-linejoin=\"round\" fill=\"none\"/>"
                + $"<path d=\"M30 30 Q34 44 42 46\" stroke=\"#FFFFFF\" stroke-width=\"4\" stroke-linecap=\"round\" stroke-linejoin=\"round\" fill=\"none\"/>"
                + $"<path d=\"M39.8 40.9 L43.0 46.0 L38.9 50.3\" stroke=\"#FFFFFF\" stroke-width=\"4\" stroke-linecap=\"round\" stroke-linejoin=\"round\" fill=\"none\"/>",

            // Generic robot arm holding a camera.
            ["robot-arm"] =
                $"<path d=\"M14 56 H34\" stroke=\"#FFFFFF\" stroke-width=\"4\" stroke-linecap=\"round\" stroke-linejoin=\"round\" fill=\"none\"/>"
                + $"<path d=\"M24 56 V46 L18 30 L40 20\" stroke=\"#FFFFFF\" stroke-width=\"4\" stroke-linecap=\"round\" stroke-linejoin=\"round\" fill=\"none\"/>"
                + $"<circle cx=\"24\" cy=\"46\" r=\"3.5\" fill=\"#FFFFFF\"/>"
                + $"<circle cx=\"18\" cy=\"30\" r=\"3.5\" fill=\"#FFFFFF\"/>"
                + $"<circle cx=\"40\" cy=\"20\" r=\"3.5\" fill=\"#FFFFFF\"/>"
                + $"<rect x=\"45.2\" y=\"18.4\" width=\"9.6\" height=\"7.2\" rx=\"1.6\" fill=\"#FFFFFF\"/>"
                + $"<path d=\"M54.8 20.0 L58.8 18.0 V26.0 L54.8 24.0 Z\" fill=\"#FFFFFF\"/>"
        };

    /// <summary>Factory default icon library key for a movement button id.</summary>
    public static string? DefaultFor(string movementId) => movementId switch
    {
        "PullOut" => "pull-out",
        "ArcPushIn" => "arc",
        "FrontPushIn" => "push-in",
        "WhipPushIn" => "whip",
        _ => null,
    };

    /// <summary>
    /// Null becomes "push-in", a legacy key becomes its new name, and any other string is returned
    /// unchanged even when Icons has no such key. For example, "circle" gives "arc-reverse", null
    /// gives "push-in", and "foo" gives "foo". The conditional operator binds more loosely than ??,
    /// so the null default applies only on the branch that found no rename.
    /// </summary>
    public static string Normalize(string? key) =>
        key != null && Legacy.TryGetValue(key, out var renamed) ? renamed : key ?? "push-in";

    /// <summary>
    /// Callers can pass null, a legacy key or an unknown key and still get a complete SVG document
    /// back, because normalization and the fallback below cover each of those cases.
    /// </summary>
    public static string Svg(string? key, int size = 64)
    {
        // Normalizing before the lookup lets stored legacy names such as "zoom-in" keep rendering
        // their renamed icon instead of hitting the fallback.
        var normalizedKey = Normalize(key);
        // Any key that is still not in Icons after normalization gets the "push-in" body. For
        // example, "foo" passes through Normalize unchanged, misses the lookup, and renders as
        // Push In. The indexer here assumes that entry exists.
        var body = Icons.TryGetValue(normalizedKey, out var icon) ? icon : Icons["push-in"];
        // Only width and height take the size argument, and the viewBox stays at 64 by 64. The
        // renderer therefore scales the same drawing to any size: with size 32 every shape is
        // drawn at half scale. The size is written into the markup as given.
        return $"<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 64 64\" width=\"{size}\" height=\"{size}\">{body}</svg>";
    }

    /// <summary>
    /// Unlike Svg, null counts as false here, even though Normalize would turn it into "push-in". A
    /// legacy name such as "half-circle" counts as true because it is renamed to "arc" first. An
    /// unknown key such as "foo" counts as false, so this is how to tell a key that renders as
    /// itself from one that would only get the fallback icon.
    /// </summary>
    public static bool IsLibraryKey(string? key) => key != null && Icons.ContainsKey(Normalize(key));
}

/*
 * Looks up localized guest texts in the assembly's embedded resources by key and culture, and
 * picks a movement's display name, keeping a custom name or falling back to its localized
 * resource.
 */
using System.Globalization;
using System.Resources;

namespace GalriVio.Client.RoboticsLibrary.Localization;

public static class RoboticsGuestContent
{
    private static readonly ResourceManager _resources = new(
        "GalriVio.Client.RoboticsLibrary.Localization.RoboticsGuestContent",
        typeof(RoboticsGuestContent).Assembly);

    public const string PickMovement = "GlamBotPickMovement";
    public const string HalfCircle = "GlamBotHalfCircle";
    public const string ZigZag = "GlamBotZigZag";
    public const string Circle = "GlamBotCircle";
    public const string ZoomIn = "GlamBotZoomIn";

    public static string MovementName(string movementId, string fallbackName, CultureInfo culture)
    {
        var key = "GlamBotMove" + movementId;
        var trivial = Get(key, CultureInfo.GetCultureInfo("tr"));
        // A fallback name counts as custom, and is returned as is, unless it is blank, equals the
        // movement id, or equals the Turkish resource text.
        if (!string.IsNullOrWhiteSpace(fallbackName) &&
            fallbackName != movementId &&
            !string.Equals(fallbackName, trivial, StringComparison.Ordinal))
            return fallbackName;

        var localized = Get(key, culture);
        return !string.IsNullOrWhiteSpace(localized) && localized != "[" + key + "]"
            ? localized
            : fallbackName;
    }

    public static string Get(string key, CultureInfo culture)
    {
        if (string.IsNullOrWhiteSpace(key)) return string.Empty;
        // A missing key or failed lookup yields the key in brackets, which MovementName treats as
        // no translation.
        try { return _resources.GetString(key, culture) ?? "[" + key + "]"; }
        catch { return "[" + key + "]"; }
    }
}

/*
 * Describes the booth modes an event can offer. It gives each mode's key and display label, and
 * maps each key to a flag on an EventTypeSelection so those flags can be read and written. It also
 * decides which modes the event wizard must disable, because 360 Video and Glambot can each only
 * be chosen alone. All lookups walk the single ordered table, so its order is the order of the
 * labels shown.
 */
using GalriVio.Client.SettingsLibrary.Models;

namespace GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Blazor.EventWizard;

/// <summary>Booth mode catalog with label lookup, labels, membership, and AI-mode membership.</summary>
public static class BoothModeCatalog
{
    /// <summary>First-event default mode (AI Effect).</summary>
    public const string FirstEventDefaultMode = "aieffect";

    /// <summary>First-event no-AI mode (Classic Photo).</summary>
    public const string FirstEventNoAiMode = "classic";

    /// <summary>
    /// Each entry pairs a mode key with its display label. Every key here must also appear in
    /// IsSelected and SetSelected, or that mode can never show as selected.
    /// </summary>
    public static readonly IReadOnlyList<(string Mode, string Label)> All = new List<(string, string)>
    {
        ("classic", "Classic Photo"),
        ("gif", "GIF / Strips"),
        ("greenscreen", "Green Screen"),
        ("360video", "360 Video"),
        ("faceswap", "AI Face Swap"),
        ("aieffect", "AI Effect"),
        ("aivideo", "Photo > AI Video"),
        ("videotoaivideo", "Video > AI Video"),
        ("mirror", "Mirror"),
        ("bgremoval", "AI BG Removal"),
        ("video", "Video"),
        ("glambot", "Glambot")
    };

    /// <summary>
    /// Ordinal comparison makes membership case-sensitive, so "AIEffect" is not treated as an AI
    /// mode.
    /// </summary>
    public static readonly IReadOnlySet<string> AiModes = new HashSet<string>(StringComparer.Ordinal)
    {
        "faceswap", "aieffect", "aivideo", "videotoaivideo", "bgremoval"
    };

    /// <summary>
    /// Linear scan of All. An unknown key is returned unchanged, so a caller always gets something
    /// to display.
    /// </summary>
    public static string Label(string value)
    {
        foreach (var (mode, label) in All)
            if (mode == value) return label;
        return value;
    }

    /// <summary>
    /// Labels come back in catalog order, not click order. A null selection gives an empty list
    /// rather than throwing.
    /// </summary>
    public static List<string> SelectedLabels(EventTypeSelection? selection)
    {
        var list = new List<string>();
        if (selection == null) return list;
        foreach (var (mode, label) in All)
            if (IsSelected(selection, mode)) list.Add(label);
        return list;
    }

    /// <summary>
    /// The two constants act as case labels here and in SetSelected. Changing either constant
    /// changes which flag that mode reads. Unknown keys count as not selected.
    /// </summary>
    public static bool IsSelected(EventTypeSelection selection, string value) => value switch
    {
        FirstEventNoAiMode => selection.ClassicPhoto,
        "gif" => selection.Gif,
        "greenscreen" => selection.GreenScreen,
        "360video" => selection.Video360,
        "faceswap" => selection.AiFaceSwap,
        FirstEventDefaultMode => selection.AiEffect,
        "aivideo" => selection.AiVideo,
        "videotoaivideo" => selection.VideoToAiVideo,
        "mirror" => selection.Mirror,
        "bgremoval" => selection.AiBgRemoval,
        "video" => selection.Video,
        "glambot" => selection.Glambot,
        _ => false
    };

    /// <summary>
    /// Unknown keys are ignored silently, so a misspelled mode leaves the selection unchanged.
    /// </summary>
    public static void SetSelected(EventTypeSelection selection, string value, bool on)
    {
        switch (value)
        {
            case FirstEventNoAiMode: selection.ClassicPhoto = on; break;
            case "gif": selection.Gif = on; break;
            case "greenscreen": selection.GreenScreen = on; break;
            case "360video": selection.Video360 = on; break;
            case "faceswap": selection.AiFaceSwap = on; break;
            case FirstEventDefaultMode: selection.AiEffect = on; break;
            case "aivideo": selection.AiVideo = on; break;
            case "videotoaivideo": selection.VideoToAiVideo = on; break;
            case "mirror": selection.Mirror = on; break;
            case "bgremoval": selection.AiBgRemoval = on; break;
            case "video": selection.Video = on; break;
            case "glambot": selection.Glambot = on; break;
        }
    }

    public static bool HasAnySelected(EventTypeSelection selection)
    {
        foreach (var (mode, _) in All)
            if (IsSelected(selection, mode)) return true;
        return false;
    }

    /// <summary>
    /// A "regular" mode is any mode other than 360 Video and Glambot. Those two are excluded
    /// because they are the exclusive modes checked in IsDisabled.
    /// </summary>
    private static bool HasRegularSelected(EventTypeSelection s)
    {
        foreach (var (mode, _) in All)
            if (mode != "360video" && mode != "glambot" && IsSelected(s, mode)) return true;
        return false;
    }

    /// <summary>
    /// Example: with only Classic Photo selected, 360 Video and Glambot are disabled and every
    /// other mode stays enabled. With 360 Video selected, every other mode is disabled, including
    /// Glambot.
    /// </summary>
    public static bool IsDisabled(EventTypeSelection s, string value)
    {
        if (value == "360video")
            return s.Glambot || HasRegularSelected(s);
        if (value == "glambot")
            return s.Video360 || HasRegularSelected(s);
        // Any regular mode is blocked once either exclusive mode is chosen.
        return s.Video360 || s.Glambot;
    }
}

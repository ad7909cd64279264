/*
 * Holds editable sample values for interactive-prompt tokens, with fixed option lists for the
 * choice tokens, and converts them into InteractivePromptParameters. BuildIfNeeded passes the
 * values on only when the needs ask for some token; Signature turns a needs object into a string
 * of its seven flags, and Merge ORs two needs so one set of values can cover several effects.
 */
using GalriVio.MediaTransformersBaseLibrary.Core.Models;

namespace GalriVio.Client.AiEffectLibrary.UI.MAUI.Models;

/// <summary>
/// Test values for the interactive-prompt tokens (name, number, color, interests, scene,
/// weather, custom prompt) and the options offered for them.
/// </summary>
public class InteractivePromptTestValues
{
    public static readonly string[] ColorOptions =
    {
        "Red", "Orange", "Yellow", "Green", "Blue", "Purple"
    };

    public static readonly string[] InterestOptions =
    {
        "Cars", "Sports", "Travel", "Movies", "Music", "Gaming", "Fashion", "Technology", "Nature"
    };

    public static readonly string[] SceneOptions =
    {
        "Beach", "City", "Forest", "Mountains", "Studio", "Party"
    };

    public static readonly string[] WeatherOptions =
    {
        "Sunny", "Cloudy", "Rainy", "Snowy", "Foggy", "Stormy"
    };

    public string Name { get; set; } = "Alex";
    public string Number { get; set; } = "7";
    public string Color { get; set; } = "Blue";
    /// <summary>
    /// Interests is multi-select and the only collection value; it is changed in place through
    /// ToggleInterest, not replaced.
    /// </summary>
    public HashSet<string> Interests { get; } = new() { "Travel" };
    public string Scene { get; set; } = "Beach";
    public string Weather { get; set; } = "Sunny";
    public string CustomPrompt { get; set; } = "wearing a red superhero cape";

    public void ToggleInterest(string interest)
    {
        if (string.IsNullOrEmpty(interest)) return;
        // Remove returns false when the interest is absent, so one call either deselects or
        // selects it; null or empty input is ignored.
        if (!Interests.Remove(interest)) Interests.Add(interest);
    }

    public bool IsInterestSelected(string interest) => Interests.Contains(interest);

    /// <summary>
    /// Null strings become empty and the selected interests become one comma-separated string such
    /// as "Travel, Music".
    /// </summary>
    public InteractivePromptParameters ToParameters() => new()
    {
        Name = Name ?? string.Empty,
        Number = Number ?? string.Empty,
        Color = Color ?? string.Empty,
        Interest = string.Join(", ", Interests),
        Scene = Scene ?? string.Empty,
        Weather = Weather ?? string.Empty,
        CustomPrompt = CustomPrompt ?? string.Empty
    };

    /// <summary>
    /// Empty parameters unless at least one token is needed.
    /// </summary>
    public static InteractivePromptParameters BuildIfNeeded(InteractivePromptNeeds needs, InteractivePromptTestValues values)
    {
        // A null needs object is treated like one needing nothing, giving default parameters
        // rather than the sample values.
        if (needs is null || !needs.NeedsAny)
            return new InteractivePromptParameters();
        return values.ToParameters();
    }

    /// <summary>
    /// Stable signature for one needs-shape.
    /// </summary>
    public static string Signature(InteractivePromptNeeds n) =>
        $"{n.Name}{n.Number}{n.Color}{n.Interest}{n.Scene}{n.Weather}{n.CustomPrompt}";

    /// <summary>
    /// Combines two needs with a field-wise OR.
    /// </summary>
    public static InteractivePromptNeeds Merge(InteractivePromptNeeds a, InteractivePromptNeeds b) => new()
    {
        Name = a.Name || b.Name,
        Number = a.Number || b.Number,
        Color = a.Color || b.Color,
        Interest = a.Interest || b.Interest,
        Scene = a.Scene || b.Scene,
        Weather = a.Weather || b.Weather,
        CustomPrompt = a.CustomPrompt || b.CustomPrompt,
    };
}

using GalriVio.UserDataLibrary.Core.Models;

namespace GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Models.AdvancedEditorManagement;

/// <summary>
/// A text layer's font weight, one shared instance for each stored weight type. DisplayName is
/// the weight part of the app's font aliases ("Font" + DisplayName, e.g. FontSemiBold); Normal
/// uses the regular face.
/// </summary>
public sealed class FontWeight
{
    public static readonly FontWeight Regular = new(FontWeightType.Regular, "Regular");
    public static readonly FontWeight Medium = new(FontWeightType.Medium, "Medium");
    public static readonly FontWeight SemiBold = new(FontWeightType.Semibold, "SemiBold");
    public static readonly FontWeight Bold = new(FontWeightType.Bold, "Bold");
    public static readonly FontWeight Black = new(FontWeightType.Black, "Black");

    private FontWeight(FontWeightType type, string displayName)
    {
        Type = type;
        DisplayName = displayName;
    }

    public FontWeightType Type { get; }

    public string DisplayName { get; }

    /// <summary>Normal and any unknown value give the regular weight.</summary>
    public static FontWeight GetFontWeight(FontWeightType type) => type switch
    {
        FontWeightType.Medium => Medium,
        FontWeightType.Semibold => SemiBold,
        FontWeightType.Bold => Bold,
        FontWeightType.Black => Black,
        _ => Regular,
    };
}

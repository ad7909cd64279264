/*
 * Turns a session layer into a background-remover run request. An AI layer gets a request with no
 * parameters, while a green-screen layer reads its colour and threshold settings with defaults.
 */
using System.Globalization;
using GalriVio.BackgroundRemoverLibrary.Core.Models;
using GalriVio.BackgroundRemoverLibrary.Core.Models.Api;
using GalriVio.Client.MediaTransformersBaseLibrary.Models.Session;

namespace GalriVio.Client.BackgroundRemoverLibrary.Services;

/// <summary>
/// Builds the background remover run requests for session layers.
/// </summary>
public static class BackgroundRemoverRequests
{
    public const string AiLayer = "BgRemoval";
    public const string GreenScreenLayer = "GreenScreen";

    /// <summary>
    /// Returns null for any layer type other than the two constants, compared ignoring case.
    /// </summary>
    public static BackgroundRemoverGenerateRunRequest? Build(ISessionLayer layer)
    {
        if (string.Equals(layer.LayerType, AiLayer, StringComparison.OrdinalIgnoreCase))
            return AiRemover();

        if (!string.Equals(layer.LayerType, GreenScreenLayer, StringComparison.OrdinalIgnoreCase))
            return null;

        var rawColor = layer.GetSetting("ChromeKeyColor");
        // A missing or whitespace colour becomes "#00FF00", and any other text is passed on
        // unchanged.
        var color = string.IsNullOrWhiteSpace(rawColor) ? "#00FF00" : rawColor;
        // Parsed with invariant culture and kept only within 1 to 255: "40" gives 40, while "0",
        // "300" or "abc" give 100.
        var threshold = int.TryParse(layer.GetSetting("ChromeKeyThreshold"),
            NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsed) && parsed > 0 && parsed <= 255
            ? parsed
            : 100;
        return new BackgroundRemoverGenerateRunRequest
        {
            Data = new BackgroundRemoverModel(BackgroundRemoverModelType.ChromeKeyRemover),
            InputParameters = new ChromeKeyParameters(color, threshold)
        };
    }

    public static BackgroundRemoverGenerateRunRequest AiRemover()
        => new() { Data = new BackgroundRemoverModel(BackgroundRemoverModelType.AiRemover) };
}

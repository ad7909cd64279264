/*
 * Describes a layer type for the editor: display name, colors and icon, supported template types,
 * capability flags and menu placement. EditorId and CssGradient are computed from other properties
 * on each read. SupportsTemplateType checks TemplateTypes without regard to case.
 */
namespace GalriVio.Client.MediaTransformersBaseLibrary.Models.LayerEditor
{
    public sealed class LayerTypeInfo
    {
        public const string PhotoTemplate = "Photo";
        public const string GifVideoTemplate = "GifVideo";
        public const string VideoPrintTemplate = "VideoPrint";

        public required string Key { get; init; }

        public required string DisplayName { get; init; }

        /// <summary>
        /// Lowercases Key using invariant culture rules, so a Key of "GifVideo" gives "gifvideo".
        /// </summary>
        public string EditorId => Key.ToLowerInvariant();

        public required string GradientStart { get; init; }

        public required string GradientEnd { get; init; }

        public string? ThumbnailGradientStart { get; init; }

        public string? ThumbnailGradientEnd { get; init; }

        /// <summary>
        /// Builds a 135-degree CSS gradient from the two colors: start #111 and end #222 give
        /// linear-gradient(135deg,#111,#222).
        /// </summary>
        public string CssGradient => $"linear-gradient(135deg,{GradientStart},{GradientEnd})";

        public string? IconSvg { get; init; }

        public string OutlineColor { get; init; } = "#D0D0D0";

        public required IReadOnlyCollection<string> TemplateTypes { get; init; }

        public bool UsesCapture { get; init; }

        public bool RequiresServer { get; init; }

        public string? RequiredFeature { get; init; }

        public bool ProducesVideo { get; init; }

        public bool DrawsSuppliedImage { get; init; }

        public bool DrawsQrCode { get; init; }

        public IReadOnlyList<string> InputSourceKeys { get; init; } = [];

        public bool OfferAsCreateMode { get; init; } = true;

        public bool ShowInMenu { get; init; } = true;

        public int Order { get; init; }

        public string? OutputLabelKey { get; init; }

        public string? OutputLabelResource { get; init; }

        /// <summary>
        /// Uses an ordinal ignore-case match, so "photo" matches an entry "Photo". An empty
        /// TemplateTypes collection always returns false.
        /// </summary>
        public bool SupportsTemplateType(string templateType)
        {
            return TemplateTypes.Any(t => string.Equals(t, templateType, StringComparison.OrdinalIgnoreCase));
        }
    }
}

/*
 * Describes a preview action button for a layer: localization keys and optional resources for its
 * label and loading text, plus flags for the stages after which it shows.
 */
using GalriVio.UserDataLibrary.Core.Enums;

namespace GalriVio.Client.MediaTransformersBaseLibrary.Models.LayerEditor
{

    public sealed class LayerPreviewAction
    {

        public required string LabelKey { get; init; }

        public string? LabelResource { get; init; }

        public required string LoadingKey { get; init; }

        public string? LoadingResource { get; init; }

        public bool VisibleAfterGallery { get; init; } = true;

        public bool VisibleAfterUpload { get; init; } = true;

        public bool VisibleAfterCamera { get; init; } = true;

        /// <summary>
        /// Unlike the other three flags, this one defaults to hidden.
        /// </summary>
        public bool VisibleAfterRun { get; init; } = false;
    }
}

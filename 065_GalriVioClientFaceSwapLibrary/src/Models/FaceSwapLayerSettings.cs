using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace GalriVio.Client.FaceSwapLibrary.Models
{
    /// <summary>
    /// The FaceSwap-owned shape of a Layer's ImageProcessorJunction.TransformerSettings.
    /// One JSON blob carries both halves of a FaceSwap pair.
    /// </summary>
    /// <remarks>
    /// Null on either member means that gallery or target is not set.
    ///
    /// Anything already in the blob that this doesn't model round-trips through
    /// <see cref="Other"/> verbatim.
    /// </remarks>
    public sealed class FaceSwapLayerSettings
    {
        /// <summary>The cloud ID of the gallery item (face source), or null if not set.</summary>
        /// <remarks>Omitted from the output when null.</remarks>
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string? FaceSwapGalleryCloudId { get; set; }

        /// <summary>The cloud ID of the target image (target background), or null if not set.</summary>
        /// <remarks>See <see cref="FaceSwapGalleryCloudId"/> — same reasoning.</remarks>
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string? FaceSwapTargetCloudId { get; set; }

        /// <summary>Anything in the blob that isn't modelled above, kept verbatim so the round-trip is lossless.</summary>
        [JsonExtensionData]
        public Dictionary<string, JsonElement>? Other { get; set; }

        /// <summary>
        /// Reads a pair out of stored settings. Empty settings, an unreadable blob and a
        /// blob without a gallery all answer no pair, rather than fail.
        /// </summary>
        public static (string? galleryCloudId, string? targetCloudId) Read(string? json)
        {
            var settings = TryParse(json, out var ok);
            if (!ok)
                return (null, null);

            // A target only counts alongside a gallery, so a blob with a target but no gallery
            // reads as no pair at all.
            string? gallery = Normalize(settings?.FaceSwapGalleryCloudId);
            if (gallery is null)
                return (null, null);

            return (gallery, Normalize(settings?.FaceSwapTargetCloudId));
        }

        /// <summary>
        /// Writes a pair into stored settings, preserving everything else in the blob.
        /// Both ends are normalized first, not just the gallery: `Read` already answers
        /// a whitespace-only target as null, so leaving Write storing it verbatim would
        /// make a Read->Write round-trip change the value — the same value, just
        /// spelled unstably. There is no reason for a call site to know about that.
        /// </summary>
        public static string? Write(string? json, string? galleryCloudId, string? targetCloudId)
        {
            galleryCloudId = Normalize(galleryCloudId);

            // A target without a gallery is dropped, and a whitespace target is normalized
            // so the no-op check below compares like with like.
            targetCloudId = galleryCloudId is null ? null : Normalize(targetCloudId);

            var settings = TryParse(json, out var ok);
            // An unreadable blob comes back unchanged rather than being overwritten.
            if (!ok)
                return json;

            // When the stored pair already matches after normalizing, the original string is
            // returned as is, so formatting and key order in the blob don't change. For example, a
            // stored {"faceSwapGalleryCloudId":"g1"} written with ("g1", "  ") returns the same
            // string.
            if (string.Equals(Normalize(settings?.FaceSwapGalleryCloudId), galleryCloudId, StringComparison.Ordinal)
                && string.Equals(Normalize(settings?.FaceSwapTargetCloudId), targetCloudId, StringComparison.Ordinal))
                return json;

            // Null here means the stored text was empty, whitespace or the JSON literal null, so
            // the write starts from an empty object.
            settings ??= new FaceSwapLayerSettings();
            settings.FaceSwapGalleryCloudId = galleryCloudId;
            settings.FaceSwapTargetCloudId = targetCloudId;

            // Clearing the pair from a blob that holds nothing else yields null rather than "{}".
            // A null gallery always comes with a null target at this point.
            if (galleryCloudId is null && (settings.Other is null || settings.Other.Count == 0))
                return null;

            // Null members are omitted, and Other entries are written back at top level through
            // the extension-data attribute.
            return JsonSerializer.Serialize(settings, Options);
        }

        /// <summary>
        /// A null return with ok=true means "nothing stored, act as if pairless"; ok=false
        /// means the blob was actually unreadable. Write leaves an unreadable blob untouched
        /// rather than overwrite it and drop whatever unmodelled entries it held.
        /// </summary>
        private static FaceSwapLayerSettings? TryParse(string? json, out bool ok)
        {
            ok = true;

            if (string.IsNullOrWhiteSpace(json))
                return null;

            try
            {
                return JsonSerializer.Deserialize<FaceSwapLayerSettings>(json, Options);
            }
            catch (JsonException)
            {
                ok = false;
                return null;
            }
        }

        private static string? Normalize(string? id)
        {
            return string.IsNullOrWhiteSpace(id) ? null : id;
        }

        /// <summary>
        /// Case-insensitive, so keys stored in another casing still bind to the modelled properties
        /// instead of landing in Other.
        /// </summary>
        private static readonly JsonSerializerOptions Options = new()
        {
            PropertyNameCaseInsensitive = true
        };
    }
}

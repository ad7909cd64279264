/*
 * Carries a layer preview call. The request names an input image by local id and the session layer
 * to apply. The result reports either success with a media local id or failure with an optional
 * message.
 */
using GalriVio.Client.MediaTransformersBaseLibrary.Models.Session;

namespace GalriVio.Client.MediaTransformersBaseLibrary.Models.LayerEditor
{
    
    public sealed class LayerPreviewRequest
    {
        
        public required int InputImageLocalId { get; init; }
        
        public required ISessionLayer Layer { get; init; }
        
        public bool IsUtility { get; init; }
    }
    
    public sealed class LayerPreviewResult
    {
        public bool Success { get; init; }

        public int ResultMediaLocalId { get; init; }

        public string? Message { get; init; }
        
        /// <summary>
        /// Fail leaves ResultMediaLocalId at its default of 0, so check Success before reading that
        /// id.
        /// </summary>
        public static LayerPreviewResult Ok(int resultMediaLocalId) => new()
        {
            ResultMediaLocalId = resultMediaLocalId,
            Success = true
        };
        
        public static LayerPreviewResult Fail(string? message = null) => new()
        {
            Success = false,
            Message = message
        };
    }
}

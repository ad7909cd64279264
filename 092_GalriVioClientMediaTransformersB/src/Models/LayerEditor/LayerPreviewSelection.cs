/*
 * Holds the media a layer preview shows, its optional input media, its file type (image by
 * default), action visibility and an optional transform for settings JSON.
 */
using GalriVio.UserDataLibrary.Core.Enums;

namespace GalriVio.Client.MediaTransformersBaseLibrary.Models.LayerEditor
{
    
    public sealed class LayerPreviewSelection
    {
        
        public int MediaLocalId { get; init; }
        
        public int? InputMediaLocalId { get; init; }
        
        public FileType FileType { get; init; } = FileType.Image;
        
        public bool ActionVisible { get; init; }
        
        public Func<string, string>? UpdateSettingsJson { get; init; }
    }
}

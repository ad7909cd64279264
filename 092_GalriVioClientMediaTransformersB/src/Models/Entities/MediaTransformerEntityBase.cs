/*
 * Abstract base for media transformer entities: a name, default and editor flags, and favorite
 * state, all layered on a cloud-syncable, version-controlled object.
 */
using GalriVio.Client.UserDataLibrary.Models;

namespace GalriVio.Client.MediaTransformersBaseLibrary.Models.Entities
{
    
    public abstract class MediaTransformerEntityBase<DtoModel> : CloudSyncableVersionControlObject<DtoModel>
        
        
    {
        public string DefaultId { get; set; }
        
        public string Name { get; set; }

        public bool IsDefault { get; set; }
        
        /// <summary>
        /// Fixed to true, so every derived entity counts as shared content.
        /// </summary>
        public override bool IsSharedContent => true;

        public bool IsEditor { get; set; } = false;

        public bool Favorite { get; set; }

        public DateTime? FavoritedTime { get; set; }
    }
}

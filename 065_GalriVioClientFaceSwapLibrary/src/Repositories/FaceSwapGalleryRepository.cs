/*
 * Stores face-swap galleries locally on top of the media transformer repository base and adds a
 * lookup of galleries by the cloud id of their cover image.
 */
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.FaceSwapLibrary.Models.Entities;
using GalriVio.Client.MediaTransformersBaseLibrary.Repositories;
using GalriVio.FaceSwapLibrary.Core.Models.Dto;

namespace GalriVio.Client.FaceSwapLibrary.Repositories
{
    public class FaceSwapGalleryRepository : MediaTransformerRepository<FaceSwapGalleryLocalEntity, FaceSwapGalleryDtoModel>
    {
        private const string CollectionName = "FaceSwapGallerys";
        public FaceSwapGalleryRepository(IAuthReadOnly auth) : base(CollectionName, auth) { }

        protected override void EnsureIndexes()
        {
            base.EnsureIndexes();
        }

        public List<FaceSwapGalleryLocalEntity> GetByCoverImageCloudId(string imageCloudId)
        {
            // A null or empty id returns an empty list at once, without taking the lock or
            // querying.
            if (string.IsNullOrEmpty(imageCloudId)) return [];

            return WithConnectionLock(() =>
            {
                // Returns every non-deleted gallery using that cover image; these records are not
                // passed to CacheEntity.
                return _collection.Find(x => x.CoverImageCloudId == imageCloudId && !x.Deleted).ToList();
            });
        }
    }
}

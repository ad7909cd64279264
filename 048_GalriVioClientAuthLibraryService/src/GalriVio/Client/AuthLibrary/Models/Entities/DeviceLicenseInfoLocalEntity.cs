using GalriVio.Client.CommonLibrary.Models;
using GalriVio.Client.LocalDatabaseLibrary.Interfaces;

namespace GalriVio.Client.AuthLibrary.Models.Entities
{
    /// <summary>
    /// Stored form of the device's <see cref="DeviceLicenseInfo"/>. The record is kept whole,
    /// checksum included, so a changed row fails validation when read back.
    /// </summary>
    public class DeviceLicenseInfoLocalEntity : IDbEntityObject
    {
        public int LocalId { get; set; }
        public DateTime GeneratedTime { get; set; }
        public DateTime UpdatedTime { get; set; }
        public bool Deleted { get; set; }

        public DeviceLicenseInfo? License { get; set; }
    }
}

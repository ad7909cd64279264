using GalriVio.Client.CommonLibrary.Models;
using GalriVio.Client.LocalDatabaseLibrary.Interfaces;

namespace GalriVio.Client.AuthLibrary.Models.Entities
{
    /// <summary>
    /// Stored form of the signed-in <see cref="AccountInfo"/>, with the cloud id of the locally
    /// cached profile image.
    /// </summary>
    public class AccountInfoLocalEntity : AccountInfo, IDbEntityObject
    {
        public int LocalId { get; set; }
        public DateTime GeneratedTime { get; set; }
        public DateTime UpdatedTime { get; set; }
        public bool Deleted { get; set; }

        /// <summary>
        /// cloud_id of the profile image cached on this device; null when none is cached.
        /// </summary>
        public string? ProfileImageCloudId { get; set; }

        public AccountInfoLocalEntity() { }

        public AccountInfoLocalEntity(AccountInfo account, string? profileImageCloudId)
        {
            Email = account.Email;
            UserId = account.UserId;
            Name = account.Name;
            Surname = account.Surname;
            IsTesterUser = account.IsTesterUser;
            AvatarUrl = account.AvatarUrl;
            ProfileImageCloudId = profileImageCloudId;
        }
    }
}

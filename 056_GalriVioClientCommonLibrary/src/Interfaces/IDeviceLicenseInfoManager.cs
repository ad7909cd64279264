/*
 * Holds a nullable current DeviceLicenseInfo, and every operation reports through a BasicResponse.
 */
using GalriVio.Client.CommonLibrary.Models;

namespace GalriVio.Client.CommonLibrary.Interfaces
{
    public interface IDeviceLicenseInfoManager
    {
        public DeviceLicenseInfo? Current { get; }
        BasicResponse CheckTokenValidity();
        /// <summary>
        /// Takes a LocalTokenInfo, not a DeviceLicenseInfo, together with a remember flag.
        /// </summary>
        BasicResponse SetValues(LocalTokenInfo deviceLicenseInfo, bool remember);
        BasicResponse Clear();
    }
}

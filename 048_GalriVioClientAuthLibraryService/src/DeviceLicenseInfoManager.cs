/*
 * Stores and reads the device license record through the injected secure local repository.
 * SetValues wraps a LocalTokenInfo in a DeviceLicenseInfo built with a constant checksum key and
 * saves it. Current reads the record back, and Clear empties the repository.
 */
using GalriVio.Client.AuthLibrary.Interfaces;
using GalriVio.Client.CommonLibrary;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Models;
using GalriVio.Client.LocalDatabaseLibrary.Models;

namespace GalriVio.Client.AuthLibrary.Services;

public class DeviceLicenseInfoManager : IDeviceLicenseInfoManager
{
    private const string licenseChecksumKey = "LICENSE_CHECKSUM_KEY_PLACEHOLDER";
    /// <summary>
    /// Lisans kaydının bütünlük anahtarı.
    /// </summary>
    public static string LicenseChecksumKey => licenseChecksumKey;

    private IDeviceLicenseInfoLocalSecureRepository? _deviceLicenseInfoLocalRepository;

    public DeviceLicenseInfoManager()
    {
    }

    /// <summary>
    /// Each access asks the repository again; nothing is cached in this class.
    /// </summary>
    public DeviceLicenseInfo? Current => _deviceLicenseInfoLocalRepository!.Get();

    public DeviceLicenseInfoManager(IDeviceLicenseInfoLocalSecureRepository deviceLicenseInfoLocalRepository)
    {
        _deviceLicenseInfoLocalRepository = deviceLicenseInfoLocalRepository;;
    }

    public BasicResponse CheckTokenValidity()
    {
        return new BasicResponse(true, "");
    }

    public BasicResponse Clear()
    {
        _deviceLicenseInfoLocalRepository!.ClearRepository();
        return new BasicResponse(true, "");
    }

    public BasicResponse SetValues(LocalTokenInfo deviceLicenseInfo, bool remember)
    {
        var info = new DeviceLicenseInfo();
        // The record is built with the same constant that LicenseChecksumKey exposes, so callers
        // can get the key a stored record was made with through that property.
        info.SetLicenseData(deviceLicenseInfo, licenseChecksumKey);
        RepositoryResponse<DeviceLicenseInfo> repoResult = _deviceLicenseInfoLocalRepository!.Save(info, remember);
        // Success comes from the repository. The empty message passed to the constructor is then
        // replaced by the initializer with the repository's message.
        return new BasicResponse(repoResult.Success, "")
        {
            Message = repoResult.Message
        };
    }
}

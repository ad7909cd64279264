/*
 * Keeps one device license record cached in memory and, when asked to remember it, also writes it
 * as JSON to platform secure storage under one fixed key. Get returns the cached copy first, else
 * reads and deserializes the stored one; ClearRepository drops both.
 */
using GalriVio.Client.AuthLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Models;
using GalriVio.Client.LocalDatabaseLibrary.Models;
using Newtonsoft.Json;

namespace GalriVio.Client.AuthLibrary.UI.MAUI.Repositories;

public class DeviceLicenseInfoSecureStorage : IDeviceLicenseInfoLocalSecureRepository
{
    private DeviceLicenseInfo deviceLicenseInfo;
    const string key = "token";

    public RepositoryResponse<DeviceLicenseInfo> Save(DeviceLicenseInfo deviceLicense, bool remember)
    {
        // Updates the cached record itself, so later Get calls return it without a storage read.
        deviceLicenseInfo.SetLicenseData(deviceLicense.LicenseData, key);

        if (remember)
        {
            string serializedDevice = JsonConvert.SerializeObject(deviceLicenseInfo);
            Microsoft.Maui.Storage.SecureStorage.SetAsync(key, serializedDevice);
        }

        return new RepositoryResponse<DeviceLicenseInfo>(true);
    }

    public DeviceLicenseInfo Get()
    {
        if (deviceLicenseInfo != null)
        {
            return deviceLicenseInfo;
        }

        try
        {
            // Blocks on the asynchronous read; an empty or whitespace value means nothing is
            // stored.
            var deserializedDevice = Microsoft.Maui.Storage.SecureStorage.GetAsync(key).Result;

            if (string.IsNullOrWhiteSpace(deserializedDevice))
            {
                return null;
            }

            deviceLicenseInfo = JsonConvert.DeserializeObject<DeviceLicenseInfo>(deserializedDevice);
            return deviceLicenseInfo;
        }
        catch
        {
            // Any read or deserialization failure is reported as no stored license.
            return null;
        }
    }

    public void ClearRepository()
    {
        deviceLicenseInfo = null;
        Microsoft.Maui.Storage.SecureStorage.Remove(key);
    }
}

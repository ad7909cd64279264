/*
 * Settable string properties describing the device: identifier, name, language and MAC address,
 * then platform, OS version, model and manufacturer.
 */
namespace GalriVio.Client.CommonLibrary.Interfaces
{
    public interface IDeviceIdentity
    {
        string DeviceUniqueIdentifier { get; set; }
        string DeviceName { get; set; }
        string DeviceLanguage { get; set; }
        string MacAddress { get; set; }

        string Platform { get; set; }
        string OsVersion { get; set; }
        string DeviceModel { get; set; }
        string Manufacturer { get; set; }
    }
}

namespace GalriVio.AuthLibrary.Core.Models.Dto;

/// <summary>
/// A registered device of the account.
/// </summary>
public class DeviceDtoModel
{
    public string? DeviceUniqueIdentifier { get; set; }

    public string? DeviceName { get; set; }

    /// <summary>
    /// Name the user gave the device; clients show it before DeviceName when set.
    /// </summary>
    public string? DefinedName { get; set; }
}

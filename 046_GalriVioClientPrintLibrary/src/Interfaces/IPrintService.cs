namespace GalriVio.Client.PrintLibrary.Interfaces;

/// <summary>
/// The printing service of this device, as the host registers it.
/// </summary>
public interface IPrintService
{
}

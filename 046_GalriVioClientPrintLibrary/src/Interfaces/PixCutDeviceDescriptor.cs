namespace GalriVio.Client.PrintLibrary.Interfaces;

/// <summary>
/// One PixCut device a provider can open. Id is what <see cref="IPixCutDeviceProvider.Open"/>
/// takes (pixcut-usb://...); Detail is shown beside the printer entry.
/// </summary>
public sealed record PixCutDeviceDescriptor(
    string Id,
    string DisplayName,
    string? Detail = null,
    string? Transport = null);

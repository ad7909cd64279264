namespace GalriVio.Client.CaptureLibrary.Interfaces;

/// <summary>
/// Önizleme akışındaki tek bir kare — pikseller GPU üzerinde tutulur.
/// <see cref="ICaptureDevice.UIPreviewFrameReady"/> aracılığıyla yayınlanır; CPU yolu
/// <see cref="PreviewFrame"/> ile ayrıca yayınlanır.
/// </summary>
public record GpuPreviewFrame(string DeviceId, long TimestampUs = 0);

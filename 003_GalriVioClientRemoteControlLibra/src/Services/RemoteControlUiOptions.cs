namespace GalriVio.Client.RemoteControlLibrary.UI.MAUI.Services;

/// <summary>Client-side remote control feature flags.</summary>
public sealed class RemoteControlUiOptions
{
    /// <summary>Paylasimli fotograf yukleme linki/QR ozelligini acar.</summary>
    public bool SharedUpload { get; set; }
}

// Stands in for BaseCameraDevice.Classes.PhotoCapturedEventArgs of the camera vendors' device library: the
// picture a camera took.
namespace BaseCameraDevice.Classes;

public class PhotoCapturedEventArgs : EventArgs
{
    /// <summary>The file name the camera gave the picture or movie.</summary>
    public string? FileName { get; set; }

    /// <summary>The camera's handle of the file, for TransferFile.</summary>
    public object? Handle { get; set; }
}

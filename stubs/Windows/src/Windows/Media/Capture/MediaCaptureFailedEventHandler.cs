// Stands in for Windows.Media.Capture.MediaCaptureFailedEventHandler of the Windows SDK projection.
namespace Windows.Media.Capture;

public delegate void MediaCaptureFailedEventHandler(MediaCapture sender, MediaCaptureFailedEventArgs errorEventArgs);

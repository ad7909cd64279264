// Stands in for BaseCameraDevice.Classes.LogEventHandler of the camera vendors' device library: receives
// one log message.
namespace BaseCameraDevice.Classes;

public delegate void LogEventHandler(LogEventArgs e);

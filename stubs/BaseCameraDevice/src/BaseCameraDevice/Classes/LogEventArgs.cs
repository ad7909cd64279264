// Stands in for BaseCameraDevice.Classes.LogEventArgs of the camera vendors' device library: one log message.
namespace BaseCameraDevice.Classes;

public class LogEventArgs
{
    public object? Message { get; set; }

    public Exception? Exception { get; set; }
}

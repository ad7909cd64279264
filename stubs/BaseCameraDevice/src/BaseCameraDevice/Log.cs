// Stands in for BaseCameraDevice.Log of the camera vendors' device library: the library's log, which
// raises an event for each message.
using BaseCameraDevice.Classes;

namespace BaseCameraDevice;

public static class Log
{
    public static event LogEventHandler? LogError;

    public static event LogEventHandler? LogDebug;

    public static event LogEventHandler? LogInfo;

    public static void Error(object message, Exception exception) =>
        LogError?.Invoke(new LogEventArgs { Message = message, Exception = exception });
}

using System;
using System.Diagnostics;

namespace GalriVio.Client.CaptureLibrary.Diagnostics
{
    /// <summary>
    /// One place the camera code writes its diagnostic lines to; each line is stamped with the
    /// time and handed to the trace listeners.
    /// </summary>
    public static class CameraLogHub
    {
        public static void Log(string message)
        {
            Trace.WriteLine($"[{DateTime.Now:HH:mm:ss.fff}] {message}");
        }
    }
}

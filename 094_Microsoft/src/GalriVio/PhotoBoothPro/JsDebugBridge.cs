using System.Diagnostics;
using GalriVio.Client.AppInformationLibrary.Diagnostics;
using Microsoft.JSInterop;

namespace GalriVio.PhotoBoothPro;

/// <summary>
/// JS (WebView) tarafindaki console.* cagrilarini Trace uzerinden gec.
/// DebugFileSink.IsInstalled false ise hicbir sey yapilmaz.
/// </summary>
public static class JsDebugBridge
{
    [JSInvokable]
    public static void JsDebugLog(string message)
    {
        // Messages are dropped unless the debug file sink is installed.
        if (!DebugFileSink.IsInstalled) return;
        Trace.WriteLine(message);
    }

    /// <summary>
    /// JS tarafindan pre-flight sorgusu — sink yuklu mu?
    /// Bool false ise JsDebugLog cagirmaya gerek yok.
    /// </summary>
    [JSInvokable]
    public static bool JsDebugSinkEnabled()
    {
        // The page can check this once and skip JsDebugLog calls while it is false.
        return DebugFileSink.IsInstalled;
    }
}

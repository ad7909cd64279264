/*
 * The parameterless overload forwards a fixed reason string to the overload that takes an explicit
 * reason.
 */
namespace GalriVio.Client.CaptureLibrary.UI.MAUI.Helpers
{
    /// <summary>
    /// Microphone permission priming.
    /// </summary>
    public static class CapturePermissions
    {
        public static void PrimeMicrophone()
        {
            PrimeMicrophone("etkinlik oluşturulurken");
        }

        public static void PrimeMicrophone(string reason)
        {
         
        }
    }
}

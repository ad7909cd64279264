/*
 * Exception signalling a camera already in use; its only constructor takes a message and an inner
 * exception.
 */
namespace GalriVio.Client.CaptureLibrary.UI.MAUI.Exceptions
{
    public sealed class CameraInUseException : Exception
    {
        public CameraInUseException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}

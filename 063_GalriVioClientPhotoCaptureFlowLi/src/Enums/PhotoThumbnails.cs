/*
 * Names the two thumbnail corners, each with a Description attribute matching its name.
 */
namespace GalriVio.Client.PhotoCaptureFlowLibrary.Enums
{
    public enum PhotoThumbnails
    {
        [System.ComponentModel.Description("BottomLeft")] BottomLeft,
        [System.ComponentModel.Description("BottomRight")] BottomRight
    }
}

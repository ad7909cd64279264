namespace GalriVio.AiPhotoBoothProClassLibrary.Enums
{
    /// <summary>
    /// Kind of layer on an advanced template's canvas.
    /// </summary>
    public enum AdvancedLayerType
    {
        Text,
        Image,
        Shape,
        SessionButton,
        GalleryButton,
        LiveCameraPreview,
    }
}

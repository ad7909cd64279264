namespace GalriVio.TemplateManagementLibrary.Core.Enums;

/// <summary>
/// Values are explicit, so reordering members keeps stored numbers stable.
/// </summary>
public enum TemplateType
{ 
    Photo = 0, 
    GifVideo = 1,
    VideoPrint = 2,
    AiPhoto = 3,
    Client = 4,
    DefaultSingle = 5,
    EditorVideoGif = 6,
    Image = 7,
    Image2 = 8,
    LocalVideo = 9,
    PhotoCapture = 10,
    PhotoCaptureTemplate = 11,
    PhotoPrint = 12,
    Print = 13,
    Product = 14,
    SingleCapture = 15,
    SocialMedia = 16,
    Standard = 17,
    Video = 18,
    Video360 = 19,
    VideoBook = 20,
    VideoCaptureGif = 21,
    VideoGif = 22,
    VideoMerge = 23,
    Video_Print = 24
}

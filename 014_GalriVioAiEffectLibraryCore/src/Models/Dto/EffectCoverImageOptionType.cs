namespace GalriVio.AiEffectLibrary.Core.Models.Dto;

public enum EffectCoverImageOptionType
{
    /// <summary>
    /// LatestTestResult is 0, so an unset value selects it.
    /// </summary>
    LatestTestResult = 0,
    CustomImage = 1,
    CustomCoverImageUpload = 2,
    LocalImage = 3,
    TestResultImageCoverModel = 4,
    UploadImage = 5,
}

using GalriVio.Client.InAppLibrary.Interfaces;
using GalriVio.Client.PhotoCaptureFlowLibrary.Interfaces;

namespace GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Services
{
    /// <summary>
    /// Misafir akışı metinleri — anahtar <c>ContentLocalizationService</c> üzerinden çözülür.
    /// </summary>
    public sealed class PhotoBoothGuestContentTexts : IGuestContentTexts, IGuestTexts
    {
        /// <summary>
        /// Both interfaces resolve through the same shared localization instance.
        /// </summary>
        public string Get(string key) => ContentLocalizationService.Instance.GetString(key);
    }
}

/*
 * Wraps one SessionResultEntity for a gallery item and derives everything it shows from that
 * entity on each read. A completed session with a positive result media id shows the last result
 * media. Any other session shows its loading preview image, or -1 when there is none. Setters on
 * Title, LocalId and MediaLocalId discard their values, and AspectRatio only stores a fallback.
 * Because the display properties are computed rather than stored, UpdateSessionResult and
 * SetVisualPropertiesChanged raise the change notifications that bindings need to refresh.
 */
using GalriVio.Client.SessionManagementLibrary.Data.Models.Entities;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.UserDataLibrary.Interfaces;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.SessionManagementLibrary.Core.Models.Dto;
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Linq;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using GalriVio.UserDataLibrary.Core.Enums;

namespace GalriVio.Client.SessionManagementLibrary.Models.ViewModels
{
    public partial class SessionResultViewModel : ObservableObject,IGalleryItemBase
    {
        public SessionResultEntity Session { get; set; }


        private int orderId;
        public int OrderId { get => orderId; set { orderId = value; } }

        public string Title { get => ""; set { } }
        public int LocalId
        {
            get => Session.LocalId;
            set { }
        }

        /// <summary>
        /// Yields the last entry of ResultMedias, or null when Session, the list or its contents
        /// are absent, so the newest result media wins.
        /// </summary>
        private SessionResultMediaInfo sessionResultMediaInfo =>
    Session?.ResultMedias?.LastOrDefault();
        /// <summary>
        /// Completed with a last media of LocalId 7 and type Video gives (7, Video). A processing
        /// session whose preview id is 0 gives (-1, Image). The type is Image in every
        /// non-completed case.
        /// </summary>
        private (int localId, MediaType type) DisplayMedia
        {
            get
            {
                // Tamamlandı → asıl sonuç media'sı
                if (Session.ProcessStatus ==
                    SessionProcessStatus.Completed &&
                    sessionResultMediaInfo != null &&
                    sessionResultMediaInfo.LocalId > 0)
                {
                    return (sessionResultMediaInfo.LocalId,
                            sessionResultMediaInfo.MediaType);
                }

                // bekleme (İşleniyor/Hata) → loading + tip tamamlanınca belli
                int local = Session.LoadingPreviewImageLocalId;
                return (local > 0 ? local : -1, MediaType.Image);
            }
        }

        public int MediaLocalId
        {
            get => DisplayMedia.localId;
            set { }
        }

        /// <summary>
        /// Only ProcessingStarted shows the spinner, while the display falls back to the preview
        /// for any status other than Completed.
        /// </summary>
        public bool IsLoadingVisible
        {
            get => Session.ProcessStatus == SessionProcessStatus.ProcessingStarted;
        }

        /// <summary>
        /// Exposed for callers to assign; nothing in this class invokes it.
        /// </summary>
        public Action UpdateDb { get; set; }

        private double _aspectRatioOverride = 0;
        /// <summary>
        /// The media's own ratio wins when it is positive, then a positive assigned override, then
        /// 1.33. For example, a media ratio of 0 with an override of 1.5 reads as 1.5.
        /// </summary>
        public double AspectRatio
        {
            get => sessionResultMediaInfo is { AspectRatio: > 0 } ? sessionResultMediaInfo.AspectRatio
     : _aspectRatioOverride > 0 ? _aspectRatioOverride
     : 1.33;
            set
            {
                _aspectRatioOverride = value;
            }
        }
        /// <summary>
        /// Follows DisplayMedia, so an unfinished session always reports Image, even when its final
        /// result will be a video.
        /// </summary>
        public FileType FileType => MediaType == MediaType.Video ? FileType.Video : FileType.Image;

        public MediaType MediaType => DisplayMedia.type;

        public bool Disabled { get; set; }

        public SessionResultViewModel(SessionResultEntity session)
        {
            Session = session;
        }

        public void UpdateSessionResult(SessionResultEntity session)
        {
            Session = session;
            OnPropertyChanged(nameof(Session));
            SetVisualPropertiesChanged();
        }

        /// <summary>
        /// Every listed property is computed from Session (OrderId aside), so without these
        /// notifications bound views keep showing the previous entity's media, ratio and spinner
        /// state.
        /// </summary>
        public void SetVisualPropertiesChanged()
        {
            OnPropertyChanged(nameof(OrderId));
            OnPropertyChanged(nameof(IsLoadingVisible));
            OnPropertyChanged(nameof(MediaType));
            OnPropertyChanged(nameof(MediaLocalId));
            OnPropertyChanged(nameof(AspectRatio));
        }
    }
}

using GalriVio.Client.FileManagementLibrary.Models.Entities;
using GalriVio.Client.ImageProcessorLibrary.Models.Entities;
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using MediaType = GalriVio.UserDataLibrary.Core.Models.Dto.MediaType;

namespace GalriVio.Client.VideoProcessorLibrary.Models.Entities;

/// <summary>
/// Yerel disk cache'indeki bir video dosyası.
/// </summary>
public class VideoLocalEntity : MediaLocalEntity
{
    // ── Video özellikleri ─────────────────────────────────────────

    /// <summary>Video süresi</summary>
    public TimeSpan Duration { get; set; }

    /// <summary>Toplam kare sayısı</summary>
    public long TotalFrames { get; set; }

    /// <summary>Kare hızı (fps)</summary>
    public double FrameRate { get; set; }

    /// <summary>Bit rate (bits per second)</summary>
    public float Bitrate { get; set; }

    /// <summary>Video codec adı (h264, vp9, av1, vb.)</summary>
    [StringLength(50)]
    public string? VideoCodec { get; set; }

    /// <summary>Ses codec adı (aac, opus, vb.)</summary>
    [StringLength(50)]
    public string? AudioCodec { get; set; }

    /// <summary>Ses kanal sayısı (mono=1, stereo=2)</summary>
    public int AudioChannels { get; set; }

    /// <summary>Cloud chunked upload upload_id.</summary>
    public string? UploadId { get; set; }

    /// <summary>Chunked upload oturumunun son kullanma tarihi.</summary>
    public DateTime? UploadExpiresAtUtc { get; set; }

    /// <summary>Ses örnekleme hızı</summary>
    public int AudioSampleRate { get; set; }

    /// <summary>Video akış için uygun mu</summary>
    public bool IsStreamable { get; set; }

    // ── İşlem durumu ─────────────────────────────────────────────

    /// <summary>Videonun işlem durumu</summary>
    public VideoProcessingStatus ProcessingStatus { get; set; }

    /// <summary>İşlemin başlangıç zamanı</summary>
    public DateTime? ProcessingStartedAt { get; set; }

    /// <summary>İşlemin tamamlanma zamanı</summary>
    public DateTime? ProcessingCompletedAt { get; set; }

    /// <summary>İşlem hatası mesajı (Failed durumunda)</summary>
    [StringLength(1000)]
    public string? ProcessingError { get; set; }

    /// <summary>Kapak görüntüsünün bulut kimliği</summary>
    public string? CoverImageCloudlId { get; set; }

    /// <summary>
    /// A value of -1 marks that no local cover image is linked.
    /// </summary>
    public int CoverImageLocalId { get; set; } = -1;

    /// <summary>Kapak görüntüsünün alındığı kare zamanı</summary>
    public TimeSpan? CoverImageFrameTime { get; set; }

    public bool HighPriority { get; set; }

    public List<VideoVariant> Variants { get; set; } = new();

    public VideoLocalEntity()
    {
        MediaType = MediaType.Video;
        FileType = FileType.Video;
    }

    /// <summary>
    /// This handles a cover image's sync-status event. The sender must be a non-null
    /// ImageLocalEntity, otherwise the cast or the property read throws.
    /// </summary>
    public void CoverImageSyncStatusUpdated(object? sender, EventArgs? e)
    {
        var image = (ImageLocalEntity)sender!;

        // Nothing changes until the image exists in the cloud, so the handler can fire several
        // times before it takes effect.
        if (image.IsCloudObjectExist)
        {
            // This is set before the status setter below, so the save it triggers carries the new
            // cover id.
            CoverImageCloudlId = image.CloudId;
            base.CurrentSyncStatus = base.CurrentSyncStatus; // SaveChanges + CurrentSyncStatusUpdated tetikleme
            // This is skipped when no callback is set, and its bool result is ignored.
            RequestUpdateFunc?.Invoke(); // UI update
        }
    }
    /// <summary>
    /// Kept out of JSON so the UI callback is never serialized with the entity.
    /// </summary>
    [JsonIgnore]
    public Func<bool>? RequestUpdateFunc { get; set; }

    /// <summary>DTO modeli alma. VideoDto + MediaDto.
    /// </summary>
    /// <returns>Cloud DTO model oluşturma</returns>
    public override VideoDtoModel GetDtoModel()
    {
        // Several names differ from the DTO: FileName goes to OriginalFileName, RemoteUrl to
        // StreamUrl, and LocalOriginalFileSizeBytes to LocalFileSizeBytes. UpdateParameters maps
        // them back, so keep the two in step. TotalFrames, the upload session, Variants,
        // HighPriority and CoverImageLocalId are not sent.
        return new VideoDtoModel
        {
            Quality = Quality,
            Duration = Duration,
            FrameRate = FrameRate,
            Bitrate = Bitrate,
            VideoCodec = VideoCodec,
            AudioCodec = AudioCodec,
            AudioChannels = AudioChannels,
            AudioSampleRate = AudioSampleRate,
            IsStreamable = IsStreamable,
            StreamUrl = RemoteUrl,
            ProcessingStatus = ProcessingStatus,
            ProcessingStartedAt = ProcessingStartedAt,
            ProcessingCompletedAt = ProcessingCompletedAt,
            ProcessingError = ProcessingError,
            CoverImageCloudlId = CoverImageCloudlId,
            CoverImageFrameTime = CoverImageFrameTime,
            HasAlpha = HasAlpha,
            CloudId = CloudId,
            FileExtension = FileExtension,
            Height = Height,
            LocalFileSizeBytes = LocalOriginalFileSizeBytes,
            LocalSha256Hash = LocalSha256Hash,
            MediaSource = MediaSource,
            MediaSourceName = MediaSourceName,
            Width = Width,
            OriginalFileName = FileName,
        };
    }

    /// <summary>Önbellek satırını cloud DTO ile senkron üzerine yazın</summary>
    /// <param name="video">Cloud's DTO</param>
    internal void UpdateParameters(VideoDtoModel video)
    {
        // Video-spesifik alanlar
        Quality = video.Quality;
        // Every field the cloud sends overwrites the local value, nulls included. TotalFrames, the
        // upload session, Variants, HighPriority and CoverImageLocalId keep their local values.
        Duration = video.Duration;
        FrameRate = video.FrameRate;
        Bitrate = video.Bitrate;
        VideoCodec = video.VideoCodec;
        AudioCodec = video.AudioCodec;
        AudioChannels = video.AudioChannels;
        AudioSampleRate = video.AudioSampleRate;
        IsStreamable = video.IsStreamable;
        RemoteUrl = video.StreamUrl;
        ProcessingStatus = video.ProcessingStatus;
        ProcessingStartedAt = video.ProcessingStartedAt;
        ProcessingCompletedAt = video.ProcessingCompletedAt;
        ProcessingError = video.ProcessingError;
        CoverImageCloudlId = video.CoverImageCloudlId;
        CoverImageFrameTime = video.CoverImageFrameTime;
        HasAlpha = video.HasAlpha;

        CloudId  = video.CloudId;
        FileExtension = video.FileExtension;
        Height = video.Height;
        LocalOriginalFileSizeBytes = video.LocalFileSizeBytes;
        LocalSha256Hash = video.LocalSha256Hash;
        MediaSource = video.MediaSource;
        MediaSourceName = video.MediaSourceName;
        Width = video.Width;
        RemoteUrl = video.StreamUrl;
        FileName = video.OriginalFileName;
    }
}

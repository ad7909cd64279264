/*
 * Extends a local video entity with FFmpeg demuxer and decoder state, so one object carries both
 * catalog metadata and an open decoding session. An existing entity becomes a container by casting
 * it and opening FFmpeg contexts on a file path. The two mapping methods go the other way, copying
 * the metadata back into a plain entity, either a new one or one the caller supplies. Dispose
 * releases the native codec and format contexts; until it runs, they stay allocated.
 */
using FFmpeg.AutoGen;
using GalriVio.Client.FileManagementLibrary.Models.Entities;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.VideoProcessorLibrary.Models.Entities;
using GalriVio.Client.VideoProcessorLibrary.Models;

namespace GalriVio.Client.VideoProcessorLibrary.UI.MAUI.Models.Entities;

public partial class VideoContainer : VideoLocalEntity, IDisposable
{
    /// <summary>
    /// Set by the first Dispose so that later calls skip freeing contexts that are already nulled.
    /// </summary>
    private bool _disposed;

    /// <summary>
    /// Native demuxer context, owned by this object and closed in Dispose.
    /// </summary>
    public unsafe AVFormatContext* FormatContext { get; set; }
    /// <summary>
    /// Native decoder context, freed in Dispose before the format context is closed.
    /// </summary>
    public unsafe AVCodecContext* CodecContext { get; set; }
    /// <summary>
    /// Index of the video stream inside FormatContext; it is -1 until a stream has been assigned.
    /// </summary>
    public int VideoStreamIndex { get; set; } = -1;
    public long CurrentFrameIndex { get; set; }
    public AVPixelFormat PixelFormat { get; set; }
    public AVCodecID CodecId { get; set; }

    /// <summary>
    /// Reuses the given object rather than copying it: the cast throws InvalidCastException unless
    /// the runtime instance is already a VideoContainer. FFmpeg contexts are opened on filePath
    /// when it is given, otherwise on the entity's LocalPath, and that same instance is returned.
    /// </summary>
    public static VideoContainer GenerateFromVideoEntity(VideoLocalEntity videoEntity, string? filePath = null)
    {
        var container = (VideoContainer)videoEntity;
        container.InitializeFFmpegContexts(filePath ?? videoEntity.LocalPath);
        return container;
    }

    /// <summary>
    /// Builds a new plain entity from this container's metadata, so callers get an object without
    /// the FFmpeg pointers. Tags becomes a new list and each variant is cloned, so adding to or
    /// removing from those lists on the result leaves this container's lists alone. Tags must be
    /// non-null here, while a null Variants stays null.
    /// </summary>
    public VideoLocalEntity GenerateVideoLocalEntity()
    {
        var videoEntity = new VideoLocalEntity();
        // LocalId and CloudId are copied here, unlike in UpdateVideoLocalEntity.
        videoEntity.LocalId = this.LocalId;
        videoEntity.LocalPath = this.LocalPath;
        videoEntity.Width = this.Width;
        videoEntity.Height = this.Height;
        videoEntity.Duration = this.Duration;
        videoEntity.FrameRate = this.FrameRate;
        videoEntity.Bitrate = this.Bitrate;
        videoEntity.VideoCodec = this.VideoCodec;
        videoEntity.AudioCodec = this.AudioCodec;
        videoEntity.AudioChannels = this.AudioChannels;
        videoEntity.AudioSampleRate = this.AudioSampleRate;
        videoEntity.FileExtension = this.FileExtension;
        videoEntity.FileName = this.FileName;
        videoEntity.FileBytesSize = this.FileBytesSize;
        videoEntity.HasAlpha = this.HasAlpha;
        videoEntity.CoverImageLocalId = this.CoverImageLocalId;
        videoEntity.CoverImageCloudlId = this.CoverImageCloudlId;
        videoEntity.CoverImageFrameTime = this.CoverImageFrameTime;
        videoEntity.CreatedAt = this.CreatedAt;
        videoEntity.UpdatedAt = this.UpdatedAt;
        videoEntity.LastAccessedAt = this.LastAccessedAt;
        videoEntity.Alt = this.Alt;
        videoEntity.Author = this.Author;
        videoEntity.LastViewedAt = this.LastViewedAt;
        videoEntity.ProcessingStartedAt = this.ProcessingStartedAt;
        videoEntity.CloudId = this.CloudId;
        videoEntity.ProcessingCompletedAt = this.ProcessingCompletedAt;
        videoEntity.CloudSyncedTime = this.CloudSyncedTime;
        videoEntity.CloudSyncronizationProgress = this.CloudSyncronizationProgress;
        videoEntity.Copyright = this.Copyright;
        videoEntity.Description = this.Description;
        videoEntity.FileType = this.FileType;
        videoEntity.IsStreamable = this.IsStreamable;
        videoEntity.MediaSource = this.MediaSource;
        videoEntity.MediaSourceName = this.MediaSourceName;
        videoEntity.Metadata = this.Metadata;
        videoEntity.MimeType = this.MimeType;
        videoEntity.LocalOriginalFileSizeBytes = this.LocalOriginalFileSizeBytes;
        videoEntity.OriginalPath = this.OriginalPath;
        videoEntity.ProcessingError = this.ProcessingError;
        videoEntity.ProcessingStatus = this.ProcessingStatus;
        videoEntity.Quality = this.Quality;
        videoEntity.RemoteUrl = this.RemoteUrl;
        videoEntity.RequestUpdateFunc = this.RequestUpdateFunc;
        videoEntity.LocalSha256Hash = this.LocalSha256Hash;
        videoEntity.Status = this.Status;
        videoEntity.CurrentSyncStatus = this.CurrentSyncStatus;
        videoEntity.Tags = this.Tags.ToList();
        videoEntity.Title = this.Title;
        videoEntity.TotalFrames = this.TotalFrames;
        videoEntity.Variants = this.Variants?.Select(v => v.Clone()).ToList();
        videoEntity.ViewCount = this.ViewCount;
        return videoEntity;
    }

    /// <summary>
    /// Writes this container's metadata onto an existing entity and returns that same instance.
    /// LocalId and CloudId are not assigned, so the target keeps its own identity, while the other
    /// mapped fields, including Tags and the cloned Variants, are overwritten.
    /// </summary>
    public VideoLocalEntity UpdateVideoLocalEntity(VideoLocalEntity videoLocalEntity)
    {
        videoLocalEntity.LocalPath = this.LocalPath;
        videoLocalEntity.Width = this.Width;
        videoLocalEntity.Height = this.Height;
        videoLocalEntity.Duration = this.Duration;
        videoLocalEntity.FrameRate = this.FrameRate;
        videoLocalEntity.Bitrate = this.Bitrate;
        videoLocalEntity.VideoCodec = this.VideoCodec;
        videoLocalEntity.AudioCodec = this.AudioCodec;
        videoLocalEntity.AudioChannels = this.AudioChannels;
        videoLocalEntity.AudioSampleRate = this.AudioSampleRate;
        videoLocalEntity.FileExtension = this.FileExtension;
        videoLocalEntity.FileName = this.FileName;
        videoLocalEntity.FileBytesSize = this.FileBytesSize;
        videoLocalEntity.HasAlpha = this.HasAlpha;
        videoLocalEntity.CoverImageLocalId = this.CoverImageLocalId;
        videoLocalEntity.CoverImageCloudlId = this.CoverImageCloudlId;
        videoLocalEntity.CoverImageFrameTime = this.CoverImageFrameTime;
        videoLocalEntity.CreatedAt = this.CreatedAt;
        videoLocalEntity.UpdatedAt = this.UpdatedAt;
        videoLocalEntity.LastAccessedAt = this.LastAccessedAt;
        videoLocalEntity.Alt = this.Alt;
        videoLocalEntity.Author = this.Author;
        videoLocalEntity.LastViewedAt = this.LastViewedAt;
        videoLocalEntity.ProcessingStartedAt = this.ProcessingStartedAt;
        videoLocalEntity.ProcessingCompletedAt = this.ProcessingCompletedAt;
        videoLocalEntity.CloudSyncedTime = this.CloudSyncedTime;
        videoLocalEntity.CloudSyncronizationProgress = this.CloudSyncronizationProgress;
        videoLocalEntity.Copyright = this.Copyright;
        videoLocalEntity.Description = this.Description;
        videoLocalEntity.FileType = this.FileType;
        videoLocalEntity.IsStreamable = this.IsStreamable;
        videoLocalEntity.MediaSource = this.MediaSource;
        videoLocalEntity.MediaSourceName = this.MediaSourceName;
        videoLocalEntity.Metadata = this.Metadata;
        videoLocalEntity.MimeType = this.MimeType;
        videoLocalEntity.LocalOriginalFileSizeBytes = this.LocalOriginalFileSizeBytes;
        videoLocalEntity.OriginalPath = this.OriginalPath;
        videoLocalEntity.ProcessingError = this.ProcessingError;
        videoLocalEntity.ProcessingStatus = this.ProcessingStatus;
        videoLocalEntity.Quality = this.Quality;
        videoLocalEntity.RemoteUrl = this.RemoteUrl;
        videoLocalEntity.RequestUpdateFunc = this.RequestUpdateFunc;
        videoLocalEntity.LocalSha256Hash = this.LocalSha256Hash;
        videoLocalEntity.Status = this.Status;
        videoLocalEntity.CurrentSyncStatus = this.CurrentSyncStatus;
        videoLocalEntity.Tags = this.Tags.ToList();
        videoLocalEntity.Title = this.Title;
        videoLocalEntity.TotalFrames = this.TotalFrames;
        videoLocalEntity.Variants = this.Variants?.Select(v => v.Clone()).ToList();
        videoLocalEntity.ViewCount = this.ViewCount;
        return videoLocalEntity;
    }

    /// <summary>
    /// Calls after the first one do nothing.
    /// </summary>
    public unsafe void Dispose()
    {
        if (!_disposed)
        {
            if (CodecContext != null)
            {
                // The FFmpeg free functions take the address of the pointer and null it, so a
                // local copy is passed. The property is then cleared separately because only the
                // local copy was nulled.
                var codecContext = CodecContext;
                ffmpeg.avcodec_free_context(&codecContext);
                CodecContext = null;
            }

            if (FormatContext != null)
            {
                var formatContext = FormatContext;
                // Closes the input and frees the demuxer context; this runs after the codec
                // context has been freed.
                ffmpeg.avformat_close_input(&formatContext);
                FormatContext = null;
            }

            _disposed = true;
        }
    }
}

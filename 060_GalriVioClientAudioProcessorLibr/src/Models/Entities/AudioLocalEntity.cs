/*
 * Holds a locally stored audio file's metadata on top of the shared file entity fields and
 * converts it to and from the audio DTO. GetDtoModel copies the fields into a new DTO, while
 * UpdateParameters merges a DTO back in, overwriting only fields that carry a usable value, and
 * then stamps the update times. The entity overload goes through GetDtoModel, so both merge paths
 * apply the same filtering rules.
 */
using GalriVio.Client.FileManagementLibrary.Models.Entities;
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using System;

namespace GalriVio.Client.AudioProcessorLibrary.Models.Entities;

public class AudioLocalEntity : FileLocalEntity
{
    public string Artist { get; set; }   // 艺术家
    public string Album { get; set; }     // 专辑
    public TimeSpan Duration { get; set; }  // 时长
    public int BitrateKbps { get; set; }   // 比特率
    public int SampleRateHz { get; set; }  // 采样率
    public int Channels { get; set; }     // 声道数

    public bool HighPriority { get; set; }

    public AudioLocalEntity()
    {
        // Every instance starts tagged as audio, so callers never have to set the file type
        // themselves.
        FileType = GalriVio.UserDataLibrary.Core.Enums.FileType.Audio;
    }

    /// <summary>
    /// Local names are mapped onto DTO names: FileBytesSize becomes LocalFileSizeBytes, FileName
    /// becomes OriginalFileName and RemoteUrl becomes StreamUrl, and ViewCount is always sent as 0.
    /// </summary>
    public override AudioDtoModel GetDtoModel()
    {
        return new AudioDtoModel()
        {
            CloudId = CloudId,
            LocalSha256Hash = LocalSha256Hash,
            LocalFileSizeBytes = FileBytesSize,
            OriginalFileName = FileName,
            StreamUrl = RemoteUrl,
            FileExtension = FileExtension,
            ViewCount = 0,

            Title = Title,
            Artist = Artist,
            Album = Album,
            Duration = Duration,
            BitrateKbps = BitrateKbps,
            SampleRateHz = SampleRateHz,
            Channels = Channels,
        };
    }
    /// <summary>
    /// A null DTO changes nothing. Strings replace the current value only when they are not null,
    /// empty or whitespace, and numbers only when they are positive, so a partial DTO never blanks
    /// existing data. For example, a DTO with Title "" and BitrateKbps 320 keeps the old title and
    /// sets the bitrate to 320.
    /// </summary>
    internal void UpdateParameters(AudioDtoModel audio)
    {
        if (audio is null)
        {
            return;
        }

        if (!string.IsNullOrWhiteSpace(audio.CloudId))
        {
            CloudId = audio.CloudId;
        }

        if (!string.IsNullOrWhiteSpace(audio.StreamUrl))
        {
            RemoteUrl = audio.StreamUrl;
        }

        if (!string.IsNullOrWhiteSpace(audio.LocalSha256Hash))
        {
            LocalSha256Hash = audio.LocalSha256Hash;
        }

        if (audio.LocalFileSizeBytes > 0)
        {
            FileBytesSize = audio.LocalFileSizeBytes;
        }

        if (!string.IsNullOrWhiteSpace(audio.OriginalFileName))
        {
            FileName = audio.OriginalFileName;
        }

        if (!string.IsNullOrWhiteSpace(audio.FileExtension))
        {
            FileExtension = audio.FileExtension;
        }

        if (!string.IsNullOrWhiteSpace(audio.Title))
        {
            Title = audio.Title;
        }

        if (!string.IsNullOrWhiteSpace(audio.Artist))
        {
            Artist = audio.Artist;
        }

        if (!string.IsNullOrWhiteSpace(audio.Album))
        {
            Album = audio.Album;
        }

        // default(TimeSpan) is zero, so a zero-length duration is treated as "not supplied".
        if (audio.Duration != default)
        {
            Duration = audio.Duration;
        }

        if (audio.BitrateKbps > 0)
        {
            BitrateKbps = audio.BitrateKbps;
        }

        if (audio.SampleRateHz > 0)
        {
            SampleRateHz = audio.SampleRateHz;
        }

        if (audio.Channels > 0)
        {
            Channels = audio.Channels;
        }

        // Both timestamps are set on every non-null call, even when no field actually changed. The
        // two UtcNow reads can differ by a few ticks.
        UpdatedTime = DateTime.UtcNow;
        UpdatedAt = DateTime.UtcNow;
    }



    /// <summary>
    /// 从另一个实体更新参数（合并音频参数）
    /// </summary>
    internal void UpdateParameters(AudioLocalEntity audio)
    {
        // The argument must not be null, because GetDtoModel is called on it directly.
        UpdateParameters(audio.GetDtoModel());
    }
}

using GalriVio.Client.FileManagementLibrary.Helpers;
using GalriVio.Client.FileManagementLibrary.Models.Entities;
using GalriVio.Client.ImageProcessorLibrary.Interfaces;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using SkiaSharp;

using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Text.Json.Serialization;
using System.Linq;

namespace GalriVio.Client.ImageProcessorLibrary.Models.Entities;

/// <summary>
/// Processed-image row in LocalFiles. Holds metadata about a processed image —
/// the file itself is referenced via <see cref="MediaLocalEntity.LocalPath"/> and
/// (after upload) <see cref="MediaLocalEntity.RemoteUrl"/>.
/// </summary>
public class ImageLocalEntity : MediaLocalEntity, IImageFile
{
    /// <summary>
    /// Cached stream shared by all GetReadStream callers. ClearMemory is what releases it.
    /// </summary>
    [JsonIgnore]
    private FileStream? fileStream = null;
    #region Image-specific properties

    [StringLength(50)] public string? ColorSpace { get; set; }

    public uint BitDepth { get; set; }

    public ExifData? ExifData { get; set; }

    public bool HighPriority { get; set; } = false;

    /// <summary>Is processed by the image processor (fixing alpha, creating variants)</summary>
    public bool IsProcessed { get; set; } = false;

    /// <summary>What was the date it was processed</summary>
    public DateTime? ProcessedAt { get; set; }

    /// <summary>Set of compression options that should be used to be consistent with post requests and user profile etc..</summary>
    [StringLength(255)]
    public string? ProcessingProfile { get; set; }

    /// <summary>
    /// Combined byte size of this file plus every variant. Computed on demand — never persisted,
    /// since the source of truth is each variant's <see cref="ImageLocalVariant.FileSizeBytes"/>.
    /// </summary>
    [JsonIgnore]
    public long TotalFileSize
    {
        // With no variants this is just FileBytesSize. Example: a 2,000-byte file with variants of
        // 500 and 300 bytes gives 2,800.
        get => FileBytesSize + (Variants?.Sum(x => x.FileSizeBytes) ?? 0);
    }

    #endregion

    /// <summary>
    /// Per-processed-output variants. Each entry is its own picture on disk
    /// (<see cref="ImageLocalVariant.LocalPath"/>) AND possibly its own remote
    /// upload (<see cref="ImageLocalVariant.RemoteUrl"/>).
    /// </summary>
    public List<ImageLocalVariant> Variants { get; set; } = [];

    #region Constructors

    public ImageLocalEntity()
    {
        FileType = FileType.Image;
        MediaType = MediaType.Image;
        LastViewedAt = DateTime.UtcNow;
    }

    /// <summary>
    /// Throws on null. Otherwise every field comes from ApplyFromDto, and since Variants starts
    /// empty, no variant gets a local path.
    /// </summary>
    public ImageLocalEntity(ImageDtoModel dto) : this()
    {
        if (dto is null) throw new ArgumentNullException(nameof(dto));

        ApplyFromDto(dto);
    }

    #endregion

    #region Sync root layering (MapToFileEntity / MapFromFileEntity)
    
    /// <summary>
    /// Refreshes from server data while keeping each known variant type's local path.
    /// </summary>
    public void UpdateParameters(ImageDtoModel dto)
    {
        if (dto is null) throw new ArgumentNullException(nameof(dto));
        ApplyFromDto(dto);
    }

    /// <summary>
    /// Copies every field from src, with Tags and Variants copied into new lists and objects so the
    /// two entities share no mutable collections.
    /// </summary>
    public void UpdateParameters(ImageLocalEntity src)
    {
        if (src is null) throw new ArgumentNullException(nameof(src));
        ApplyFromEntity(src);
    }
    
    private void ApplyFromDto(ImageDtoModel dto)
    {
        CloudId = dto.CloudId;
        RemoteUrl = dto.StreamUrl;
        LocalSha256Hash = dto.LocalSha256Hash;
        
        // OriginalPath takes the name exactly as sent. FileName changes only when that name is
        // non-blank.
        OriginalPath = dto.OriginalFileName;
        if (!string.IsNullOrWhiteSpace(dto.OriginalFileName))
        {
            FileName = Path.GetFileName(dto.OriginalFileName);
        }
        Width = dto.Width;
        Height = dto.Height;
        HasAlpha = dto.HasAlpha;
        Quality = dto.Quality;
        MediaSource = dto.MediaSource;
        MediaSourceName = dto.MediaSourceName;
        ExifData = dto.ExifData;
        LocalOriginalFileSizeBytes = dto.LocalFileSizeBytes;
        // The server size only fills in an unknown (zero) local size and never replaces a known
        // one.
        if (FileBytesSize == 0 && dto.LocalFileSizeBytes > 0)
        {
            FileBytesSize = dto.LocalFileSizeBytes;
        }

        // A null variant list leaves the current variants untouched. An empty list clears them.
        if (dto.Variants != null)
        {
            // The DTO carries no local paths, so keep the local path of each already known variant type.
            var oldSnapshot = Array.Empty<(ImageVariantType vt, int w, int h, string? path)>();
            // The snapshot is taken before Variants is reassigned below, since the old list is the
            // only place local paths exist.
            if (Variants != null)
            {
                var lst = new List<(ImageVariantType, int, int, string?)>(Variants.Count);
                foreach (var v in Variants)
                {
                    lst.Add((v.VariantType, (int)v.Width, (int)v.Height, v.LocalPath));
                }
                oldSnapshot = lst.ToArray();
            }

            Variants = dto.Variants.Select(v =>
            {
                string? localPath = null;
                foreach (var (vt, w, h, path) in oldSnapshot)
                {
                    // Matching is by variant type only, so a resized variant of the same type
                    // inherits the old path. With duplicate types, the first old entry wins.
                    if (vt == v.VariantType)
                    {
                        localPath = path;
                        break;
                    }
                }

                return new ImageLocalVariant
                {
                    VariantType = v.VariantType,
                    Quality = v.Quality,
                    Width = v.Width,
                    Height = v.Height,
                    CreatedAt = v.CreatedAt,
                    FileSizeBytes = v.FileSizeBytes,
                    RemoteUrl = v.Url,
                    LocalPath = localPath
                };
            }).ToList();
        }

        FileExtension = dto.FileExtension;
        LocalSha256Hash = dto.LocalSha256Hash;
        // Stamped with the local refresh time, not a server value.
        UpdatedTime = DateTime.UtcNow;
        HasAlpha = dto.HasAlpha;
        Quality = dto.Quality;
        ViewCount = dto.ViewCount;
        Width = dto.Width;
        Height = dto.Height;
        MediaSource = dto.MediaSource;
        MediaSourceName = dto.MediaSourceName;
        
    }

    private void ApplyFromEntity(ImageLocalEntity src)
    {
        FileName = src.FileName;
        LocalPath = src.LocalPath;
        OriginalPath = src.OriginalPath;
        RemoteUrl = src.RemoteUrl;
        FileExtension = src.FileExtension;
        MimeType = src.MimeType;
        FileBytesSize = src.FileBytesSize;
        LocalSha256Hash = src.LocalSha256Hash;
        LocalOriginalFileSizeBytes = src.LocalOriginalFileSizeBytes;
        CreatedAt = src.CreatedAt;
        UpdatedAt = src.UpdatedAt;
        LastAccessedAt = src.LastAccessedAt;
        Status = src.Status;
        Metadata = src.Metadata;
        // A new list, so later tag edits on either entity do not affect the other. Null becomes
        // empty.
        Tags = src.Tags is { } ts ? new List<string>(ts) : new List<string>();
        Title = src.Title;
        Author = src.Author;
        FileType = src.FileType;
        // Set to now rather than copied from src.
        UpdatedTime = DateTime.UtcNow;
        Deleted = src.Deleted;
        Description = src.Description;
        HasAlpha = src.HasAlpha;
        Alt = src.Alt;
        Quality = src.Quality;
        ViewCount = src.ViewCount;
        LastViewedAt = src.LastViewedAt;
        Copyright = src.Copyright;
        Width = src.Width;
        Height = src.Height;
        MediaSource = src.MediaSource;
        MediaSourceName = src.MediaSourceName;

        // Image-specific
        ColorSpace = src.ColorSpace;
        BitDepth = src.BitDepth;
        ExifData = src.ExifData;
        IsProcessed = src.IsProcessed;
        ProcessedAt = src.ProcessedAt;
        ProcessingProfile = src.ProcessingProfile;
        // Each variant becomes a new object, and a null source list yields an empty one. The
        // cached stream is never copied.
        Variants = src.Variants?.Select(v => new ImageLocalVariant
        {
            VariantType = v.VariantType,
            Quality = v.Quality,
            Width = v.Width,
            Height = v.Height,
            CreatedAt = v.CreatedAt,
            FileSizeBytes = v.FileSizeBytes,
            RemoteUrl = v.RemoteUrl,
            LocalPath = v.LocalPath
        }).ToList() ?? [];
    }

    #endregion

    #region Cloud sync bookkeeping (production code paths)

    /// <summary>
    /// Passes a sync-status transition and its progress on to the base entity.
    /// </summary>
    internal void UpdateCloudSyncStatus(SyncStatus fileSyncStatus, double progress = 0)
    {
        base.UpdateCloudSyncStatus(fileSyncStatus, progress);
    }

    /// <summary>
    /// Marks this entity as synced with the given cloud id.
    /// </summary>
    internal void MarkAsSynced(string? cloudId)
    {
        base.MarkAsSynced(cloudId);
    }

    #endregion

    #region Variant lookup helpers

    /// <summary>
    /// Returns the variant of a specific role, or null if the image has none of that role.
    /// </summary>
    public ImageLocalVariant? GetVariant(ImageVariantType variantType)
        => Variants.FirstOrDefault(v => v.VariantType == variantType);

    #endregion

    #region IImageFile

    /// <summary>
    /// Decode this image's local file into an <see cref="SKImage"/>.
    /// </summary>
    public SKImage GetImage()
    {
        using var bitmap = SKBitmap.Decode(GalriVio.Client.FileManagementLibrary.Helpers.FileHelper.ReadAllBytes(LocalPath));
        return SKImage.FromBitmap(bitmap);
    }

    /// <summary>
    /// Disposal errors are swallowed, and the field is always reset, so the next GetReadStream
    /// reopens the file.
    /// </summary>
    public void ClearMemory()
    {
        if (fileStream != null)
        {
            try
            {
                fileStream.Dispose();
            }
            catch
            {
                // ignored
            }
            finally
            {
                fileStream = null;
            }
        }
    }
    
    /// <summary>
    /// Same caching as the variant: repeated calls share one stream, rewound to its start, until
    /// ClearMemory, or until a caller disposes it.
    /// </summary>
    public FileStream? GetReadStream()
    {
        if (fileStream != null && fileStream.CanRead)
        {
            fileStream.Position = 0;
            return fileStream;
        }

        if (!string.IsNullOrEmpty(LocalPath) && GalriVio.Client.FileManagementLibrary.Helpers.FileHelper.Exists(LocalPath))
        {
            fileStream = GalriVio.Client.FileManagementLibrary.Helpers.FileHelper.OpenRead(LocalPath);
            return fileStream;
        }
        return null;
    }

    /// <summary>
    /// Any failure, including a missing file, ends in null, so callers cannot tell the causes
    /// apart.
    /// </summary>
    public byte[]? GetImageBytes()
    {
        try
        {
            string? path = LocalPath;
            if (!GalriVio.Client.FileManagementLibrary.Helpers.FileHelper.Exists(path))
            {
                // Caught just below and turned into a null result.
                throw new FileNotFoundException("Dosya bulunamadı", path);
            }

            return GalriVio.Client.FileManagementLibrary.Helpers.FileHelper.ReadAllBytes(path);
        }
        catch (Exception e)
        {
            return null;
        }
    }

    #endregion

    #region RequestHelpers
    /// <summary>
    /// Local paths, the on-disk FileBytesSize and descriptive fields such as Title and Tags are not
    /// sent. The size sent is LocalOriginalFileSizeBytes, and OriginalFileName has its directory
    /// stripped.
    /// </summary>
    public override ImageDtoModel GetDtoModel()
    {
        var dto = new ImageDtoModel
        {
            // Files table — identity
            CloudId = this.CloudId,
            StreamUrl = this.RemoteUrl,


            // Files table — image metadata
            Width = this.Width,
            Height = this.Height,
            HasAlpha = this.HasAlpha,
            Quality = this.Quality,
            MediaSource = this.MediaSource,
            MediaSourceName = this.MediaSourceName,
            LocalFileSizeBytes = this.LocalOriginalFileSizeBytes,
            LocalSha256Hash = this.LocalSha256Hash,
            OriginalFileName = Path.GetFileName(this.OriginalPath),

            // Variants — per-processed-output pictures. The Url is the remote URL.
            Variants = this.Variants.Select(v => new ImageVariant
            {
                VariantType = v.VariantType,
                Quality = v.Quality,
                CreatedAt = v.CreatedAt,
                FileSizeBytes = v.FileSizeBytes,
                Height = v.Height,
                Url = v.RemoteUrl,
                Width = v.Width,
                
            }).ToList(),

            ExifData = this.ExifData,

            // Files table — file stats
            ViewCount = this.ViewCount,
        };

        return dto;
    }
    #endregion
}

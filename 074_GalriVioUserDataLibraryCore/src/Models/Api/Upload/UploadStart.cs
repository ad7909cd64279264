/*
 * Request and response models for chunked uploads of videos, images, audio and documents. A start
 * request carries the entity metadata, plus a SHA-256 hash and size for video and image. Its
 * response derives from UploadStartResponseBase and returns an upload id, chunk size, chunk count
 * and expiry. Each chunk is then sent as an UploadChunkRequest, whose GetForm builds the multipart
 * body. UploadIdRequest names a session, and UploadStatusResponse lists the chunk indices still
 * missing. Images can declare several variants and get one VariantUploadSlot each.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using GalriVio.BaseClassLibrary.Core.Interfaces;
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models.Dto;

namespace GalriVio.UserDataLibrary.Core.Models.Api.Upload;

/// <summary>
/// Result of any <c>*/upload/start</c> endpoint. <see cref="UploadId"/> is null when the server
/// already had a file with the supplied hash (dedup short-circuit) — callers should read the
/// entity from the response body and skip the chunk upload + commit steps entirely.
/// </summary>
public abstract class UploadStartResponseBase : UserDataResponse
{
    protected UploadStartResponseBase()
    {
    }

    protected UploadStartResponseBase(UserDataResultCode resultCode, bool success, HttpStatusCode statusCode,
        DateTime dtStart, string message = "")
        : base(resultCode, success, statusCode, dtStart, message)
    {
    }

    public string? UploadId { get; set; }
    public int ChunkSizeBytes { get; set; }
    public int ChunkCount { get; set; }
    /// <summary>
    /// Nullable, so a start response may carry no expiry at all.
    /// </summary>
    public DateTime? ExpiresAtUtc { get; set; }
}

/// <summary>
/// One chunk of an upload session, identified by UploadId and a ChunkIndex, turned into a multipart
/// form by GetForm.
/// </summary>
public class UploadChunkRequest : IFileSyncRequest
{
    /// <summary>
    /// Part names used by GetForm for the three multipart sections.
    /// </summary>
    public const string UploadIdField = "uploadid";
    public const string ChunkIndexField = "chunkindex";
    public const string ChunkField = "chunk";

    /// <summary>
    /// null! only silences nullable warnings. If UploadId is still null, GetForm sends an empty
    /// string instead of throwing.
    /// </summary>
    public string UploadId { get; set; } = null!;
    public int ChunkIndex { get; set; }
    /// <summary>
    /// If Data is null, GetForm sends a zero-length chunk rather than failing.
    /// </summary>
    public byte[] Data { get; set; } = null!;

    /// <summary>
    /// Builds a new form on every call. The returned content is IDisposable and owned by the
    /// caller.
    /// </summary>
    public MultipartFormDataContent GetForm()
    {
        var form = new MultipartFormDataContent
        {
            { new StringContent(UploadId ?? string.Empty, Encoding.UTF8), UploadIdField },
            { new StringContent(ChunkIndex.ToString(System.Globalization.CultureInfo.InvariantCulture), Encoding.UTF8), ChunkIndexField },
        };
        var chunketContent = new ByteArrayContent(Data ?? Array.Empty<byte>());
        // The octet-stream type and the file name make the chunk a file part rather than a plain
        // text field.
        chunketContent.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
        form.Add(chunketContent, ChunkField, "chunk.bin");
        return form;
    }
}

public class UploadChunkResponse : UserDataResponse
{
    public UploadChunkResponse() { }

    public UploadChunkResponse(UserDataResultCode resultCode, bool success, HttpStatusCode statusCode,
        DateTime dtStart, string message = "")
        : base(resultCode, success, statusCode, dtStart, message) { }

    public int ChunkIndex { get; set; }
}

/// <summary>
/// Names an upload session by id alone. The null! default means the caller or the deserializer must
/// fill it.
/// </summary>
public class UploadIdRequest
{
    public string UploadId { get; set; } = null!;
}

public class UploadStatusResponse : UserDataResponse
{
    public UploadStatusResponse() { }

    public UploadStatusResponse(UserDataResultCode resultCode, bool success, HttpStatusCode statusCode,
        DateTime dtStart, string message = "")
        : base(resultCode, success, statusCode, dtStart, message) { }

    /// <summary>
    /// Indices of chunks the server does not hold yet. It starts as an empty list rather than null.
    /// </summary>
    public List<int> MissingChunks { get; set; } = new();
    public FileType Kind { get; set; }
    public int ChunkSizeBytes { get; set; }
    public int ChunkCount { get; set; }
    /// <summary>
    /// Mirrors the start response's chunk layout and expiry, so a client can resume without the
    /// original start reply.
    /// </summary>
    public DateTime? ExpiresAtUtc { get; set; }
}

public class VideoUploadStartRequest
{
    public VideoDtoModel? VideoData { get; set; }
    /// <summary>
    /// Hash and size are nullable, so a video start request may omit them.
    /// </summary>
    public string? UploadSha256Hash { get; set; }
    public long? UploadFileSizeBytes { get; set; }
}

public class VideoUploadStartResponse : UploadStartResponseBase
{
    public VideoUploadStartResponse() { }

    public VideoUploadStartResponse(UserDataResultCode resultCode, bool success, HttpStatusCode statusCode,
        DateTime dtStart, string message = "")
        : base(resultCode, success, statusCode, dtStart, message) { }

    public VideoDtoModel? Video { get; set; }
}

// ---------------------------------------------------------------------------
// Image — multi-variant start. Operator declares one (hash, size) per variant
// the client already has on disk via <see cref="Variants"/>; server returns one
// upload slot per variant in the same order, skipping any whose SHA already matches a
// stored file (variant dedup).
// ---------------------------------------------------------------------------

public class UploadFileDigest
{
    /// <summary>
    /// Has no default value; null! only suppresses the nullable warning.
    /// </summary>
    public string Sha256Hash { get; set; } = null!;
    public long FileSizeBytes { get; set; }
}

public class ImageUploadStartRequest
{
    public ImageDtoModel? ImageData { get; set; }
    public string? UploadSha256Hash { get; set; }
    public long? UploadFileSizeBytes { get; set; }
    /// <summary>
    /// Initialized empty, so a request without variants sends an empty list rather than null.
    /// </summary>
    public List<UploadFileDigest> Variants { get; set; } = new();
}

/// <summary>
/// Upload slot for one image variant. UploadId is nullable like the single-file UploadId, and chunk
/// size and count are given per slot.
/// </summary>
public class VariantUploadSlot
{
    public int VariantIndex { get; set; }
    public string? UploadId { get; set; }
    public int ChunkSizeBytes { get; set; }
    public int ChunkCount { get; set; }
}

public class ImageUploadStartResponse : UploadStartResponseBase
{
    public ImageUploadStartResponse() { }

    public ImageUploadStartResponse(UserDataResultCode resultCode, bool success, HttpStatusCode statusCode,
        DateTime dtStart, string message = "")
        : base(resultCode, success, statusCode, dtStart, message) { }

    /// <summary>
    /// Starts empty, so callers can iterate it even when the response holds no slots.
    /// </summary>
    public List<VariantUploadSlot> VariantUploads { get; set; } = new();
}

public class AudioUploadStartRequest
{
    /// <summary>
    /// Unlike the video and image start requests, this one carries only metadata, with no hash or
    /// size.
    /// </summary>
    public AudioDtoModel? AudioData { get; set; }
}

public class AudioUploadStartResponse : UploadStartResponseBase
{
    public AudioUploadStartResponse() { }

    public AudioUploadStartResponse(UserDataResultCode resultCode, bool success, HttpStatusCode statusCode,
        DateTime dtStart, string message = "")
        : base(resultCode, success, statusCode, dtStart, message) { }

    public AudioDtoModel? Audio { get; set; }
}

public class DocumentUploadStartRequest
{
    /// <summary>
    /// Carries only document metadata, with no hash or size fields.
    /// </summary>
    public DocumentDtoModel? DocumentData { get; set; }
}

public class DocumentUploadStartResponse : UploadStartResponseBase
{
    public DocumentUploadStartResponse() { }

    public DocumentUploadStartResponse(UserDataResultCode resultCode, bool success, HttpStatusCode statusCode,
        DateTime dtStart, string message = "")
        : base(resultCode, success, statusCode, dtStart, message) { }

    public DocumentDtoModel? Document { get; set; }
}

/// <summary>
/// Response carrying one document's metadata, built with the same constructor pattern as the upload
/// responses.
/// </summary>
public class SyncDocumentResponse : UserDataResponse
{
    public SyncDocumentResponse() { }

    public SyncDocumentResponse(UserDataResultCode resultCode, bool success, HttpStatusCode statusCode,
        DateTime dtStart, string message = "")
        : base(resultCode, success, statusCode, dtStart, message) { }

    public DocumentDtoModel? Document { get; set; }
}

public class DocumentIdRequest
{
    public string CloudId { get; set; } = null!;
}

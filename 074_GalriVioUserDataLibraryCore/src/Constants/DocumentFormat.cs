/*
 * Describes one uploadable document format by its extension, file type, byte limit and MIME type,
 * all set once by the constructor and exposed as get-only properties.
 */
using GalriVio.UserDataLibrary.Core.Enums;

namespace GalriVio.UserDataLibrary.Core.Constants;

public sealed class DocumentFormat
{
    public DocumentFormat(string extension, FileType fileType, long maxBytes, string mimeType)
    {
        Extension = extension;
        FileType = fileType;
        MaxBytes = maxBytes;
        MimeType = mimeType;
    }

    /// <summary>Lower-case, leading dot (e.g. ".pdf").</summary>
    public string Extension { get; }

    public FileType FileType { get; }
    public long MaxBytes { get; }
    public string MimeType { get; }
}

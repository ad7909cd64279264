using GalriVio.UserDataLibrary.Core.Enums;

namespace GalriVio.UserDataLibrary.Core.Constants;

/// <summary>
/// Single source of truth for which document formats can be uploaded and their size limits.
/// </summary>
public static class DocumentFormats
{
    /// <summary>
    /// Binary megabyte: 1024 × 1024 = 1,048,576 bytes.
    /// </summary>
    public const long Mb = 1024L * 1024L;

    /// <summary>Default size limit for every document format (500 MB).</summary>
    public const long DefaultMaxBytes = 500L * Mb;

    /// <summary>
    /// Raised limit (2 GB) used for application builds.
    /// </summary>
    public const long AppInstallerMaxBytes = 2L * 1024L * Mb;

    /// <summary>
    /// Extensions that may carry an application build. Anything not listed here keeps the regular
    /// 500 MB limit.
    /// </summary>
    public static readonly IReadOnlyList<string> AppInstallerExtensions = new[]
    {
        ".zip",
        ".msix",  // Windows package
        ".dmg",   // macOS package
    };

    /// <summary>
    /// Whether the given file type or extension belongs to an application build, which gets the
    /// raised app-installer size limit. Accepts an extension (".zip") or a full file name ("App.zip").
    /// </summary>
    public static bool IsAppInstaller(string? extensionOrFileName)
    {
        // "App.ZIP" normalizes to ".zip", which matches. Null, blank or "file." gives false.
        var extension = Normalize(extensionOrFileName);
        return extension != null && AppInstallerExtensions.Contains(extension, StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// The .zip, .msix and .dmg entries use AppInstallerMaxBytes. Keep them in step with
    /// AppInstallerExtensions.
    /// </summary>
    public static readonly IReadOnlyList<DocumentFormat> All = new[]
    {
        new DocumentFormat(".pdf",  FileType.Pdf,      DefaultMaxBytes, "application/pdf"),
        new DocumentFormat(".ai",   FileType.Document, DefaultMaxBytes, "application/postscript"),
        new DocumentFormat(".psd",  FileType.Document, DefaultMaxBytes, "image/vnd.adobe.photoshop"),
        new DocumentFormat(".eps",  FileType.Document, DefaultMaxBytes, "application/postscript"),
        new DocumentFormat(".svg",  FileType.Document, DefaultMaxBytes, "image/svg+xml"),
        new DocumentFormat(".indd", FileType.Document, DefaultMaxBytes, "application/x-indesign"),
        new DocumentFormat(".tif",  FileType.Document, DefaultMaxBytes, "image/tiff"),
        new DocumentFormat(".tiff", FileType.Document, DefaultMaxBytes, "image/tiff"),
        new DocumentFormat(".zip",  FileType.Archive,  AppInstallerMaxBytes, "application/zip"),
        new DocumentFormat(".rar",  FileType.Archive,  DefaultMaxBytes, "application/vnd.rar"),
        new DocumentFormat(".msix", FileType.Document, AppInstallerMaxBytes, "application/msix"),
        new DocumentFormat(".dmg",  FileType.Document, AppInstallerMaxBytes, "application/x-apple-diskimage"),
    };

    /// <summary>
    /// Static fields initialize in textual order, so All must stay declared above this line.
    /// ToDictionary throws on a duplicate extension, case-insensitively, so every extension in All
    /// must be unique.
    /// </summary>
    private static readonly Dictionary<string, DocumentFormat> ByExtension =
        All.ToDictionary(f => f.Extension, StringComparer.OrdinalIgnoreCase);

    /// <summary>Returns the format for an extension (".pdf") or a file name ("invoice.pdf"), or null if unsupported.</summary>
    public static DocumentFormat? Find(string? extensionOrFileName)
    {
        var ext = Normalize(extensionOrFileName);
        // Returns null for unsupported extensions and for input that Normalize rejects.
        return ext != null && ByExtension.TryGetValue(ext, out var format) ? format : null;
    }

    /// <summary>Normalizes an extension or file name to a lower-case ".ext" token, or null.</summary>
    public static string? Normalize(string? extensionOrFileName)
    {
        if (string.IsNullOrWhiteSpace(extensionOrFileName)) return null;
        // Surrounding spaces are removed, so " .pdf " becomes ".pdf".
        var value = extensionOrFileName.Trim();
        var lastDot = value.LastIndexOf('.');
        // Only the text after the last dot counts. "invoice.PDF" gives ".PDF", "a.tar.gz" gives
        // ".gz", and a bare "pdf" gives ".pdf".
        var ext = lastDot >= 0 ? value[lastDot..] : "." + value;
        // "file." or "." leaves just ".", which returns null.
        return ext.Length <= 1 ? null : ext.ToLowerInvariant();
    }
}

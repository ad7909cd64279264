/*
 * Routes file reads, writes, copies, moves and deletes through one path-mapping step,
 * FilePathMappingByPlatform, which currently returns its input unchanged. It also builds
 * timestamped random file names and produces SHA-256 digests as Base64 strings. RemapContainerGuid
 * rebases a stored path containing "/Application/<segment>/" onto the parent of the current
 * Documents folder. That base is computed on first use and then cached in a static field.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace GalriVio.Client.FileManagementLibrary.Helpers;

public static class FileHelper
{
    static string _localStoragePath = "";

    public static void SetLocalStoragePath(string localStoragePath) => _localStoragePath = localStoragePath;

    public static string GenerateUniqueFileName(string extension, string suffix = "")
    {
        // The UTC timestamp sorts by time, and the first 8 hex characters of a GUID separate names
        // made in the same second, giving yyyyMMdd_HHmmss_xxxxxxxx{suffix}.ext.
        var ts    = DateTime.UtcNow.ToString("yyyyMMdd_HHmmss");
        var rand  = Guid.NewGuid().ToString("N")[..8];
        // A bare "jpg" becomes ".jpg" while ".png" is kept, so both forms are accepted; an empty
        // extension yields a name ending in ".".
        if (!extension.StartsWith('.'))
            extension = "." + extension;
        return $"{ts}_{rand}{suffix}{extension}";
    }

    public static string GetSHA256Hash(byte[] filebytes)
    {
        using var sha256 = SHA256.Create();
        var hash = sha256.ComputeHash(filebytes);
        // The 32-byte digest becomes a 44-character Base64 string, not hex, so compare it only
        // with hashes encoded the same way.
        return Convert.ToBase64String(hash);
    }

    public static (string hash, long size) GetSHA256HashFromFile(string path)
    {
        // Hashing reads the stream incrementally, so the whole file is never held in memory; other
        // readers may share the file meanwhile.
        using var fs     = OpenRead(path);
        using var sha256 = SHA256.Create();
        var hash = sha256.ComputeHash(fs);
        // The size comes from the open stream's length, so it matches the bytes that were hashed.
        return (Convert.ToBase64String(hash), fs.Length);
    }

    /// <summary>
    /// NotNullWhen(true) lets callers treat path as non-null after a true result; File.Exists
    /// returns false for a null path rather than throwing.
    /// </summary>
    public static bool Exists([NotNullWhen(true)] string? path)
        => File.Exists(FilePathMappingByPlatform(path));

    public static FileStream OpenRead(string path)
        => new FileStream(FilePathMappingByPlatform(path), FileMode.Open, FileAccess.Read, FileShare.Read);

    /// <summary>
    /// OpenOrCreate does not truncate, so writing fewer bytes than the existing file holds leaves
    /// its old trailing bytes in place; FileShare.None blocks other opens while the stream lives.
    /// </summary>
    public static FileStream OpenWrite(string path)
        => new FileStream(FilePathMappingByPlatform(path), FileMode.OpenOrCreate, FileAccess.Write, FileShare.None);

    public static byte[] ReadAllBytes(string path)
        => File.ReadAllBytes(FilePathMappingByPlatform(path));

    public static async Task<byte[]> ReadAllBytesAsync(string path, CancellationToken cancellationToken = default)
        => await File.ReadAllBytesAsync(FilePathMappingByPlatform(path), cancellationToken);

    public static void WriteAllBytes(string path, byte[] bytes)
        => File.WriteAllBytes(FilePathMappingByPlatform(path), bytes);

    public static async Task WriteAllBytesAsync(string path, byte[] bytes, CancellationToken cancellationToken = default)
        => await File.WriteAllBytesAsync(FilePathMappingByPlatform(path), bytes, cancellationToken);

    public static string ReadAllText(string path)
        => File.ReadAllText(FilePathMappingByPlatform(path));

    public static async Task<string> ReadAllTextAsync(string path, CancellationToken cancellationToken = default)
        => await File.ReadAllTextAsync(FilePathMappingByPlatform(path), cancellationToken);

    public static void WriteAllText(string path, string contents)
        => File.WriteAllText(FilePathMappingByPlatform(path), contents);

    public static void WriteAllText(string path, string contents, Encoding encoding)
        => File.WriteAllText(FilePathMappingByPlatform(path), contents, encoding);

    public static async Task WriteAllTextAsync(string path, string contents, CancellationToken cancellationToken = default)
        => await File.WriteAllTextAsync(FilePathMappingByPlatform(path), contents, cancellationToken);

    public static void Delete(string path)
        => File.Delete(FilePathMappingByPlatform(path));

    public static void Copy(string sourceFileName, string destFileName, bool overwrite = false)
        => File.Copy(FilePathMappingByPlatform(sourceFileName), FilePathMappingByPlatform(destFileName), overwrite);

    public static void Move(string sourceFileName, string destFileName, bool overwrite = false)
        => File.Move(FilePathMappingByPlatform(sourceFileName), FilePathMappingByPlatform(destFileName), overwrite);

    public static FileStream Create(string path)
        => File.Create(FilePathMappingByPlatform(path));

    /// <summary>
    /// The default FileShare.None gives the caller exclusive access until the stream is disposed.
    /// </summary>
    public static FileStream Open(string path, FileMode mode, FileAccess access = FileAccess.ReadWrite, FileShare share = FileShare.None)
        => File.Open(FilePathMappingByPlatform(path), mode, access, share);

    static string? _currentContainerBase;
    /// <summary>
    /// Computed once from the Documents folder's parent and reused; it falls back to "" when there
    /// is no parent directory.
    /// </summary>
    static string CurrentContainerBase => _currentContainerBase ??=
        Path.GetDirectoryName(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)) ?? "";
    static readonly Dictionary<string, string> _pathCache = new();

    /// <summary>
    /// Lets callers get the mapped path without doing any I/O.
    /// </summary>
    public static string ResolvePath(string path) => FilePathMappingByPlatform(path);

    /// <summary>
    /// Every wrapper above calls this, so changing the mapping here changes all of them at once.
    /// </summary>
    private static string FilePathMappingByPlatform(string? filepath) => filepath;

    /// <summary>
    /// Rewrites any stored path's app-container UUID to the parent folder of the
    /// current process's <see cref="Environment.SpecialFolder.MyDocuments"/>.
    /// Preserves the relative tail (everything after the first <c>/</c> past
    /// <c>/Application/</c>).
    /// Returns <c>null</c> if the path doesn't look like a key into the user container.
    /// </summary>
    static string? RemapContainerGuid(string filepath)
    {
        var marker = "/Application/";
        var i = filepath.IndexOf(marker, System.StringComparison.Ordinal);
        // A path without the marker is not treated as a container path, so null is returned.
        if (i < 0) return null;

        var afterMarker = filepath[(i + marker.Length)..];
        var firstSlash = afterMarker.IndexOf('/');
        // A marker with no later slash has no relative tail to keep, so null is returned.
        if (firstSlash < 0) return null;

        // Drop the GUID component — its value was the writer's container,
        // useless on this device. Keep the trailing relative path.
        var tail = afterMarker[(firstSlash + 1)..];

        // For example, ".../Application/X/Documents/a.jpg" keeps "Documents/a.jpg" and joins it to
        // the cached container base.
        return System.IO.Path.Combine(CurrentContainerBase, tail);
    }
}

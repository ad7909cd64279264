/*
 * Contract for saving a named stream to storage and returning a result; it exposes an instance
 * storage path and a static one.
 */
using GalriVio.Client.FileManagementLibrary.Models;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace GalriVio.Client.FileManagementLibrary.Interfaces;

public interface IFileSaveService
{
    string FileStoragePath { get; }

    /// <summary>
    /// The static path belongs to the interface itself, so every implementation reads one shared
    /// value.
    /// </summary>
    public static string FileStoragePathStatic { get; protected set; }

    /// <summary>Streaming save — use for images and any non-content_id file.</summary>
    Task<FileSaveResult> SaveAsync(string fileName, Stream stream, CancellationToken cancellationToken = default);
}

/*
 * Carries a local file's SHA-256 hash string and its size in bytes.
 */
namespace GalriVio.UserDataLibrary.Core.Models.Api.File;

public class CheckFileRequest
{
    public string? LocalSha256Hash { get; set; }
    
    public long LocalFileSizeBytes { get; set; }
}

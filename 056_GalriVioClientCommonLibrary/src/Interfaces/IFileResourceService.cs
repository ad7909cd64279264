/*
 * Asynchronously opens a Stream for a file named by its path within the app package.
 */
using System.IO;
using System.Threading.Tasks;

namespace GalriVio.Client.CommonLibrary.Interfaces;

public interface IFileResourceService
{
    Task<Stream> GetStreamFromPackageFile(string packageFileName);
}

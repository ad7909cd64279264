/*
 * Opens a file bundled in the app package as a stream through MAUI's FileSystem.
 */
using GalriVio.Client.CommonLibrary.Interfaces;

namespace GalriVio.Client.FileManagementLibrary.UI.MAUI.Services;

public class MauiFileResourceService : IFileResourceService
{
	public async Task<Stream> GetStreamFromPackageFile(string packageFileName)
	{
		return await FileSystem.OpenAppPackageFileAsync(packageFileName);
	}
}

/*
 * Saves streams through the CommunityToolkit IFileSaver and wraps the returned path and exception
 * in a FileSaveResult. The constructor stores the storage path on the instance and in the static
 * IFileSaveService.FileStoragePathStatic, then creates that directory if it is absent.
 */
using GalriVio.Client.FileManagementLibrary.Interfaces;
using GalriVio.Client.FileManagementLibrary.Models;

namespace GalriVio.Client.FileManagementLibrary.UI.MAUI.Services;

public class FileSaveService : IFileSaveService
{
	public string FileStoragePath => _fileStoragePath;

	public async Task<FileSaveResult> SaveAsync(string fileName, Stream stream, CancellationToken cancellationToken = default(CancellationToken))
	{
		CommunityToolkit.Maui.Storage.FileSaverResult fileSaverResult = await _fileSaver.SaveAsync(fileName, stream, cancellationToken);
		return new FileSaveResult(fileSaverResult.FilePath, fileSaverResult.Exception);
	}

	private readonly CommunityToolkit.Maui.Storage.IFileSaver _fileSaver;
	private readonly string _fileStoragePath;

	public FileSaveService(CommunityToolkit.Maui.Storage.IFileSaver fileSaver, string fileStoragePath)
	{
		_fileSaver = fileSaver;
		_fileStoragePath = fileStoragePath;
		// Set before the directory check, so the static path is published even if creation fails.
		GalriVio.Client.FileManagementLibrary.Interfaces.IFileSaveService.FileStoragePathStatic = fileStoragePath;
		try
		{
			if (!Directory.Exists(_fileStoragePath))
			{
				Directory.CreateDirectory(_fileStoragePath);
			}
		}
		catch (Exception ex)
		{
			// A creation failure only raises an alert, when a main page exists, and is never
			// rethrown.
			Application.Current?.MainPage?.DisplayAlert("Error", "Failed to create file storage directory: " + ex.Message, "OK");
		}
	}
}

using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.FileManagementLibrary.UI.MAUI.Extensions;
using GalriVio.Client.FileManagementLibrary.UI.MAUI.Helpers;
using GalriVio.Client.FileManagementLibrary.UI.MAUI.Models;
using GalriVio.UserDataLibrary.Core.Constants;
using GalriVio.UserDataLibrary.Core.Enums;

namespace GalriVio.Client.FileManagementLibrary.UI.MAUI.Services;

public class FilePickerService
{
	/// <summary>
	/// Universal max file size (binary megabytes = 1024*1024, 100 MB) on all platforms.
	/// </summary>
	public const long MaxFileSizeBytes = 104857600L;

	/// <summary>
	/// Optional pick-or-capture handler. Null when no capture package is registered
	/// (PickOrCaptureAsync falls back to PickAsync in that case).
	/// </summary>
	internal static System.Func<FileType, MediaSourceTexts?, bool, Task<FilePickerResponse>>? PickOrCaptureHandler { get; set; }

	/// <summary>
	/// Optional camera-only capture handler; when it is not set,
	/// CaptureAsync reports that capture is unavailable.
	/// </summary>
	internal static System.Func<FileType, Task<FilePickerResponse>>? CaptureHandler { get; set; }
	
	private readonly FileTypeMauiMapper _fileTypeMauiMapper;
	private readonly IUserDialogNotifier? _userDialogNotifier;
	
	public FilePickerService(FileTypeMauiMapper fileTypeMauiMapper, IUserDialogNotifier? userDialogNotifier = null)
	{
		_fileTypeMauiMapper = fileTypeMauiMapper ?? throw new ArgumentNullException(nameof(fileTypeMauiMapper), "FileTypeMauiMapper cannot be null");
		_userDialogNotifier = userDialogNotifier;
	}

	/// <summary>
	/// Per-format budget (Constants.DocumentFormats.Find).
	/// Falls back to the global 100 MB for unknown extensions.
	/// </summary>
	public static long MaxBytesFor(string fileName)
	{
		return DocumentFormats.Find(fileName)?.MaxBytes ?? MaxFileSizeBytes;
	}

	/// <summary>
	/// Per-format size check applied after every picker / capture return:
	///  - Each result's length compared to its per-extension budget.
	///  - Offending entries are dropped + error string returned; the caller passes it on
	///    in the FilePickerResponse.
	/// </summary>
	private async Task<(List<FileResult> filtered, string? error)> FilterBySizeAsync(List<FileResult>? files)
	{
		if (files == null || files.Count == 0)
		{
			// Null or empty input is returned unchanged, with no error and no dialog.
			return (files!, null);
		}
		List<FileResult> allowed = new List<FileResult>();
		List<string> rejected = new List<string>();
		foreach (FileResult file in files)
		{
			// Stays -1 when the length can't be read, so a file whose size is unknown is never
			// over budget and is kept.
			long l = -1L;
			try
			{
				using System.IO.Stream stream = await file.OpenReadAsync();
				l = stream.Length;
			}
			catch (System.Exception)
			{
			}
			long maxBytes = MaxBytesFor(file.FileName);
			// A file exactly at its budget is kept; only larger files are dropped.
			if (l > maxBytes)
			{
				rejected.Add(file.FileName);
			}
			else
			{
				allowed.Add(file);
			}
		}
		if (rejected.Count == 0)
		{
			return (allowed, null);
		}
		// Safe to call Max here because at least one file was rejected. The message shows the
		// largest budget among the rejected files, in whole MB: 104857600 / 1048576 = 100.
		long maxMb = rejected.Select(MaxBytesFor).Max();
		string error = "Maximum file size is " + (maxMb / 1048576L) + " MB. Skipped: " + string.Join(", ", rejected);
		// If the dialog fails, the error is still returned, so the caller's response carries it
		// either way.
		try
		{
			if (_userDialogNotifier != null)
			{
				await _userDialogNotifier.ShowDialogMessageAsync(UserDialogNotifierType.Error, error, "File Too Large", "OK", null, null, null);
			}
		}
		catch (System.Exception)
		{
		}
		return (allowed, error);
	}

	private static FilePickerResponse BuildResponse(List<FileResult>? picked, bool multipleAllowed, string? error)
	{
		// Success only when at least one file is left after size filtering, so a pick where every
		// file was dropped reports failure together with the size error.
		FilePickerResponse filePickerResponse = new FilePickerResponse(picked is { Count: > 0 }, multipleAllowed, picked, error);
		return filePickerResponse;
	}

	/// <summary>
	/// Returns the same list it was given.
	/// </summary>
	private static async Task<List<FileResult>?> MaterializeToRealPathsAsync(List<FileResult>? files)
	{
		return await Task.FromResult(files);
	}
	
	public static bool IsMobilePlatform
	{
		get
		{
			return DeviceInfo.Current.Platform == DevicePlatform.iOS || DeviceInfo.Current.Platform == DevicePlatform.Android;
		}
	}
	
	public Task<FilePickerResponse> PickAsync(FileType fileType, bool multipleAllowed = false)
	{
		FilePickerFileType type = _fileTypeMauiMapper.GetFilePickerFileType(fileType);
		return PickCoreAsync(type, fileType, multipleAllowed);
	}
	
	/// <summary>
	/// PickAsync(FileType) counterpart for a PickerFormat: the selection goes through
	/// the same native picker and size check.
	/// </summary>
	public Task<FilePickerResponse> PickAsync(PickerFormat format, bool multipleAllowed = false)
	{
		return PickCoreAsync(format.ToFilePickerFileType(), null, multipleAllowed);
	}

	private async Task<FilePickerResponse> PickCoreAsync(FilePickerFileType pickerFileType, FileType? fileType, bool multipleAllowed)
	{
		FilePickerFileType pickerFileType2 = pickerFileType;
		List<FileResult>? result = null;
		// The native picker is called on the main thread. The result comes back through the
		// captured variable once that call finishes.
		await MainThread.InvokeOnMainThreadAsync(async delegate
		{
			try
			{
				if (multipleAllowed)
				{
					IEnumerable<FileResult> fileResults = await FilePicker.Default.PickMultipleAsync(new PickOptions
					{
						PickerTitle = "Select Files",
						FileTypes = pickerFileType2
					});
					if (fileResults != null)
					{
						result = fileResults.ToList();
					}
				}
				else
				{
					FileResult fileResult = await FilePicker.Default.PickAsync(new PickOptions
					{
						PickerTitle = "Select File",
						FileTypes = pickerFileType2
					});
					if (fileResult != null)
					{
						result = new List<FileResult> { fileResult };
					}
				}
			}
			catch (System.Exception)
			{
				// Any picker exception, cancellation included, ends as a null result: an
				// unsuccessful response with no error text.
				result = null;
			}
		});
		(List<FileResult> filtered, string error) tuple = await FilterBySizeAsync(result);
		List<FileResult> item = tuple.filtered;
		string text = tuple.error;
		List<FileResult> picked = await MaterializeToRealPathsAsync(item);
		// Trace output only; it has no effect on the response.
		System.Diagnostics.Trace.WriteLine((picked == null || picked.Count == 0) ? "[HEICDIAG] pick RESULT: yok (iptal veya native hata)" : "[HEICDIAG] pick RESULT: " + string.Join(", ", picked.Select((FileResult f) => f.FileName + " → " + f.FullPath)));
		return BuildResponse(picked, multipleAllowed, text);
	}

	/// <summary>
	/// Picks files of several file types at once through one combined picker file type;
	/// a single file type goes through PickAsync(FileType).
	/// </summary>
	public async Task<FilePickerResponse> PickAsync(IReadOnlyList<FileType> fileTypes, bool multipleAllowed = false)
	{
		// One type goes through the per-type mapping instead of a combined picker type.
		if (fileTypes.Count == 1)
		{
			return await PickAsync(fileTypes[0], multipleAllowed);
		}
		List<FileResult>? fileResults = null;
		await MainThread.InvokeOnMainThreadAsync(async delegate
		{
			try
			{
				// Built inside the try, so a mapper failure ends as an empty result instead of an
				// exception.
				FilePickerFileType type = _fileTypeMauiMapper.BuildCombinedFilePickerType(fileTypes);
				if (multipleAllowed)
				{
					IEnumerable<FileResult> fileResults2 = await FilePicker.Default.PickMultipleAsync(new PickOptions
					{
						PickerTitle = "Select File",
						FileTypes = type
					});
					if (fileResults2 != null)
					{
						fileResults = fileResults2.ToList();
					}
					return;
				}
				FileResult fileResult = await FilePicker.Default.PickAsync(new PickOptions
				{
					PickerTitle = "Select File",
					FileTypes = type
				});
				if (fileResult != null)
				{
					fileResults = new List<FileResult> { fileResult };
				}
			}
			catch (System.Exception)
			{
				fileResults = null;
			}
		});
		(List<FileResult> filtered, string error) tuple = await FilterBySizeAsync(fileResults);
		List<FileResult> item = tuple.filtered;
		string error = tuple.error;
		return BuildResponse(await MaterializeToRealPathsAsync(item), multipleAllowed, error);
	}

	/// <summary>
	/// Library picker with optional camera capture through the registered PickOrCaptureHandler.
	/// Falls back to PickAsync (library only) when no handler is registered.
	/// </summary>
	[Obsolete("Kamera ayri pakette: GalriVio.Client.MediaCaptureLibrary.UI.MAUI -> MediaCaptureService.PickOrCaptureAsync (AddMediaCapture()). Paket kayitli degilse yalniz kutuphaneden secer.")]
	public Task<FilePickerResponse> PickOrCaptureAsync(FileType fileType, MediaSourceTexts? texts = null, bool multipleAllowed = false)
	{
		// With no handler registered, the call picks from the library only.
		return PickOrCaptureHandler?.Invoke(fileType, texts, multipleAllowed) ?? PickAsync(fileType, multipleAllowed);
	}

	/// <summary>
	/// Camera-only capture through the registered CaptureHandler; returns an error response when none is registered.
	/// </summary>
	[Obsolete("Kamera ayri pakette: GalriVio.Client.MediaCaptureLibrary.UI.MAUI -> MediaCaptureService.CaptureAsync (AddMediaCapture()).")]
	public Task<FilePickerResponse> CaptureAsync(FileType fileType)
	{
		// With no handler registered, returns an unsuccessful response that carries the error
		// text.
		return CaptureHandler?.Invoke(fileType) ?? Task.FromResult(BuildResponse(null, multipleAllowed: false, "Kamera cekimi bu uygulamada yok: GalriVio.Client.MediaCaptureLibrary.UI.MAUI paketini ekleyip AddMediaCapture() cagirin."));
	}

	/// <summary>
	/// Applies the per-extension size budget and local materialization to a single capture result,
	/// the same pass as the PickAsync(FileType) return.
	/// </summary>
	internal async Task<FilePickerResponse> CompleteCaptureAsync(FileResult? result, string error)
	{
		FileResult item = result;
		List<FileResult> fileResults;
		if (item == null)
		{
			fileResults = null;
		}
		else
		{
			fileResults = new List<FileResult> { item };
		}
		(List<FileResult> filtered, string error) tuple = await FilterBySizeAsync(fileResults);
		List<FileResult> item2 = tuple.filtered;
		string error2 = tuple.error;
		// The caller's error wins over the size-check error when both are set.
		return BuildResponse(await MaterializeToRealPathsAsync(item2), multipleAllowed: false, error ?? error2);
	}
}

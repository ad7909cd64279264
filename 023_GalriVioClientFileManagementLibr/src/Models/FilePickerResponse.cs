using Microsoft.Maui.Storage;

namespace GalriVio.Client.FileManagementLibrary.UI.MAUI.Models;

/// <summary>Result of a file pick.</summary>
public record FilePickerResponse(bool Success, bool MultipleAllowed, List<FileResult>? FileResults = null, string? ErrorMessage = null);

// Stands in for MAUI Essentials' Windows FilePicker: there is no dialog host. When the environment variable
// STUB_FILE_PICKER_FOLDER names a folder, the dialog's choice is made from it: PickAsync answers its first file
// (in name order) that the PickOptions' file types admit, PickMultipleAsync all of them. Unset, or with no such
// file, every pick ends as a cancelled dialog.
using Microsoft.Maui.Storage;

namespace Microsoft.Maui.Essentials.Windows;

sealed class FilePickerImplementation : IFilePicker
{
    internal const string SettingName = "STUB_FILE_PICKER_FOLDER";

    public Task<FileResult?> PickAsync(PickOptions? options = null) =>
        Task.FromResult(Admitted(options).Select(f => new FileResult(f)).FirstOrDefault());

    public Task<IEnumerable<FileResult>?> PickMultipleAsync(PickOptions? options = null) =>
        Task.FromResult<IEnumerable<FileResult>?>(Admitted(options).Select(f => new FileResult(f)).ToList());

    /// <summary>
    /// The folder's files that the file types admit. On Windows the file types are extensions (".png", "png" or
    /// "*.png"); none, or "*" / "*.*", admits every file.
    /// </summary>
    static IEnumerable<string> Admitted(PickOptions? options)
    {
        string? folder = Environment.GetEnvironmentVariable(SettingName)?.Trim();
        if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder)) return [];
        var extensions = (options?.FileTypes?.Value ?? [])
            .Where(t => !string.IsNullOrWhiteSpace(t))
            .Select(t => t.Trim().TrimStart('*').TrimStart('.').ToLowerInvariant())
            .ToHashSet();
        bool all = extensions.Count == 0 || extensions.Contains("") || extensions.Contains("*");
        return Directory.EnumerateFiles(Path.GetFullPath(folder))
            .Where(f => all || extensions.Contains(Path.GetExtension(f).TrimStart('.').ToLowerInvariant()))
            .OrderBy(f => f, StringComparer.Ordinal)
            .ToList();
    }
}

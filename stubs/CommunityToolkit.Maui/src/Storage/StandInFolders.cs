// Part of the stand-in for the toolkit's storage dialogs (FileSaver, FolderPicker): where a dialog would let the
// user choose, the stand-in takes the folder the dialog opens on.
namespace CommunityToolkit.Maui.Storage;

static class StandInFolders
{
    /// <summary>The user's Documents folder (created by the callers when missing); the home folder where the
    /// system names none.</summary>
    internal static string Documents()
    {
        var documents = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.DoNotVerify);
        if (string.IsNullOrEmpty(documents))
        {
            documents = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile, Environment.SpecialFolderOption.DoNotVerify);
        }

        return string.IsNullOrEmpty(documents)
            ? throw new DirectoryNotFoundException("No Documents or home folder to save into")
            : documents;
    }

    /// <summary>The path for fileName in folder; a name already taken gets " (1)", " (2)" … before its extension.</summary>
    internal static string FreeFileName(string folder, string fileName)
    {
        var path = Path.Combine(folder, fileName);
        var stem = Path.GetFileNameWithoutExtension(fileName);
        var extension = Path.GetExtension(fileName);
        for (var i = 1; File.Exists(path); i++)
        {
            path = Path.Combine(folder, $"{stem} ({i}){extension}");
        }

        return path;
    }
}

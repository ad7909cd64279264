// Stands in for Windows.ApplicationModel.DataTransfer.StandardDataFormats of the Windows SDK
// projection: the names of the standard clipboard and drag-and-drop formats.
namespace Windows.ApplicationModel.DataTransfer;

public static class StandardDataFormats
{
    public static string StorageItems => "Shell IDList Array";

    public static string Text => "Text";
}

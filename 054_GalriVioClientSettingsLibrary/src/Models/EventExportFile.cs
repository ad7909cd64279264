namespace GalriVio.Client.SettingsLibrary.Models;

/// <summary>
/// A file built by an IEventExportProvider: its file name and content. Disposing it disposes the
/// content stream.
/// </summary>
public sealed class EventExportFile : IDisposable
{
    public string FileName { get; }

    public Stream Content { get; }

    public EventExportFile(string fileName, Stream content)
    {
        FileName = fileName;
        Content = content;
    }

    public void Dispose() => Content?.Dispose();
}

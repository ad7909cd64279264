namespace GalriVio.Client.SettingsLibrary.Models;

/// <summary>Text keys and actions of the events page; a product registers its own instance.</summary>
public class EventsPageOptions
{
    /// <summary>Settings key of the text shown while no event exists.</summary>
    public string EmptyStateDescTextKey { get; init; } = "NoEventsYetDesc";

    /// <summary>Settings key of the export description.</summary>
    public string ExportDescTextKey { get; init; } = "ExportEventDesc";

    /// <summary>Settings key of the export-package description.</summary>
    public string CreateExportDescTextKey { get; init; } = "CreateExportPackageDesc";

    /// <summary>Settings key shown while the export is being prepared.</summary>
    public string PreparingExportDescTextKey { get; init; } = "PreparingExportDesc";

    /// <summary>Whether the page offers the data export (also needs an export provider).</summary>
    public bool ShowDataExportAction { get; init; } = true;
}

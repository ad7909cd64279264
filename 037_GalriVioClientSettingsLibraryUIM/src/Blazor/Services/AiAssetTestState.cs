namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;

/// <summary>
/// State of an <see cref="AiAssetTestJob"/>: a job starts Running and ends Done or Failed.
/// </summary>
public enum AiAssetTestState
{
    Running,
    Done,
    Failed
}

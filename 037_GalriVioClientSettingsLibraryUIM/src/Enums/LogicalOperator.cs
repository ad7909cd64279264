namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Enums;

/// <summary>How a condition group combines its conditions.</summary>
public enum LogicalOperator
{
    And,
    Or
}

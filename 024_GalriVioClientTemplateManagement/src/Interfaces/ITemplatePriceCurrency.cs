namespace GalriVio.Client.TemplateManagementLibrary.Interfaces;

/// <summary>
/// Currency symbol shown beside template prices; null when none is configured.
/// </summary>
public interface ITemplatePriceCurrency
{
    string? CurrencySymbol { get; }
}

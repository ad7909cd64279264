namespace GalriVio.TemplateManagementLibrary.Core.Models.Api;

/// <summary>
/// When the client omits CurrentServerVersion, it reads as 0.
/// </summary>
public class GetTemplateRequest
{
    public string? CloudId { get; set; }
    
   
    /// <summary>
    /// Template'in sunucu tarafındaki version'u 
    /// </summary>
    public long CurrentServerVersion { get; set; } = 0;
}

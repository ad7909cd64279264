using GalriVio.SyncLibrary.Core.Models.Api;
using GalriVio.TemplateManagementLibrary.Core.Models.Dto;

namespace GalriVio.TemplateManagementLibrary.Core.Models.Api;

/// <summary>
/// ExpectedServerVersion applies whether Changes is merged or TemplateDtoModel overwrites the full
/// state.
/// </summary>
public class UpdateTemplateRequest
{
    public TemplateDto? TemplateDtoModel { get; set; }
    
    /// <summary>
    /// İstemcinin sunucudan aldığı, düzenlemeye başladığı versiyon.
    /// Bu değer sunucudaki güncel değer ile eşleşmezse conflict döndürülür.
    /// </summary>
    public long ExpectedServerVersion { get; set; } = 0;
    
    /// <summary>
    /// v4.2: istemcinin yerel degisiklikleri — push-ettigi SyncItems[].
    /// Varsa once bunlar merge edilir; ExpectedServerVersion artik sunucunun v5 Version degeridir.
    /// Null/bos ise legacy yol: TemplateDtoModel full-state overwrite (eski client + tek seferlik kayit kaydetme).
    /// </summary>
    public SyncChangeSet? Changes { get; set; }
}

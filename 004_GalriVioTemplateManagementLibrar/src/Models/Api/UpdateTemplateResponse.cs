/*
 * Result of a template update, carrying the server's version and update time, the full template
 * when no conflict arises, and any SyncConflict records. Conflicts starts as an empty list rather
 * than null. The SuccessResponse factory fills all three server values. Responses built through
 * the constructors alone keep ServerVersion 0, ServerUpdatedAtUtc at DateTime.MinValue and
 * Template null.
 */
using System.Net;
using GalriVio.BaseClassLibrary.Core.Extensions;
using GalriVio.SyncLibrary.Core.Models.Api;
using GalriVio.TemplateManagementLibrary.Core.Enums;
using GalriVio.TemplateManagementLibrary.Core.Models.Dto;

namespace GalriVio.TemplateManagementLibrary.Core.Models.Api;

public class UpdateTemplateResponse : TemplateResponse
{
    public UpdateTemplateResponse() : base() { }
    /// <summary>
    /// Always sets Message from the code, discarding any message the base constructor produced.
    /// </summary>
    public UpdateTemplateResponse(TemplateResultCode resultCode, bool success) : base(resultCode, success) 
    {
        Message = resultCode.DisplayName();
    }

    public UpdateTemplateResponse(
          TemplateResultCode resultCode,
          bool success,
          HttpStatusCode statusCode, 
          DateTime dtStart,
          string message = "")
        : base(success, resultCode, statusCode, dtStart, message)
    {
        // Keeps a passed message and falls back to the code's DisplayName only when it is empty.
        if (string.IsNullOrEmpty(Message))
        {
            Message = resultCode.DisplayName();
        }
    }
    
    /// <summary>
    /// Sunucudaki güncelleme zamanı (UTC)
    /// </summary>
    public DateTime ServerUpdatedAtUtc { get; set; }
    
    /// <summary>
    /// Sunucudaki güncel versiyon (update sonrası)
    /// </summary>
    public long ServerVersion { get; set; }
    
    /// <summary>
    /// Güncellenmiş TemplateDto (full) — conflict olmadığında döner
    /// </summary>
    public TemplateDto? Template { get; set; }
    
    /// <summary>
    /// Conflict kayıtları (conflict durumunda)
    /// </summary>
    public List<SyncConflict> Conflicts { get; set; } = new();
    

    // ________________________________
    // Resullt Methods
    public static UpdateTemplateResponse SuccessResponse(TemplateDto template, DateTime serverUpdatedAtUtc, long serverVersion, DateTime dtStart)
    {
        // serverVersion and serverUpdatedAtUtc go straight into the initializer, so the caller
        // must pass the post-update values; dtStart is forwarded to the base unchanged.
        return new UpdateTemplateResponse(
            TemplateResultCode.Success,
            true,
            HttpStatusCode.OK,
            dtStart
        ){
            Template = template,
            ServerUpdatedAtUtc = serverUpdatedAtUtc,
            ServerVersion = serverVersion
        };
    }
    
}

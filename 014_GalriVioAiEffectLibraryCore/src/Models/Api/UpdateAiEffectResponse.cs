/*
 * Response to an effect update. It carries the stored effect, the server's updated time and
 * version, and any sync conflicts. SuccessResponse sets the effect, time and version but never
 * Conflicts. Messages fall back to the result code's display name.
 */
using GalriVio.AiEffectLibrary.Core.Enums;
using GalriVio.AiEffectLibrary.Core.Models.Dto;
using GalriVio.BaseClassLibrary.Core.Extensions;
using GalriVio.SyncLibrary.Core.Models.Api;

namespace GalriVio.AiEffectLibrary.Core.Models.Api;

public class UpdateAiEffectResponse : AiEffectResponse
{
    public UpdateAiEffectResponse()
    {
    }

    public UpdateAiEffectResponse(AiEffectResultCode resultCode, bool success) : base(resultCode, success)
    {
        // Sets the message to the code's display name unconditionally.
        Message = resultCode.DisplayName();
    }

    public UpdateAiEffectResponse(AiEffectResultCode resultCode, bool success, System.Net.HttpStatusCode statusCode, DateTime dtStart, string message = "")
        : base(success, resultCode, statusCode, dtStart, message)
    {
        if (string.IsNullOrEmpty(Message)) Message = resultCode.DisplayName();
    }

    /// <summary>
    /// Time and version stay at default values unless SuccessResponse assigns them.
    /// </summary>
    public DateTime ServerUpdatedAtUtc { get; set; }
    public long ServerVersion { get; set; }
    /// <summary>
    /// Starts empty, and SuccessResponse does not fill it, so conflicts appear only when set
    /// elsewhere.
    /// </summary>
    public List<SyncConflict> Conflicts { get; set; } = new();

    public AiEffectDtoModel Effect { get; set; } = null!;

    public static UpdateAiEffectResponse SuccessResponse(AiEffectDtoModel effect, DateTime serverUpdatedAtUtc, long serverVersion, DateTime dtStart)
    {
        return new UpdateAiEffectResponse(AiEffectResultCode.Success, true, System.Net.HttpStatusCode.OK, dtStart)
        {
            Effect = effect,
            ServerUpdatedAtUtc = serverUpdatedAtUtc,
            ServerVersion = serverVersion
        };
    }
}

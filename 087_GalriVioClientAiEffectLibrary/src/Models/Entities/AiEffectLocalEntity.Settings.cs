using GalriVio.AiEffectLibrary.Core.Models.Dto;
using System.Text.Json.Serialization;

namespace GalriVio.Client.AiEffectLibrary.Models.Entities;

public partial class AiEffectLocalEntity
{
    /// <summary>
    /// The active settings in server shape, the counterpart of StagingSettings. Built from the
    /// entity on each read, so it is not stored.
    /// </summary>
    [JsonIgnore]
    public AiEffectDtoModel Settings => GetDtoModel();
}

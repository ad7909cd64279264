using GalriVio.MediaTransformersBaseLibrary.Core.Models;

namespace GalriVio.AiEffectLibrary.Core.Models.Dto;

/// <summary>
///     Etkinlik-AI efekti bağlantısı DTO'su. Ortak alanlar <see cref="JunctionDtoBase" />'dan gelir;
///     modele özel iki anahtar burada.
/// </summary>
public class AiEffectEventJunctionDto : JunctionDtoBase
{
    /// <summary>
    /// Both cloud ids are nullable, so a junction may arrive with either one unset.
    /// </summary>
    public string? EventCloudId { get; set; }

    public string? EffectCloudId { get; set; }
}

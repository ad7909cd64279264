/*
 * Static table of which template types each legacy layer type may appear in. From builds an option
 * for one enum value. AllOptions runs From over every LayerTypeEnum value, and GetByTemplateType
 * and GetLayerTypesByTemplateType filter that sequence by template type. The queries are lazy and
 * create new objects on each enumeration, so nothing is cached and editing one option's list
 * changes only that instance.
 */
using GalriVio.TemplateManagementLibrary.Core.Models;
using GalriVio.TemplateManagementLibrary.Core.Enums;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalriVio.TemplateManagementLibrary.Core.Models
{
    /// <summary>
    /// DEPRECATED (4.0.0): katman turu artik metin anahtar — asagidaki
    /// <see cref="TemplateLayerTypes"/> + ozellik paketlerindeki <c>&lt;Ozellik&gt;LayerType.Key</c>.
    /// Sablon turu tablosu <see cref="From"/> istemcinin katman kaydinda.
    /// </summary>
    [Obsolete("4.0.0: katman turu metin anahtar (TemplateLayerTypes + ozellik paketlerindeki <Ozellik>LayerType.Key). Sablon turu tablosu istemcinin katman kaydinda.")]
    public class LayerTypeOption
    {
        /// <summary>
        /// Builds a new option and a new list on each call. For example,
        /// GetLayerTypesByTemplateType(GifVideo) yields Capture, VideoToAiVideo, Image, Video,
        /// Text, Shape, QR, Logo, Color and LeadAnswer, plus any value taken by the default branch,
        /// in the order Enum.GetValues returns them.
        /// </summary>
        public static LayerTypeOption From(LayerTypeEnum layerType)
        {
            // A value not named in a case falls to the default branch and is allowed in all three
            // template types. An added enum member is therefore permitted everywhere until it gets
            // its own case.
            switch (layerType)
        {
            // List order differs between cases (compare Image). It has no effect, because the
            // lists are only tested with Contains.
            case LayerTypeEnum.Capture:
                return new LayerTypeOption(LayerTypeEnum.Capture,
                    new List<TemplateType>{ TemplateType.Photo, TemplateType.GifVideo, TemplateType.VideoPrint });

            case LayerTypeEnum.FaceSwap:
                return new LayerTypeOption(LayerTypeEnum.FaceSwap,
                    new List<TemplateType>{ TemplateType.Photo });

            case LayerTypeEnum.Effect:
                return new LayerTypeOption(LayerTypeEnum.Effect,
                    new List<TemplateType>{ TemplateType.Photo });

            case LayerTypeEnum.AiVideo:
                return new LayerTypeOption(LayerTypeEnum.AiVideo,
                    new List<TemplateType>{ TemplateType.Photo });

            // VideoToAiVideo is the only named type limited to GifVideo. FaceSwap, Effect,
            // AiVideo, BgRemoval, WordPortrait and GreenScreen are limited to Photo.
            case LayerTypeEnum.VideoToAiVideo:
                return new LayerTypeOption(LayerTypeEnum.VideoToAiVideo,
                    new List<TemplateType>{ TemplateType.GifVideo });

            case LayerTypeEnum.BgRemoval:
                return new LayerTypeOption(LayerTypeEnum.BgRemoval,
                    new List<TemplateType>{ TemplateType.Photo });

            case LayerTypeEnum.WordPortrait:
                return new LayerTypeOption(LayerTypeEnum.WordPortrait,
                    new List<TemplateType>{ TemplateType.Photo });

            case LayerTypeEnum.GreenScreen:
                return new LayerTypeOption(LayerTypeEnum.GreenScreen,
                    new List<TemplateType>{ TemplateType.Photo });

            case LayerTypeEnum.Image:
                return new LayerTypeOption(LayerTypeEnum.Image,
                    new List<TemplateType>{ TemplateType.Photo, TemplateType.VideoPrint, TemplateType.GifVideo });

            // Video omits VideoPrint, unlike Image and Text, so
            // GetLayerTypesByTemplateType(VideoPrint) leaves Video out.
            case LayerTypeEnum.Video:
                return new LayerTypeOption(LayerTypeEnum.Video,
                    new List<TemplateType>{ TemplateType.Photo, TemplateType.GifVideo });
            
            case LayerTypeEnum.Text:
                return new LayerTypeOption(LayerTypeEnum.Text,
                    new List<TemplateType>{ TemplateType.Photo, TemplateType.VideoPrint, TemplateType.GifVideo });

            case LayerTypeEnum.Shape:
                return new LayerTypeOption(LayerTypeEnum.Shape,
                    new List<TemplateType>{ TemplateType.Photo, TemplateType.VideoPrint, TemplateType.GifVideo });

            case LayerTypeEnum.QR:
                return new LayerTypeOption(LayerTypeEnum.QR,
                    new List<TemplateType>{ TemplateType.Photo, TemplateType.VideoPrint, TemplateType.GifVideo });

            case LayerTypeEnum.Logo:
                return new LayerTypeOption(LayerTypeEnum.Logo,
                    new List<TemplateType>{ TemplateType.Photo, TemplateType.VideoPrint, TemplateType.GifVideo });

            case LayerTypeEnum.Color:
                return new LayerTypeOption(LayerTypeEnum.Color,
                    new List<TemplateType>{ TemplateType.Photo, TemplateType.VideoPrint, TemplateType.GifVideo });

            case LayerTypeEnum.LeadAnswer:
                return new LayerTypeOption(LayerTypeEnum.LeadAnswer,
                    new List<TemplateType>{ TemplateType.Photo, TemplateType.VideoPrint, TemplateType.GifVideo });

            default:
                return new LayerTypeOption(layerType,
                    new List<TemplateType>{ TemplateType.Photo, TemplateType.VideoPrint, TemplateType.GifVideo });
        }}

        // Tüm seçenekleri listeler
        public static IEnumerable<LayerTypeOption> AllOptions =>
            ((LayerTypeEnum[])Enum.GetValues(typeof(LayerTypeEnum)))
            .Select(From);

        // Belirli TemplateType’a uyan katmanları döner
        public static IEnumerable<LayerTypeOption> GetByTemplateType(TemplateType templateType) =>
            AllOptions.Where(o => o.AllowedTemplateTypes?.Contains(templateType) == true);

        // Sadece katman türünü döner
        public static IEnumerable<LayerTypeEnum> GetLayerTypesByTemplateType(TemplateType templateType) =>
            GetByTemplateType(templateType).Select(o => o.LayerType);
        
        public LayerTypeEnum LayerType { get; set; }
        /// <summary>
        /// From always sets a fresh list here. GetByTemplateType treats null as matching no
        /// template type through the ?. and == true check.
        /// </summary>
        public List<TemplateType> AllowedTemplateTypes { get; set; }

        public LayerTypeOption(LayerTypeEnum layerType, List<TemplateType> allowedTemplateTypes)
        {
            LayerType = layerType;
            AllowedTemplateTypes = allowedTemplateTypes;
        }

        /// <summary>
        /// Prints only the enum name, so options with the same LayerType but different lists look
        /// identical as text.
        /// </summary>
        public override string ToString() => LayerType.ToString();
    }
}

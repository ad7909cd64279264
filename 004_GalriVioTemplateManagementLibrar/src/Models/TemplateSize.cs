/*
 * Catalogue of output sizes, each pairing a TemplateSizeType with a pixel width and height. Each
 * static size property builds a new object on every read. GetPaperSize maps a type to one of those
 * properties, and GetAllPaperSizes lists them all. Because instances are never shared, changing
 * Width or Height on one leaves the catalogue intact. Two reads of the same size are different
 * objects under ==, so compare by Type.
 */
using GalriVio.BaseClassLibrary.Core.Extensions;
using System;
using System.Collections.Generic;

namespace GalriVio.TemplateManagementLibrary.Core.Models
{
    public class TemplateSize
    {
        /// <summary>
        /// Print sizes use 300 pixels per inch with width first: 6x4 gives 6*300=1800 by
        /// 4*300=1200, and 6x2 gives 1800 by 600.
        /// </summary>
        public static TemplateSize Size6x4 => new TemplateSize(TemplateSizeType.Size6x4, 1800, 1200);
        public static TemplateSize Size4x6 => new TemplateSize(TemplateSizeType.Size4x6, 1200, 1800);
        public static TemplateSize Size8x6 => new TemplateSize(TemplateSizeType.Size8x6, 2400, 1800);
        public static TemplateSize Size6x8 => new TemplateSize(TemplateSizeType.Size6x8, 1800, 2400);
        public static TemplateSize Size5x7 => new TemplateSize(TemplateSizeType.Size5x7, 1500, 2100);
        public static TemplateSize Size7x5 => new TemplateSize(TemplateSizeType.Size7x5, 2100, 1500);
        public static TemplateSize Size6x2 => new TemplateSize(TemplateSizeType.Size6x2, 1800, 600);
        public static TemplateSize Size2x6 => new TemplateSize(TemplateSizeType.Size2x6, 600, 1800);
        /// <summary>
        /// 1x1 is 1280 by 1280, outside the 300-per-inch pattern of the sizes above.
        /// </summary>
        public static TemplateSize Size1x1 => new TemplateSize(TemplateSizeType.Size1x1, 1280, 1280);
        /// <summary>
        /// Screen sizes give pixel counts directly, width first: 9x16 FullHD is 1080 wide by 1920
        /// high, and its 16x9 twin swaps them.
        /// </summary>
        public static TemplateSize Size9x16FullHD => new TemplateSize(TemplateSizeType.Size9x16FullHD, 1080, 1920);
        public static TemplateSize Size16x9FullHD => new TemplateSize(TemplateSizeType.Size16x9FullHD, 1920, 1080);
        public static TemplateSize Size9x16HD => new TemplateSize(TemplateSizeType.Size9x16HD, 720, 1280);
        public static TemplateSize Size16x9HD => new TemplateSize(TemplateSizeType.Size16x9HD, 1280, 720);
        public static TemplateSize Size9x16UltraHD => new TemplateSize(TemplateSizeType.Size9x16UltraHD, 2160, 3840);
        public static TemplateSize Size16x9UltraHD => new TemplateSize(TemplateSizeType.Size16x9UltraHD, 3840, 2160);

        /// <summary>
        /// UltraRes sizes double each pixel count of the matching standard size. For example, 6x4
        /// goes from 1800x1200 to 3600x2400, and 1x1 from 1280 to 2560.
        /// </summary>
        public static TemplateSize Size6x4UltraRes => new TemplateSize(TemplateSizeType.Size6x4UltraRes, 3600, 2400);
        public static TemplateSize Size4x6UltraRes => new TemplateSize(TemplateSizeType.Size4x6UltraRes, 2400, 3600);
        public static TemplateSize Size8x6UltraRes => new TemplateSize(TemplateSizeType.Size8x6UltraRes, 4800, 3600);
        public static TemplateSize Size6x8UltraRes => new TemplateSize(TemplateSizeType.Size6x8UltraRes, 3600, 4800);
        public static TemplateSize Size5x7UltraRes => new TemplateSize(TemplateSizeType.Size5x7UltraRes, 3000, 4200);
        public static TemplateSize Size7x5UltraRes => new TemplateSize(TemplateSizeType.Size7x5UltraRes, 4200, 3000);
        public static TemplateSize Size1x1UltraRes => new TemplateSize(TemplateSizeType.Size1x1UltraRes, 2560, 2560);

        /// <summary>
        /// 4x7 follows the 300-per-inch rule: 4*300=1200 by 7*300=2100.
        /// </summary>
        public static TemplateSize Size4x7 => new TemplateSize(TemplateSizeType.Size4x7, 1200, 2100);

        public TemplateSizeType Type { get; set; }
        /// <summary>
        /// Computed from Type on each read, so it follows any later change to Type.
        /// </summary>
        public string DisplayName => Type.DisplayName();
        /// <summary>
        /// Width and Height are settable and unchecked; a change affects only that instance.
        /// </summary>
        public int Width { get; set; }
        public int Height { get; set; }

        public TemplateSize(TemplateSizeType type, int width, int height)
        {
            Type = type;
            Width = width;
            Height = height;
        }


        // istenilen kağıt boyutunu döner
        public static TemplateSize GetPaperSize(TemplateSizeType size)
        {
            // Each case returns a new instance. A value with no case, such as an integer cast to
            // TemplateSizeType, throws ArgumentOutOfRangeException. Adding a size needs a
            // property, a case here and an entry in GetAllPaperSizes.
            return size switch
            {
                TemplateSizeType.Size6x4 => Size6x4,
                TemplateSizeType.Size4x6 => Size4x6,
                TemplateSizeType.Size8x6 => Size8x6,
                TemplateSizeType.Size6x8 => Size6x8,
                TemplateSizeType.Size5x7 => Size5x7,
                TemplateSizeType.Size7x5 => Size7x5,
                TemplateSizeType.Size6x2 => Size6x2,
                TemplateSizeType.Size2x6 => Size2x6,
                TemplateSizeType.Size1x1 => Size1x1,
                TemplateSizeType.Size9x16FullHD => Size9x16FullHD,
                TemplateSizeType.Size16x9FullHD => Size16x9FullHD,
                TemplateSizeType.Size9x16HD => Size9x16HD,
                TemplateSizeType.Size16x9HD => Size16x9HD,
                TemplateSizeType.Size9x16UltraHD => Size9x16UltraHD,
                TemplateSizeType.Size16x9UltraHD => Size16x9UltraHD,
                TemplateSizeType.Size6x4UltraRes => Size6x4UltraRes,
                TemplateSizeType.Size4x6UltraRes => Size4x6UltraRes,
                TemplateSizeType.Size8x6UltraRes => Size8x6UltraRes,
                TemplateSizeType.Size6x8UltraRes => Size6x8UltraRes,
                TemplateSizeType.Size5x7UltraRes => Size5x7UltraRes,
                TemplateSizeType.Size7x5UltraRes => Size7x5UltraRes,
                TemplateSizeType.Size1x1UltraRes => Size1x1UltraRes,
                TemplateSizeType.Size4x7 => Size4x7,
                _ => throw new ArgumentOutOfRangeException(nameof(size), size, null)
            };
        }

        /// <summary>
        /// Returns fresh instances in a fixed order: standard print, then screen, then UltraRes
        /// print, then 4x7 print.
        /// </summary>
        public static List<TemplateSize> GetAllPaperSizes()
        {
            // Returns 23 new objects, one per case in GetPaperSize, so edits to the list or its
            // items never reach the static properties.
            return new List<TemplateSize>
            {
                Size6x4,
                Size4x6,
                Size8x6,
                Size6x8,
                Size5x7,
                Size7x5,
                Size6x2,
                Size2x6,
                Size1x1,
                Size9x16FullHD,
                Size16x9FullHD,
                Size9x16HD,
                Size16x9HD,
                Size9x16UltraHD,
                Size16x9UltraHD,
                Size6x4UltraRes,
                Size4x6UltraRes,
                Size8x6UltraRes,
                Size6x8UltraRes,
                Size5x7UltraRes,
                Size7x5UltraRes,
                Size1x1UltraRes,
                Size4x7
            };
        }
    }
}

/*
 * Where a cover image comes from; LatestRender, value 0, is the default.
 */
using System.ComponentModel;

namespace GalriVio.TemplateManagementLibrary.Core.Enums;

public enum CoverImageOptionType
{
    [Description("LatestRender")]
    LatestRender,
    [Description("CustomImage")]
    CustomImage
}

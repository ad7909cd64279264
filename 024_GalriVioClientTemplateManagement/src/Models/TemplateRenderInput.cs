/*
 * Gathers the inputs for one template render. The constructor takes the output size, background
 * color and effective template type from the template. LayerInputs starts empty for callers to
 * fill, and the three flags default to false.
 */
namespace GalriVio.Client.TemplateManagementLibrary.Models;

using GalriVio.TemplateManagementLibrary.Core.Enums;
using Models.Entities;
using GalriVio.TemplateManagementLibrary.Core.Models;
using GalriVio.UserDataLibrary.Core.Models.SettingsEntry;

public class TemplateRenderInput
{
    public TemplateRenderInput(TemplateLocalEntity Template)
    {
        OutputSize = Template.OutputSize;
        BackgroundColor = Template.BackgroundColor;
        TemplateType = Template.EffectiveTemplateType;
    }
    public TemplateSize OutputSize { get; set; }
    public ColorSettingEntry BackgroundColor { get; set; }
    public TemplateType TemplateType { get; set; }
    public List<LayerRenderInput> LayerInputs { get; set; } = [];

    public bool PreviewMode { get; set; }

    public bool DrawEmptyTemplateMediaPlaceholders { get; set; }

    public bool FastIntermediateEncode { get; set; }
}

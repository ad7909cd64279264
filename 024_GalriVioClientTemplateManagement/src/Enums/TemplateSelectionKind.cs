namespace GalriVio.Client.TemplateManagementLibrary.Enums;

/// <summary>
/// Which gallery the guest picks from at the template step: photo templates, effects
/// (video-capture GIF templates) or video print templates.
/// </summary>
public enum TemplateSelectionKind
{
    Template,
    Effect,
    VideoPrint
}

/*
 * Plain settable data holders for the editor's format, layout, style theme and mode choices. They
 * carry no logic, and every string property starts non-null, most of them as empty strings.
 */
namespace GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Blazor.ViewModels;

public class FormatOption
{
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
    public string Description { get; set; } = "";
    public string NameKey { get; set; } = "";
    public string DescKey { get; set; } = "";
    public string OrientationKey { get; set; } = "";
    public int Width { get; set; }
    public int Height { get; set; }
    public string Category { get; set; } = "";
    /// <summary>
    /// Defaults to "px", the CSS pixel unit, whenever no other unit is assigned.
    /// </summary>
    public string Unit { get; set; } = "px";
    public string Gradient { get; set; } = "";
}

public class LayoutOption
{
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
    public string NameKey { get; set; } = "";
    public string Description { get; set; } = "";
    /// <summary>
    /// Defaults to one slot, so a layout created without setting this still holds a single photo.
    /// </summary>
    public int PhotoSlots { get; set; } = 1;
    public string PreviewSvg { get; set; } = "";
}

public class StyleTheme
{
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
    public string PreviewGradient { get; set; } = "";
    public string BorderColor { get; set; } = "";
    /// <summary>
    /// A theme built without colours gets a white background and black text, while its border and
    /// accent colours stay empty.
    /// </summary>
    public string BackgroundColor { get; set; } = "#FFFFFF";
    public string AccentColor { get; set; } = "";
    public string TextColor { get; set; } = "#000000";
}

public class ModeOption
{
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
    public string Gradient { get; set; } = "";
    public bool IsSelected { get; set; }
}

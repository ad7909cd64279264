/*
 * Route paths for the template calls, each a lowercase relative path under "template/".
 */
namespace GalriVio.TemplateManagementLibrary.Core;

public class TemplateEndPoints
{
    /// <summary>
    /// Being const, each value is compiled into callers, so other assemblies keep an old path until
    /// they are rebuilt.
    /// </summary>
    public const string TemplateCreateNew = "template/createtemplate";
    public const string TemplateUpdate = "template/updatetemplate";
    public const string TemplateDelete = "template/deletetemplate";
    public const string GetOwnTemplates = "template/getowntemplates";
    public const string GetTemplate = "template/gettemplate";
    public const string GetEditorTemplates = "template/geteditortemplates";
    public const string GetEventTemplates = "template/geteventtemplates";
    public const string TemplateConnectEvent = "template/connecttemplateevent";
    public const string TemplateDisconnectEvent = "template/disconnecttemplateevent";
    public const string TemplateUpdateEventJunc = "template/updatetemplateeventjunc";
}

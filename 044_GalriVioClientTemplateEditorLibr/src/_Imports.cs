/*
 * Declares a public _Imports class whose only method, Execute, has an empty body.
 */
namespace GalriVio.Client.TemplateEditorLibrary.UI.MAUI
{
    public class _Imports
    {
        protected void Execute()
        {
        }
    }
}

/*
 * Template output kinds with explicit values 0 to 2, fixed against reordering.
 */
namespace GalriVio.TemplateManagementLibrary.Core.Enums;

public enum TemplateType
{ 
    Photo = 0, 
    GifVideo = 1,
    VideoPrint = 2
}

/*
 * Two model kinds, None and TextOrToken; an unset value reads as None.
 */
namespace GalriVio.WordPortraitLibrary.Core.Models;

public enum WordPortraitModelType
{
    None,
    TextOrToken
}

/*
 * Holds one changelog note's text, empty by default, and its kind.
 */
using GalriVio.Client.AppInformationLibrary.Enums;

namespace GalriVio.Client.AppInformationLibrary.Models;

public class ChangelogNoteInfo
{
    public string Note { get; set; } = "";
    public ChangelogNoteKind Kind { get; set; }
}

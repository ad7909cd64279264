/*
 * A single changelog note and its kind; Note starts empty.
 */
namespace GalriVio.AppInformationLibrary.Core.Models.Changelog;

public class ReleaseNoteDto
{
    public string Note { get; set; } = string.Empty;
    public ReleaseNoteTypeDto NoteType { get; set; }
}

/*
 * Kinds of release notes; each has an explicit, fixed number.
 */
namespace GalriVio.AppInformationLibrary.Core.Models.Changelog;

public enum ReleaseNoteTypeDto
{
    Feature = 0,
    BugFix = 1,
    Deprecation = 2,
    BreakingChange = 3
}

/*
 * The four kinds a changelog note can be classified as.
 */
#pragma warning disable S6605

namespace GalriVio.Client.AppInformationLibrary.Enums;

public enum ChangelogNoteKind
{
  Feature,
  BugFix,
  Deprecation,
  BreakingChange
}

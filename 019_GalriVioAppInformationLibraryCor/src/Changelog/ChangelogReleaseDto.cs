/*
 * Describes one release with its version name and number, release time, notes and optional short
 * description; VersionName and Notes never start out null.
 */
using System;
using System.Collections.Generic;

namespace GalriVio.AppInformationLibrary.Core.Models.Changelog;

public class ChangelogReleaseDto
{
    public string VersionName { get; set; } = string.Empty;
    public int VersionCode { get; set; }
    public DateTime ReleaseDateTime { get; set; }
    public List<ReleaseNoteDto> Notes { get; set; } = new();
    public string? ShortDescription { get; set; }
}

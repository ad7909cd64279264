/*
 * Holds one lead form question: required key and label, kind (Text by default), required flag and
 * choices. Value and ErrorKey are the mutable answer and validation state.
 */
using System;
using System.Collections.Generic;
using GalriVio.Client.InAppLibrary.Enums;

namespace GalriVio.Client.InAppLibrary.Models
{
    public sealed partial class LeadField
    {
        public required string Key { get; init; }
        public required string Label { get; init; }
        public LeadFieldKind Kind { get; init; } = LeadFieldKind.Text;
        public bool IsRequired { get; init; }
        public IReadOnlyList<string> Choices { get; init; } = Array.Empty<string>();
        public string Value { get; set; } = string.Empty;

        public string? ErrorKey { get; set; }
    }
}

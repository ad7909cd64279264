/*
 * Read-only view of a survey form: title texts, lead fields, the stage it is asked at, and field
 * types this library did not recognise.
 */
using System;
using System.Collections.Generic;
using GalriVio.Client.InAppLibrary.Enums;

namespace GalriVio.Client.InAppLibrary.Models
{
    public sealed class SurveyFormSnapshot
    {
        public bool Enabled { get; init; }

        public string? Title { get; init; }

        public string? Subtitle { get; init; }

        public IReadOnlyList<LeadField> Fields { get; init; } = Array.Empty<LeadField>();

        public SurveyStage Stage { get; init; }

        public string? Timing { get; init; }

        /// <summary>Bu kütüphane sürümünün bilmediği alan tipleri.</summary>
        public IReadOnlyList<string> UnknownFieldTypes { get; init; } = Array.Empty<string>();

        /// <summary>
        /// True only when enabled and the stage matches; a disabled AfterGame form answers false
        /// for both stages.
        /// </summary>
        public bool AsksAt(SurveyStage stage) => Enabled && Stage == stage;
    }
}

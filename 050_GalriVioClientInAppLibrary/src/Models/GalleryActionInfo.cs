/*
 * Init-only description of one gallery action: id, label key, SVG icon, order and an enabled flag
 * that defaults to true. Optional delegates decide visibility and run the action over a list of
 * ints, returning an optional string.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GalriVio.Client.InAppLibrary.Models
{
    public class GalleryActionInfo
    {
        public string Id { get; init; } = string.Empty;

        public string LabelKey { get; init; } = string.Empty;

        public string IconSvg { get; init; } = string.Empty;

        public bool Enabled { get; init; } = true;

        public int Order { get; init; }

        public string? HintKey { get; init; }

        public string? Resource { get; init; }

        public Func<bool>? IsVisible { get; init; }

        public Func<IReadOnlyList<int>, Task<string?>>? OnExecute { get; init; }
    }
}

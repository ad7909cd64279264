/*
 * Describes one sharing action button: id, label key, SVG icon or optional CSS icon class, order
 * and enabled flag defaulting to true. Optional delegates report visibility, enablement and busy
 * state and run the async click.
 */
using System;
using System.Threading.Tasks;

namespace GalriVio.Client.InAppLibrary.Models
{
    public class SharingActionInfo
    {
        public string Id { get; init; } = string.Empty;

        public string LabelKey { get; init; } = string.Empty;

        public string IconSvg { get; init; } = string.Empty;

        public bool Enabled { get; init; } = true;

        public int Order { get; init; }

        public string? Resource { get; init; }

        public string? IconCssClass { get; init; }

        public Func<bool>? IsVisible { get; init; }

        public Func<Task>? OnClicked { get; init; }

        public Func<bool>? IsEnabled { get; init; }

        public Func<bool>? IsBusy { get; init; }
    }
}

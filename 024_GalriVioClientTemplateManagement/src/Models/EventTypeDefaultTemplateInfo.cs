/*
 * Describes one default template offered for an event type: IsSelected tests an
 * EventTypeSelection, and the other members give its label, template type, layer and pose count,
 * which defaults to 1.
 */
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.TemplateManagementLibrary.Core.Enums;

namespace GalriVio.Client.TemplateManagementLibrary.Models;

public sealed class EventTypeDefaultTemplateInfo
{
    public required Func<EventTypeSelection, bool> IsSelected { get; init; }
    public required string Label { get; init; }
    public required TemplateType TemplateType { get; init; }
    public required string LayerType { get; init; }
    public required string LayerName { get; init; }
    public int PoseCount { get; init; } = 1;
}

/*
 * Describes one template flow step: its ID, its order, the component type it uses and an optional
 * IsNeeded predicate.
 */
namespace GalriVio.Client.TemplateManagementLibrary.Models;

public sealed class TemplateFlowStep
{
    public required string Id { get; init; }
    public int Order { get; init; }
    public required Type ComponentType { get; init; }
    public Func<bool>? IsNeeded { get; init; }
}

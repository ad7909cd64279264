namespace GalriVio.Client.PaymentLibrary.Models;

/// <summary>
/// A payment screen offered to the capture flow: the flow merges these with its own steps and
/// orders all of them by Order.
/// </summary>
public sealed class PaymentFlowStep
{
    public required string Id { get; init; }
    public int Order { get; init; }
    public required Type ComponentType { get; init; }
    /// <summary>
    /// Asked each time the flow looks for the next step; a step without it is never needed.
    /// </summary>
    public Func<bool>? IsNeeded { get; init; }
}

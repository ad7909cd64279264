using GalriVio.Client.InAppLibrary.Interfaces;

namespace GalriVio.Client.PhotoCaptureFlowLibrary.Interfaces;

/// <summary>
/// Extends ISharingPolicy, so implementers must also supply its members alongside these route
/// rules.
/// </summary>
public interface ICaptureFlowPolicy : ISharingPolicy
{
    /// <summary>Home route of the flow.</summary>
    string GetHomeRoute();

    /// <summary>Route to fall back to.</summary>
    string GetFallbackRoute();

    /// <summary>True while flow evaluation should be suppressed.</summary>
    bool ShouldSuppressEvaluation();
}

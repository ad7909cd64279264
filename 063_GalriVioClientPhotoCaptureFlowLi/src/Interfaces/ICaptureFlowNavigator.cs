using GalriVio.Client.InAppLibrary.Interfaces;
using GalriVio.Client.PhotoCaptureFlowLibrary.Models;
using System;

namespace GalriVio.Client.PhotoCaptureFlowLibrary.Interfaces;

/// <summary>
/// Navigator that decides which capture-flow page to show.
/// </summary>
public interface ICaptureFlowNavigator : ISharingNavigator
{
    /// <summary>The route currently being driven.</summary>
    string CurrentRoute { get; }

    /// <summary>The step bound to CurrentRoute.</summary>
    CaptureFlowStepInfo CurrentStep { get; }

    /// <summary>
    /// Counter bumped on navigation requests.
    /// </summary>
    int NavEpoch { get; }

    /// <summary>
    /// Raised with the new route when the route changes.
    /// </summary>
    event EventHandler<string> RouteChanged;

    /// <summary>Re-evaluates which step should be shown.</summary>
    void Evaluate();

    /// <summary>Returns to the home route.</summary>
    void NavigateToHome();

    /// <summary>
    /// Cancels the current session.
    /// </summary>
    void CancelSession();
}

using System;

namespace GalriVio.Client.PhotoCaptureFlowLibrary.Models
{
    /// <summary>
    /// Declarative descriptor for one capture-flow step.
    /// </summary>
    public sealed class CaptureFlowStepInfo
    {
        /// <summary>
        /// Required: an initializer that omits Id does not compile.
        /// </summary>
        public required string Id { get; init; }

        /// <summary>
        /// If left unset this stays 0, the same as any other step that omits it.
        /// </summary>
        public int Order { get; init; }

        /// <summary>
        /// The hosting app's page component for this step.
        /// </summary>
        public required Type ComponentType { get; init; }

        /// <summary>
        /// Condition deciding whether this step has to be shown.
        /// </summary>
        public Func<bool> IsNeeded { get; init; }

        /// <summary>
        /// A step counts as enabled unless its initializer sets this to false.
        /// </summary>
        public bool Enabled { get; init; } = true;

        /// <summary>Pinned: while IsNeeded is true, navigation should not leave this step.</summary>
        public bool IsModal { get; init; }

        /// <summary>Re-navigate to this page even if it's already current.</summary>
        public bool RefreshOnReentry { get; init; }

        /// <summary>
        /// Optional resource name associated with this step.
        /// </summary>
        public string? Resource { get; init; }
    }
}

// Stands in for the result types nested in EOSControl.Canon.CanonSDKBase of the camera vendors' SDK
// wrappers: what a capture preparation, a prepared capture, a shutter sequence, an EVF autofocus and a
// capture outside live view reported.
namespace EOSControl.Canon;

public abstract partial class CanonSDKBase
{
    public enum PreparedCaptureKind
    {
        None,
        ZeroAf,
    }

    public sealed class CapturePreparation
    {
        /// <summary>Why nothing was prepared; empty when it was.</summary>
        public string Skip { get; init; } = string.Empty;

        public bool HoldsCamera { get; init; }

        public string KindName { get; init; } = string.Empty;

        public int HalfwayMs { get; init; } = -1;

        public int HalfwayAttempts { get; init; }

        public uint HalfwayRc { get; init; }
    }

    public sealed class PreparedCaptureUse
    {
        public PreparedCaptureKind Kind { get; init; }

        public string KindName { get; init; } = string.Empty;

        /// <summary>"fired" when the prepared capture fired, else why not.</summary>
        public string Fired { get; init; } = string.Empty;

        public string ZeroAf { get; init; } = string.Empty;

        public int AfLeadMs { get; init; } = -1;

        public int FireMs { get; init; } = -1;

        public int ZeroAfMs { get; init; } = -1;

        public int EvfWaitMs { get; init; } = -1;
    }

    public sealed class ShutterSequence
    {
        public string Mode { get; init; } = string.Empty;

        public int HalfwayMs { get; init; } = -1;

        public int CompletelyMs { get; init; } = -1;
    }

    public sealed class EvfAfOutcome
    {
        public bool Focused { get; init; }

        public int ElapsedMs { get; init; }

        public int Reads { get; init; }

        public string FirstFail { get; init; } = string.Empty;

        public string JustFocusValues { get; init; } = string.Empty;

        public int MaxWaitMs { get; init; }

        public bool Prepared { get; init; }

        public int WaitedAtShutterMs { get; init; }
    }

    public sealed class OutsideLiveViewCapture
    {
        public string Result { get; init; } = string.Empty;

        public int ExitMs { get; init; }

        public int Attempts { get; init; }

        public string Error { get; init; } = string.Empty;
    }
}

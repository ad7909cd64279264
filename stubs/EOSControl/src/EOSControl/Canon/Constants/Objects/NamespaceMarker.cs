// Stands in for the namespace EOSControl.Canon.Constants.Objects of the camera vendors' SDK wrappers (the
// Canon EDSDK's object constants). The code imports the namespace but calls none of its types, so it holds
// no public type; this marker only makes the namespace exist.
namespace EOSControl.Canon.Constants.Objects;

internal static class NamespaceMarker
{
}

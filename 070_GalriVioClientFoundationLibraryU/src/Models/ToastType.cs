namespace GalriVio.Client.FoundationLibrary.UI.MAUI.Models;

/// <summary>
/// Kind of a toast; ToastContainer styles it with the lower-case name (toast-success, toast-error …).
/// </summary>
public enum ToastType
{
    Success,
    Error,
    Info,
    Warning
}

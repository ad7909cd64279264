using Microsoft.UI.Input;

#pragma warning restore IDE0079
#pragma warning restore CA1416

using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Platform;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Extensions;

/// <summary>
///     Extensions for the cursor of a visual element.
/// </summary>
/// <remarks>
///     By default, only on Windows. Other platforms do not support custom cursors.
///     however, it ensures backwards compatibility (easy to add cursor support in future)
/// </remarks>
public static class CursorExtensions
{
    /// <summary>
    ///     Sets a custom cursor for the visual element.
    /// </summary>
    /// <param name="visualElement">The visual element to set the cursor for.</param>
    /// <param name="cursor">The cursor type to set.</param>
    /// <param name="mauiContext">The MAUI context used to resolve the platform view.</param>
    public static void SetCustomCursor(this VisualElement visualElement, Client.SettingsLibrary.UI.MAUI.Enums.CursorIcon cursor, IMauiContext mauiContext)
    {
        // Without a MAUI context the platform view cannot be resolved, so the element keeps its
        // default cursor.
        if (mauiContext == null) return;

        try
        {
            // Any exception while resolving the platform view or attaching handlers leaves the
            // element with its default cursor.
            var winUiWindow = visualElement.ToPlatform(mauiContext);
            winUiWindow.PointerEntered += (sender, args) =>
            {
                ChangeCursor(sender as UIElement, cursor);
            };

            winUiWindow.PointerExited += (sender, args) =>
            {
                // Leaving the element always restores the arrow, not the cursor that was shown
                // before entering.
                ChangeCursor(sender as UIElement, Enums.CursorIcon.Arrow);
            };
        }
        catch { }
    }

    /// <summary>
    ///     Changes the cursor of a visual element, just if is defined in the cursorIcon enum
    /// </summary>
    /// <param name="uiElement">The visual element to change the cursor for.</param>
    /// <param name="cursor">The cursor to set.</param>
    private static void ChangeCursor(UIElement uiElement, Enums.CursorIcon cursor)
    {
        if (uiElement == null) return;
        
        // ProtectedCursor is a protected member of UIElement, so it is set through reflection; if
        // the property is not found, the null-conditional skips the assignment.
        var inputCursor = InputSystemCursor.Create(GetCursor(cursor));
        uiElement.GetType().GetProperty("ProtectedCursor", 
            System.Reflection.BindingFlags.Public | 
            System.Reflection.BindingFlags.NonPublic | 
            System.Reflection.BindingFlags.Instance | 
            System.Reflection.BindingFlags.SetProperty)?.SetValue(uiElement, inputCursor);
    }

    /// <summary>
    ///     Gets the WinUI cursor for the specified cursor type.
    /// </summary>
    /// <param name="cursor">The cursor type.</param>
    /// <returns>The WinUI cursor for the specified cursor type.</returns>
    private static InputSystemCursorShape GetCursor(Enums.CursorIcon cursor)
    {
        // Any icon without a case here, including Arrow itself, maps to the arrow shape.
        return cursor switch
        {
            Enums.CursorIcon.Hand => InputSystemCursorShape.Hand,
            Enums.CursorIcon.IBeam => InputSystemCursorShape.IBeam,
            Enums.CursorIcon.Cross => InputSystemCursorShape.Cross,
            Enums.CursorIcon.Move => InputSystemCursorShape.SizeAll,
            Enums.CursorIcon.Wait => InputSystemCursorShape.Wait,
            Enums.CursorIcon.SizeNWSE => InputSystemCursorShape.SizeNorthwestSoutheast,
            Enums.CursorIcon.SizeNESW => InputSystemCursorShape.SizeNortheastSouthwest,
            _ => InputSystemCursorShape.Arrow
        };
    }
}

/*
 * Reloads a button's icon each time the button's size changes, so the image is rebuilt at the new
 * size. The reload runs on the button's dispatcher. It clears the current image source and then
 * assigns the same source back, which makes the button load it again.
 */
using Microsoft.Maui.Controls;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GalriVio.Client.CommonStyleSetLibrary.UI.MAUI.Behaviors;

public class ScalableIconBehavior : Behavior<Button>
{
    private static Dictionary<Button, ImageSource> _buttonImageSources = new();

    protected override void OnAttachedTo(Button button)
    {
        button.SizeChanged += OnSizeChanged;
        base.OnAttachedTo(button);
    }

    protected override void OnDetachingFrom(Button button)
    {
        button.SizeChanged -= OnSizeChanged;
        base.OnDetachingFrom(button);
    }

    private void OnSizeChanged(object? sender, EventArgs e)
    {
        if (sender is Button button)
        {
            // The reload is posted from a worker task but runs on the dispatcher, so it happens
            // after the current size-change handling returns.
            Task.Run(() => ReloadIcon(button));
        }
    }

    private void ReloadIcon(Button button)
    {
        button.Dispatcher.Dispatch(() =>
        {
            // A button with no icon has nothing to reload.
            if (button.ImageSource == null)
            {
                return;
            }

            var source = button.ImageSource;

            button.ImageSource.Cancel();
            button.ImageSource.ClearValue(Button.ImageSourceProperty);
            button.ImageSource.ClearLogicalChildren();
            // Assigning the same instance again would not register as a change. Nulling the source
            // first makes the next assignment reload the icon.
            button.ImageSource = null;
            button.ImageSource = source;

            button.InvalidateMeasure();
        });
    }
}

// Stands in for MAUI Essentials' Windows DeviceDisplay: this machine has no screen.
using Microsoft.Maui.Devices;

namespace Microsoft.Maui.Essentials.Windows;

sealed class DeviceDisplayImplementation : IDeviceDisplay
{
    public bool KeepScreenOn { get; set; }

    // No screen is attached: one plain landscape Full HD display at 100 % scale and 60 Hz, which never changes.
    public DisplayInfo MainDisplayInfo { get; } = new(1920, 1080, 1, DisplayOrientation.Landscape, DisplayRotation.Rotation0, 60);

    public event EventHandler<DisplayInfoChangedEventArgs>? MainDisplayInfoChanged;
}

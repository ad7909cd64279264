// Stands in for BaseCameraDevice.Classes.PropertyValue<T> of the camera vendors' device library: one camera
// setting (ISO, shutter speed ...), its current value and the values the camera allows.
using System.ComponentModel;

namespace BaseCameraDevice.Classes;

public class PropertyValue<T> : INotifyPropertyChanged
{
    private string? _value;

    public string Name { get; set; } = string.Empty;

    public string? Value
    {
        get => _value;
        set
        {
            if (_value == value) return;
            _value = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
        }
    }

    public IList<string> Values { get; } = new List<string>();

    public bool IsEnabled { get; set; }

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>Waits up to timeoutMs for a change sent to the camera to finish; nothing is pending here.</summary>
    public void WaitForCompletion(int timeoutMs)
    {
    }
}

/*
 * Represents one selectable picker option. Its shown text is either stored directly or looked up
 * from a localization key in the "Settings" table on each read. Constructors build it from a key
 * and value, from a PickerEntry that may be marked inactive, or from an enum value. Items built
 * from a key, from an entry or from a translated enum join a shared static list of weak
 * references. One handler on LocalizationService.CultureChanged walks that list and makes each
 * live item raise DisplayText and TextKey notifications, so bound pickers re-read the translated
 * text.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using GalriVio.Client.LocalizationLibrary.UI.MAUI.Services;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.BaseClassLibrary.Core.Extensions;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Models;

public class PickerItem : INotifyPropertyChanged
{
    string? displayText;
    public string DisplayText
    {
        get
        {
            // With no key the stored text is returned; otherwise the key is looked up on every
            // read, so the result follows the current culture without being cached.
            if (string.IsNullOrEmpty(TextKey))
            {
                return displayText;
            }
            else
            {
                return string.Format(LocalizationService.GetValue(TextKey, "Settings"));
            }
        }
        set
        {
            displayText = value;
            OnPropertyChanged(nameof(ToString));
            OnPropertyChanged(nameof(DisplayText));
            OnPropertyChanged(nameof(this.DisplayText));
        }
    }
    /// <summary>
    /// These auto-properties raise no notification when assigned; the constructors and
    /// SetPropertyChanged raise it explicitly.
    /// </summary>
    public string TextKey { get; set; }
    public int EntityLocalId { get; set; }
    public Microsoft.Maui.Controls.ImageSource Icon { get; set; }
    public string Value { get; set; }
    public object Data { get; set; }
    public bool IsCurrentlyActive { get; set; } = true;
    public DateTime UpdatedTime { get; set; }

    public PickerItem()
    { }

    public PickerItem(string titleKey, string value, string iconPath = null)
    {
        TextKey = titleKey;
        Icon = !string.IsNullOrEmpty(iconPath) ? Microsoft.Maui.Controls.ImageSource.FromFile(iconPath) : null;
        Value = value;
        SubscribeCulture(this);
        OnPropertyChanged(nameof(TextKey));
    }

    public PickerItem(string titleKey, string value, int localId, string iconPath = null)
    {
        TextKey = titleKey;
        Icon = !string.IsNullOrEmpty(iconPath) ? Microsoft.Maui.Controls.ImageSource.FromFile(iconPath) : null;
        Value = value;
        this.EntityLocalId = localId;
        SubscribeCulture(this);
        OnPropertyChanged(nameof(TextKey));
    }

    public PickerItem(PickerEntry entry, bool inactive = false)
    {
        DisplayText = entry.DisplayText;
        if (inactive)
        {
            // The prefix is added only if the text lacks the marker, so a label is never doubled;
            // e.g. "Blue" becomes " (Inactive) Blue".
            if(!entry.DisplayText.Contains("(Inactive)"))
            {
                DisplayText = " (Inactive) " + entry.DisplayText;
            }

            this.IsCurrentlyActive = false;
        }
        Value = entry.Value;
        SubscribeCulture(this);
        OnPropertyChanged(nameof(TextKey));
        OnPropertyChanged(nameof(DisplayText));
    }

    public PickerItem(Enum val, bool translateValue)
    {
        // The translated path stores a key, so DisplayText localizes it on read; the other path
        // stores the raw enum name, which never changes with culture and is not registered.
        if(translateValue)
        {
            TextKey = val.DisplayName() ?? "";
            SubscribeCulture(this);
        }
        else
        {
            DisplayText = val.ToString() ?? "";
        }
        Value = val.ToString();
    }

    private void LocalizationService_CultureChanged(object? sender, EventArgs e)
    {
        OnPropertyChanged(nameof(DisplayText));
        OnPropertyChanged(nameof(TextKey));
    }

    /// <summary>
    /// Weak references let many items share one static event subscription without that subscription
    /// keeping them alive.
    /// </summary>
    private static readonly List<WeakReference<PickerItem>> _cultureListeners = new();
    private static bool _cultureHooked;

    private static void SubscribeCulture(PickerItem item)
    {
        lock (_cultureListeners)
        {
            // The handler is attached once per process under the lock, and the shown code never
            // detaches it.
            if (!_cultureHooked)
            {
                LocalizationService.CultureChanged += OnSharedCultureChanged;
                _cultureHooked = true;
            }
            // Collected items are pruned on each add so the list does not fill with dead entries.
            _cultureListeners.RemoveAll(w => !w.TryGetTarget(out _));
            _cultureListeners.Add(new WeakReference<PickerItem>(item));
        }
    }

    private static void OnSharedCultureChanged(object? sender, EventArgs e)
    {
        // Live targets are copied under the lock and notified after it is released, so the lock is
        // held only during the copy and not while subscribers' handlers run.
        List<PickerItem> alive = new();
        lock (_cultureListeners)
        {
            _cultureListeners.RemoveAll(w => !w.TryGetTarget(out _));
            foreach (var w in _cultureListeners)
            {
                if (w.TryGetTarget(out var item))
                {
                    alive.Add(item);
                }
            }
        }
        foreach (var item in alive)
        {
            item.LocalizationService_CultureChanged(sender, e);
        }
    }

    /// <summary>
    /// Controls that show the object through ToString get the same, possibly localized, text.
    /// </summary>
    public override string ToString()
    {
        return DisplayText;
    }


    public event PropertyChangedEventHandler? PropertyChanged;
    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    /// <summary>
    /// Lets callers force bindings to re-read the icon and text after assigning the non-notifying
    /// properties.
    /// </summary>
    public void SetPropertyChanged()
    {
        OnPropertyChanged(nameof(Icon));
        OnPropertyChanged(nameof(DisplayText));
        OnPropertyChanged(nameof(TextKey));
        OnPropertyChanged();
    }
}

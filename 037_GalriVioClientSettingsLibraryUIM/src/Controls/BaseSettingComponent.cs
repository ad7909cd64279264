using System;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using GalriVio.Client.SettingsLibrary.Interfaces;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using GalriVio.Client.CommonLibrary.Helpers;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Controls;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Interfaces;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Controls;

/// <summary>
/// Base class for all setting components. Provides common functionality for data binding, service integration, and value management.
/// </summary>
public abstract partial class BaseSettingComponent : ContentView, INotifyPropertyChanged
{
    #region Events

    /// <summary>
    /// Occurs when any setting value changes.
    /// </summary>
    protected event EventHandler<SettingValueChangedEventArgs>? AnyValueChanged;

    #endregion

    #region Constructor

    /// <summary>
    /// Initializes a new instance of the BaseSettingComponent class.
    /// </summary>
    public BaseSettingComponent()
    {
        // The initial value is loaded on Loaded rather than here, because Key and the other
        // bindable properties are normally assigned after construction.
        Loaded += OnLoaded;
        
        // At construction the bindable property still holds its null default, so the service comes
        // from the service container, and construction fails if none is registered.
        if (SettingsService == null)
        {
            SettingsService = ServiceHelper.GetService<ISettingsService>();

            if (SettingsService == null)
                throw new InvalidOperationException("SettingsService is not initialized. Make sure to register it in MauiProgram.cs.");
        }
        
        // Every instance subscribes to the shared service, so this handler runs for changes to
        // every key, not only this component's.
        SubscribeToService(true);
        Loaded += (s, e) => { SubscribeToService(true); CheckCondition(); };
        Unloaded += (s, e) => SubscribeToService(false);
    }

    private ISettingsService? _subscribedService;

    private void SubscribeToService(bool subscribe)
    {
        if (_subscribedService != null)
            _subscribedService.AnyValueChanged -= OnAnySettingChanged;
        _subscribedService = subscribe ? SettingsService : null;
        if (_subscribedService != null)
            _subscribedService.AnyValueChanged += OnAnySettingChanged;
    }
    /// <summary>
    /// Order matters: visibility is re-evaluated first, then the value is reloaded only when the
    /// changed key is this component's own, and the event is forwarded to derived classes last.
    /// </summary>
    private async void OnAnySettingChanged(object? sender, SettingValueChangedEventArgs e)
    {
        CheckCondition(e.Key);
        
        if (e.Key == Key)
        {
            // While this flag is false, SaveValue without force ignores values that the derived
            // class writes back while it displays the reloaded value, so a reload does not trigger
            // another save.
            IsComponentLoaded = false;
            if (SettingsService != null && !string.IsNullOrEmpty(Key))
            {
                // Loading updates the UI, so it always runs on the main thread whichever thread
                // raised the change event.
                await MainThread.InvokeOnMainThreadAsync(async Task () =>
                {
                    try
                    {
                        await this.LoadValueFromService();
                    }
                    catch { }
                });
            }
            IsComponentLoaded = true;
        } 
        AnyValueChanged?.Invoke(this, e);
    }

    #endregion

    #region Condition

    public ISettingCondition? IsActiveCondition { get; set; }
    
    /// <summary>
    /// With a key, the condition is re-evaluated only if it depends on that key. With a null or
    /// empty key it is always re-evaluated. Without a condition, visibility is never changed here.
    /// </summary>
    public void CheckCondition(string? key = null)
    {
        if (IsActiveCondition == null) return;
        
        if (!string.IsNullOrEmpty(key) && !IsActiveCondition.HasKey(key))
        {
            return;
        }
    
        bool shouldShow = IsActiveCondition?.Evaluate(SettingsService) ?? true;
        // Work is posted to the main thread only when the visibility actually changes.
        if (IsVisible != shouldShow)
        {
            // This task is not awaited, so the method returns before IsVisible has been updated.
            MainThread.InvokeOnMainThreadAsync(() =>
            {
                IsVisible = shouldShow;
                this.OnPropertyChanged(nameof(IsVisible));
            });
        }
    }

    #endregion

    #region Bindable Properties
    /// <summary>
    /// Bindable property for Key.
    /// </summary>
    public static readonly BindableProperty KeyProperty =
        BindableProperty.Create(nameof(Key), typeof(string), typeof(BaseSettingComponent), string.Empty, BindingMode.OneWay, propertyChanged: OnKeyChanged);

    /// <summary>
    /// Gets or sets the key for the setting.
    /// </summary>
    public string Key
    {
        get => (string)GetValue(KeyProperty);
        set => SetValue(KeyProperty, value);
    }

    /// <summary>
    /// Bindable property for Type.
    /// </summary>
    public static readonly BindableProperty TypeProperty =
        BindableProperty.Create(nameof(Type), typeof(string), typeof(BaseSettingComponent), string.Empty, BindingMode.OneWay, propertyChanged: OnTypeChanged);

    /// <summary>
    /// Gets or sets the type of the setting value.
    /// </summary>
    public string Type
    {
        get => (string)GetValue(TypeProperty);
        set => SetValue(TypeProperty, value);
    }

    /// <summary>
    /// Bindable property for DefaultValue.
    /// </summary>
    public static readonly BindableProperty DefaultValueProperty =
        BindableProperty.Create(nameof(DefaultValue), typeof(object), typeof(BaseSettingComponent), null, BindingMode.OneWay, propertyChanged: OnDefaultValueChanged);
        
    /// <summary>
    /// Gets or sets the default value for the setting.
    /// </summary>
    public object DefaultValue
    {
        get => GetValue(DefaultValueProperty);
        set => SetValue(DefaultValueProperty, value);
    }
    
    /// <summary>
    /// Bindable property for Title.
    /// </summary>
    public static readonly BindableProperty TitleProperty =
        BindableProperty.Create(nameof(Title), typeof(string), typeof(BaseSettingComponent), string.Empty, BindingMode.OneWay, propertyChanged: OnTxtTitleChanged);
        
    /// <summary>
    /// Gets or sets the title displayed for the setting.
    /// </summary>
    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }
    
    /// <summary>
    /// Bindable property for Description.
    /// </summary>
    public static readonly BindableProperty TxtDescriptionProperty =
        BindableProperty.Create(nameof(Description), typeof(string), typeof(BaseSettingComponent), string.Empty, BindingMode.OneWay, propertyChanged: OnTxtDescriptionChanged);

    /// <summary>
    /// Gets or sets the description displayed for the setting.
    /// </summary>
    public string Description
    {
        get => (string)GetValue(TxtDescriptionProperty);
        set => SetValue(TxtDescriptionProperty, value);
    }
    /// <summary>
    /// Bindable property for SettingsService.
    /// </summary>
    public static readonly BindableProperty SettingsServiceProperty =
        BindableProperty.Create(nameof(SettingsService), typeof(ISettingsService), typeof(BaseSettingComponent), null, BindingMode.OneWay, propertyChanged: OnSettingsServiceChanged);

    /// <summary>
    /// Gets or sets the settings service for retrieving and updating settings.
    /// </summary>
    private ISettingsService? SettingsService
    {
        get => (ISettingsService)GetValue(SettingsServiceProperty);
        set => SetValue(SettingsServiceProperty, value);
    }
    /// <summary>
    /// Gets a value indicating whether the component has finished loading its initial value.
    /// </summary>
    protected bool IsComponentLoaded { get; private set; } = false;

    /// <summary>
    /// Handles the Key property change event.
    /// Ensures that if Key is set after component is loaded and settings are available, it attempts to refresh.
    /// </summary>
    private static void OnKeyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is BaseSettingComponent component)
        {
            component.OnPropertyChanged(nameof(component.Key));
            // Before the first Loaded event, a key change does nothing because OnLoaded performs
            // the initial load. After that, a new key reloads immediately.
            if (component.SettingsService != null && !string.IsNullOrEmpty(component.Key) && component.IsComponentLoaded)
            {
                // This call is not awaited, so the Key setter returns before the value has been
                // loaded.
                _ = component.LoadValueFromService();
            }
        }
    }
    /// <summary>
    /// Handles the Type property change event.
    /// </summary>
    private static void OnTypeChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is BaseSettingComponent component)
        {
            component.OnPropertyChanged(nameof(component.Type));
        }
    }

    /// <summary>
    /// Handles the DefaultValue property change event.
    /// </summary>
    private static void OnDefaultValueChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is BaseSettingComponent component)
        {
            component.OnPropertyChanged(nameof(component.DefaultValue));
        }
    }

    /// <summary>
    /// Handles the Title property change event.
    /// </summary>
    private static void OnTxtTitleChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is BaseSettingComponent component)
        {
            component.OnPropertyChanged(nameof(component.Title));
        }
    }

    /// <summary>
    /// Handles the Description property change event.
    /// </summary>
    private static void OnTxtDescriptionChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is BaseSettingComponent component)
        {
            component.OnPropertyChanged(nameof(component.Description));
        }
    }

    private static void OnSettingsServiceChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is BaseSettingComponent component)
        {
            component.OnPropertyChanged(nameof(component.SettingsService));
            // Visibility is re-evaluated against the newly assigned service.
            component.CheckCondition();
        }
    }
    
    #endregion

    #region Abstract Methods
    /// <summary>
    /// Loads the value from the settings service and updates the component interface.
    /// Implemented by derived classes to handle specific UI updates.
    /// </summary>
    protected abstract Task LoadValueFromService();

    /// <summary>
    /// Saves the value from the component interface to the settings service.
    /// Implemented by derived classes to handle specific UI value retrieval.
    /// </summary>
    protected abstract Task SaveValueToService();
    #endregion

    #region Lifecycle Events
    /// <summary>
    /// Event handler called when the component is loaded.
    /// Retrieves and applies the current setting value.
    /// </summary>
    protected virtual async void OnLoaded(object? sender, EventArgs e)
    {
        // Yielding lets the Loaded event dispatch finish before loading continues.
        await Task.Yield(); 
        
        // Saves are suppressed while the value is loaded, as in OnAnySettingChanged, so applying
        // the stored value does not write it back.
        IsComponentLoaded = false; 
        if (SettingsService != null && !string.IsNullOrEmpty(Key))
        {
            await this.LoadValueFromService();
        }
        // This is set to true even when the load was skipped for a missing key or service.
        IsComponentLoaded = true;
    }
    #endregion

    #region Protected Helper Methods
    /// <summary>
    /// Saves a value to the settings service.
    /// </summary>
    /// <typeparam name="T">The type of the value to save.</typeparam>
    /// <param name="value">The value to save.</param>
    /// <param name="setAsUserPreference">Whether to save the value as a user preference.</param>
    /// <param name="force">Whether to save even if the component has not finished loading.</param>
    protected async Task SaveValue<T>(T value, bool setAsUserPreference = false, bool force = false)
    {
        // A missing service is an error, but a missing key is silently ignored.
        if (SettingsService == null)
            throw new InvalidOperationException("SettingsService is not initialized.");

        if (string.IsNullOrEmpty(Key))
        {
            return;
        }

        // Before loading finishes, only forced saves reach the service.
        if (!this.IsComponentLoaded && !force)
        {
            return;
        }

        await SettingsService.SaveSettingAsync(Key, value);
    }
    #endregion
} 

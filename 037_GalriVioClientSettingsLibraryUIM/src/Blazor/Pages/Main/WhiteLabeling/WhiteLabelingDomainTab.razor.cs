using Microsoft.AspNetCore.Components;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Pages.Main.WhiteLabeling;

/// <summary>
/// Whitelabeling Domain tab page. Listens to ViewModel property changes and culture changes and
/// re-renders, so reload/verify flows stay reactive without explicit UI code. Settings are loaded
/// through ViewModel.LoadSettings() inside OnInitialized.
/// </summary>
public partial class WhiteLabelingDomainTab : ComponentBase, IDisposable
{
  [Inject] private GalriVio.Client.SettingsLibrary.Models.WhiteLabelingPageOptions PageOptions { get; set; } = null!;
  [Inject] private GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services.SettingsL10n L10n { get; set; } = null!;
  [Inject] private GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels.Main.WhiteLabeling.WhiteLabelingDomainViewModel ViewModel { get; set; } = null!;

  /// <summary>True when the user has expanded the alternate SSL validation TXT records.</summary>
  private bool _showSslFallback;

  protected override void OnInitialized()
  {
    // Loading before subscribing means changes raised during loading trigger no extra renders; the
    // first render follows anyway.
    ViewModel.LoadSettings();
    ViewModel.PropertyChanged += OnViewModelChanged;
    // Re-render on locale flip so L10n[...] lookups pick up the new language immediately.
    L10n.CultureChanged += OnCultureChanged;
  }

  /// <summary>
  /// PropertyChanged may fire off the renderer's thread, so the re-render goes through InvokeAsync;
  /// async void is forced by the event signature.
  /// </summary>
  private async void OnViewModelChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    => await InvokeAsync(StateHasChanged);

  private async void OnCultureChanged()
    => await InvokeAsync(StateHasChanged);

  private async Task OnVerifyClicked()
  {
    await ViewModel.VerifyDomainAsync();
    StateHasChanged();
  }

  private async Task CopyCname()
  {
    ViewModel.LogCnameCopied();
    await Microsoft.Maui.ApplicationModel.DataTransfer.Clipboard.Default.SetTextAsync(ViewModel.BrandingCnameTarget);
  }

  /// <summary>Generic clipboard helper for the copyable DNS record rows.</summary>
  private async Task CopyValueAsync(string? value, string recordKind)
  {
    // Null or empty values neither log nor overwrite the clipboard.
    if (string.IsNullOrEmpty(value)) return;
    ViewModel.LogDnsRecordCopied(recordKind);
    await Microsoft.Maui.ApplicationModel.DataTransfer.Clipboard.Default.SetTextAsync(value);
  }

  private void ToggleSslFallback()
  {
    _showSslFallback = !_showSslFallback;
    ViewModel.LogSslFallbackToggled(_showSslFallback);
  }

  public void Dispose()
  {
    // Handlers are detached before disposal so no late event re-renders a disposed component.
    ViewModel.PropertyChanged -= OnViewModelChanged;
    L10n.CultureChanged -= OnCultureChanged;
    ViewModel.Dispose();
  }
}

/*
 * Holds the sharing settings UI toggles and registers one shared instance of them in dependency
 * injection; when an instance is already registered, a later configure call edits that same
 * object.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace GalriVio.Client.SharingLibrary.UI.MAUI.Models
{
  // UI surface toggles for the sharing settings controls; all on by default.
  public sealed class SharingSettingsUiOptions
  {
    public bool ShowInAppShareScreenSettings { get; set; } = true;
  }

  public static class SharingSettingsUiOptionsExtensions
  {
    public static IServiceCollection ConfigureSharingSettingsUi(this IServiceCollection services,
      Action<SharingSettingsUiOptions> configure)
    {
      // Only a descriptor registered as a ready instance is reused; otherwise a fresh options
      // object with defaults is configured.
      SharingSettingsUiOptions existing = services.FirstOrDefault(d => d.ServiceType == typeof(SharingSettingsUiOptions))
        ?.ImplementationInstance as SharingSettingsUiOptions ?? new SharingSettingsUiOptions();

      // A null delegate leaves the defaults unchanged.
      configure?.Invoke(existing);
      // TryAddSingleton adds nothing when this type is already registered.
      services.TryAddSingleton(existing);

      return services;
    }
  }
}

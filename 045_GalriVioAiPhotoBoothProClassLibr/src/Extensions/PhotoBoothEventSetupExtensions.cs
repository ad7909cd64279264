/*
 * Supplies the booth-specific parts of the event setup and shell screens through DI. These are
 * summary rows whose values are computed on demand from the current event, customize chips, option
 * objects holding text keys, and wizard options that preselect a first event mode. The summary
 * rows and wizard options are factory registrations that capture the provider, so their delegates
 * resolve services each time they run. FirstEventMode picks the default from the device license
 * and falls back to classic when no license is available or reading it throws.
 */
using GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Blazor.EventWizard;
using GalriVio.Client.AuthLibrary.Extensions;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using Microsoft.Extensions.DependencyInjection;

namespace GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Extensions;

/// <summary>
/// EventSetup UI parametrelerini engine'e takıyor — booth'a özel Summary/Customize
/// katalogları ve metin anahtarları booth tarafından kaydedilir.
/// </summary>
public static class PhotoBoothEventSetupExtensions
{
    public static IServiceCollection AddPhotoBoothEventSetupUi(this IServiceCollection services)
    {
        // Summary satırları (sıra Order ile)
        services.AddSingleton(sp => new EventSetupSummaryRowInfo
        {
            Id = "orientation",
            LabelKey = "ReadySummaryOrientation",
            Order = 100,
            Value = () =>
            {
                // Services are resolved inside Value on every call, so the row shows whichever
                // event is current when it is displayed.
                var l = sp.GetRequiredService<SettingsL10n>();
                var es = sp.GetRequiredService<EventManagementService>().CurrentEvent;
                // A missing event gives the enum's zero value. Anything that is not Landscape or
                // Both is shown as Portrait.
                return (es?.OutputOrientation ?? 0) switch
                {
                    GalriVio.Client.SettingsLibrary.Enums.OutputOrientation.Landscape => l["Landscape"],
                    GalriVio.Client.SettingsLibrary.Enums.OutputOrientation.Both => l["OrientationBoth"],
                    _ => l["Portrait"]
                };
            }
        });

        // Labels of the selected modes are joined with a middle dot, so two selected modes show as
        // "A · B". A null selection is passed to SelectedLabels unchanged.
        services.AddSingleton(sp => new EventSetupSummaryRowInfo
        {
            Id = "boothmodes",
            LabelKey = "ReadySummaryBoothModes",
            Order = 110,
            Value = () => string.Join(" · ",
                    BoothModeCatalog.SelectedLabels(sp.GetRequiredService<EventManagementService>()
                        .CurrentEvent?.EventTypeSelection))
        });

        // Customize chip'leri (sıra Order ile)
        services.AddSingleton(new EventSetupCustomizeChipInfo
        {
            Id = "sharing", LabelKey = "GuidedPathSharing", Order = 100
        });
        services.AddSingleton(new EventSetupCustomizeChipInfo
        {
            Id = "camera", LabelKey = "GuidedPathCamera", Order = 110
        });

        // A fixed instance holding the text keys for the setup screen's primary button and its
        // customize body.
        services.AddSingleton(new EventSetupOptions
        {
            PrimaryActionTextKey = "StartBooth",
            CustomizeBodyTextKey = "ReadyCustomizeBody"
        });

        // Ilk etkinligin mod varsayilani lisansa gore secilir (bkz. FirstEventMode).
        services.AddSingleton(sp => new EventWizardOptions
        {
            WelcomeSubtitleTextKey = "WelcomeNoEventsSubtitle",
            ApplyFirstEventTypeDefaults = s =>
                BoothModeCatalog.SetSelected(s, FirstEventMode(sp), true)
        });

        return services;
    }

    // Ilk etkinlik modu lisansa gore: aifeatures hakki varsa AiEffect, yoksa Classic.
    // Cihaz lisansi okunamazsa classic (guvenli taban).
    private static string FirstEventMode(IServiceProvider sp)
    {
        // Any exception while reading the license is traced, and the method then falls through to
        // classic.
        try
        {
            // GetService returns null when no license manager is registered, and the
            // null-conditional chain then leads to classic.
            var mgr = sp.GetService<GalriVio.Client.CommonLibrary.Interfaces.IDeviceLicenseInfoManager>();
            // aieffect is chosen only when license data is present and allows the aifeatures
            // feature.
            if (mgr?.Current?.LicenseData is { } lic
                && lic.IsFeatureAllowed("aifeatures"))
                return "aieffect";
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine(
                $"[FEATUREGATE] ilk etkinlik modu: lisans okunamadi ({ex.GetType().Name}) - classic");
        }
        return "classic";
    }

    /// <summary>
    /// Booth'a özel Dashboard / Etkinlikler / kiosk / beyaz etiket gövde metin anahtarları.
    /// </summary>
    public static IServiceCollection AddPhotoBoothShellTexts(this IServiceCollection services)
    {
        // Each registration below is a fixed instance holding the text keys for one shell page.
        services.AddSingleton(new DashboardPageOptions
        {
            TrialBannerSubTextKey = "TrialBannerSub",
            UpdateBannerSubTextKey = "UpdateBannerSub"
        });
        services.AddSingleton(new EventsPageOptions
        {
            EmptyStateDescTextKey = "NoEventsYetDesc",
            ExportDescTextKey = "ExportEventDesc",
            CreateExportDescTextKey = "CreateExportPackageDesc",
            PreparingExportDescTextKey = "PreparingExportDesc"
        });
        services.AddSingleton(new EventKioskTabOptions
        {
            RunOnStartupDescTextKey = "RunOnStartupSubtitle",
            SyncChangesDescTextKey = "SyncChangesWhileRunningDesc",
            TouchToStartDescTextKey = "TouchToStartDesc"
        });
        services.AddSingleton(new WhiteLabelingPageOptions
        {
            DomainDescTextKey = "YourDomainAddressDesc"
        });
        return services;
    }
}

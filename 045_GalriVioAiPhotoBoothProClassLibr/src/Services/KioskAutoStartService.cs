using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Services;
using System;
using System.Diagnostics;
using System.IO;


namespace GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Services
{
    /// <summary>
    /// Kiosk akışı: "cihaz açılınca başlat" ayarı açıksa ya da uygulama bir wedge-recovery
    /// restart'ıyla açıldıysa, açılışta otomatik giriş yapılır; son kullanılan etkinlik hatırlanır.
    /// Bu açılışta yerel veri sıfırlaması (LocalDataWipe.CompletedThisLaunch) tamamlandıysa
    /// otomatik giriş yapılmaz.
    /// </summary>
    public class KioskAutoStartService : IKioskAutoStartService
    {
        /// <summary>
        /// Only ids above zero are ever written, so a stored value of zero or less never comes back
        /// from GetLastEventLocalId.
        /// </summary>
        private const string PrefLastEventId = "Kiosk.LastEventLocalId";

        private readonly bool _shouldAutoEnter;
        private bool _consumed;

        /// <summary>
        /// Wedge-recovery restart sinyalinin yolu (geçici dizin altında).
        /// </summary>
        public static string WedgeRestartFlagPath =>
            Path.Combine(Path.GetTempPath(), "GalriVio", "wedge-restart.pending");

        /// <summary>
        /// Wedge-auto-recovery restart'ından önce çağrılır: bayrak dosyasını yazar.
        /// Yazılamazsa yalnız Trace'e not düşülür.
        /// </summary>
        public static void SignalWedgeRestart()
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(WedgeRestartFlagPath)!);
                File.WriteAllText(WedgeRestartFlagPath, DateTime.UtcNow.ToString("O"));
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"[KioskAutoStart] wedge bayragi yazilamadi: {ex.Message}");
            }
        }

        /// <summary>
        /// Bu süreç bir wedge-auto-recovery restart'ıyla mı açıldı (WedgeRestartFlagPath bulundu
        /// ve silindi).
        /// </summary>
        public bool WasWedgeRestart { get; private set; }

        /// <summary>
        /// The auto-entry decision is made once, here, and does not change for the life of this
        /// instance.
        /// </summary>
        public KioskAutoStartService(IStartupService startupService)
        {
            bool startup = false;
            // If the startup probe throws, it counts as not enabled rather than failing
            // construction.
            try { startup = startupService.IsRunOnStartupEnabled(); }
            catch (Exception)
            {
            }

            bool wipeCompleted = LocalDataWipe.CompletedThisLaunch;

            bool wedgeFlag = false;
            try
            {
                if (File.Exists(WedgeRestartFlagPath))
                {
                    // Set before the delete, so this launch still counts as a wedge restart even
                    // when the delete throws.
                    wedgeFlag = true;
                    // Removing the flag means one recovery restart triggers auto-entry for one
                    // launch only.
                    File.Delete(WedgeRestartFlagPath);
                }
            }
            catch (Exception)
            {
            }

            WasWedgeRestart = wedgeFlag;

            // A completed data wipe overrides both triggers, e.g. startup on and wedge flag
            // present but wipe done gives false.
            _shouldAutoEnter = (startup || wedgeFlag) && !wipeCompleted;
        }

        public bool TryConsumeAutoStart()
        {
            // Only the first call can return true; every later call returns false, even when
            // auto-entry was due.
            if (_consumed)
            {
                return false;
            }

            _consumed = true;
            return _shouldAutoEnter;
        }

        public void RememberLastEvent(int? eventLocalId)
        {
            if (eventLocalId.HasValue && eventLocalId.Value > 0)
            {
                try
                {
                    Microsoft.Maui.Storage.Preferences.Default.Set(PrefLastEventId, eventLocalId.Value);
                }
                catch
                {
                }
            }
        }

        public int? GetLastEventLocalId()
        {
            try
            {
                // A missing key yields -1, which maps to null together with any other non-positive
                // value.
                var value = Microsoft.Maui.Storage.Preferences.Default.Get(PrefLastEventId, -1);
                return value > 0 ? value : null;
            }
            catch
            {
                return null;
            }
        }
    }
}

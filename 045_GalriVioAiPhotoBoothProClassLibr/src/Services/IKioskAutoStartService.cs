namespace GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Services
{
    /// <summary>
    /// Kiosk açılışı: otomatik giriş kararı ve son kullanılan etkinlik.
    /// </summary>
    public interface IKioskAutoStartService
    {
        /// <summary>True when this process was opened by a wedge-recovery restart.</summary>
        bool WasWedgeRestart { get; }

        /// <summary>True once, on the first call, when this launch should enter automatically.</summary>
        bool TryConsumeAutoStart();

        void RememberLastEvent(int? eventLocalId);

        int? GetLastEventLocalId();
    }
}

using System;
using System.Threading.Tasks;

namespace GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Services
{
    /// <summary>
    /// "Kapı kapalıysa bekle" primitif'i — login sonrası non-essential yüklemeler
    /// `WaitAsync(…)` ile kapı açılana ya da süre dolana kadar bekletilir.
    /// </summary>
    internal static class LoginFanOutBarrier
    {
        // Tek-seferlik TCS; Arm() her çağrıldığında yeniden kurulur.
        private static volatile TaskCompletionSource<bool> _gate =
            new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        /// <summary>
        /// WaitAsync reads the gate when it is called, so waits already running stay on the
        /// previous gate.
        /// </summary>
        public static void Arm()
        {
            _gate = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        }

        public static void Release()
        {
            // TrySetResult makes repeated calls harmless; until the next Arm, every wait returns
            // true at once.
            _gate.TrySetResult(true);
        }

        /// <summary>
        /// Bloklamak yerine false/true döner: Kapı açıldı → true, timeout → false.
        /// </summary>
        public static async Task<bool> WaitAsync(TimeSpan timeout)
        {
            try
            {
                // A timeout only ends this wait; the gate stays closed for other waiters.
                await _gate.Task.WaitAsync(timeout).ConfigureAwait(false);
                return true;
            }
            catch (TimeoutException)
            {
                return false;
            }
        }
    }
}
